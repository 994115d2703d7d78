/*
 * Reads a voltage board through mProtocolBase, using text requests with char-buffer replies or raw
 * byte frames. CheckSerial treats an echo of the request as presence and sends "Clear" when the
 * version text is absent. Read averages three "Data?" queries. ReadNew and ReadOld decode 12-bit
 * raw values from byte frames, scale them by 3/4096 and multiply by _powCorrect.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Brironix.LibDev
{
    public class VoltageOpa : VoltageObj
    {
        /// <summary>
        /// Multiplier applied to every converted reading in ReadNew and ReadOld.
        /// </summary>
        private readonly double _powCorrect = 7.5;

        public VoltageOpa(string comPortName, int baudRate, int dataBits, VoltageConfig cfg) :
            base(comPortName, baudRate, cfg, dataBits,false,false)
        {
        }

        public VoltageOpa(string ip, int port, VoltageConfig cfg) : base(ip, port, cfg)
        {
          
        }

        protected bool CheckSerialOld()

        {
            // Sends an empty request and reports presence only when the reply contains
            // "CH1_OK\r\n". It runs without the instance lock.
            var send = "";
            var recv = new char[128];
            mProtocolBase.SendCommand(send.ToCharArray(), ref recv, 10);
            var recvStr = new string(recv);
            var index = recvStr.IndexOf("CH1_OK\r\n", StringComparison.Ordinal);
            MStatus = index != -1;
            return MStatus;
        }

        protected override bool CheckSerial()
        {
            if (mProtocolBase != null)
            {
                var send = "Vers?\r\n";

                var recv = new char[128];
                lock (this)
                {
                    mProtocolBase.SendCommand(send.ToCharArray(), ref recv, 10);
                }

                var recvStr = new string(recv);
                // The reply must contain the request text itself. When that echo is present but
                // "Version1.1.0" is not, "Clear" is sent; its reply is ignored and MStatus stays
                // true.
                var index = recvStr.IndexOf(send, StringComparison.Ordinal);
                if (index != -1)
                {
                    MStatus = true;
                    if (recvStr.IndexOf("Version1.1.0", StringComparison.Ordinal) == -1)
                    {
                        send = "Clear\r\n";
                        lock (this)
                        {
                            mProtocolBase.SendCommand(send.ToCharArray(), ref recv, 10);
                        }
                    }
                }
                else
                {
                    MStatus = false;
                }

                return MStatus;
            }

            return false;
        }

        public double GetNumber(string str)
        {
            // Removes every character except digits and '.', then parses what remains. For
            // example, an echoed "Data?\r\n12.345" followed by null characters gives 12.345. Input
            // that is empty, has no digits or contains more than one point returns 0.
            double num = 0;
            if (!string.IsNullOrEmpty(str))
            {
                //去掉刷选的E字母
                str = Regex.Replace(str, "[^\\d.\\d]", "");
                //判断是否为整数
                if (Regex.IsMatch(str, @"^[+-]?\d*[.]?\d*$"))
                {
                    //判断是否为空
                    if (str != string.Empty)
                        num = double.Parse(str, CultureInfo.InvariantCulture);
                }
            }

            return num;
        }

        public override bool Read(ref double[] dt)
        {
            // Averages the answered ones of three ReadData results and rounds to three decimals, so
            // the readings 1.2, 1.2 and a failed one give 1.2. With none answered dt is left as it
            // was and false is returned.
            double dResult = 0;
            int nNum = 3;
            int nRead = 0;
            for (int i = 0; i < nNum; i++)
            {
                double dResultTemp = ReadData();
                if (MStatus)
                {
                    dResult += dResultTemp;
                    nRead++;
                }
            }

            MStatus = nRead > 0;
            if (MStatus)
            {
                dt[0] = Math.Round(dResult / nRead, 3);
            }
            return MStatus;
        }

        private double ReadData()
        {
            // Uses a 17-character reply buffer. A reply counts only if it contains the echoed
            // "Data?\r\n"; otherwise MStatus is false and 0 is returned.
            double val = 0;
            if (mProtocolBase != null)
            {
                var send = "Data?\r\n";
                var recv = new char[17];
                lock (this)
                {
                    mProtocolBase.SendCommand(send.ToCharArray(), ref recv, 10);
                }
                var recvStr = new string(recv);
                var index = recvStr.IndexOf(send, StringComparison.Ordinal);
                if (index != -1)
                {
                    val = GetNumber(recvStr);
                    MStatus = true;
                    return val;
                }
            }

            MStatus = false;
            return val;
        }

        public bool ReadNew(ref double[] dt)
        {
            if (mProtocolBase != null)
            {
                var send = "Data?\r\n";

                var bRecv = new byte[42];

                // Sends the request with SendData and then reads up to 42 raw bytes.
                if (mProtocolBase.SendData(send, 10))
                {
                    mProtocolBase.ReadData(ref bRecv);

                    var recvSingle1 = new byte[2];
                    var recvSingle2 = new byte[2];
                    // The frame is accepted only with CR LF at bytes 5–6, 0x02 at byte 7 and 0x03
                    // at byte 12. Bytes 8–9 and 10–11 hold the two readings.
                    if (bRecv[5] == 0x0d && bRecv[6] == 0x0a && bRecv[7] == 0x02 && bRecv[12] == 0x03)
                    {
                        for (var i = 8; i < 10; i++)
                        {
                            recvSingle1[i - 8] = bRecv[i];
                        }

                        for (var i = 10; i < 12; i++)
                        {
                            recvSingle2[i - 10] = bRecv[i];
                        }

                        // Each reading takes the low 4 bits of its first byte and all 8 bits of
                        // the second, forming a 12-bit value. It is multiplied by 3/4096 and then
                        // by 7.5. For example, 0x08 0x00 → 2048 → 1.5 → 11.25. A result of zero
                        // leaves dt unchanged, and dt needs two elements.
                        double cSum = ((recvSingle1[0] & 0x0f) << 8) + recvSingle1[1];
                        cSum = cSum * 3d / 4096d;
                        if (Math.Abs(cSum) > 1.0E-8)
                        {
                            dt[0] = cSum * _powCorrect;
                        }

                        double cSum2 = ((recvSingle2[0] & 0x0f) << 8) + recvSingle2[1];
                        cSum2 = cSum2 * 3d / 4096d;
                        if (Math.Abs(cSum2) > 1.0E-8)
                        {
                            dt[1] = cSum2 * _powCorrect;
                        }

                        return true;
                    }
                }
            }

            return false;
        }


        public bool ReadOld(ref double[] dt)

        {
            if (mProtocolBase != null)
            {
                // Reads without sending a request first. It scans for the marker bytes 0x31 0x0D
                // 0x0A; the loop bound keeps endIndex + 4 inside the buffer.
                var bRecv = new byte[42];
                if (!mProtocolBase.ReadData(ref bRecv))
                {
                    return false;
                }

                var endIndex = 0;
                for (; endIndex < bRecv.Length - 4; endIndex++)
                {
                    if (bRecv[endIndex] == 0x31 && bRecv[endIndex + 1] == 0x0d && bRecv[endIndex + 2] == 0x0a)
                    {
                        break;
                    }
                }

                var recvSingle = new byte[2];
                if (endIndex < bRecv.Length - 4)
                {
                    recvSingle[0] = bRecv[endIndex + 3];
                    recvSingle[1] = bRecv[endIndex + 4];
                }

                // When no marker is found, recvSingle stays zero, the result is 0 and false is
                // returned. Otherwise the two bytes after the marker are decoded as in ReadNew.
                double cSum = ((recvSingle[0] & 0x0f) << 8) + recvSingle[1];
                cSum = cSum * 3d / 4096d;
                if (Math.Abs(cSum) > 1.0E-8)
                {
                    dt[0] = cSum * _powCorrect;
                    return true;
                }
            }

            return false;
        }
    }
}
