using Jalviren;
using LibCaldetro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brironix.Tests
{
    /// <summary>
    /// LibCaldetroSdk and WelviNo against a PidUp35A stand-in on a serial line.
    /// </summary>
    public class FacadeTests
    {
        // A program of three segments: start at 25, then 100 within 100 and 150 within 100.
        private static readonly double[] Temps = { 25, 100, 150 };
        private static readonly double[] Times = { 10, 100, 100 };

        /// <summary>
        /// A successful Send leaves each temperature as tenths from 200B on and each time from 219B
        /// on, 3 (the program's length) at 1F5B, 0 at 1F59 and 1 at 090B, the register Start sets.
        /// </summary>
        private static void AssertProgramUploaded(DeviceStandin.Standin up35a)
        {
            for (int i = 0; i < Temps.Length; i++)
            {
                Assert.Equal(Temps[i] * 10, up35a.Get((0x200B + i).ToString("X4")));
                Assert.Equal(Times[i], up35a.Get((0x219B + i).ToString("X4")));
            }
            Assert.Equal(3, up35a.Get("1F5B"));
            // The default -1 makes sure 1F59 was actually written with 0 rather than left unset.
            Assert.Equal(0, up35a.Get("1F59", -1));
            Assert.Equal(1, up35a.Get("090B"));
        }

        [Fact]
        public void SdkStartsAndStopsTheProgram()
        {
            var up35a = Standins.Serial("up35a", out var port);
            var sdk = new LibCaldetroSdk(port, 9600);
            sdk.Start();
            // Start and Stop set the same register, 090B, to 1 and to 0; the default -1 tells
            // these apart from a register never written.
            Assert.Equal(1, up35a.Get("090B", -1));
            sdk.Stop();
            Assert.Equal(0, up35a.Get("090B", -1));
        }

        [Fact]
        public void SdkSwitchesPurge()
        {
            var up35a = Standins.Serial("up35a", out var port);
            var sdk = new LibCaldetroSdk(port, 9600);
            sdk.OpenPurge();
            Assert.Equal(1, up35a.Get("0E1B", -1));
            sdk.ClosePurge();
            Assert.Equal(0, up35a.Get("0E1B", -1));
        }

        [Fact]
        public void SdkReadsSmPvAndSp()
        {
            // Each preset is in tenths: 123 reads as 12.3, 251 as 25.1 and 300 as 30.0.
            Standins.Serial("up35a", out var port, ("0E1A", 123), ("07D2", 251), ("07D3", 300));
            var sdk = new LibCaldetroSdk(port, 9600);
            Assert.Equal(12.3, sdk.ReadSm());
            Assert.Equal(25.1, sdk.ReadPv());
            Assert.Equal(30.0, sdk.ReadSp());
        }

        [Fact]
        public void SdkSendsTheProgram()
        {
            var up35a = Standins.Serial("up35a", out var port);
            var sdk = new LibCaldetroSdk(port, 9600);
            Assert.True(sdk.Send(Temps, Times));
            AssertProgramUploaded(up35a);
        }

        [Fact]
        public void SdkFeedsThePumpWhileTheWorkFlagIsSet()
        {
            // Running (mode 1) in the second segment at 80.0: the map's heating band gives 9 V,
            // reached in steps, the first of 2.7 V, written rounded as 300.
            var up35a = Standins.Serial("up35a", out var port, ("07D7", 1), ("07DF", 2), ("07D3", 800), ("0E1A", -52));
            var sdk = new LibCaldetroSdk(port, 9600);
            Assert.True(sdk.Send(Temps, Times));
            sdk.ReadAll();
            Assert.False(up35a.Memory.ContainsKey("1257"));
            sdk.SetWorkFlag(true);
            var all = sdk.ReadAll();
            Assert.Equal(80.0, all[1]);
            // -52 goes out in the reply as 0xFFCC, so the driver reads the register as signed to
            // give -5.2; all[1] is the set point 800 from 07D3.
            Assert.Equal(-5.2, all[3]);
            Assert.Equal(300, up35a.Get("1257"));
            // One past the program's last segment feeds nothing, and the readings still come.
            up35a.Memory.TryRemove("1257", out _);
            up35a.Memory["07DF"] = 4;
            Assert.Equal(80.0, sdk.ReadAll()[1]);
            Assert.False(up35a.Memory.ContainsKey("1257"));
        }

        [Fact]
        public void WelviNoStartsAndStopsAndStopEndsFeeding()
        {
            var up35a = Standins.Serial("up35a", out var port, ("07D7", 1), ("07DF", 2), ("07D3", 800));
            var welvi = new WelviNo(port, 9600);
            welvi.Start();
            Assert.Equal(1, up35a.Get("090B", -1));
            Assert.True(welvi.Send(Temps, Times));
            welvi.Stop();
            Assert.Equal(0, up35a.Get("090B", -1));
            welvi.ReadAll();
            Assert.False(up35a.Memory.ContainsKey("1257"));
        }

        [Fact]
        public void WelviNoReadsSmAndPower()
        {
            Standins.Serial("up35a", out var port, ("0E1A", -1234), ("07D4", 500));
            var welvi = new WelviNo(port, 9600);
            Assert.Equal(-123.4, welvi.ReadSm());
            Assert.Equal(50.0, welvi.ReadPow());
        }

        [Fact]
        public void WelviNoSendsTheProgramAndFeedsUntilTheStopBit()
        {
            var up35a = Standins.Serial("up35a", out var port, ("07D7", 1), ("07DF", 2), ("07D3", 800));
            var welvi = new WelviNo(port, 9600);
            Assert.True(welvi.Send(Temps, Times));
            AssertProgramUploaded(up35a);
            // No work flag is set here, yet the read after Send feeds 300, as the sdk does only
            // once its flag is set.
            welvi.ReadAll();
            Assert.Equal(300, up35a.Get("1257"));
            // The reading that carries the stop bit still feeds its point; the next one does not.
            up35a.Memory["07D7"] = 0x11;
            welvi.ReadAll();
            // The reading with the stop bit writes the next step, 500, rather than repeating 300.
            Assert.Equal(500, up35a.Get("1257"));
            up35a.Memory.TryRemove("1257", out _);
            welvi.ReadAll();
            Assert.False(up35a.Memory.ContainsKey("1257"));
        }

        [Fact]
        public void SendPastALimitReachesNoDevice()
        {
            var up35a = Standins.Serial("up35a", out var port);
            var sdk = new LibCaldetroSdk(port, 9600);
            var welvi = new WelviNo(port, 9600);
            int before = up35a.Received.Count;
            // 501 and -201 are past the temperature limits, and a rise of 100 in one time unit is
            // past the rate limit.
            Assert.False(sdk.Send(new double[] { 25, 501 }, new double[] { 10, 100 }));
            Assert.False(sdk.Send(new double[] { 25, -201 }, new double[] { 10, 100 }));
            Assert.False(sdk.Send(new double[] { 25, 125 }, new double[] { 10, 1 }));
            // A later segment's rate is scaled by 60 as the first one's is: 1.25 a unit is 75.
            Assert.False(sdk.Send(new double[] { 25, 100 }, new double[] { 10, 60 }));
            Assert.False(welvi.Send(new double[] { 25, 100 }, new double[] { 10, 60 }));
            // WelviNo's limits differ: 701 is past its temperature limit, and a rise of 100 in 2
            // units is past its rate limit.
            Assert.False(welvi.Send(new double[] { 25, 701 }, new double[] { 10, 100 }));
            Assert.False(welvi.Send(new double[] { 25, 125 }, new double[] { 10, 2 }));
            // A fall is checked as well: 125 down to 25 in 3 units is refused.
            Assert.False(welvi.Send(new double[] { 125, 25 }, new double[] { 10, 3 }));
            Assert.Equal(before, up35a.Received.Count);
        }

        [Fact]
        public void ReadsGiveTheirSentinelsWhenTheControllerDoesNotAnswer()
        {
            const string noPort = "/dev/no-such-port";
            var sdk = new LibCaldetroSdk(noPort, 9600);
            // With no port, no reply ever comes; each read then gives its own sentinel, and
            // ReadAll gives six zeros rather than null.
            Assert.Equal(-9996, sdk.ReadSm());
            Assert.Equal(-9997, sdk.ReadPv());
            Assert.Equal(-9998, sdk.ReadSp());
            Assert.Equal(new double[6], sdk.ReadAll());
            var welvi = new WelviNo(noPort, 9600);
            Assert.Equal(-9996, welvi.ReadSm());
            Assert.Equal(-9999, welvi.ReadPow());
            Assert.Equal(new double[6], welvi.ReadAll());
        }
    }
}
