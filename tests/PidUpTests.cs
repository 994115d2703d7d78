/*
 * Tests the UP55A and UP35A drivers against fake Modbus-style controllers, whose registers are
 * named by four hex digits. It covers reads, purge and pump control, program upload and run, and
 * remaining time. A last test swaps the UP and TC600 fakes to check that each driver refuses the
 * other's answers.
 */
using System.Collections.Generic;
using Brironix.LibDev;
using Xunit;

namespace Brironix.Tests
{
    public class PidUpTests
    {
        private static double[] Registers(DeviceStandin.Standin standin, params string[] names)
        {
            // A register the driver never wrote shows as -1, so a missing write differs from a
            // written 0.
            return System.Array.ConvertAll(names, name => standin.Get(name, -1));
        }

        [Fact]
        public void Up55AReadsPurgesUploadsAndRuns()
        {
            // Readings come from tenths: 07D2 = 251 gives PV 25.1, 07D3 = 300 gives SP 30, and
            // 0E1A = 123 gives SM 12.3.
            var up55a = Standins.Serial("up55a", out var port, ("07D2", 251), ("07D3", 300), ("0E1A", 123), ("07DF", 2));
            var pid = Standins.Pid(DevType.EPidUP55A, port);
            Assert.True(pid.MStatus);
            var pv = new double[1];
            var sm = new double[1];
            var sp = new double[6];
            Assert.True(pid.ReadPv(ref pv) && pid.ReadSm(ref sm) && pid.ReadSp(ref sp));
            Assert.Equal(new[] { 25.1, 12.3 }, new[] { pv[0], sm[0] });
            // The 07DF preset of 2 appears as 1 in the last status value, one below the device's
            // number.
            Assert.Equal(new[] { 25.1, 30, 0, 0, -1, 1.0 }, sp);

            Assert.True(pid.OpenPurge());
            // Purge drives 0E1B, the same register the UP35A's liquid pump uses below.
            Assert.Equal(1, up55a.Get("0E1B"));
            Assert.True(pid.ClosePurge());
            Assert.Equal(0, up55a.Get("0E1B", -1));

            Assert.True(pid.Send(Standins.Program(10, 30, 20, 40.5, 30, 55)));
            // Program temperatures go in tenths from 200B and times as they are from 219B, and
            // 090B = 1 starts the run.
            Assert.Equal(new double[] { 300, 405, 550, 10, 20, 30, 1 }, Registers(up55a, "200B", "200C", "200D", "219B", "219C", "219D", "090B"));
            pid.Stop();
            Assert.Equal(0, up55a.Get("090B", -1));
            Assert.Equal(100, pid.GetMaxSegment());
        }

