/*
 * Drives a PID temperature controller through mProtocolBase. It sends fixed byte-array frames,
 * patches payload digits into them at fixed offsets, and checks fixed reply bytes. Reads go
 * through ReadCmd, which takes the eight characters before the first 0x03 byte of the reply as hex
 * and divides them by a scale factor. Writes go through WriteCmd, which recomputes the frame's
 * last byte as an XOR before sending; run, stop, reset and area changes go through OperateCmd,
 * which sends frames as stored. Loading a program runs Send: stop, repeat count, each segment's
 * temperature and time, a further frame, then start. Every helper leaves its outcome in the
 * inherited MStatus.
 */
using System;
using Brironix.LibOther;
using System.Threading;

namespace Brironix.LibDev
{
    class PidE5An : PidObj
    {
        /// <summary>
        /// Scale for P values and for the time field. On write, 1.5 becomes 150; on read, 150
        /// becomes 1.5.
        /// </summary>
        readonly int _hundredFactor = 100;
        public PidE5An(string comPortName, int baudRate, int dataBits, PidConfig cfg)
            : base(comPortName, baudRate, dataBits, cfg) //构造函数 可不改动
        {
        }

        public PidE5An(string ip, int port, PidConfig cfg)
            : base(ip, port, cfg) //构造函数 可不改动
        {
        }

        /// <summary>
        /// Probes the link with the same frame ReadPv sends. Success means reply bytes 5 and 6 are
        /// both 0x30. A missing protocol object, or a negative SendCommand result, fails without
        /// looking at the reply.
        /// </summary>
        protected override bool CheckSerial()
        {
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30
                                    ,0x31, 0x43, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30
                                    , 0x30, 0x30, 0x30, 0x31, 0x03, 0x40 };
            byte[] recv = new byte[128];

