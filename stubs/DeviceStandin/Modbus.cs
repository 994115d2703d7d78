/*
 * STAND-IN FOR THE DEVICES: Modbus RTU frames to address 1, as the UP35A and UP55A controllers are
 * spoken to. Function 03 answers with the stored registers, 06 and 0x10 store them and answer
 * with the reply shape of the standard. Registers are named by their address in four hex digits.
 * A frame whose CRC is wrong is dropped unanswered.
 */
using System.Collections.Generic;

namespace DeviceStandin
{
    public class Modbus : Protocol
    {
        public override int Take(List<byte> input, out byte[] reply)
        {
            reply = null;
            if (input.Count < 8)
            {
                return 0;
            }
            int length = input[1] == 0x10 && input.Count > 6 ? 9 + input[6] : 8;
            if (input.Count < length)
            {
                return 0;
            }
            byte[] frame = input.GetRange(0, length).ToArray();
            if (Crc(frame, length - 2) != (frame[length - 2] | frame[length - 1] << 8) || frame[0] != 0x01)
            {
                // Out of step or damaged: everything received is dropped.
                return input.Count;
            }
            int address = frame[2] << 8 | frame[3];
            int count = frame[4] << 8 | frame[5];
            switch (frame[1])
            {
                case 0x03:
                    var answer = new List<byte> { 0x01, 0x03, (byte)(count * 2) };
                    for (int i = 0; i < count; i++)
                    {
                        int value = (int)Device.Get(Name(address + i));
                        answer.Add((byte)(value >> 8));
                        answer.Add((byte)value);
                    }
                    reply = WithCrc(answer);
                    break;
                case 0x06:
                    Device.Set(Name(address), (ushort)count);
                    reply = frame;
                    break;
                case 0x10:
                    for (int i = 0; i < count; i++)
                    {
                        Device.Set(Name(address + i), (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]));
                    }
                    reply = WithCrc(new List<byte>(frame).GetRange(0, 6));
                    break;
            }
            return length;
        }

        public static string Name(int address)
        {
            return address.ToString("X4");
        }

        private static byte[] WithCrc(List<byte> frame)
        {
            int crc = Crc(frame.ToArray(), frame.Count);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }

        private static int Crc(byte[] frame, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }
    }
}
