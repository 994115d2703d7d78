/*
 * STAND-IN FOR THE DEVICES: the text-command PID controller, spoken to in lines ending in CRLF.
 * "KEY ?" asks for a value, "KEY VALUE" stores one (ON is 1, OFF is 0) and is not answered: the
 * driver counts any answer to a segment write as a failure and ignores the others. P, I, D and a
 * gain table's temperature are kept per table chosen by LOOP:TABL, a segment's temperature and time
 * per segment chosen by LOOP:PHASE, named e.g. "LOOP:PGAIN 3" and "LOOP:TIME 2". "LOOP:TEMP ?"
 * answers the values SV and PV as "25.00K,37.00K"; "SYST:Version ?" answers the maker's name the
 * driver looks for and the stored SYST:Version. Numbers are answered with two decimals.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DeviceStandin
{
    public class Tc600 : Protocol
    {
        public override int Take(List<byte> input, out byte[] reply)
        {
            reply = null;
            int end = input.IndexOf((byte)'\n');
            if (end < 0)
            {
                return 0;
            }
            string line = Encoding.ASCII.GetString(input.GetRange(0, end + 1).ToArray()).Trim();
            int space = line.IndexOf(' ');
            string key = space < 0 ? line : line.Substring(0, space);
            string value = space < 0 ? "" : line.Substring(space + 1);
            if (value == "?")
            {
                string answer;
                if (key == "LOOP:TEMP")
                {
                    answer = Text("SV") + "K," + Text("PV") + "K";
                }
                else if (key == "SYST:Version")
                {
                    answer = "BriroNix " + Text(key);
                }
                else
                {
                    answer = Text(Name(key));
                }
                reply = Encoding.ASCII.GetBytes(answer + "\r\n");
            }
            else
            {
                double number;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    number = value == "ON" ? 1 : 0;
                }
                Device.Set(Name(key), number);
            }
            return end + 1;
        }

        private string Name(string key)
        {
            switch (key)
            {
                case "LOOP:PGAIN":
                case "LOOP:IGAIN":
                case "LOOP:DGAIN":
                case "LOOP:PIDT":
                    return key + " " + Device.Get("LOOP:TABL");
                case "LOOP:TEMP":
                case "LOOP:TIME":
                    return key + " " + Device.Get("LOOP:PHASE");
                default:
                    return key;
            }
        }

        private string Text(string name)
        {
            return Device.Get(name).ToString("F2", CultureInfo.InvariantCulture);
        }
    }
}
