/*
 * Tests the voltage meters, current sources and virtual master: each test starts a fake device on
 * a serial or TCP port with preset memory, builds the driver on that port, then checks the values
 * it reads and what the fake device stored or received. Meter readings are preset as Value0,
 * Value1 and so on, in reply order. Failure cases expect false, and a meter's output slot zeroed.
 */
using System;
using System.Threading;
using Brironix.LibDev;
using DeviceStandin;
using Xunit;

namespace Brironix.Tests
{
    public class MeterTests
    {
        /// <summary>
        /// A meter over TCP, with its readings preset.
        /// </summary>
        private static VoltageObj Meter(DevType type, string device, out Standin standin, params double[] values)
        {
            // Each value becomes a preset named "Value" plus its index, so values {1, 2, 12.5, 4}
            // give Value0 = 1 up to Value3 = 4.
            var presets = new (string, double)[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                presets[i] = ("Value" + i, values[i]);
            }
            standin = Standins.Tcp(device, out var port, presets);
            // The cast fails for any type whose driver is not a VoltageObj, so only meter types
            // belong here.
            var meter = (VoltageObj)Standins.Create(type, port);
            // Every caller starts from a meter that reports itself connected.
            Assert.True(meter.MStatus);
            return meter;
        }

        [Fact]
        public void VoltageOpaReadsTextFrameAndStream()
        {
            // Raw1 and Raw2 feed the frame read below, and Data feeds the plain text read.
            var board = Standins.Serial("voltageopa", out var port, ("Data", 1.25), ("Raw1", 2048), ("Raw2", 1024));
            var opa = new VoltageOpa(port, 9600, 8, new VoltageConfig());
            Assert.True(opa.MStatus);
            // Building the driver has already sent a Clear line to the board.
            Assert.Contains("Clear\r\n", board.Received);
            var dt = new double[2];
            Assert.True(opa.Read(ref dt));
            Assert.Equal(1.25, dt[0]);
            // With Frame set, ReadNew returns one value per raw count in proportion: 1024 counts
            // give 5.625, and Raw1's 2048 gives twice that, 11.25.
            board.Memory["Frame"] = 1;
            Assert.True(opa.ReadNew(ref dt));
            Assert.Equal(new[] { 11.25, 5.625 }, dt);
            board.Memory["Raw1"] = 1024;
            // Raw1 is lowered before streaming starts, so the 5.625 from ReadOld shows the
            // streamed value and not the earlier 11.25. The 200 ms pause lets streamed data arrive
            // first.
            board.Memory["Stream"] = 1;
            Thread.Sleep(200);
            Assert.True(opa.ReadOld(ref dt));
            Assert.Equal(5.625, dt[0]);
        }

        [Fact]
        public void Cht3542SetsUpAndReads()
        {
            var cht = Standins.Serial("cht3542", out var port, ("Value0", 0.0125));
            var meter = (VoltageObj)Standins.Create(DevType.ECht3542, port);
            Assert.True(meter.MStatus);
            meter.Init();
            // Init leaves auto range on and the sample rate at 2 in the device's memory.
            Assert.Equal(1, cht.Get("RESsistance:RANGe:AUTO"));
            Assert.Equal(2, cht.Get("SAMPle:RATE"));
            var dt = new double[1];
            Assert.True(meter.Read(ref dt));
            Assert.Equal(0.0125, dt[0]);
        }

        /// <summary>
        /// The reading sits at a different place in each reply: the only value for the MR3544 and
        /// Keithley 2000, the third of four for the 2400, and the second of four for the B2910,
        /// after a 9.91e37 first field. lastSetting names a setting that must hold 1 after Init,
        /// and null skips that check.
        /// </summary>
        [Theory]
        [InlineData(DevType.EMR354X, "mr3544", null, 12.5)]
        [InlineData(DevType.EK2000S, "keithley2000s", ":SENSe:FRESistance:NPLCycles", 12.5)]
        [InlineData(DevType.EK2400S, "keithley2400s", ":OUTPut", 1.0, 2.0, 12.5, 4.0)]
        [InlineData(DevType.EB2910, "keysightb2910", ":OUTPut:STATe", 9.91e37, 12.5, 3.0, 4.0)]
        public void TcpMetersSetUpAndRead(DevType type, string device, string lastSetting, params double[] values)
        {
            var meter = Meter(type, device, out var standin, values);
            meter.Init();
            if (lastSetting != null)
            {
                Assert.Equal(1, standin.Get(lastSetting));
            }
            var dt = new double[1];
            Assert.True(meter.Read(ref dt));
            Assert.Equal(12.5, dt[0]);
        }

        [Fact]
        public void VirtualVoltageReadsAndKeepsItsConfig()
        {
            Standins.Serial("cht3542", out var port);
            // The port is opened but the virtual meter sends no traffic over it, and its reading
            // stays between 0 and 1e-8.
            var meter = (VoltageObj)Standins.Create(DevType.EVirtualVoltage, port);
            Assert.True(meter.MStatus);
            var dt = new double[1];
            Assert.True(meter.Read(ref dt));
            Assert.InRange(dt[0], 0, 1e-8);
            // A fresh virtual meter reports an mExprose of 20 before any config is written.
            Assert.Equal(20f, meter.ReadCfg().mExprose);
            meter.WriteCfg(new VoltageConfig { mFactor = 3, mNAverage = 5 });
            Assert.Equal(new VoltageConfig { mFactor = 3, mNAverage = 5 }, meter.ReadCfg());
        }

