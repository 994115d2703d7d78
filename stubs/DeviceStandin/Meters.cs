/*
 * STAND-IN FOR THE DEVICES: the meters spoken to in lines of text, and the voltage board, as their
 * drivers speak to them. Every request is one line ending in LF (or CR LF, which the reply then
 * ends with too).
 *
 * Meter: "*IDN?" answers the identification text its driver looks for. Any other query (a line
 * ending in '?', or the trigger "*TRG") answers the readings Value0, Value1, ... stored in memory,
 * as many as are stored one after another (at least Value0), in the signed exponent form
 * "+1.234500E+02" and joined by commas. A setting "NAME NUMBER" stores NUMBER under NAME; every
 * other line is only recorded.
 *
 * Voltage board: each request is echoed. "Data?" adds after the echo the reading Data as text,
 * or, while Frame is set, STX, the 12-bit counts Raw1 and Raw2 (two bytes each) and ETX. While
 * Stream is set the board sends on its own, every 20 ms, the marker "1" CR LF and the two bytes
 * of Raw1. While Mute holds a count, that many requests go unanswered.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DeviceStandin
{
    public class Meter : Protocol
    {
        private readonly string _identity;

        public Meter(string identity)
        {
            _identity = identity;
        }

        public override int Take(List<byte> input, out byte[] reply)
        {
            reply = null;
            int used = input.IndexOf((byte)'\n') + 1;
            if (used == 0)
            {
                return 0;
            }
            string line = Encoding.ASCII.GetString(input.GetRange(0, used).ToArray());
            string end = line.EndsWith("\r\n") ? "\r\n" : "\n";
            string command = line.TrimEnd('\r', '\n');
            int space = command.IndexOf(' ');
            if (command == "*IDN?")
            {
                reply = Encoding.ASCII.GetBytes(_identity + end);
            }
            else if (command.EndsWith("?") || command == "*TRG")
            {
                var values = new List<string>();
                for (int i = 0; i == 0 || Device.Memory.ContainsKey("Value" + i); i++)
                {
                    values.Add(Device.Get("Value" + i).ToString("+0.000000E+00;-0.000000E+00", CultureInfo.InvariantCulture));
                }
                reply = Encoding.ASCII.GetBytes(string.Join(",", values) + end);
            }
            else if (space > 0 && double.TryParse(command.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                Device.Set(command.Substring(0, space), value);
            }
            return used;
        }
    }

    public class VoltageBoard : Protocol
    {
        public override int Take(List<byte> input, out byte[] reply)
        {
            reply = null;
            int used = input.IndexOf((byte)'\n') + 1;
            if (used == 0)
            {
                return 0;
            }
            if (Device.Get("Mute") > 0)
            {
                Device.Set("Mute", Device.Get("Mute") - 1);
                return used;
            }
            var answer = input.GetRange(0, used);
            if (Encoding.ASCII.GetString(answer.ToArray()) == "Data?\r\n")
            {
                if (Device.Get("Frame") != 0)
                {
                    answer.Add(0x02);
                    answer.AddRange(Count("Raw1"));
                    answer.AddRange(Count("Raw2"));
                    answer.Add(0x03);
                }
                else
                {
                    answer.AddRange(Encoding.ASCII.GetBytes(Device.Get("Data").ToString(CultureInfo.InvariantCulture) + "\r\n"));
                }
            }
            reply = answer.ToArray();
            return used;
        }

        public override byte[] Unasked()
        {
            if (Device.Get("Stream") == 0)
            {
                return null;
            }
            var frame = new List<byte> { 0x31, 0x0D, 0x0A };
            frame.AddRange(Count("Raw1"));
            return frame.ToArray();
        }

        private byte[] Count(string name)
        {
            int count = (int)Device.Get(name);
            return new[] { (byte)(count >> 8 & 0x0F), (byte)count };
        }
    }
}
