/*
 * STAND-IN FOR THE DEVICES: the STX register frames of PidFp23 and PidFp93. A frame is STX, two
 * address characters, one more character, R or W, a four-character register, a '0', for W a comma
 * and four hex characters of data, then ETX, two characters of sum and CR. The sum is the low byte
 * of all bytes from STX through ETX, as two upper-case hex characters. A read answers STX, the
 * frame's address characters, R, the answer code, a comma and the register's value as four hex
 * characters; a write stores the value and answers STX, the address characters, W and the answer
 * code; each answer ends with ETX, its sum and CR. Registers are named by their four characters.
 * The answer code is the value named "code" and the register, e.g. "code 0100", else the one named
 * "code" (0 unless preset); a write with another code is not stored. A frame whose sum is wrong is
 * dropped unanswered.
 */
using System.Collections.Generic;
using System.Text;

namespace DeviceStandin
{
    public class Fp : Protocol
    {
        private const byte Stx = 0x02, Etx = 0x03, Cr = 0x0D;

        public override int Take(List<byte> input, out byte[] reply)
        {
            reply = null;
            if (input[0] != Stx)
            {
                // Out of step: everything before the next STX is dropped.
                int next = input.IndexOf(Stx);
                return next < 0 ? input.Count : next;
            }
            int length = input.IndexOf(Cr) + 1;
            if (length == 0)
            {
                return 0;
            }
            string frame = Encoding.Latin1.GetString(input.GetRange(0, length).ToArray());
            bool write = length == 19 && frame[4] == 'W' && frame[10] == ',';
            if ((length != 14 || frame[4] != 'R') && !write || frame[length - 4] != Etx
                || Sum(frame.Substring(0, length - 3)) != frame.Substring(length - 3, 2))
            {
                return length;
            }
            string register = frame.Substring(5, 4);
            int code = (int)Device.Get("code " + register, Device.Get("code"));
            string answer = "\u0002" + frame.Substring(1, 4) + code.ToString("X2");
            if (write)
            {
                if (code == 0)
                {
                    Device.Set(register, int.Parse(frame.Substring(11, 4), System.Globalization.NumberStyles.HexNumber));
                }
            }
            else
            {
                answer += "," + ((int)Device.Get(register) & 0xFFFF).ToString("X4");
            }
            answer += "\u0003";
            reply = Encoding.ASCII.GetBytes(answer + Sum(answer) + "\r");
            return length;
        }

        private static string Sum(string text)
        {
            int sum = 0;
            foreach (char c in text)
            {
                sum += c;
            }
            return (sum & 0xFF).ToString("X2");
        }
    }
}
