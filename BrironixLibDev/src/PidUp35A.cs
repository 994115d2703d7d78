/*
 * Talks to a temperature controller at device address 1 by building fixed 8- or 11-byte Modbus RTU
 * frames, sending them through the inherited mProtocolBase under lock(this), and judging success
 * from the first bytes of the reply. Reads go through ReadCmd, which turns two reply bytes into a
 * signed value divided by a scale factor. Writes go through WriteCmd or OperateCmd, which only
 * check the echoed address. Send uploads a program in a fixed order: stop, delete, write the
 * segment count and start temperature, write each segment, write the repeat settings, run, then
 * start. The pump methods pick a voltage from listMapVoltage and move mCurrentVol toward it in
 * fractional steps, and every exchange overwrites the shared MStatus flag.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Brironix.LibDev
{
    public class PidUp35A : PidObj
    {
        private readonly int _hundredFactor = 100;
        /// <summary>
        /// Serial-link constructor; the port and configuration state are held by PidObj.
        /// </summary>
        public PidUp35A(string comPortName, int baudRate, int dataBits, PidConfig cfg) : base(comPortName, baudRate, dataBits, cfg)
        {
           
        }         

        /// <summary>
        /// Network constructor taking a host and port; as with the serial form, the link lives in
        /// the base class.
        /// </summary>
        public PidUp35A(string ip, int port, PidConfig cfg) : base(ip, port, cfg)
        {

        }

        protected override bool CheckSerial()
        {
            // The probe frame is sent as written, with its own check bytes; the link counts as
            // alive only if the reply starts with address 1, function 3 and a byte count of 2, the
            // shape of a one-register read reply.
            byte[] cmd = new byte[] { 0x01, 0x03, 0x07, 0xD1, 0x00, 0x01, 0xD5, 0x47 };
            byte[] response = new byte[128];
            // Every exchange in this class locks on the instance, so reads, writes and pump
            // commands from different threads never interleave on mProtocolBase.
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, 10);
            }
            // If mProtocolBase is null nothing is sent, the buffer stays all zero and the header
            // check fails.
            if (response.Length >= 7 && response[0] == 0x01 && response[1] == 0x03 && response[2] == 0x02)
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
            //0107 D2 0001 25 47
            byte[] cmd = new byte[] { 0x01, 0x03, 0x07, 0xD2, 0x00, 0x01, 0x25, 0x47 };
            // Only data[0] receives the measured value, scaled down by decadeFactor from the base
            // class; other slots are left untouched.
            return ReadCmd(ref data, cmd, decadeFactor, 10);
        }

        public override bool ReadSm(ref double[] data)
        {
            byte[] cmd = new byte[] { 0x01, 0x03, 0x0E, 0x1A, 0x00, 0x01, 0xA7, 0x25 };
            // Sends the same frame as ReadWinTempLnpTemperature but divides by decadeFactor rather
            // than a fixed 10, with a shorter wait.
            return ReadCmd(ref data, cmd, decadeFactor, 5);
        }

        public override bool ReadPow(ref double[] data)
        {
            //0107 D4 0001 C5 46 
            byte[] cmd = new byte[] { 0x01, 0x03, 0x07, 0xD4, 0x00, 0x01, 0xC5, 0x46 };
            // The output value is always divided by a fixed 10 rather than decadeFactor, so raw
            // 0x01 0xF4 (500) yields 50.0.
            return ReadCmd(ref data, cmd, 10, 5);
        }
        /// <summary>
        /// Returns the controller's current segment as a zero-based index into
        /// mPidSendData.sendTimes: raw 3 becomes 2, while raw 0 stays 0. If nothing is sent, the
        /// zeroed reply also gives segment 0.
        /// </summary>
        private int ReadSegment()
        {
            int segment = 0;
            double[] data = new double[2];
            byte[] cmd = new byte[] { 0x01, 0x03, 0x07, 0xDF, 0x00, 0x01, 0x84, 0x88 };
            // Check bytes are recomputed before sending, replacing the two literal trailing bytes.
            modbus_crc16(ref cmd);
            ReadCmd(ref data, cmd, 1, 5);
            segment = (int)data[0];
            if (segment > 0)
            {
                segment--;
            }
            return segment;
        }
        /* -----------------------------------------
        * 功能：读取剩余的时间
        * 参数：无
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool ReadRemainTime(int segment, ref double passTimes, ref double remainTimes)
        {
            //0107 E0 0001 D5 48
            int remainTime = 9999;
            // Remaining program time is the device's remaining time for the running segment plus
            // the planned times of all later segments; elapsed time is PidSpendTotalTime minus
            // that sum.
            byte[] cmd = new byte[] { 0x01, 0x03, 0x07, 0xE0, 0x00, 0x01, 0xD5, 0x48 };
            modbus_crc16(ref cmd);
            byte[] response = new byte[25];
            // A negative SendCommand result counts as a failed exchange, and both output arguments
            // are left as the caller passed them.
            lock (this)
            {
                if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref response, 10) < 0)
                {
                    MStatus = false;
                    return MStatus;
                }
            }
            if (response.Length >= 7 && response[0] == 0x01 && response[1] == 0x03)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
                return MStatus;
            }
            byte[] data = new byte[16];
            int index = 0;
            for (int i = 3; i < 5 && i < response.Length; i++)
            {
                data[index++] = response[i];
            }
            // Remaining time of the running segment, read as a signed 16-bit value from reply
            // bytes 3 and 4.
            remainTime = (short)((data[0] << 8) | data[1]);

            // With no uploaded program, both outputs are 0 even though the device replied.
            if (mPidSendData == null || !(mPidSendData.sendTimes.Count > 0))
            {
                passTimes = 0;
                remainTimes = 0;
            }
            else
            {
                // Example: segment 1, sendTimes {10,20,30,40} and a device value of 5 adds 30 and
                // 40 to give 75; with PidSpendTotalTime 100, passTimes becomes 25 and remainTimes
                // 75.
                for (int i = segment + 1; i < mPidSendData.sendTimes.Count; i++)
                {
                    remainTime += (int)(mPidSendData.sendTimes[i]);
                }
                // avgRemainTime is the total divided by RunningTimes+1; RunningIndex advances
                // whenever the computed remaining time is at least that average and a total is
                // set.
                double avgRemainTime = (PidSpendTotalTime / (RunningTimes + 1));
                if (avgRemainTime <= remainTime && PidSpendTotalTime > 0)
                {
                    RunningIndex++;
                }
                // Without a positive total, both outputs are 0.
                if (PidSpendTotalTime > 0)
                {
                    passTimes = (int)PidSpendTotalTime - remainTime;
                    remainTimes = remainTime;
                }
                else
                {
                    passTimes = 0;
                    remainTimes = 0;
                }
            }
            return MStatus;
        }

        /// <summary>
        /// Returns 1 when the given segment raises the set temperature by at most 0.5 over the
        /// previous segment and remainTime is below the total minus the planned time through this
        /// segment plus 10; otherwise -1, including for segment 0 or no program. Example: temps
        /// {20,50,50}, times {10,30,60}, total 100, segment 2 gives a rise of 0 and a threshold of
        /// 100-100+10 = 10, so remainTime 5 returns 1.
        /// </summary>
        private int IsStandbyTemperature(int segment, int remainTime)
        {
            if (segment <= 0 || mPidSendData == null)
            {
                return -1;
            }
            double increaseTemperature =
                 mPidSendData.sendTemps[segment] - mPidSendData.sendTemps[segment - 1];
            double curSpendTime = 0;
            for (int i = 0; i <= segment; i++)
            {
                curSpendTime += mPidSendData.sendTimes[i];
            }
            //用程序设定的总时间-程序剩余时间，如果该段有采用时间控温，则不到设定时间，不具有代表性。
            curSpendTime = PidSpendTotalTime - curSpendTime + 10;
            if (increaseTemperature <= 0.5 && remainTime < curSpendTime)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Fills a six-slot status array rather than just the set value: data[0] measured value,
        /// data[1] set value, data[2] elapsed time, data[3] remaining time, data[4] mode, data[5]
        /// zero-based segment. data needs at least six elements.
        /// </summary>
        public override bool ReadSp(ref double[] data)
        {
            //0107 D3 0001 7487
            byte[] cmd = new byte[] { 0x01, 0x03, 0x07, 0xD3, 0x00, 0x01, 0x74, 0x87 };
            bool ret = ReadCmd(ref data, cmd, decadeFactor, 10);
            // The set value is read into data[0] first and moved to data[1] before the measured
            // value overwrites data[0].
            data[1] = data[0];
            double[] pv = new double[2];
            // ret is true only if both the set-value read and the measured-value read succeeded;
            // segment, time and mode reads do not affect it.
            ret &= ReadPv(ref pv);
            data[0] = pv[0];

            data[5] = ReadSegment();
            double passTimes = -1;
            double remainTimes = -1;
            // The segment just read is passed on, so the remaining-time sum starts after the
            // running segment.
            ReadRemainTime((int)data[5], ref passTimes, ref remainTimes);
            data[2] = passTimes;
            data[3] = remainTimes;
            double[] modeData = new double[2];
            ReadMode(ref modeData);
            data[4] = modeData[0];
            int i = 3;
            // The whole sequence is repeated up to three times, but only while mode, measured
            // value and set value are all exactly zero, which is treated as a failed read; each
            // retry replaces ret.
            while (i-- > 0)
            {
                if (data[4] == 0 && data[0] == 0 && data[1] == 0)
                {
                    ret = ReadCmd(ref data, cmd, decadeFactor, 10);
                    data[1] = data[0];
                    pv = new double[2];
                    ret &= ReadPv(ref pv);
                    data[0] = pv[0];

                    data[5] = ReadSegment();
                    passTimes = -1;
                    remainTimes = -1;
                    ReadRemainTime((int)data[5], ref passTimes, ref remainTimes);
                    data[2] = passTimes;
                    data[3] = remainTimes;
                    modeData = new double[2];
                    ReadMode(ref modeData);
                    data[4] = modeData[0];
                }
            }
            return ret;
        }

        public bool ReadMode(ref double[] data)
        {
            // The mode register is parsed as unsigned, so the reply 01 03 02 00 09 gives data[0] =
            // 9. A reply without the same address and function bytes and a byte count of 2 leaves
            // data[0] unchanged.
            byte[] cmd = new byte[] { 0x01, 0x03, 0x07, 0xD7, 0x00, 0x01, 0x35, 0x46 };
            // 01 03 02 00 09 38 CD 
            byte[] response = new byte[16];
            lock (this)
            {
                if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref response, 10) < 0)
                {
                    MStatus = false;
                    return MStatus;
                }
                if (cmd[0] == response[0] && cmd[1] == response[1] && response[2] == 0x02)
                {
                    byte[] recvBytes = new byte[2] { response[3], response[4] };
                    data[0] = HexbyteToDecDouble(recvBytes);
                    MStatus = true;
                }
                else MStatus = false;
            }
            return MStatus;
        }
        protected override bool SendOnePoint()
        {
            if (mPidSendData == null)
            {
                return false;
            }
            // GetOnePoint returns the time at index 0 and the temperature at index 1; the points
            // are split into parallel arrays in program order before Send uploads them.
            double[] tempArr = new double[mPidSendData.Count];
            double[] timeArr = new double[mPidSendData.Count];
            for (int i = 0; i < mPidSendData.Count; i++)
            {
                double[] nRet = mPidSendData.GetOnePoint(i);
                timeArr[i] = nRet[0];
                tempArr[i] = nRet[1];
            }
            return Send(tempArr, timeArr);
        }
        /* -----------------------------------------
        * 功能：Program Construction
        * 参数：温度值
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        public bool Send(double[] temp, double[] time)
        {
            // Upload order matters: the program is stopped and deleted before any segment is
            // written, and it is started only after the run command and a 300 ms pause. temp must
            // be non-empty, and time must be at least as long as temp.
            /*Stop*/
            StartOrStop(false);
            /*Delete*/
            DelProgram(1);
            /*Write the Number of program segments */
            WriteProgram(1);
            /*Write the initial value of the program */
            WriteStartTemp(temp[0]);
            // Each segment writes its temperature, then its time. The first segment whose writes
            // fail aborts the upload, leaving the controller stopped with a partial program.
            for (int i = 0; i < temp.Length; i++)
            {
                if (!StructureCmd(i, temp[i], time[i]))
                {
                    return MStatus;
                }
                Thread.Sleep(10);
            }
            /*Write Program running Number of times*/
            WriteProgramRepeat(temp.Length);
            /*Run*/
            RunProgram(1);
            Thread.Sleep(300);
            StartOrStop(true);
            // Only a segment failure returns early; otherwise the result is MStatus from the final
            // start command, whatever the earlier writes returned.
            return MStatus;
        }
        /* -----------------------------------------
        * 功能：开始 or 停止
        * 参数：
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        protected override bool StartOrStop(bool isStart)
        {
            // Stop writes value 0 and start writes value 1 to the same register; modbus_crc16 then
            // rewrites the last two bytes, so the hard-coded check bytes are replaced either way.
            byte[] cmd = new byte[] { 0x01, 0x06, 0x9, 0xB, 0x00, 0x00, 0x4A, 0x55 };
            if (isStart)
            {
                cmd[0x05] = 0x01;
                cmd[0x06] = 0x8b;
                cmd[0x07] = 0x95;
            }
            modbus_crc16(ref cmd);
            return OperateCmd(cmd, 10);
        }
        public override bool SetTimeUnit(TimeUintType euTimeUnit)
        {
            return true;
        }
        /* -----------------------------------------
        * 功能：写程序段
        * 参数：iSegmentNum 段数
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool WriteProgram(int iSegmentNum)
        {
            /*协议规定写入经常使用区,EEP?ROM断电保存一次写入即可, RAM写入是改变不变的等待时间*/
            byte[] cmd =new byte[8]{ 0x01,0x06,0x20,0x08,0x00,0x00,0x93,0xC8};

            byte[] runOrEdit1 = new byte[8]{ 0x01,0x06,0x1F,0x40,0x00,0x01,0x93,0xC8 };
            byte[] runOrEdit2 = new byte[8]{ 0x01,0x06,0x1F,0xA4,0x00,0x01,0x93,0xC8 };
            // The segment count goes big-endian into bytes 4 and 5, so 1 gives 0x00 0x01.
            cmd[4] = (byte)(iSegmentNum >> 8);
            cmd[5] = (byte)(iSegmentNum);
            modbus_crc16(ref cmd);
            modbus_crc16(ref runOrEdit1);
            modbus_crc16(ref runOrEdit2);
            // Two fixed frames writing value 1 are sent before the segment-count frame; only the
            // last frame's result is returned.
            WriteCmd(runOrEdit1, 10);
            WriteCmd(runOrEdit2, 10);
            return WriteCmd(cmd, 10);
        }
        /* -----------------------------------------
        * 功能：删除程序
        * 参数：
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool DelProgram(int iSegmentNum)
        {
            byte[] cmd = new byte[] { 0x01, 0x06, 0x23, 0x1E, 0x00, 0x01, 0xF3, 0xC8 };
            byte[] runOrEdit = new byte[] { 0x01, 0x06, 0x23, 0x1F, 0x00, 0x01, 0xF3, 0xC8 };
            cmd[4] = (byte)(iSegmentNum >> 8);
            cmd[5] = (byte)(iSegmentNum);
            modbus_crc16(ref cmd);
            // The first frame gets a wait of 100, longer than the other writes, and only the
            // second frame's result is returned.
            WriteCmd(cmd, 100);
            modbus_crc16(ref runOrEdit);
            return WriteCmd(runOrEdit, 10);
        }
        /* -----------------------------------------
        * 功能：运行程序
        * 参数：
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool RunProgram(int iSegmentNum)
        {
            byte[] cmd = new byte[] { 0x01, 0x06, 0x09, 0x11, 0x00, 0x00, 0xF3, 0xC8 };
            // iSegmentNum goes big-endian into the value bytes, and the check bytes are recomputed
            // before sending.
            cmd[4] = (byte)(iSegmentNum >> 8);
            cmd[5] = (byte)(iSegmentNum);
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 10);
        }
        /* -----------------------------------------
        * 功能：写入程序运行次数
        * 参数：segment 段数
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool WriteProgramRepeat(int segment)
        {
            // A negative RunningTimes is forced to 1 and stored back, so it also changes the
            // divisor used in ReadRemainTime; zero is sent as is.
            if (RunningTimes < 0)
            {
                RunningTimes = 1;
            }
            byte[] cmd = new byte[] { 0x01, 0x06, 0x1F, 0x59, 0x00, 0x00, 0x93, 0xC8 };
            byte[] cmdEndMode = new byte[] { 0x01, 0x06, 0x1F, 0x5A, 0x00, 0x01, 0x93, 0xC8 };//结束方式 原处保直才行
            byte[] cmdSegment = new byte[] { 0x01, 0x06, 0x1F, 0x5B, 0x00, 0x01, 0x93, 0xC8 };
            cmd[4] = (byte)(RunningTimes >> 8);
            cmd[5] = (byte)RunningTimes;
            cmdEndMode[4] = 0x00;
            cmdEndMode[5] = 0x01;
            // segment is the number of program points from Send, so 5 points give 0x00 0x05.
            cmdSegment[4] = (byte)(segment >> 8);
            cmdSegment[5] = (byte)segment;
            modbus_crc16(ref cmd);
            modbus_crc16(ref cmdEndMode);
            modbus_crc16(ref cmdSegment);
            // Sent in order: end mode 1, segment count, then repeat count; only the repeat-count
            // write decides the result.
            WriteCmd(cmdEndMode, 10);
            WriteCmd(cmdSegment, 10);
            return WriteCmd(cmd, 10);
        }
        /* -----------------------------------------
        * 功能：设定超温报警值
        * 参数： dOverTempAlarm - 超温阈值
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        public override bool SetOverTempAlarm(double dOverTempAlarm)
        {
            return true;
        }
        /* -----------------------------------------
        * 功能：设定起始温度
        * 参数： dStartTemp - 起始温度
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool WriteStartTemp(double dStartTemp)
        {
            byte[] cmd = new byte[] { 0x01, 0x06, 0x20, 0x0A, 0x00, 0x00, 0xF3, 0xC8 };
            // The start temperature is multiplied by decadeFactor, truncated and sent as its low 16
            // bits, high byte first, as the segment writes do. The register bytes are rewritten
            // with the same value the literal already holds.
            ushort startTemperature = (ushort)(int)(dStartTemp * decadeFactor);
            int registerValue = 0x200A;
            cmd[2] = (byte)(registerValue >> 8);
            cmd[3] = (byte)registerValue;
            cmd[4] = (byte)(startTemperature >> 8);
            cmd[5] = (byte)(startTemperature);
            modbus_crc16(ref cmd);
             return WriteCmd(cmd, 10);
        }
        /* -----------------------------------------
        * 功能
        * 参数：写入段温度指令
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool WriteTempCmd(int segmentId, double temperature)
        {
            // An 11-byte multi-register write frame: register address in bytes 2-3, one register,
            // byte count 2, value in bytes 7-8, check bytes last. Each segment has its own
            // register at 0x200B plus segmentId, so segment 3 lands at 0x200E.
            byte[] cmd = new byte[] { 0x01, 0x10, 0x20, 0x0B, 0x00, 0x01, 0x02, 0x00, 0x00, 0xF3, 0xC8 };
            // The scaled temperature is truncated toward zero before its low 16 bits are sent.
            int enterTemperatureValue = (int)(temperature * decadeFactor);
            uint registerAddress = (uint)(0x0000200B + segmentId);
            cmd[2] = (byte)(registerAddress >> 8);
            cmd[3] = (byte)registerAddress;
            cmd[7] = (byte)(enterTemperatureValue >> 8);
            cmd[8] = (byte)enterTemperatureValue;
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 20);
        }
        /* -----------------------------------------
        * 功能
        * 参数：写入段温度保温时间
        * 返回：
        * 日期:2018.11.1
        * 修改：
        * -----------------------------------------*/
        private bool WriteTimeCmd(int segmentId, double times)
        {
            byte[] cmd = new byte[] { 0x01, 0x10, 0x20, 0x0B, 0x00, 0x01, 0x02, 0x00, 0x00, 0xF3, 0xC8 };
            // Time registers start at 0x219B, so segment 0 uses 0x219B and segment 2 uses 0x219D;
            // the time is sent unscaled, high byte first.
            uint registerAddress = (uint)(0x0000219B + segmentId);
            cmd[2] = (byte)(registerAddress >> 8);
            cmd[3] = (byte)registerAddress;
            cmd[7] = (byte)((ushort)times >> 8);
            cmd[8] = (byte)(times);
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 20);
        }
        public override bool SetSegmentAndProgram(uint iProgramId, NumberOfSegmentType iSegmentNum)
        {
            return MStatus;
        }
        public override bool SetUseSegment(int iUseSegment, NumberOfSegmentType iSegmentNum)
        {
            return true;
        }
        private bool SetSegmentNum(NumberOfSegmentType iSegmentNum)
        {
            byte[] cmd = new byte[] { 0x01, 0x10, 0x1E, 0x41, 0x00, 0x00, 0xF3, 0xC8 };
            // Writes the enum's numeric value big-endian into bytes 4 and 5, with freshly computed
            // check bytes.
            cmd[4] = (byte)((int)iSegmentNum >> 8);
            cmd[5] = (byte)((int)iSegmentNum);
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 50);
        }
        private bool SetProgramId(NumberOfSegmentType iSegmentNum, uint iProgramId)
        {
            return true;
        }

        private bool StructureCmd(int segmentId, double temperature, double times)
        {
            // Both writes always run: the time write is still attempted after a failed temperature
            // write, and the result is true only if both succeed.
            bool ret = WriteTempCmd(segmentId, temperature);
            ret &= WriteTimeCmd(segmentId, times);
            return ret;
        }
        /// <summary>
        /// Standard Modbus RTU CRC-16: it starts from 0xFFFF with reflected polynomial 0xA001 over
        /// every byte except the last two, which are then overwritten with the CRC, low byte first.
        /// Callers must leave two spare slots at the end; the array is changed in place and the CRC
        /// is also returned.
        /// </summary>
        private static ushort modbus_crc16(ref byte[] pDataBytes)
        {
            ushort wCrc = 0xffff;
            ushort polyCrc = 0xA001;//反转0x8005
            //校验数据 除去末尾CRC校验
            for (int i = 0; i < pDataBytes.Length - 2; i++)
            {
                wCrc ^= pDataBytes[i];
                for (int j = 0; j < 8; j++)
                {
                    // 其实相当于unsigned short，_wCRC&0x0001，判断最末位是否为1
                    if ((wCrc & 0x0001) == 1)
                    {
                        wCrc >>= 1;
                        wCrc ^= polyCrc;
                    }
                    else
                    {
                        wCrc >>= 1;
                    }
                }
            }
            pDataBytes[pDataBytes.Length - 1] = (byte)(wCrc >> 8);
            pDataBytes[pDataBytes.Length - 2] = (byte)wCrc;
            return wCrc;
        }

        /// <summary>
        /// Converts reply bytes 3 and 4 to a signed 16-bit value divided by resultFactor: 0x00 0xFA
        /// with factor 10 gives 25.0, and 0xFF 0x38 gives -20.0. data[0] is written even when
        /// MStatus is false; with no mProtocolBase the bytes are zero and the value is 0.
        /// </summary>
        private bool ReadCmd(ref double[] data, byte[] cmd, int resultFactor, int waitTime)
        {
            byte[] response = new byte[25];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, waitTime);
            }
            if (response.Length >= 7 && response[0] == 0x01 && response[1] == 0x03)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            byte[] bytes = new byte[4];
            int index = 0;
            for (int i = 3; i < 5 && i < response.Length; i++)
            {
                bytes[index++] = response[i];
            }
            short pvValue = (short)((bytes[0] << 8) | bytes[1]);
            data[0] = pvValue / (double)resultFactor;
            return MStatus;
        }

        private bool OperateCmd(byte[] cmd, int waitTime)
        {
            byte[] response = new byte[128];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, waitTime);
            }
            // Success needs only address 1 in the first reply byte; the function byte is not
            // compared.
            if (response.Length >= 7 && response[0] == 0x01)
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
        /// Uses the same acceptance check as OperateCmd and serves every program-upload write.
        /// </summary>
        private bool WriteCmd(byte[] cmd, int waitTime)
        {
            //01 06 09 0B 00 00 CB 57
            //01 06 09 0B 00 01 8A 55
            //01 10 20 0B 00 01 02 00 32 F3 C8
            byte[] response = new byte[128];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, waitTime);
            }
            if (response.Length >= 7 && response[0] == 0x01)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }
        public override bool SetWinTempLnpVolt(double volt, bool isHeat)
        {
            //write 12602 == 1  reg 0xB00 
            //Address Function Param Param    vaule  HighCRC LowCRC
            //  01     06        12         02     14    C9     70 //预制电压
            //0x01 0x06 0x0B 0x00 0x00 0x01 0x8B 0xCA // 使用预制电压
            //0x01 0x06 0x0C 0x1B 0x00 0x00 0xF9 0xF7 //关闭
            byte[] cmd = new byte[] { 0x01, 0x06, 0x12, 0x58, 0x00, 0x00, 0x00, 0x00 };
            // Heating and cooling use neighbouring registers chosen by the low address byte. The
            // voltage is rounded to a whole number before scaling by 100, so 12.6 V becomes 13 and
            // is sent as 1300, bytes 0x05 0x14.
            if (mProtocolBase!= null)
            {
                if (isHeat)
                    cmd[3] = 0x57;
                else
                    cmd[3] = 0x58;
                int cmdVolt = Convert.ToInt32(volt) * _hundredFactor;
                cmd[4] = (byte)((cmdVolt & 0xff00) >> 8);
                cmd[5] = (byte)(cmdVolt & 0xff);
                // Check bytes are computed over the first six bytes and stored low byte first in
                // bytes 6 and 7.
                CalcCrc18(cmd, 0, 6, ref cmd[6], ref cmd[7]);
                byte[] response = new byte[16];
                lock (this)
                {
                    mProtocolBase.SendCommand(cmd, ref response, 20);
                    if (cmd[0] == response[0] && cmd[1] == response[1])
                    {
                        MStatus = true;
                    }
                    else
                    {
                        MStatus = false;
                    }
                }
            }
            else
                MStatus = false;
            return MStatus;
        }
        public override bool GetWinTempLnpVolt(ref double volt)
        {
            // Reads the same register that SetWinTempLnpVolt writes when isHeat is false. volt
            // receives the raw unsigned register value, so a stored 1300 comes back as 1300.
            byte[] cmd = new byte[] { 0x01, 0x03, 0x12, 0x58, 0x00, 0x01, 0x00, 0x00 };
            CalcCrc18(cmd, 0, 6, ref cmd[6], ref cmd[7]);
            byte[] response = new byte[16];
            lock (this)
            {
                if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref response, 20) < 0)
                {
                    MStatus = false;
                    return MStatus;
                }
                if ((response[0] == 0x01) && (response[1] == 0x03) && (response[2] == 0x02))
                {
                    byte[] recvBytes = new byte[2] { response[3], response[4] };
                    volt = Convert.ToInt32(HexbyteToDecDouble(recvBytes));
                    MStatus = true;
                }
                else MStatus = false;
            }
            return MStatus;
        }
        public override bool SendWinTempLnpOnePoint(double sv, int sig, ref double temperature)
        {
            // The pump temperature is always read first into temperature, whichever branch
            // follows.
            temperature = ReadWinTempLnpTemperature();
            // With no voltage list, the selection is reset and false is returned. An empty list
            // resets it and sets the pump voltage to 0. Otherwise the map entry for segment sig
            // and set value sv is used; if none matches, true is returned without a write.
            if (mSendVol == null)
            {
                mSendVolIndex = 0;
                curMapVoltage = null;
                return false;
            }
            else if (mSendVol.Count > 0)
            {
                curMapVoltage = GetWinTempLnpSendVol(sig, sv);
                if (curMapVoltage == null)
                {
                    return true;
                }

                double vol = 0;
                // Each call moves the voltage a fraction of the way from mCurrentVol to the
                // target. Going from 0 toward 20 V, a gap of 20 gives ratio 0.25 and 5 V; the next
                // gap of 15 gives 8.75 V. mCurrentVol is updated before the write, so it advances
                // even if the device does not acknowledge.
                if (curMapVoltage.isHeatActive)
                {
                    vol = mCurrentVol + (curMapVoltage.heatingVol - mCurrentVol) * GetWinTempLnpSplitRadio(curMapVoltage.heatingVol);
                    mCurrentVol = vol;
                    return SetWinTempLnpVolt(vol, curMapVoltage.isHeatActive);
                }
                else
                {
                    vol = mCurrentVol + (curMapVoltage.coolingVol - mCurrentVol) * LnpGetSplitRadio(curMapVoltage.coolingVol);
                    mCurrentVol = vol;
                    return SetWinTempLnpVolt(vol, curMapVoltage.isHeatActive);
                }
            }
            else
            {
                mSendVolIndex = 0;
                curMapVoltage = null;
                // Close pump --> Vol == 0V shut down pump
                return SetWinTempLnpVolt(0, false);

            }
        }

        /// <summary>
        /// Step fraction from the gap to mCurrentVol: over 10 gives 0.25, over 6 gives 0.3, over 4
        /// gives 0.4, otherwise 0.5. The float literals are widened, so 0.3f is slightly above 0.3.
        /// This one serves cooling targets.
        /// </summary>
        private double LnpGetSplitRadio(double vol)
        {
            double radio = 0.5;
            double delt = Math.Abs(vol - mCurrentVol);
            if (delt > 10)
            {
                radio = 0.25;
            }
            else if (delt > 6)
            {
                radio = 0.3f;
            }
            else if (delt > 4)
            {
                radio = 0.4f;
            }
            else
            {
                radio = 0.5f;
            }
            return radio;
        }
        /// <summary>参数</summary>
        /// <returns bool>
        /// <remarks>清空</remarks>
        public override bool ClearWinTempLnpSendVol()
        {
            // The selection and index are cleared before 0 V is written, so local state is reset
            // even if the pump write fails.
            curMapVoltage = null;
            mSendVol.Clear();
            mSendVolIndex = 0;
            MStatus = SetWinTempLnpVolt(0, false);
            return MStatus;
        }
        public override bool ChangeWinTempLnpControlModel(eControlType model)
        {
            byte[] cmd =new byte[8] {  0x01, 0x06, 0x0E, 0x1B, 0x00, 0x00, 0xFB, 0x25 };
            if (mProtocolBase != null)
            {
                // Any model other than eCloseLiquidPump writes value 1, just like eOpenLiquidPump.
                // The check bytes come prebuilt with each value rather than being computed.
                switch (model)
                {
                    case eControlType.eOpenLiquidPump:
                        cmd[5] = 0x01;
                        cmd[6] = 0x3A;
                        cmd[7] = 0xE5;
                        break;
                    case eControlType.eCloseLiquidPump:
                        cmd[5] = 0x00;
                        cmd[6] = 0xFB;
                        cmd[7] = 0x25;
                        break;
                    default:
                        cmd[5] = 0x01;
                        cmd[6] = 0x3A;
                        cmd[7] = 0xE5;
                        break;
                }
             
                byte[] response = new byte[16];
                lock (this)
                {
                    mProtocolBase.SendCommand(cmd, ref response, 30);
                    if (response[0] == cmd[0] && response[1] == cmd[1])
                    {
                        MStatus = true;
                    }
                    else
                        MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        public double ReadWinTempLnpTemperature()
        {
            double result = 9999;
            // Sends the same frame as ReadSm, with check bytes recomputed. Reply bytes 3-4 are
            // signed and divided by a fixed 10, so 0xFF 0x9C gives -10.0. 9999 is returned when
            // nothing is sent, SendCommand reports failure, or the reply header differs.
            byte[] cmd =new byte[] {0x01, 0x03, 0x0E, 0x1A, 0x00, 0x01, 0xA7, 0x25 };
            byte[] response = new byte[128];
            CalcCrc18(cmd, 0, 6, ref cmd[6], ref cmd[7]);           
            lock (this)
            {
                if (mProtocolBase == null || mProtocolBase.SendCommand(cmd, ref response, 20) < 0)
                {
                    MStatus = false;
                }
                else if ((response[0] == 0x01) && (response[1] == 0x03))
                {
                    byte[] recvBytes = new byte[2] { response[3], response[4] };
                    result = ParserData(recvBytes) / 10.0;
                    MStatus = true;
                }
                else
                {
                    result = 9999;
                    MStatus = false;
                }
            }
            return result;
        }
        /// <summary>
        /// sig indexes mSendVol directly, 1 ≤ sig &lt; its count. A temperature band matches when
        /// minTemperature &lt; sv ≤ maxTemperature. With a zero recorded ratio, the first band
        /// match whose own ratio limits are both zero wins; otherwise the first band match with
        /// minRadio &lt; ratio ≤ maxRadio wins.
        /// </summary>
        MapVoltage GetWinTempLnpSendVol(int sig, double sv)
        {
            MapVoltage curVol = null;
            if (sig <= 0 || sig >= mSendVol.Count)
            {
                return curVol;
            }
            double recordCurRadio = mSendVol[sig].radio;
            if (Math.Abs(recordCurRadio) < 0.000001)
            {
                foreach (MapVoltage item in listMapVoltage.mapVoltages)
                {
                    if (item.minTemperature < sv &&
                        item.maxTemperature >= sv &&
                        Math.Abs(item.minRadio) < 0.000001 &&
                        Math.Abs(item.maxRadio) < 0.000001)
                    {
                        curVol = item;
                        break;
                    }
                }
            }
            else
            {
                int findcnt = 0;
                foreach (MapVoltage item in listMapVoltage.mapVoltages)
                {
                    if (item.minTemperature < sv && item.maxTemperature >= sv)
                    {
                        findcnt++;
                        if (item.minRadio < recordCurRadio && recordCurRadio <= item.maxRadio)
                        {
                            curVol = item;
                            break;
                        }
                        else
                        {
                            // If more than ColCnt band matches pass without a ratio match, the
                            // current one is taken, so ColCnt 3 makes the fourth band match the
                            // fallback. null is returned when nothing is chosen.
                            if (findcnt > listMapVoltage.ColCnt)
                            {
                                findcnt = 0;
                                curVol = item;
                                break;
                            }
                        }
                    }
                }
            }
            return curVol;
        }
        /// <summary>
        /// Uses the same thresholds as LnpGetSplitRadio; this one serves heating targets.
        /// </summary>
        double GetWinTempLnpSplitRadio(double vol)
        {
            double radio = 0.5;
            double delt = Math.Abs(vol - mCurrentVol);
            if (delt > 10)
            {
                radio = 0.25;
            }
            else if (delt > 6)
            {
                radio = 0.3f;
            }
            else if (delt > 4)
            {
                radio = 0.4f;
            }
            else
            {
                radio = 0.5f;
            }
            return radio;
        }
        /// <summary>
        /// Puts the CRC low byte in leftByte and the high byte in rightByte, the same order
        /// modbus_crc16 writes, relying on Crc18 returning the high byte first.
        /// </summary>
        void CalcCrc18(byte[] buffer, int start, int len, ref byte leftByte, ref byte rightByte)
        {
            byte[] retArray = Crc18(buffer, start, len);
            leftByte = retArray[1];
            rightByte = retArray[0];
        }
        /// <summary>
        /// Computes the same CRC as modbus_crc16 over a chosen span without touching the buffer. It
        /// returns null for a null or empty buffer, a negative start, or a span past the end; len 0
        /// means up to the end.
        /// </summary>
        public static byte[] Crc18(byte[] buffer, int start = 0, int len = 0)//CRC-16
        {
            if (buffer == null || buffer.Length == 0)
                return null;
            if (start < 0)
                return null;
            if (len == 0)
                len = buffer.Length - start;
            int end = start + len;
            if (end > buffer.Length)
                return null;
            ushort wCrc = 0xFFFF;
            for (int i = start; i < end; i++)
            {
                wCrc ^= buffer[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((wCrc & 1) > 0)
                        wCrc = (ushort)((wCrc >> 1) ^ 0xA001);
                    else
                        wCrc >>= 1;
                }
            }

            // GetBytes yields host byte order; on a little-endian host, the reverse puts the high
            // byte first.
            byte[] retBytes = BitConverter.GetBytes(wCrc);
            Array.Reverse(retBytes);
            return retBytes;
        }
        public static double ParserData(byte[] byteRecv)
        {
            // Two bytes, high byte first, read as a signed 16-bit value: 0xFF 0xFE gives -2.
            return (short)((byteRecv[0] << 8) | byteRecv[1]);
        }

        /// <summary>
        /// Builds an upper-case hex string and parses it as an unsigned number, so 0xFF 0xFE gives
        /// 65534, unlike ParserData. The parsed value is always whole, so the rounding leaves it
        /// unchanged.
        /// </summary>
        public static double HexbyteToDecDouble(byte[] bytes)
        {
            string hex = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)

                {

                    hex += bytes[i].ToString("X2");
                }
            }

            double dec = Int32.Parse(hex, NumberStyles.AllowHexSpecifier); //以大X二位十六进制方式解析 
            return Math.Round(dec, 2);
        }
    }
}
