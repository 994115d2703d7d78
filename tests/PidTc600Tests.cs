/*
 * Tests the TC600 driver, which speaks text commands such as LOOP:TEMP 1. The fake device keys its
 * memory by command name. The first test covers reads, uploads, the PID tables and auto-tuning.
 * The second checks that a table read is not mixed up by another thread switching tables. The
 * third uses a bare TCP listener that cuts every reply short.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brironix.LibDev;
using Xunit;

namespace Brironix.Tests
{
    public class PidTc600Tests
    {
        [Fact]
        public void Tc600ReadsUploadsRunsAndTunes()
        {
            var tc600 = Standins.Serial("tc600", out var port, ("SV", 25), ("PV", 37), ("SYST:Version", 1));
            var pid = Standins.Pid(DevType.EPidTc600, port);
            Assert.True(pid.MStatus);
            var temps = new double[2];
            Assert.True(pid.ReadSp(ref temps));
            // ReadSp puts the process value first and the set value second, which is the reverse
            // of the preset order.
            Assert.Equal(new[] { 37.0, 25.0 }, temps);

            Assert.True(pid.Send(Standins.Program(10, 30, 20.7, 40.456, 30, -5)));
            // Segments are numbered from 1, and temperatures are rounded to two decimals, so
            // 40.456 is stored as 40.46. A negative temperature such as -5 is sent as it is.
            Assert.Equal(new[] { 30, 10, 40.46, 20, -5, 30 }, new[] { tc600.Get("LOOP:TEMP 1"), tc600.Get("LOOP:TIME 1"),
                tc600.Get("LOOP:TEMP 2"), tc600.Get("LOOP:TIME 2"), tc600.Get("LOOP:TEMP 3"), tc600.Get("LOOP:TIME 3") });
            Assert.Equal(1, tc600.Get("CONT:START"));
            pid.Stop();
            // Stop writes a 0 rather than removing the entry, because the -1 default would show a
            // missing one.
            Assert.Equal(0, tc600.Get("CONT:START", -1));
            Assert.True(pid.SetTimeUnit(TimeUintType.EMmss));

            var tables = new PidParam[8];
            for (int i = 0; i < 8; i++)
            {
                // Array index i holds table i + 1 on the device, so index 7 becomes table 8 with P
                // 8.5, I 27, D 7.25 and temperature 40.
                tables[i] = new PidParam { valueP = i + 1.5, valueI = i + 20, valueD = i + 0.25, pidTemperature = 10 * i - 30 };
            }
            Assert.True(pid.WritellPid(ref tables));
            Assert.Equal(new[] { 8.5, 27, 7.25, 40 }, new[] { tc600.Get("LOOP:PGAIN 8"), tc600.Get("LOOP:IGAIN 8"), tc600.Get("LOOP:DGAIN 8"), tc600.Get("LOOP:PIDT 8") });
            var read = new PidParam[8];
            Assert.True(pid.ReadllPid(ref read));
            Assert.Equal(tables, read);
            Assert.True(pid.WriteP(0, 3.25) && pid.WriteI(0, 4) && pid.WriteD(0, 0.5));
            Assert.Equal(new[] { 3.25, 4, 0.5 }, new[] { pid.ReadP(0), pid.ReadI(0), pid.ReadD(0) });

            Assert.True(pid.StartAutoTun(3, 60));
            // Auto-tuning selects the table, sets that table's PID temperature to the given value
            // and turns ATPID on. StopAutoTun turns ATPID back to 0.
            Assert.Equal(new[] { 3, 60, 1.0 }, new[] { tc600.Get("LOOP:TABL"), tc600.Get("LOOP:PIDT 3"), tc600.Get("CONT:ATPID") });
            Assert.True(pid.StopAutoTun(3));
            Assert.Equal(0, tc600.Get("CONT:ATPID", -1));
        }

        [Fact]
        public void Tc600ReadsEachTableWholeWhileAnotherThreadUsesIt()
        {
            var tc600 = Standins.Serial("tc600", out var port, ("SYST:Version", 1));
            var tables = new PidParam[8];
            for (int i = 0; i < 8; i++)
            {
                tables[i] = new PidParam { valueP = i + 1.5, valueI = i + 20, valueD = i + 0.25, pidTemperature = 10 * i };
                // Every table gets distinct values, so a gain read from the wrong table would
                // break the final comparison.
                tc600.Memory["LOOP:PGAIN " + (i + 1)] = tables[i].valueP;
                tc600.Memory["LOOP:IGAIN " + (i + 1)] = tables[i].valueI;
                tc600.Memory["LOOP:DGAIN " + (i + 1)] = tables[i].valueD;
                tc600.Memory["LOOP:PIDT " + (i + 1)] = tables[i].pidTemperature;
            }
            var pid = Standins.Pid(DevType.EPidTc600, port);
            // The other thread selects table 1 and reads a gain, over and over.
            bool reading = true;
            var other = new Thread(() =>
            {
                while (Volatile.Read(ref reading))
                {
                    // StopAutoTun selects table 1. ReadllPid must keep the other thread's
                    // selection from landing between its own table select and its reads.
                    pid.StopAutoTun(1);
                    pid.ReadP(0);
                }
            });
            other.Start();
            var read = new PidParam[8];
            Assert.True(pid.ReadllPid(ref read));
            Volatile.Write(ref reading, false);
            // Join ends the loop before the assertion, so the other thread cannot still be using
            // the driver.
            other.Join();
            Assert.Equal(tables, read);
        }

        [Fact]
        public void Tc600TemperatureReplyCutShortIsAFailedRead()
        {
            // A controller that answers every line with the first field alone.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port. The driver is pointed at the port the
            // system chose.
            listener.Start();
            new Thread(() =>
            {
                using var peer = listener.AcceptSocket();
                var line = new byte[64];
                try
                {
                    while (peer.Receive(line) > 0)
                    {
                        // Each received chunk of up to 64 bytes gets one reply with a single
                        // field. ReadSp needs two values, so the read must fail.
                        peer.Send(Encoding.ASCII.GetBytes("25.00K\r\n"));
                    }
                }
                catch (SocketException)
                {
                    // The library's socket is dropped with the test and may reset the line.
                }
            }) { IsBackground = true }.Start();
            var pid = (PidObj)DevObj.Create(new DevConfigParam { DeviceType = DevType.EPidTc600, ProtocolType = DevProtocolType.ENetWorkType, IpAddr = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port });
            var temps = new double[2];
            Assert.False(pid.ReadSp(ref temps));
        }
    }
}
