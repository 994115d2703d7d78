using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Brironix.LibDev;
using DeviceStandin;

namespace Brironix.Tests
{
    /// <summary>
    /// Starts a device stand-in for a test, with its memory preset, on a serial line of its own.
    /// </summary>
    internal static class Standins
    {
        private static int _next;

        /// <summary>
        /// The tests run where a comma is the decimal separator, as many lab computers do; the
        /// devices still write numbers with a point.
        /// </summary>
        [ModuleInitializer]
        internal static void UseCommaDecimals()
        {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        }

        public static Standin Serial(string device, out string port, params (string name, double value)[] presets)
        {
            var standin = Preset(device, presets);
            port = Path.Combine(Path.GetTempPath(), "standin-" + System.Environment.ProcessId + "-" + Interlocked.Increment(ref _next));
            standin.StartSerial(port);
            return standin;
        }

        /// <summary>
        /// The same on a TCP port of its own on 127.0.0.1.
        /// </summary>
        public static Standin Tcp(string device, out int port, params (string name, double value)[] presets)
        {
            var standin = Preset(device, presets);
            port = standin.StartTcp(0);
            return standin;
        }

        /// <summary>
        /// The device a caller builds through DevObj.Create on a serial port.
        /// </summary>
        public static DevObj Create(DevType type, string port)
        {
            return DevObj.Create(new DevConfigParam { DeviceType = type, ProtocolType = DevProtocolType.ESerialType, comPort = port, baudRate = 9600, dataBits = 8 });
        }

        /// <summary>
        /// A PID controller built the same way.
        /// </summary>
        public static PidObj Pid(DevType type, string port)
        {
            return (PidObj)Create(type, port);
        }

        /// <summary>
        /// A program from pairs of segment time and temperature.
        /// </summary>
        public static PidPoint Program(params double[] timeTemp)
        {
            var program = new PidPoint();
            for (int i = 0; i < timeTemp.Length; i += 2)
            {
                program.Add(timeTemp[i], timeTemp[i + 1]);
            }
            return program;
        }

        /// <summary>
        /// The device a caller builds through DevObj.Create on a TCP port of 127.0.0.1. The link
        /// connects while the device checks it, and the check can lose that race; the device is then
        /// built again after a short pause that gives the connect time to finish, for about three
        /// seconds at most.
        /// </summary>
        public static DevObj Create(DevType type, int port)
        {
            var param = new DevConfigParam { DeviceType = type, ProtocolType = DevProtocolType.ENetWorkType, IpAddr = "127.0.0.1", Port = port };
            var clock = Stopwatch.StartNew();
            var device = DevObj.Create(param);
            while (!device.MStatus && clock.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(250);
                device = DevObj.Create(param);
            }
            return device;
        }

        private static Standin Preset(string device, (string name, double value)[] presets)
        {
            var standin = Standin.Create(device);
            foreach (var (name, value) in presets)
            {
                standin.Memory[name] = value;
            }
            return standin;
        }
    }
}
