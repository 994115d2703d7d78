/*
 * Tests the E5AN and E5ART drivers against fake E5 controllers on serial ports. Two helpers hold
 * the checks both models share, and each fact passes in the register names where the models
 * differ. The upload tests clear memory between steps, so each check sees only the last call's
 * writes. The error test presets an end code that every call must refuse.
 */
using System.Linq;
using Brironix.LibDev;
using DeviceStandin;
using Xunit;

namespace Brironix.Tests
{
    /// <summary>
    /// PidE5An and PidE5Art against the stand-in. Memory names are area and address, e.g. C00000;
    /// "op" and a code hold the last operation. Times are sent as decimal digits (minutes, then
    /// seconds) but stored as the hex text they travel as.
    /// </summary>
    public class PidE5Tests
    {
        /// <summary>
        /// Uploads three segments and checks where they land, then that the upload ran the
        /// program, and that Stop and Reset reach the device.
        /// </summary>
        private static void AssertUploadsStopsAndResets(Standin e5, PidObj pid, double[] segments, params string[] names)
        {
            // The program pairs are (time, temperature). Temperatures are stored in tenths, so
            // 25.5 becomes 255. A time of 75 s is 1 min 15 s, sent as the digits 115.
            Assert.True(pid.Send(Standins.Program(60, 25.5, 600, 100, 75, 50)));
            // A default of -1 makes a register the upload never wrote fail the comparison.
            Assert.Equal(segments, names.Select(name => e5.Get(name, -1)));
            Assert.Equal(0, e5.Get("op05", -1));
            // op01 holds 0 after the upload and 1 after Stop, so the two share one code and differ
            // in the value sent.
            Assert.Equal(0, e5.Get("op01", -1));
            pid.Stop();
            Assert.Equal(1, e5.Get("op01", -1));
            Assert.True(pid.Reset(10));
            Assert.Equal(0, e5.Get("op06", -1));
        }

        private static void AssertReadsAndWrites(Standin e5, PidObj pid, string pidArea, string alarm)
        {
            Assert.True(pid.MStatus);
            var data = new double[6];
            Assert.True(pid.ReadSp(ref data));
            // Temperatures come from tenths: 251 gives 25.1. The time preset 0x1234 is read as the
            // text 1234, or 12 min 34 s, which gives 754 s. The segment preset 2 comes back as the
            // last value.
            Assert.Equal(new double[] { 25.1, 30.0, 754, 0, -1, 2 }, data);
            Assert.Equal(1.5, pid.ReadP(0));
            Assert.Equal(2.5, pid.ReadI(0));
            Assert.Equal(0.8, pid.ReadD(0));
            Assert.True(pid.WriteP(0, 2.5) && pid.WriteI(0, 3.2) && pid.WriteD(0, 1.1) && pid.SetOverTempAlarm(350));
            // Writes use the same scales: P 2.5 becomes 250, I 3.2 becomes 32, D 1.1 becomes 11,
            // and the 350 alarm becomes 3500.
            Assert.Equal(250, e5.Get(pidArea + "0000"));
            Assert.Equal(32, e5.Get(pidArea + "0001"));
            Assert.Equal(11, e5.Get(pidArea + "0002"));
            Assert.Equal(3500, e5.Get(alarm));
        }

        [Fact]
        public void E5AnReadsAndWrites()
        {
            var e5 = Standins.Serial("e5an", out var port, ("C00000", 251), ("C00002", 300), ("C00017", 0x1234), ("C00015", 2),
                ("C50000", 150), ("C50001", 25), ("C50002", 8));
            AssertReadsAndWrites(e5, Standins.Pid(DevType.EPidE5An, port), "C5", "C40008");
        }

        [Fact]
        public void E5ArtReadsAndWrites()
        {
            var e5 = Standins.Serial("e5art", out var port, ("C00000", 251), ("C00002", 300), ("C6000B", 0x1234), ("C60009", 2),
                ("CA0000", 150), ("CA0001", 25), ("CA0002", 8));
            AssertReadsAndWrites(e5, Standins.Pid(DevType.EPidE5Art, port), "CA", "C90002");
        }

        [Fact]
        public void E5AnUploadsRunsAndSetsTheProgram()
        {
            var e5 = Standins.Serial("e5an", out var port);
            var pid = Standins.Pid(DevType.EPidE5An, port);
            // The run count lands in DA000B. The E5ART test leaves it unset.
            pid.RunningTimes = 2;
            // The E5AN keeps the time digits as hex, so 1 min 15 s is stored as 0x115. The E5ART
            // test expects the plain decimal 115 in the same place.
            AssertUploadsStopsAndResets(e5, pid, new double[] { 255, 0x100, 1000, 0x1000, 500, 0x115 },
                "DA0014", "DA0016", "DA0018", "DA001A", "DA001C", "DA001E");
            Assert.Equal(2, e5.Get("DA000B"));
            int received = e5.Received.Count;
            Assert.True(pid.SetTimeUnit(TimeUintType.EMmss));
            // On the E5AN, SetTimeUnit succeeds without sending a frame.
            Assert.Equal(received, e5.Received.Count);
            e5.Memory.Clear();
            Assert.True(pid.SetSegmentAndProgram(3, NumberOfSegmentType.ESixteen) && pid.SetUseSegment(10, NumberOfSegmentType.ESixteen));
            // The segment count goes to C60008 and the segments in use to DA0000. The
            // sixteen-segment choice leaves 2 in C40001 on the E5AN and in CD0015 on the E5ART.
            Assert.Equal(new double[] { 0, 2, 0, 3, 10 },
                new[] { "op07", "C40001", "op06", "C60008", "DA0000" }.Select(name => e5.Get(name, -1)));
        }

        [Fact]
        public void E5ArtUploadsRunsAndSetsTheProgram()
        {
            var e5 = Standins.Serial("e5art", out var port);
            var pid = Standins.Pid(DevType.EPidE5Art, port);
            AssertUploadsStopsAndResets(e5, pid, new double[] { 255, 100, 1000, 1000, 500, 115 },
                "DA0400", "DA0402", "DA0800", "DA0802", "DA0C00", "DA0C02");
            e5.Memory.Clear();
            Assert.True(pid.SetTimeUnit(TimeUintType.EMmss));
            Assert.Equal(new double[] { 0, 1, 0 }, new[] { "op07", "CD0016", "op06" }.Select(name => e5.Get(name, -1)));
            e5.Memory.Clear();
            Assert.True(pid.SetSegmentAndProgram(3, NumberOfSegmentType.ESixteen) && pid.SetUseSegment(10, NumberOfSegmentType.ESixteen));
            Assert.Equal(new double[] { 0, 2, 0, 3, 10 },
                new[] { "op07", "CD0015", "op06", "C60008", "DA0000" }.Select(name => e5.Get(name, -1)));
        }

        [Fact]
        public void ErrorCodesGiveFalseAndNothingIsStored()
        {
            foreach (var (device, type) in new[] { ("e5an", DevType.EPidE5An), ("e5art", DevType.EPidE5Art) })
            {
                // The end code 0x14 makes every reply an error. The memory count staying at its
                // two presets proves no write was stored.
                var e5 = Standins.Serial(device, out var port, ("end", 0x14), ("C00000", 251));
                var pid = Standins.Pid(type, port);
                var data = new double[1];
                Assert.False(pid.MStatus);
                Assert.False(pid.ReadPv(ref data));
                Assert.False(pid.WriteP(0, 2.5));
                Assert.False(pid.Reset(10));
                Assert.Equal(2, e5.Memory.Count);
            }
        }
    }
}