        [Fact]
        public void Up35AReadsUploadsRunsAndDrivesThePump()
        {
            var up35a = Standins.Serial("up35a", out var port, ("07D2", 251), ("07D3", 300), ("0E1A", 123), ("07D4", 500), ("07D7", 9));
            var pid = (PidUp35A)Standins.Pid(DevType.EPidUP35A, port);
            Assert.True(pid.MStatus);
            var pv = new double[1];
            var sm = new double[1];
            var power = new double[1];
            var mode = new double[1];
            var sp = new double[6];
            Assert.True(pid.ReadPv(ref pv) && pid.ReadSm(ref sm) && pid.ReadPow(ref power) && pid.ReadMode(ref mode) && pid.ReadSp(ref sp));
            // Power is read in tenths, 500 giving 50, and mode 9 comes back both from ReadMode and
            // as the fifth status value.
            Assert.Equal(new[] { 25.1, 12.3, 50, 9 }, new[] { pv[0], sm[0], power[0], mode[0] });
            Assert.Equal(new[] { 25.1, 30, 9 }, new[] { sp[0], sp[1], sp[4] });

            Assert.True(pid.Send(Standins.Program(10, 30, 20, 40.5, 30, 55)));
            Assert.Equal(new double[] { 300, 405, 550, 10, 20, 30, 1 }, Registers(up35a, "200B", "200C", "200D", "219B", "219C", "219D", "090B"));
            pid.Stop();
            Assert.Equal(0, up35a.Get("090B", -1));
            // The two-array Send writes the first two temperatures and times and starts the run
            // again.
            Assert.True(pid.Send(new double[] { 60, 70 }, new double[] { 5, 6 }));
            Assert.Equal(new double[] { 600, 700, 5, 6, 1 }, Registers(up35a, "200B", "200C", "219B", "219C", "090B"));

            Assert.True(pid.SetWinTempLnpVolt(12.6, true) && pid.SetWinTempLnpVolt(5, false));
            double volt = 0;
            Assert.True(pid.GetWinTempLnpVolt(ref volt));
            // The heating voltage goes to 1257 and the cooling voltage to 1258. GetWinTempLnpVolt
            // returns 1258's raw 500.
            Assert.Equal(new double[] { 1300, 500, 500 }, new[] { up35a.Get("1257"), up35a.Get("1258"), volt });
            Assert.True(pid.ClearWinTempLnpSendVol());
            Assert.Equal(0, up35a.Get("1258", -1));
            Assert.True(pid.ChangeWinTempLnpControlModel(eControlType.eOpenLiquidPump));
            Assert.Equal(1, up35a.Get("0E1B"));
            Assert.True(pid.ChangeWinTempLnpControlModel(eControlType.eCloseLiquidPump));
            Assert.Equal(0, up35a.Get("0E1B", -1));

            var map = new ConfigMapVoltage();
            map.Open(-0.4, 1, 1);
            Assert.True(pid.LnpSend(new List<SigmentRadio> { new SigmentRadio(0, 0), new SigmentRadio(1, 0.5) }, map));
            double temperature = 0;
            // Band 0..1000 with a rising rate heats at 9 V; the first step is 0.3 of the way, 2.7 V, sent whole as 300.
            Assert.True(pid.SendWinTempLnpOnePoint(25, 1, ref temperature));
            // The temperature handed back is 12.3, the same as the 0E1A preset.
            Assert.Equal(new double[] { 12.3, 300 }, new[] { temperature, up35a.Get("1257") });
        }

        [Fact]
        public void Up35ASegmentAndRemainingTimeComeFromTheProgram()
        {
            // The driver's worked example: segment 1 of times {10, 20, 30, 40} with 5 left on the
            // device leaves 5 + 30 + 40 = 75 of a total 100, so 25 have passed.
            Standins.Serial("up35a", out var port, ("07D2", 251), ("07D3", 300), ("07DF", 2), ("07E0", 5));
            var pid = Standins.Pid(DevType.EPidUP35A, port);
            // Calling AddSendData alone loads the program times the remaining-time sum needs, and
            // 07E0 supplies the 5 left.
            pid.AddSendData(Standins.Program(10, 30, 20, 40, 30, 50, 40, 60));
            pid.PidSpendTotalTime = 100;
            var sp = new double[6];
            Assert.True(pid.ReadSp(ref sp));
            Assert.Equal(new double[] { 1, 25, 75 }, new[] { sp[5], sp[2], sp[3] });
        }

        [Fact]
        public void ForeignAnswersGiveFalse()
        {
            // A controller of the other kind answers nothing the driver reads as its header or echo.
            Standins.Serial("tc600", out var textPort);
            // The text port is a TC600 fake and the Modbus port a UP35A fake, and each driver
            // below is aimed at the one it does not speak.
            Standins.Serial("up35a", out var modbusPort, ("07D2", 251));
            var pv = new double[1];
            foreach (var type in new[] { DevType.EPidUP35A, DevType.EPidUP55A })
            {
                var pid = Standins.Pid(type, textPort);
                // Status, a read and a write must all come back false on the wrong device.
                Assert.False(pid.MStatus || pid.ReadPv(ref pv) || pid.SetWinTempLnpVolt(7, false));
            }
            var tc600 = Standins.Pid(DevType.EPidTc600, modbusPort);
            var temps = new double[2];
            var tables = new PidParam[8];
            Assert.False(tc600.MStatus || tc600.ReadSp(ref temps) || tc600.ReadllPid(ref tables));
        }
    }
}
