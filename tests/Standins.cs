using System.IO;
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
