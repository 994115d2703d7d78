/*
 * STAND-IN FOR THE DEVICES: STX/ETX text frames as PidE5An and PidE5Art speak them. A request is
 * STX, node and sub-address (4), one more character, the command (4: 0101 read, 0102 write, 3005
 * operation), its fields, ETX and a check byte: the XOR of every byte after STX up to ETX. A
 * read or write names a value by its area (2) and address (4), e.g. C00000; a write carries eight
 * hex digits at offset 22. An operation is stored as "op" and its code (2), holding the two digits
 * after it. A reply is STX, the request's node and sub-address, the end code (2), the command
 * (4), the response code (4), the value read (8 hex digits), ETX and the check byte. Memory
 * "end" (0 unless a test sets it) goes out as both codes; while it is not 0 nothing is stored. A
 * frame whose check byte is wrong is dropped unanswered.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DeviceStandin
{
    public class E5 : Protocol
    {
        private const byte Stx = 0x02, Etx = 0x03;

        public override int Take(List<byte> input, out byte[] reply)
        {
            reply = null;
            if (input[0] != Stx)
            {
                int start = input.IndexOf(Stx);
                return start < 0 ? input.Count : start;
            }
            int etx = input.IndexOf(Etx);
            if (etx < 0 || input.Count < etx + 2)
            {
                return 0;
            }
            int length = etx + 2;
            byte[] frame = input.GetRange(0, length).ToArray();
            if (Check(frame, etx) != frame[etx + 1] || etx < 14)
            {
                return length;
            }
            string text = Encoding.ASCII.GetString(frame, 1, etx - 1);
            string command = text.Substring(5, 4);
            int end = (int)Device.Get("end");
            string value = "";
            switch (command)
            {
                case "0101":
                    value = ((int)Device.Get(text.Substring(9, 6))).ToString("X8");
                    break;
                case "0102":
                    if (end == 0)
                    {
                        Device.Set(text.Substring(9, 6), int.Parse(text.Substring(21, 8), NumberStyles.AllowHexSpecifier));
                    }
                    break;
                case "3005":
                    if (end == 0)
                    {
                        Device.Set("op" + text.Substring(9, 2), int.Parse(text.Substring(11, 2), NumberStyles.AllowHexSpecifier));
                    }
                    break;
                default:
                    return length;
            }
            var answer = new List<byte> { Stx };
            answer.AddRange(Encoding.ASCII.GetBytes(text.Substring(0, 4) + end.ToString("X2") + command + end.ToString("X4") + value));
            answer.Add(Etx);
            answer.Add(0);
            reply = answer.ToArray();
            reply[reply.Length - 1] = Check(reply, reply.Length - 2);
            return length;
        }

        private static byte Check(byte[] frame, int etx)
        {
            byte check = 0;
            for (int i = 1; i <= etx; i++)
            {
                check ^= frame[i];
            }
            return check;
        }
    }
}
