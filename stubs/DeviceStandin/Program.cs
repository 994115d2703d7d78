/*
 * STAND-IN FOR THE DEVICES, run from the command line:
 *   DeviceStandin DEVICE PORT [NAME=VALUE ...]
 * DEVICE names the device it stands in for; PORT is the path where the serial line's far end is
 * linked, or tcp:NUMBER for a TCP port on 127.0.0.1. Each NAME=VALUE presets one value of its
 * memory. It answers until it is stopped, and prints each value written to it.
 */
using System;
using System.Globalization;
using System.Threading;

namespace DeviceStandin
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DeviceStandin DEVICE PORT [NAME=VALUE ...]");
                return 2;
            }
            var device = Standin.Create(args[0]);
            for (int i = 2; i < args.Length; i++)
            {
                var pair = args[i].Split('=', 2);
                device.Memory[pair[0]] = double.Parse(pair[1], CultureInfo.InvariantCulture);
            }
            if (args[1].StartsWith("tcp:"))
            {
                Console.WriteLine("listening on 127.0.0.1:" + device.StartTcp(int.Parse(args[1].Substring(4))));
            }
            else
            {
                device.StartSerial(args[1]);
                Console.WriteLine("serial line at " + args[1]);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
