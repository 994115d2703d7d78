using Jalviren;
using LibCaldetro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brironix.Tests
{
    public class FacadeTests
    {
        [Fact]
        public void SdkStartsAndStopsTheProgram()
        {
            var up35a = Standins.Serial("up35a", out var port);
            var sdk = new LibCaldetroSdk(port, 9600);
            sdk.Start();
            Assert.Equal(1, up35a.Get("090B", -1));
            sdk.Stop();
            Assert.Equal(0, up35a.Get("090B", -1));
        }

        [Fact]
        public void SdkReadsSmPvAndSp()
        {
            Standins.Serial("up35a", out var port, ("0E1A", 123), ("07D2", 251), ("07D3", 300));
            var sdk = new LibCaldetroSdk(port, 9600);
            Assert.Equal(12.3, sdk.ReadSm());
            Assert.Equal(25.1, sdk.ReadPv());
            Assert.Equal(30.0, sdk.ReadSp());
        }
    }
}
