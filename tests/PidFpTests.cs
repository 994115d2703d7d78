using System.Linq;
using Brironix.LibDev;
using Xunit;

namespace Brironix.Tests
{
    public class PidFpTests
    {
        [Fact]
        public void Fp23ChecksReadsUploadsStartsAndStops()
        {
            var fp23 = Standins.Serial("fp23", out var port, ("0041", 0x0230), ("0100", 0x03E8));
            var pid = Standins.Pid(DevType.EPidFp23, port);
            Assert.True(pid.MStatus);
            var pv = new double[1];
            Assert.True(pid.ReadPv(ref pv));
            Assert.Equal(100.0, pv[0]);
            // The initial value is the program value left standing after the later fixed frames.
            Assert.True(pid.Send(Standins.Program(0, 25, 1.5, 100, 0.5, 104)));
            Assert.Equal(250, fp23.Get("0906"));
            Assert.Equal(1, fp23.Get("0819"));
            pid.Start();
            Assert.Equal(1, fp23.Get("0190"));
            pid.Stop();
            Assert.Equal(0, fp23.Get("0190"));
        }

        [Fact]
        public void Fp93ReadsStatusPvPidUploadsStartsAndStops()
        {
            var fp93 = Standins.Serial("fp93", out var port, ("0041", 0x0930), ("0100", 1495), ("0101", 1500),
                ("0124", 3), ("0125", 45), ("0401", 300), ("0402", 60));
            var pid = Standins.Pid(DevType.EPidFp93, port);
            Assert.True(pid.MStatus);
            Assert.True(pid.Send(Standins.Program(30, 25, 60, 150, 50, 150.5)));
            Assert.Equal(new double[] { 1, 250, 0, 3, 1, 250, 0x0030, 1500, 0x0100, 1505, 0x0050 },
                new[] { "0190", "0884", "0883", "0882", "0819", "08A0", "08A1", "08A4", "08A5", "08A8", "08A9" }
                    .Select(name => fp93.Get(name, -1)));
            pid.Stop();
            Assert.Equal(0, fp93.Get("0190"));
            pid.Start();
            Assert.Equal(1, fp93.Get("0190"));
            pid.PidSpendTotalTime = 140;
            var status = new double[6];
            Assert.True(pid.ReadSp(ref status));
            // Segment 2 of 3, 45 minutes into it after 30 + 60, 5 left; it holds near its end.
            Assert.Equal(new double[] { 149.5, 150, 135, 5, 1, 2 }, status);
            // Segment 1 rises from 25 to 150: running and not yet stable.
            fp93.Memory["0124"] = 2;
            Assert.True(pid.ReadSp(ref status));
            Assert.Equal(0, status[4]);
            // A refused PV read fails the status read, though the reads after it are answered.
            fp93.Memory["code 0100"] = 1;
            Assert.False(pid.ReadSp(ref status));
            fp93.Memory.TryRemove("code 0100", out _);
            Assert.True(pid.WriteP(0, 12.5));
            Assert.Equal(125, fp93.Get("0400"));
            Assert.Equal(new[] { 12.5, 30, 6 }, new[] { pid.ReadP(0), pid.ReadI(0), pid.ReadD(0) });
        }

        [Fact]
        public void Fp23UploadLandsWholeAndAnErrorCodeIsRefused()
        {
            var fp23 = Standins.Serial("fp23", out var port, ("0041", 0x0230), ("0100", 0x03E8));
            var pid = Standins.Pid(DevType.EPidFp23, port);
            // Every write of the upload, fixed frames included, is stored: each register holds its last write.
            pid.Send(Standins.Program(0, 25, 1.5, 100, 0.5, 104));
            var writes = fp23.Received.Where(frame => frame[4] == 'W').ToList();
            Assert.Equal(19, writes.Count);
            foreach (var last in writes.GroupBy(frame => frame.Substring(5, 4)).Select(group => group.Last()))
            {
                Assert.Equal(System.Convert.ToInt32(last.Substring(11, 4), 16), fp23.Get(last.Substring(5, 4), -1));
            }
            fp23.Memory["code"] = 1;
            var pv = new double[1];
            Assert.False(pid.ReadPv(ref pv));
            pid.Start();
            Assert.False(pid.MStatus);
            Assert.Equal(0, fp23.Get("0190"));
        }

        [Fact]
        public void Fp93RemainingTimeNeedsTheLoadedProgram()
        {
            Standins.Serial("fp93", out var port, ("0041", 0x0930), ("0124", 0xFFFF), ("0125", 130));
            var pid = Standins.Pid(DevType.EPidFp93, port);
            pid.PidSpendTotalTime = 140;
            var status = new double[6];
            // Without a program the device's elapsed time is dropped; an idle device is in segment 0.
            pid.ReadSp(ref status);
            Assert.Equal(new double[] { 0, 0 }, new[] { status[2], status[3] });
            pid.AddSendData(Standins.Program(30, 25, 60, 150, 50, 150));
            pid.ReadSp(ref status);
            // The device's 130 is 1 h 30.
            Assert.Equal(new double[] { 90, 50, 0 }, new[] { status[2], status[3], status[5] });
        }
    }
}
