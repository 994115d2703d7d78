using System.Linq;
using Brironix.LibDev;
using Xunit;

namespace Brironix.Tests
{
    /// <summary>
    /// DevObj.Create builds the device a DevConfigParam describes; VirtualPid needs no link.
    /// </summary>
    public class CreateTests
    {
        private const string NoPort = "/dev/no-such-port";

        [Fact]
        public void CreateBuildsAndChecksTheDeviceOnItsLink()
        {
            Standins.Serial("up35a", out var port);
            var serial = Standins.Create(DevType.EPidUP35A, port);
            Assert.IsType<PidUp35A>(serial);
            Assert.True(serial.MStatus);
        }

        [Fact]
        public void ByteAndCharControllersTalkOverTcp()
        {
            // The checks below take these numbers as time and temperature in turn: 30 reached in
            // 10, then 40.5 in 20.
            var program = Standins.Program(10, 30, 20, 40.5);
            var up35a = Standins.Tcp("up35a", out var upPort, ("07D2", 251));
            var up = (PidObj)Standins.Create(DevType.EPidUP35A, upPort);
            var pv = new double[1];
            Assert.True(up.MStatus && up.ReadPv(ref pv));
            Assert.Equal(25.1, pv[0]);
            Assert.True(up.Send(program));
            // Temperatures land as tenths from 200B on (30 as 300, 40.5 as 405) and times unscaled
            // from 219B on; the default -1 would show a register never written.
            Assert.Equal(new double[] { 300, 405, 10, 20 }, new[] { "200B", "200C", "219B", "219C" }.Select(name => up35a.Get(name, -1)));

            var tc600 = Standins.Tcp("tc600", out var tcPort, ("SV", 25), ("PV", 37), ("SYST:Version", 1));
            var tc = (PidObj)Standins.Create(DevType.EPidTc600, tcPort);
            var temps = new double[2];
            Assert.True(tc.MStatus && tc.ReadSp(ref temps));
            Assert.Equal(new[] { 37.0, 25.0 }, temps);
            Assert.True(tc.Send(program));
            Assert.Equal(new[] { 30, 10, 40.5, 20 }, new[] { "LOOP:TEMP 1", "LOOP:TIME 1", "LOOP:TEMP 2", "LOOP:TIME 2" }.Select(name => tc600.Get(name, -1)));
        }

        [Fact]
        public void DeviceTypePicksTheClassAndUnknownsGiveNull()
        {
            var classes = new (DevType, string)[]
            {
                (DevType.EPidFp93, "PidFp93"), (DevType.EPidFp23, "PidFp23"), (DevType.EPidTc600, "PidTc600"),
                (DevType.EPidE5Art, "PidE5Art"), (DevType.EPidE5An, "PidE5An"), (DevType.EVirtualPid, "VirtualPid"),
                (DevType.EPidUP35A, "PidUp35A"), (DevType.EPidUP55A, "PidUp55A"), (DevType.ECht3542, "Cht3542"),
                (DevType.EMR354X, "Mr3544"), (DevType.EVirtualVoltage, "VirtualVoltage"), (DevType.EB2910, "KeySightB2910"),
                (DevType.EK2400S, "Keithley2400s"), (DevType.EK2000S, "Keithley2000s"), (DevType.EEVirtualCurrent, "VirtualCurrent"),
                (DevType.EHardwareMasterV1, "MasterV1"), (DevType.EVirtualMasterV1, "VirtualMaster"),
            };
            foreach (var (type, name) in classes)
            {
                // The port does not exist, so only the type decides the class here.
                Assert.Equal(name, Standins.Create(type, NoPort).GetType().Name);
            }
            Assert.Null(Standins.Create(DevType.EPidHeatTable, NoPort));
            Assert.Null(Standins.Create(DevType.ESpec500, NoPort));
            Assert.Null(Standins.Create(DevType.ECurrentStm32V1, NoPort));
            // Called directly with the same missing port, DevObj.Create gives null for a type that
            // Standins.Create built in the loop above.
            Assert.Null(DevObj.Create(new DevConfigParam { DeviceType = DevType.EPidUP35A, comPort = NoPort }));
        }

        [Fact]
        public void VirtualPidRampsTheSetPointOfASentProgram()
        {
            var pid = Standins.Pid(DevType.EVirtualPid, "virtual-pid");
            Assert.True(pid.MStatus);
            Assert.True(pid.Send(Standins.Program(0, 20, 60, 80)));
            var data = new double[6];
            pid.ReadSp(ref data);
            // The first read after Send has already moved the set point one unit, from 20 to 21.
            Assert.Equal(21, data[1]);
            for (int i = 1; i < 60; i++)
            {
                pid.ReadSp(ref data);
            }
            Assert.Equal(80, data[1], 6);
            Assert.Equal(1, data[5]);
        }
    }
}
