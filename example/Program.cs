/*
 * Example: drives the PidUp35A controller on the serial port given as the first argument, first
 * through LibCaldetroSdk, then through WelviNo, then as a device built from a DevConfigParam.
 */
using System;
using Brironix.LibDev;
using Jalviren;
using LibCaldetro;

namespace Example
{
    /// <summary>
    /// Opens the serial port named by the first argument at 9600 baud and drives one controller
    /// three ways: LibCaldetroSdk reads, sends a program, toggles purge, sets the work flag, reads
    /// everything three times and stops; WelviNo repeats the reads, send and stop; finally
    /// DevObj.Create builds a device from a DevConfigParam and reads one PV. Exit code 2 marks a
    /// missing argument, 0 a finished run.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example PORT");
                return 2;
            }
            string port = args[0];
            // Paired by index into a three-point program, 25 with 10, 100 with 100, 150 with 100,
            // and sent unchanged to both drivers.
            double[] temps = { 25, 100, 150 };
            double[] times = { 10, 100, 100 };

            var sdk = new LibCaldetroSdk(port, 9600);
            Console.WriteLine($"LibCaldetroSdk: SM {sdk.ReadSm()}, PV {sdk.ReadPv()}, SP {sdk.ReadSp()}");
            Console.WriteLine($"LibCaldetroSdk: send {sdk.Send(temps, times)}");
            sdk.OpenPurge();
            sdk.ClosePurge();
            sdk.SetWorkFlag(true);
            for (int i = 0; i < 3; i++)
            {
                Console.WriteLine("LibCaldetroSdk: all " + string.Join(", ", sdk.ReadAll()));
            }
            sdk.Stop();

            var welvi = new WelviNo(port, 9600);
            Console.WriteLine($"WelviNo: SM {welvi.ReadSm()}, power {welvi.ReadPow()}");
            Console.WriteLine($"WelviNo: send {welvi.Send(temps, times)}");
            for (int i = 0; i < 3; i++)
            {
                Console.WriteLine("WelviNo: all " + string.Join(", ", welvi.ReadAll()));
            }
            welvi.Stop();

            var param = new DevConfigParam
            {
                DeviceType = DevType.EPidUP35A,
                ProtocolType = DevProtocolType.ESerialType,
                comPort = port,
                baudRate = 9600,
                dataBits = 8
            };
            // The cast throws InvalidCastException if Create returns anything other than a PidObj
            // for these settings.
            var pid = (PidObj)DevObj.Create(param);
            // One slot is enough, since only pv[0] is printed.
            var pv = new double[1];
            pid.ReadPv(ref pv);
            Console.WriteLine($"DevObj.Create: answered {pid.MStatus}, PV {pv[0]}");
            return 0;
        }
    }
}
