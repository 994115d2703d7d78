using Jalviren;
using LibCaldetro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brironix.Tests
{
    public class FacadeTests
    {
        // A port name that no machine has: the facades are built, but no device answers.
        private const string NoPort = "/dev/no-such-port";

        [Fact]
        public void SendRefusesTargetsAndRatesPastTheLimitsWithoutADevice()
        {
            var sdk = new LibCaldetroSdk(NoPort, 9600);
            Assert.False(sdk.Send(new double[] { 25, 501 }, new double[] { 10, 100 }));
            Assert.False(sdk.Send(new double[] { 25, 125 }, new double[] { 10, 1 }));
            var welvi = new WelviNo(NoPort, 9600);
            Assert.False(welvi.Send(new double[] { 25, 701 }, new double[] { 10, 100 }));
            Assert.False(welvi.Send(new double[] { 25, 125 }, new double[] { 10, 2 }));
        }
    }
}