        [Fact]
        public void CurrentSourcesSendNothing()
        {
            Func<string, CurrentObj>[] builds =
            {
                port => new ZenlaNex(port, 9600, 8, new CurrentConfig()),
                port => new CurrentObj(port, 9600, 8, new CurrentConfig()),
                port => (CurrentObj)Standins.Create(DevType.EEVirtualCurrent, port)
            };
            foreach (var build in builds)
            {
                var standin = Standins.Serial("cht3542", out var port);
                var source = build(port);
                // Only the third builder, the virtual source, reports a connected status. Every
                // source is still checked for sending nothing.
                Assert.Equal(build == builds[2], source.MStatus);
                foreach (DevCmd cmd in Enum.GetValues(typeof(DevCmd)))
                {
                    // Every DevCmd value is sent with argument 1, and the 50 ms wait gives any
                    // bytes time to reach the fake device.
                    source.WriteCmd(cmd, 1);
                }
                Thread.Sleep(50);
                Assert.Empty(standin.Received);
            }
        }

        [Fact]
        public void VirtualMasterAnswersWithoutTheLink()
        {
            var standin = Standins.Serial("cht3542", out var port);
            var master = (MasterObj)Standins.Create(DevType.EVirtualMasterV1, port);
            Assert.True(master.MStatus);
            master.WriteCmd(DevCmd.eStart, 0);
            master.WriteCmd(DevCmd.eStop, 0);
            Assert.True(master.ChangeControlModel(ControlType.ECooling));
            var buf = new double[] { 5, 5 };
            Assert.True(master.Read(ref buf));
            // Read zeroes the first slot and leaves the second at its 5.
            Assert.Equal(new double[] { 0, 5 }, buf);
            Assert.Equal("BriroNix", master.ReadVersion());
            Assert.True(master.Write(1.5) && master.Write(1.5, true));
            double temperature = 0;
            Assert.True(master.Send(MasterControlModel.EProgram, 100, 1, 10, ref temperature));
            // Send hands back 9999 as the temperature, and nothing reaches the link.
            Assert.Equal(9999, temperature);
            Thread.Sleep(50);
            Assert.Empty(standin.Received);
        }

        [Fact]
        public void OverRangeReadingsGiveFalseAndZero()
        {
            // 2e24 is too large for the CHT3542 and MR3544; the other meters use 1e38. The 2400
            // has it in its third field and the B2910 in every field.
            Standins.Serial("cht3542", out var port, ("Value0", 2e24));
            var meters = new[]
            {
                (VoltageObj)Standins.Create(DevType.ECht3542, port),
                Meter(DevType.EMR354X, "mr3544", out _, 2e24),
                Meter(DevType.EK2000S, "keithley2000s", out _, 1e38),
                Meter(DevType.EK2400S, "keithley2400s", out _, 1, 2, 1e38, 4),
                Meter(DevType.EB2910, "keysightb2910", out _, 1e38, 1e38, 1e38, 1e38)
            };
            foreach (var meter in meters)
            {
                // The slot starts at 7, so the zero proves the failed read wrote it.
                var dt = new double[] { 7 };
                Assert.False(meter.Read(ref dt));
                Assert.Equal(0, dt[0]);
            }
        }

        [Fact]
        public void FewerThanFourNumbersGiveFalse()
        {
            var dt = new double[1];
            // The 2400 and B2910 replies need four numbers, so three fail even with nothing over
            // range.
            Assert.False(Meter(DevType.EK2400S, "keithley2400s", out _, 1, 2, 3).Read(ref dt));
            Assert.False(Meter(DevType.EB2910, "keysightb2910", out _, 1, 2, 3).Read(ref dt));
        }

        [Fact]
        public void VoltageOpaAveragesOnlyTheAnsweredReadsAndCleansEchoes()
        {
            var board = Standins.Serial("voltageopa", out var port, ("Data", 1.2));
            var opa = new VoltageOpa(port, 9600, 8, new VoltageConfig());
            // One muted answer still gives the answered value, 1.2. Three muted answers fail the
            // read.
            board.Memory["Mute"] = 1;
            var dt = new double[1];
            Assert.True(opa.Read(ref dt));
            Assert.Equal(1.2, dt[0]);
            board.Memory["Mute"] = 3;
            Assert.False(opa.Read(ref dt));
            // GetNumber drops the echoed query line and trailing NULs and parses the line after
            // the echo. A malformed number such as 1.2.3 gives 0.
            Assert.Equal(12.345, opa.GetNumber("Data?\r\n12.345\r\n\0\0"));
            Assert.Equal(0, opa.GetNumber("Data?\r\n1.2.3\r\n"));
        }
    }
}