            if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref recv, 10) < 0)
            {
                MStatus = false;
                return MStatus;
            }

            if (recv.Length > 7 && recv[5] == 0x30 && recv[6] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        public override bool ReadPv(ref double[] data)
        {
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30
                                    ,0x31, 0x43, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30
                                    , 0x30, 0x30, 0x30, 0x31, 0x03, 0x40 };

            // Fills data[0] with the reading divided by decadeFactor. The frame's last byte goes
            // out as stored, since ReadCmd does not recompute it.
            return ReadCmd(ref data, cmd, decadeFactor, 20);
        }

        /// <summary>
        /// Returns the current segment number, parsed as hex from the reply: text 0000000C gives
        /// 12. It returns 0 when the send fails or the text does not parse. MStatus records the
        /// header check, the marker search and the parse, and a later failure overwrites an earlier
        /// success.
        /// </summary>
        private int ReadSegment()
        {
            int segment = 0;
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x31
                                    , 0x43, 0x30, 0x30, 0x30, 0x31, 0x35, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31
                                    , 0x03, 0x44 };

            // XORs every byte except the first and the last, and puts the result in the last byte,
            // replacing the stored value.
            UInt32 cmdSum = 0;
            for (int i = 1; i < cmd.Length - 1; i++)
            {
                cmdSum ^= cmd[i];
            }

            cmd[cmd.Length - 1] = (byte)(cmdSum);

            byte[] recv = new byte[25];

            if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref recv, 20) < 0)
            {
                MStatus = false;
                return 0;
            }

            if (recv.Length > 7 && recv[5] == 0x30 && recv[6] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            byte[] buf = new byte[16];
        

            //读取返回值
            int k = 0;
            int index = 0;
            // Finds the first 0x03 in the reply. The value is the eight bytes just before it, so a
            // marker at index 8 or lower leaves too little room and marks failure.
            for (int i = 0; i < recv.Length; i++)
            {
                if (recv[i] == 0x03)
                {
                    index = i;
                    break;
                }
            }
            if (index > 8)
            {
                for (int i = (index - 8); i < index && i < recv.Length; i++)
                {
                    buf[k++] = recv[i];
                }
            }
            else
            {
                MStatus = false;
            }

            string strHex = System.Text.Encoding.ASCII.GetString(buf, 0, 8);


            try
            {
                segment = Int32.Parse(strHex, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch
            {
                // ignored
                MStatus = false;
            }

            return segment;
        }

        /// <summary>
        /// Reads the time field and parses it as decimal digits, not hex. The hundreds go to one
        /// part, which is multiplied by 60, and the last two digits to the other: 1234 gives 12 *
        /// 60 + 34 = 754. passTimes receives that sum. remainTimes receives the program total minus
        /// that sum times RunningIndex.
        /// </summary>
        private bool ReadRemainTime(ref double passTimes, ref double remainTimes)
        {
            // Kept when the parse fails, so a bad reply still yields 99 * 60 + 99 = 6039 as the
            // elapsed value.
            int remainTime = 9999;
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x31
                                    , 0x43, 0x30, 0x30, 0x30, 0x31, 0x37, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31
                                    , 0x03, 0x46 };

            UInt32 cmdSum = 0;
            for (int i = 1; i < cmd.Length - 1; i++)
            {
                cmdSum ^= cmd[i];
            }

            cmd[cmd.Length - 1] = (byte)(cmdSum);

            byte[] recv = new byte[25];

            if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref recv, 20) < 0)
            {
                MStatus = false;
                return MStatus;
            }

            if (recv.Length > 7 && recv[5] == 0x30 && recv[6] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            byte[] buf = new byte[16];

            //读取返回值
            int k = 0;
            int index = 0;
            for (int i = 0; i < recv.Length; i++)
            {
                if (recv[i] == 0x03)
                {
                    index = i;
                    break;
                }
            }
            if (index > 8)
            {
                for (int i = (index - 8); i < index && i < recv.Length; i++)
                {
                    buf[k++] = recv[i];
                }
            }
            else
            {
                MStatus = false;
            }

            string strHex = System.Text.Encoding.ASCII.GetString(buf, 0, 8);

            try
            {
                remainTime = Int32.Parse(strHex);
            }
            catch
            {
                MStatus = false;
            }

            var minutes = (remainTime / 100) * 60;
            var seconds = remainTime % 100;

            // Each run's share of PidSpendTotalTime over RunningTimes + 1 runs. Whenever the
            // elapsed value exceeds that share and a total is set, RunningIndex goes up by one on
            // that call. Example: a total of 3600 with RunningTimes 1 gives 1800, so an elapsed
            // 754 leaves RunningIndex alone.
            var perRunTotalTime = PidSpendTotalTime / (RunningTimes + 1);
            if (perRunTotalTime < (minutes + seconds) && PidSpendTotalTime > 0)
            {
                RunningIndex++;
            }

            passTimes = minutes + seconds;

            // Example: total 3600, elapsed 754 and RunningIndex 1 give 2846; the cast drops any
            // fraction.
            remainTimes = (int)(PidSpendTotalTime - ((minutes + seconds) * RunningIndex));
            return MStatus;
        }

        /// <summary>
        /// Returns 1 when two conditions hold: the current segment rises by at most 0.5 over the
        /// previous one, and remainTime is below a limit. The limit is the program total minus all
        /// times summed through this segment, plus 10. Otherwise it returns -1, including for
        /// segment 0 or no loaded program. Example: times 0, 600 and 300 with a total of 900, at
        /// segment 1, give 900 - 600 + 10 = 310. A remainTime of 200 then yields 1 if temperatures
        /// 0 and 1 differ by 0.5 or less. The segment must index into both sendTemps and sendTimes.
        /// </summary>
        private int IsStandbyTemperature(int segment,int remainTime)
        {
            //不够一个分段时间的自动升温设置
            if (segment <= 0||mPidSendData==null)
            {
                return -1;
            }
            double oldDeltaTempValue = mPidSendData.sendTemps[segment] - mPidSendData.sendTemps[segment - 1];
            double spendTime = 0;
            for (int i = 0; i <= segment; i++)
            {
                spendTime += mPidSendData.sendTimes[i];
            }
            spendTime = PidSpendTotalTime - spendTime + 10;
            if(oldDeltaTempValue<=0.5&&remainTime<spendTime)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Builds the full status record in data, which must hold at least six slots. The slots
        /// are: [0] actual temperature, [1] set temperature, [2] elapsed time, [3] remaining time,
        /// [4] the 1 or -1 from IsStandbyTemperature, and [5] the segment. Only the set-point read
        /// and the actual read count toward the result, which is true only if both succeeded.
        /// </summary>
        public override bool ReadSp(ref double[] data)
        {
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30
                                    ,0x31, 0x43, 0x30, 0x30, 0x30, 0x30, 0x32, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31
                                    , 0x03, 0x42 };
            var bRet = ReadCmd(ref data, cmd, decadeFactor, 20);
            // Moves the set point to slot 1 before slot 0 is reused for the actual temperature.
            data[1] = data[0];

            //read sp
            double[] t = new double[2];
            bRet &= ReadPv(ref t);

            data[0] = t[0];
            double passTime = -1;
            double remainTime = -1;
            ReadRemainTime(ref passTime, ref remainTime);
            data[2] = passTime;
            data[3] = remainTime;
            // The segment is read before slot 4 because IsStandbyTemperature takes the segment and
            // the remaining time as its inputs.
            data[5] = ReadSegment();
            data[4] = IsStandbyTemperature((int)data[5], (int)data[3]);
            return bRet;
        }

        /// <summary>
        /// Splits the loaded program into two parallel arrays, taking index 0 of each point as its
        /// time and index 1 as its temperature. It then loads them all through Send. A null program
        /// returns false without contacting the device.
        /// </summary>
        protected override bool SendOnePoint()
        {
            if (mPidSendData == null)
            {
                return false;
            }

            double[] sendTemps = new double[mPidSendData.Count];
            double[] sendTimes = new double[mPidSendData.Count];
            for (var i = 0; i < mPidSendData.Count; i++)
            {
                var value = mPidSendData.GetOnePoint(i);
                sendTimes[i] = value[0];
                sendTemps[i] = value[1];
            }

            return Send(sendTemps, sendTimes);
        }

        /// <summary>
        /// Writes RunningTimes as eight hex digits at offset 22, so 3 becomes 00000003. A negative
        /// count is first set to 1, and that change is kept in RunningTimes; 0 is sent as is.
        /// </summary>
        private bool WriteProgramRepeat()
        {
            if (RunningTimes < 0)
            {
                RunningTimes = 1;
            }
            //write repet times
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x44, 0x41 , 0x30, 0x30, 0x30, 0x42
                                    , 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x03, 0x4D };
            string strRepeatTimesHex = RunningTimes.ToString("X8");
            var runningTimesCmd = StringFormat.StringToByte(strRepeatTimesHex);
            for (int i = 0; i < runningTimesCmd.Length; i++)
            {
                cmd[i + 22] = runningTimesCmd[i];
            }

            return WriteCmd(cmd, 10);
        }

        /// <summary>
        /// Loads a program in a fixed order: stop, repeat count, then each segment's temperature
        /// and time with a 300 ms pause after each segment. Then one further frame is sent with a
        /// 1000 ms wait, followed by a 500 ms pause and the start command. A failing segment
        /// returns false at once and the start frame is never sent. The stop and repeat-count
        /// results do not decide the outcome; the value returned is the status left by the final
        /// start.
        /// </summary>
        private bool Send(double[] temp, double[] time)
        {
            byte[] buffer = new byte[128];

            StartOrStop(false);//stop program
            WriteProgramRepeat();
            //写入分段升温时间和温度
            for (var i = 0; i < temp.Length; i++)
            {
                if (StructureCmd(i, temp[i], time[i]) == false)
                {
                    return MStatus;
                }
                Thread.Sleep(300);
            }
            //写入预约
            byte[] cmd2 = new byte[]
            {
                0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x33, 0x30, 0x30, 0x35, 0x30, 0x35, 0x30, 0x30, 0x03, 0x31
            };
            // This frame goes straight to SendCommand, so only a send failure is detected. Its
            // reply is not inspected, and MStatus is not set on success here.
            if (mProtocolBase == null || mProtocolBase.SendCommand(cmd2, ref buffer, 1000) < 0)
            {
                MStatus = false;
                return MStatus;
            }

            Thread.Sleep(500);
            StartOrStop(true);//start program

            return MStatus;
        }

        /// <summary>
        /// The stored frame is the stop form; for start, bytes 13 and 15 are replaced. Byte 15 is
        /// the last byte, which OperateCmd sends unchanged, so it must be switched here along with
        /// byte 13.
        /// </summary>
        protected override bool StartOrStop(bool isStart)
        {
            byte[] writeRunOrStopCmd = new byte[]
            {
                0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x33, 0x30, 0x30, 0x35, 0x30, 0x31, 0x30, 0x31, 0x03, 0x34
            };
            if (isStart)
            {
                writeRunOrStopCmd[13] = 0x30;
                writeRunOrStopCmd[15] = 0x35;

            }
            return OperateCmd(writeRunOrStopCmd, 10);
        }

        /// <summary>
        /// Sends a fixed operation frame through OperateCmd and waits waitTime for the reply.
        /// SetSegmentNum calls it after changing the segment grouping.
        /// </summary>
        public override bool Reset(int waitTime)
        {
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x33, 0x30, 0x30, 0x35, 0x30, 0x36, 0x30, 0x30, 0x03, 0x32 };
            return OperateCmd(cmd, waitTime);
        }

        ////可变区域切换
        private bool ChangeVariableArea()
        {
            // Sends a fixed operation frame. SetSegmentNum goes on to write the grouping only if
            // this succeeds.
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x33, 0x30, 0x30, 0x35, 0x30, 0x37, 0x30, 0x30, 0x03, 0x33 };
            return OperateCmd(cmd, 10);
        }

        //时间期限设定
        public override bool SetTimeUnit(TimeUintType euTimeUnit)
        {
            // Accepts any unit and reports success without sending anything or changing MStatus.
            return true;
        }


        //读取发送区域的P值
        public override double ReadP(int sig)
        {
            double[] data = new double[2];
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x31
                                      ,0x43, 0x35, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31
                                    , 0x03, 0x45 };
            ReadCmd(ref data, cmd, _hundredFactor, 20);
            return data[0];
        }

        //读取发送区域的i值
        public override double ReadI(int sig)
        {
            double[] data = new double[2];

            byte[] cmd = new byte[] {
                0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x31, 0x43, 0x35, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30,
                0x30, 0x30, 0x30, 0x31, 0x03, 0x44
            };

            // Scaled by decadeFactor. sig is ignored, and 0 is returned if the exchange fails
            // before a value is parsed.
            ReadCmd(ref data, cmd, decadeFactor, 20);
            return data[0];
        }

        //读取发送区域的D值
        public override double ReadD(int sig)
        {
            double[] data = new double[2];
            byte[] cmd = new byte[]
           {
                0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x31, 0x43, 0x35, 0x30, 0x30, 0x30, 0x32, 0x30, 0x30,
                0x30, 0x30, 0x30, 0x31, 0x03, 0x47
            };

            // Same register layout and scaling as ReadI, with a different address and a stored
            // last byte that is sent as is.
            ReadCmd(ref data, cmd, decadeFactor, 20);
            return data[0];

        }


        //向发送区域设置P值
        public override bool WriteP(int sig, double dP)
        {
            // The value is multiplied by _hundredFactor, truncated toward zero, and written as
            // eight hex digits at offset 22, replacing the stored payload. So 1.5 becomes 150,
            // text 00000096, while -1.0 gives the two's-complement text FFFFFF9C. WriteCmd
            // recomputes the last byte afterwards.
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x43, 0x35, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x33, 0x38, 0x34, 0x03, 0x3D };
            string strValueHex = ((int)(dP * _hundredFactor)).ToString("X8");
            var pCmd = StringFormat.StringToByte(strValueHex);
            for (int i = 0; i < pCmd.Length; i++)
            {
                cmd[i + 22] = pCmd[i];
            }
            return WriteCmd(cmd, 10);
        }

        //向发送区域设置I值
        public override bool WriteI(int sig, double dI)
        {

            // Same layout as WriteP but scaled by decadeFactor. The sig argument is ignored.
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x43, 0x35, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x32, 0x38, 0x03, 0x39 };
            string strValueHex = ((int)(dI * decadeFactor)).ToString("X8");
            var iCmd = StringFormat.StringToByte(strValueHex);
            for (int i = 0; i < iCmd.Length; i++)
            {
                cmd[i + 22] = iCmd[i];
            }
            return WriteCmd(cmd, 10);

        }

        //向发送区域设置D值
        public override bool WriteD(int sig, double dD)
        {
            // Same layout as WriteI, with its own address and decadeFactor scaling. The sig
            // argument is ignored.
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x43, 0x35, 0x30, 0x30, 0x30, 0x32, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x41, 0x03, 0x41 };
            string strValueHex = ((int)(dD * decadeFactor)).ToString("X8");
            var iCmd = StringFormat.StringToByte(strValueHex);
            for (int i = 0; i < iCmd.Length; i++)
            {
                cmd[i + 22] = iCmd[i];
            }
            return WriteCmd(cmd, 10);
        }

        public override bool SetOverTempAlarm(double dOverTempAlarm)
        {
            // The alarm temperature times decadeFactor, truncated and written as eight hex digits
            // at offset 22.
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x43, 0x34, 0x30, 0x30, 0x30, 0x38, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x35, 0x41, 0x41, 0x03, 0x4F };
            string strValueHex = ((int)(dOverTempAlarm * decadeFactor)).ToString("X8");
            var sCmd = StringFormat.StringToByte(strValueHex);
            for (int i = 0; i < sCmd.Length; i++)
            {
                cmd[i + 22] = sCmd[i];
            }
            return WriteCmd(cmd, 10);
        }


        /// <summary>
        /// Writes one segment's temperature. The address 20 + 4 * segmentId goes at offset 12 as
        /// four hex digits, and the value times decadeFactor goes at offset 22 as eight hex digits.
        /// Segment 1 uses address 24, text 0018; its time is two higher, at 26, in WriteTimeCmd.
        /// </summary>
        private bool WriteTempCmd(int segmentId, double temperature)
        {
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x44, 0x41 , 0x30, 0x30, 0x30, 0x32
                                    , 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x03, 0x4D };

            int iTemperature = (int)(temperature * decadeFactor);
            uint uAddress = (uint)(20 + segmentId * 4);
            string strAddress = uAddress.ToString("X4");
            var addrCmd = StringFormat.StringToByte(strAddress);
            for (int i = 0; i < addrCmd.Length; i++)
            {
                cmd[i + 12] = addrCmd[i];
            }

            string strTempHex = iTemperature.ToString("X8");
            var tempCmd = StringFormat.StringToByte(strTempHex);
            for (int i = 0; i < tempCmd.Length; i++)
            {
                cmd[i + 22] = tempCmd[i];
            }

            return WriteCmd(cmd, 10);
        }

        private bool WriteTimeCmd(int segmentId, double times)
        {
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x44, 0x41 , 0x30, 0x30, 0x30, 0x32
                                    , 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x03, 0x4D };
            // times is split into whole multiples of 60 and a remainder, which becomes the last
            // two decimal digits. This is the form ReadRemainTime decodes. Example: 90 gives 1 and
            // 0.30, so 130, sent as the decimal text 00000130, not as hex.
            int i_timeH = (int)(times / 60d);
            times = Math.Round((times - i_timeH * 60) / 100, 2);
            int i_times = (int)Math.Round((i_timeH + times) * _hundredFactor);
            // Address 22 + 4 * segmentId, placed at offset 12 as four hex digits: segment 0 uses
            // 0016.
            UInt32 uAddress = (UInt32)(22 + segmentId * 4);
            string strAddress = uAddress.ToString("X4");
            var addrCmd = StringFormat.StringToByte(strAddress);
            for (int i = 0; i < addrCmd.Length; i++)
            {
                cmd[i + 12] = addrCmd[i];
            }
            string strTimeHex = i_times.ToString("D8");

            var timeCmd = StringFormat.StringToByte(strTimeHex);
            for (int i = 0; i < timeCmd.Length; i++)
            {
                cmd[i + 22] = timeCmd[i];
            }

            return WriteCmd(cmd, 10);
        }

        //命令2 uProgramId:数据8位 NumberOfSegmentType:数据2位
        public override bool SetSegmentAndProgram(UInt32 iProgramId, NumberOfSegmentType iSegmentNum)
        {
            // Runs both steps in order, whatever the first one's outcome. The returned MStatus is
            // whatever the last step left, so a rejected program id returns the segment step's
            // status.
            SetSegmentNum(iSegmentNum);
            SetProgramId(iSegmentNum, iProgramId);
            return MStatus;
        }

        //命令3
        /// <summary>
        /// 写入先前源程序号，并确定当前的分段数
        /// </summary>
        /// <param name="iUseSegment"></param>
        /// <param name="iSegmentNum"></param>
        /// <returns></returns>
        public override bool SetUseSegment(int iUseSegment, NumberOfSegmentType iSegmentNum)
        {
            int segNum = 0;

            // Maps the segment grouping to its segment count, with 8 for any other value.
            switch (iSegmentNum)
            {
                case NumberOfSegmentType.EEight:
                    {
                        segNum = 8;
                        break;
                    }
                case NumberOfSegmentType.ETwelve:
                    {
                        segNum = 12;
                        break;
                    }
                case NumberOfSegmentType.ESixteen:
                    {
                        segNum = 16;
                        break;
                    }
                case NumberOfSegmentType.ETwenty:
                    {
                        segNum = 20;
                        break;
                    }
                case NumberOfSegmentType.EThirtyTwo:
                    {
                        segNum = 32;
                        break;
                    }
                default:
                    {
                        segNum = 8;
                        break;
                    }
            }
            // Only counts above the grouping's size and 0 are refused. A refused count sends
            // nothing and returns the MStatus left by an earlier call.
            if (iUseSegment > segNum || iUseSegment == 0)
            {
                return MStatus;
            }
            //write segnment paras
            //write nemphormomative parameter
            byte[] cmd = new byte[] { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x44, 0x41
                , 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30
                , 0x30, 0x34, 0x03, 0x31 };
            // The count is written as eight hex digits at offset 22, so 10 becomes 0000000A.
            // WriteCmd waits 50 for the reply.
            string strSegmentCount = iUseSegment.ToString("X8");
            var iCmd = StringFormat.StringToByte(strSegmentCount);
            for (int i = 0; i < iCmd.Length; i++)
            {
                cmd[i + 22] = iCmd[i];
            }

            return WriteCmd(cmd, 50);

        }

        ////命令4
        private bool SetSegmentNum(NumberOfSegmentType iSegmentNum)
        {
            //Change VariableArea to 0
            if (ChangeVariableArea())
            {
                //write Group No. forSegmentsetting
                byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x43, 0x34, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x34, 0x03, 0x37 };
                // The enum's numeric value is written as eight decimal digits at offset 22, not as
                // hex. This write happens only if ChangeVariableArea succeeded; otherwise the
                // method returns false.
                string strData = ((int)iSegmentNum).ToString("D8");
                var dataCmd = StringFormat.StringToByte(strData);
                for (int i = 0; i < dataCmd.Length; i++)
                {
                    cmd[i + 22] = dataCmd[i];
                }
                // After a successful write, Reset runs and a 3000 ms pause follows before Reset's
                // result is returned. A failed write returns false without resetting.
                if (WriteCmd(cmd, 100))
                {
                    //PID control operation mode
                    bool ret = Reset(10);
                    Thread.Sleep(3000);
                    return ret;
                }
                return false;
            }
            return false;
        }

        private bool SetProgramId(NumberOfSegmentType iSegmentNum, UInt32 iProgramId)
        {
            int progMaxNum = 0;
            // Each grouping allows a different highest program id: 32, 20, 16, 12 and 8 for 8, 12,
            // 16, 20 and 32 segments, and 8 for any other value.
            switch (iSegmentNum)
            {
                case NumberOfSegmentType.EEight:
                    {
                        progMaxNum = 32;
                        break;
                    }
                case NumberOfSegmentType.ETwelve:
                    {
                        progMaxNum = 20;
                        break;
                    }
                case NumberOfSegmentType.ESixteen:
                    {
                        progMaxNum = 16;
                        break;
                    }
                case NumberOfSegmentType.ETwenty:
                    {
                        progMaxNum = 12;
                        break;
                    }
                case NumberOfSegmentType.EThirtyTwo:
                    {
                        progMaxNum = 8;
                        break;
                    }
                default:
                    {
                        progMaxNum = 8;
                        break;
                    }
            }
            // Id 0, or an id above the limit, sends nothing and returns the prior MStatus.
            if (iProgramId > progMaxNum || iProgramId == 0)
            {
                return MStatus;
            }
            byte[] cmd = { 0x02, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x32, 0x43, 0x36, 0x30, 0x30, 0x30, 0x38, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x31, 0x03, 0x4C };
            // The id is written as eight hex digits at offset 22, so 12 becomes 0000000C.
            string strData = iProgramId.ToString("X8");
            var dataCmd = StringFormat.StringToByte(strData);
            for (int i = 0; i < dataCmd.Length; i++)
            {
                cmd[i + 22] = dataCmd[i];
            }
            return WriteCmd(cmd, 10);
        }


        //发送一段温度和时间,自动调用分段号
        private bool StructureCmd(int segmentId, double temperature, double times)
        {
            // The temperature is written first; the time write happens only if that succeeded.
            return WriteTempCmd(segmentId, temperature) && WriteTimeCmd(segmentId, times);
        }




        //digitalToHex
        private string GetHexChar(string value)
        {
            // Maps the decimal texts 10 through 15 to A through F and returns any other text
            // unchanged. It therefore yields a single hex digit only for inputs 0 to 15.
            string str = string.Empty;
            switch (value)
            {
                case "10":
                    {
                        str = "A";
                        break;
                    }
                case "11":
                    {
                        str = "B";
                        break;
                    }
                case "12":
                    {
                        str = "C";
                        break;
                    }
                case "13":
                    {
                        str = "D";
                        break;
                    }
                case "14":
                    {
                        str = "E";
                        break;
                    }
                case "15":
                    {
                        str = "F";
                        break;
                    }
                default:
                    {
                        str = value;
                        break;
                    }
            }
            return str;
        }

        private string ConvertHex(string value)
        {
            // Converts decimal text to hex text by repeated division by 16, putting each
            // remainder's digit in front. Example: 300 leaves remainder 12 (C) and 18; 18 leaves 2
            // and 1; so the result is 12C. Text that is not a non-negative integer throws from
            // UInt64.Parse.
            string num = string.Empty;
            while (UInt64.Parse(value) >= 16)
            {
                UInt64 factNum = UInt64.Parse(value);
                num = GetHexChar((factNum % 16).ToString()) + num;
                value = Math.Floor(Convert.ToDouble(factNum / 16)).ToString();
            }
            num = GetHexChar(value) + num;
            return num;
        }





        /// <summary>
        /// Shared read path. It sends cmd as stored, including its last byte, then checks that
        /// reply bytes 5 and 6 are 0x30. It takes the eight bytes before the first 0x03 as ASCII
        /// hex and stores the value divided by resultFactor in data[0]. MStatus ends true only if
        /// the header check passed, the marker sits past index 8, and the parse succeeded; later
        /// failures overwrite it and success never restores it. data[0] is written whenever the
        /// parse works, even after a failed header check. Example: 000003E8 with factor 100 gives
        /// 10.
        /// </summary>
        private bool ReadCmd(ref double[] data, byte[] cmd, int resultFactor, int waitTime)
        {
            byte[] recv = new byte[25];
            if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref recv, waitTime) < 0)
            {
                MStatus = false;
                return MStatus;
            }

            if (recv.Length > 7 && recv[5] == 0x30 && recv[6] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            byte[] buf = new byte[16];
            //读取返回值
            int k = 0;
            int index = 0;
            for (int i = 0; i < recv.Length; i++)
            {
                if (recv[i] == 0x03)
                {
                    index = i;
                    break;
                }
            }
            if (index > 8)
            {
                for (int i = (index - 8); i < index && i < recv.Length; i++)
                {
                    buf[k++] = recv[i];
                }
            }
            else
            {
                MStatus = false;
            }

            string strHex = System.Text.Encoding.ASCII.GetString(buf, 0, 8);
            try
            {
                var iNum = Int32.Parse(strHex, System.Globalization.NumberStyles.AllowHexSpecifier);
                data[0] = (double)iNum / resultFactor;
            }
            catch
            {
                // ignored
                MStatus = false;
            }


            return MStatus;
        }


        /// <summary>
        /// Sends cmd unchanged. Success requires reply bytes 7 through 14 to match a fixed pattern;
        /// a reply of 14 bytes or fewer fails.
        /// </summary>
        private bool OperateCmd(byte[] cmd, int waitTime)
        {
            byte[] recv = new byte[128];
            if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref recv, waitTime) < 0)
            {
                MStatus = false;
                return MStatus;
            }

            if (recv.Length > 14 && recv[7] == 0x33 && recv[8] == 0x30 && recv[9] == 0x30 && recv[10] == 0x35 && recv[11] == 0x30 && recv[12] == 0x30 && recv[13] == 0x30 && recv[14] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        /// <summary>
        /// Overwrites the last byte of the caller's array with the XOR of every byte between the
        /// first and the last. Callers can therefore patch payload digits without fixing that byte
        /// themselves. Success requires reply bytes 7 through 14 to match a fixed pattern that
        /// differs from OperateCmd's.
        /// </summary>
        private bool WriteCmd(byte[] cmd, int waitTime)
        {
            uint cmdSum = 0;
            for (int i = 1; i < cmd.Length - 1; i++)
            {
                cmdSum ^= cmd[i];
            }
            cmd[cmd.Length - 1] = (byte)(cmdSum);
            byte[] writeBuf = new byte[128];
            if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref writeBuf, waitTime) < 0)
            {
                MStatus = false;
                return MStatus;
            }
            if (writeBuf.Length > 14 && writeBuf[7] == 0x30 && writeBuf[8] == 0x31 && writeBuf[9] == 0x30 && writeBuf[10] == 0x32 && writeBuf[11] == 0x30 && writeBuf[12] == 0x30 && writeBuf[13] == 0x30 && writeBuf[14] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }
    }
}
