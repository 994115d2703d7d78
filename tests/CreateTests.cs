using System.Net;
using System.Net.Sockets;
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

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var network = DevObj.Create(new DevConfigParam
            {
                DeviceType = DevType.EPidUP35A,
                ProtocolType = DevProtocolType.ENetWorkType,
                IpAddr = "127.0.0.1",
                Port = ((IPEndPoint)listener.LocalEndpoint).Port
            });
            Assert.IsType<PidUp35A>(network);
            Assert.NotNull(listener.AcceptTcpClient());
            listener.Stop();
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
                Assert.Equal(name, Standins.Create(type, NoPort).GetType().Name);
            }
            Assert.Null(Standins.Create(DevType.EPidHeatTable, NoPort));
            Assert.Null(Standins.Create(DevType.ESpec500, NoPort));
            Assert.Null(Standins.Create(DevType.ECurrentStm32V1, NoPort));
            Assert.Null(DevObj.Create(new DevConfigParam { DeviceType = DevType.EPidUP35A, comPort = NoPort }));
        }

        [Fact]
        public void VirtualPidRampsTheSetPointOfASentProgram()
        {
            var pid = (PidObj)Standins.Create(DevType.EVirtualPid, "virtual-pid");
            Assert.True(pid.MStatus);
            var program = new PidPoint();
            program.Add(0, 20);
            program.Add(60, 80);
            Assert.True(pid.Send(program));
            var data = new double[6];
            pid.ReadSp(ref data);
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
