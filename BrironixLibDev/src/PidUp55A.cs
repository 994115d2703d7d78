/*
 * Drives a temperature controller with Modbus RTU frames sent to slave address 1. It checks the
 * device is present, reads the present value and the setpoint, switches purge on and off, and
 * uploads a segment program of temperatures and times. Send stops the program, prepares and clears
 * it, writes the start temperature and every segment, writes the repeat and segment counts,
 * selects the program and then starts it. ReadSp builds a status array from device reads combined
 * with the segment data in mPidSendData and with PidSpendTotalTime. All traffic passes through
 * ReadCmd, WriteCmd or OperateCmd, which lock on the instance around mProtocolBase and set MStatus
 * from the reply header.
 */
using System.Collections.Generic;
using System.Threading;

namespace Brironix.LibDev
{
    public class PidUp55A : PidObj
    {
        public PidUp55A(string comPortName, int baudRate, int dataBits, PidConfig cfg)
            : base(comPortName, baudRate, dataBits, cfg)
        {
        }

        public PidUp55A(string ip, int port, PidConfig cfg) : base(ip, port, cfg)
        {
        }

        /// <summary>
        /// Presence test: it sends a fixed read request and accepts the device only when the reply
        /// starts with address 1, function 3 and a byte count of 2, meaning one register of data.
        /// The result is stored in MStatus and also returned.
        /// </summary>
        protected override bool CheckSerial()
        {
            byte[] cmd = {0x01, 0x03, 0x07, 0xd1, 0x00, 0x01, 0xd5, 0x47};
            byte[] response = new byte[128];
            // The lock on this instance keeps request and reply pairs from interleaving with other
            // calls on the same driver. When mProtocolBase is null the send is skipped, and the
            // zero-filled buffer then fails the header check, so MStatus becomes false.
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, 10);
            }
            if (response.Length >= 7 && response[0] == 1 && response[1] == 3 && response[2] == 0x02)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        //读当前温度
        public override bool ReadPv(ref double[] data)
        {
            // Reads one register through ReadCmd and divides the signed raw word by decadeFactor.
            // For example, a raw 253 with a decadeFactor of 10 gives 25.3.
            byte[] cmd = {0x01, 0x03, 0x07, 0xd2, 0x00, 0x01, 0x25, 0x47};
            return ReadCmd(ref data, cmd, decadeFactor, 5);
        }

        //读设定的温度
        public override bool ReadSm(ref double[] data)
        {
            // Follows the same path as ReadPv but reads a different register. Only data[0] is
            // written.
            byte[] cmd = {0x01, 0x03, 0x0E, 0x1A, 0x00, 0x01, 0xA7, 0x25};
            return ReadCmd(ref data, cmd, decadeFactor, 5);
        }

        public override bool OpenPurge()
        {
            // Uses function 6 (write single register) to write the value 1. ClosePurge writes 0 to
            // the same register. Success only means the first byte of the reply is 1.
            byte[] openCmd = {0x01, 0x06, 0x0E, 0x1B, 0x00, 0x01, 0x3A, 0xE5};
            return WriteCmd(openCmd, 10);
        }

        public override bool ClosePurge()
        {
            byte[] closeCmd = {0x01, 0x06, 0x0E, 0x1B, 0x00, 0x00, 0xFB, 0x25};
            return WriteCmd(closeCmd, 10);
        }


        private int ReadSegment()
        {
            // Reads the running segment number with a factor of 1, so the value is not scaled.
            // modbus_crc16 rewrites the last two bytes before sending, and the ReadCmd result is
            // ignored, so a failed read yields whatever was parsed from the buffer.
            int segment = 0;
            double[] tSegment = new double[2];
            //运行程序段id
            byte[] cmdSegment = {0x01, 0x03, 0x07, 0xdF, 0x00, 0x01, 0x84, 0x88};
            modbus_crc16(ref cmdSegment);
            ReadCmd(ref tSegment, cmdSegment, 1, 5);
            segment = (int) tSegment[0];
            // A positive value is reduced by one so it can index mPidSendData. A reported 3
            // becomes 2, while 0 and negative values pass through unchanged.
            if (segment > 0)
            {
                segment--;
            }

            return segment;
        }

        //读取剩余时间
        private bool ReadRemainTime(int segment, ref double passTimes, ref double remainTimes)
        {
            // The total remaining time is the device's remaining time for the current segment plus
            // the times of every later segment in mPidSendData.sendTimes. Elapsed time is
            // PidSpendTotalTime minus that total. For example, with a device value of 30,
            // sendTimes {60, 120, 90} and segment 0, the remaining time is 30 + 120 + 90 = 240.
            // With PidSpendTotalTime 400, the elapsed time is 160. The starting value 9999 is
            // always overwritten before it is used.
            int remainTime = 9999;
            byte[] cmdTime = {0x01, 0x03, 0x07, 0xE0, 0x00, 0x01, 0xD5, 0x48};
            //剩余时间
            modbus_crc16(ref cmdTime);
            byte[] response = new byte[25];
            // With no transport, or when SendCommand returns a negative value, the method returns
            // false and leaves both ref outputs untouched. ReadSp's initial -1 values therefore
            // survive.
            lock (this)
            {
                if (mProtocolBase == null || mProtocolBase.SendCommand(cmdTime, ref response, 5) < 0)
                {
                    MStatus = false;
                    return MStatus;
                }
            }

            if (response.Length >= 7 && response[0] == 1 && response[1] == 3)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
                return MStatus;
            }


            byte[] useBytes = new byte[16];
            int addUse = 0;
            // Copies reply bytes 3 and 4, which hold the single data word that follows the
            // address, function and byte-count bytes.
            for (int i = 3; i < 5 && i < response.Length; i++)
            {
                useBytes[addUse++] = response[i];
            }

            // The cast to short reads the word as signed big-endian, so 0xFFFF becomes -1.
            remainTime = (short) ((useBytes[0] << 8) | useBytes[1]);
            // When there is no segment data, both the elapsed and remaining outputs become 0.
            if (mPidSendData == null || mPidSendData.sendTimes.Count <= 0)
            {
                passTimes = 0;
                remainTimes = 0;
            }
            else
            {
                for (int i = segment + 1; i < mPidSendData.sendTimes.Count; i++)
                {
                    remainTime += (int) mPidSendData.sendTimes[i];
                }

//                本次执行的时间
                var spendTimeNow = PidSpendTotalTime / (RunningTimes + 1);
//                本次时间长度可能和计算不一样，如果发现执行时间不足，重新计算运行时间
                if (spendTimeNow <= remainTime && PidSpendTotalTime > 0)
                {
                    // The shared RunningIndex advances when one run's share of the total time
                    // (PidSpendTotalTime divided by RunningTimes + 1) is no larger than the
                    // remaining time. For example, with a total of 400 and RunningTimes 1 the
                    // share is 200, and a remaining time of 240 advances the index.
                    RunningIndex++;
                }

                // A PidSpendTotalTime of zero or less reports 0 for both outputs, even when
                // segment data exists.
                if (PidSpendTotalTime > 0)
                {
                    passTimes = (int) PidSpendTotalTime - remainTime;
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

        //判断是否是稳定阶段 1:是稳定阶段 -1:不是
        private int IsStandbyTemperature(int segment, int remainTime)
        {
            // Returns 1 only when three conditions hold. The segment must be past the first one.
            // The step from the previous segment's temperature must be at most 0.5, and any
            // cooling step satisfies this. The remaining time must be below PidSpendTotalTime
            // minus the times through this segment, plus 10. segment must be a valid index into
            // sendTemps and sendTimes.
            if (segment <= 0 || mPidSendData == null)
            {
                return -1;
            }

            double diff = mPidSendData.sendTemps[segment] - mPidSendData.sendTemps[segment - 1];

            double passTimes = 0;
            for (int i = 0; i <= segment; i++)
            {
                passTimes += mPidSendData.sendTimes[i];
            }

            //加10秒，等待升降温稳定在设定阶段
            passTimes = PidSpendTotalTime - passTimes + 10;
            // Worked example: with sendTimes {60, 120, 90}, a total of 270 and segment 1, the
            // threshold is 270 − 180 + 10 = 100. A remaining time of 95 with a temperature step of
            // 0.5 or less returns 1.
            if (diff <= 0.5 && remainTime < passTimes)
            {
                return 1;
            }

            return -1;
        }

        //读当前温度  读剩余时间 判断是否稳定温度
        public override bool ReadSp(ref double[] data)
        {
            // data needs at least six slots. On return they hold: [0] present value, [1] setpoint,
            // [2] elapsed time, [3] remaining time, [4] stable flag (1 or -1) and [5] segment
            // index. The return value ANDs the setpoint and present-value reads, so it is true only
            // if both succeeded. The segment and time reads never affect it.
            byte[] cmd = {0x01, 0x03, 0x07, 0xd3, 0x00, 0x01, 0x74, 0x87};
            bool read = ReadCmd(ref data, cmd, decadeFactor, 5);
            // The setpoint is first read into data[0]. It must be copied to data[1] before the
            // present-value read overwrites data[0].
            data[1] = data[0];
            double[] pv = new double[2];
            read &= ReadPv(ref pv);
            data[0] = pv[0];
            data[5] = ReadSegment();


            double passTime = -1;
            double remainTime = -1;
            // If ReadRemainTime exits early, data[2] and data[3] stay -1, and -1 is then passed as
            // the remaining time to the stability check.
            ReadRemainTime((int) data[5], ref passTime, ref remainTime);
            data[2] = passTime;
            data[3] = remainTime;
            data[4] = IsStandbyTemperature((int) data[5], (int) data[3]);


            return read;
        }

        protected override bool SendOnePoint()
        {
            // Without segment data it returns false without contacting the device.
            if (mPidSendData == null)
            {
                return false;
            }

            var temp = new double[mPidSendData.Count];
            var time = new double[mPidSendData.Count];
            for (var i = 0; i < mPidSendData.Count; i++)
            {
                // GetOnePoint(i) returns the time at index 0 and the temperature at index 1. The
                // two values are split into the parallel arrays that Send expects.
                var data = mPidSendData.GetOnePoint(i);
                time[i] = data[0];
                temp[i] = data[1];
            }

            return Send(temp, time);
        }

        public bool Send(double[] temp, double[] time)
        {
            // The program is stopped before it is rewritten. The results of the stop, delete,
            // program and start-temperature steps are ignored. temp and time must have equal
            // length, and temp must not be empty because temp[0] is used. The returned value is
            // MStatus from the final start command.
            StartOrStop(false);
            // 1 删除程序段
            DelProgram(1);
            //2 写入程序
            WriteProgram(1);
            //3 写入初始温度
            WriteStartTemp(temp[0]);
            //5 写入温度和时间
            for (var i = 0; i < temp.Length; i++)
            {
                // A failed segment write returns at once with MStatus false. The controller stays
                // stopped, holding the segments written so far.
                if (!StructureCmd(i, temp[i], time[i]))
                {
                    return MStatus;
                }

                Thread.Sleep(10);
            }

            // Runs after all segments are written. It sends the repeat count and the number of
            // segments, which is temp.Length.
            WriteProgramRepeat(temp.Length);
            //6 运行程序段
            RunProgram(1);
            // Waits 300 ms between selecting the program and issuing the start command.
            Thread.Sleep(300);
            StartOrStop(true);
            return MStatus;
        }

        //启动和停止程序 true 启动 false 停止
        protected override bool StartOrStop(bool isStart)
        {
            // Writes 0 to stop or 1 to start into one register. modbus_crc16 recomputes the
            // trailing bytes, so the CRC bytes patched for the start case are replaced anyway.
            // OperateCmd checks only that the reply's first byte is 1.
            byte[] cmd = {0x01, 0x06, 0x09, 0x0b, 0x00, 0x00, 0x4a, 0x55};
            if (isStart)
            {
                cmd[5] = 0x01;
                cmd[6] = 0x8b;
                cmd[7] = 0x95;
            }

            modbus_crc16(ref cmd);

            return OperateCmd(cmd, 10);
        }

        public override bool SetTimeUnit(TimeUintType euTimeUnit)
        {
            // Does nothing and reports success.
            return true;
        }

// 设置程序
// iSegmentNum:设置最大的段数
        private bool WriteProgram(int iSegmentNum)
        {
            // Sends three single-register writes in order: two fixed writes of value 1, then
            // iSegmentNum. Only the last write's result is returned. The placeholder trailing
            // bytes of each frame are replaced by modbus_crc16.
            byte[] cmd = {0x01, 0x06, 0x20, 0x08, 0x00, 0x00, 0x93, 0xc8};

            //1 删除程序段
            byte[] delSegCmd = {0x01, 0x06, 0x1f, 0x40, 0x00, 0x01, 0x93, 0xc8};
            byte[] delCmd = {0x01, 0x06, 0x1f, 0xa4, 0x00, 0x01, 0x93, 0xc8};
            // The value is placed big-endian in bytes 4–5, so iSegmentNum 1 becomes 0x00 0x01.
            cmd[4] = (byte) ((ushort) iSegmentNum >> 8);
            cmd[5] = (byte) iSegmentNum;

            modbus_crc16(ref cmd);
            modbus_crc16(ref delSegCmd);
            modbus_crc16(ref delCmd);
            WriteCmd(delSegCmd, 10);
            WriteCmd(delCmd, 10);
            return WriteCmd(cmd, 10);
        }

        //  删除程序段 0号段 false:写失败/true :写成功
        private bool DelProgram(int iSegmentNum)
        {
            // Writes iSegmentNum to the first register, waiting 100, and then 1 to the second
            // register, waiting 10. Only the second write decides the result.
            byte[] cmdSeg = {0x01, 0x06, 0x23, 0x1e, 0x00, 0x01, 0xf3, 0xc8};
            byte[] cmd = {0x01, 0x06, 0x23, 0x1f, 0x00, 0x01, 0xf3, 0xc8};
            /**
                         * @enum Name-Bits
                         * [15]有=1,无=0删除程序命令
                         * [14]有=1,无=0删除程序段命令
                         * [13:8]0x23H
                         * [7:0]0x1fH
                         */
            //删除所有程程序
            cmdSeg[4] = (byte) ((ushort) iSegmentNum >> 8);
            cmdSeg[5] = (byte) iSegmentNum;
            // Both frames get a fresh CRC over their first six bytes before sending.
            modbus_crc16(ref cmdSeg);
            WriteCmd(cmdSeg, 100) /* 为何强制？满足需求，其实官方用返回来判断 */;

            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 10) /* 为何强制？满足需求，其实官方用返回来判断 */;
        }

        //运行程序
        //参1：0
        private bool RunProgram(int iSegmentNum)
        {
            // Writes iSegmentNum big-endian into a single register. Send passes 1.
            byte[] cmd = {0x01, 0x06, 0x09, 0x11, 0x00, 0x00, 0xf3, 0xc8};
            /**
                         * @enum Bit12
                         * 0=运行第一段，1=运行最后一段， 0=协议中开始段，1=协议中结束段
						 * 
						 * @enum Bit11
						 * 0=运行第二段，依次类推。0=步骤号，1步骤号.
                        
                         */
            cmd[4] = (byte) ((ushort) iSegmentNum >> 8);
            cmd[5] = (byte) iSegmentNum;
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 10);
        }

        /// <summary>
        /// 设置执行的次数
        /// </summary>
        /// <param name="segment">总共段数</param>
        /// <returns></returns>
        private bool WriteProgramRepeat(int segment)
        {
            // A negative RunningTimes is replaced by 1, while 0 is kept. Because the field is
            // shared, the new value also changes the divisor RunningTimes + 1 in ReadRemainTime.
            if (RunningTimes < 0)
            {
                RunningTimes = 1;
            }

            // Three registers are written in this order: a fixed 1, the segment count and
            // RunningTimes. Only the last write's result is returned.
            byte[] cmd = {0x01, 0x06, 0x1f, 0x59, 0x00, 0x00, 0x93, 0xc8};
            byte[] cmdT = {0x01, 0x06, 0x1f, 0x5a, 0x00, 0x01, 0x93, 0xc8};
            byte[] cmdP = {0x01, 0x06, 0x1f, 0x5b, 0x00, 0x01, 0x93, 0xc8};

            cmd[4] = (byte) ((ushort) RunningTimes >> 8);
            cmd[5] = (byte) RunningTimes;
            modbus_crc16(ref cmd);

            cmdT[4] = 0;
            cmdT[5] = 1;
            modbus_crc16(ref cmdT);

            // The segment count is truncated to 16 bits and sent big-endian.
            cmdP[4] = (byte) ((ushort) segment >> 8);
            cmdP[5] = (byte) segment;
            modbus_crc16(ref cmdP);

            WriteCmd(cmdT, 10);
            WriteCmd(cmdP, 10);
            return WriteCmd(cmd, 10);
        }


        public override bool SetOverTempAlarm(double dOverTempAlarm)
        {
            // Does nothing and reports success.
            return true;
        }

//1：启动预置温度
        private bool WriteStartTemp(double dStartTemp)
        {
            byte[] cmd = {0x01, 0x06, 0x20, 0x0a, 0x00, 0x00, 0xf3, 0xc8};

            // The start temperature is scaled by decadeFactor, truncated toward zero and sent as
            // the low 16 bits, as the segment writes do, so -5.0 goes out as 0xFF 0xCE. The
            // computed register 0x2009 + 1 = 0x200A matches the template's bytes 2–3.
            ushort n = (ushort) (int) (dStartTemp * decadeFactor);

            int reg = 0x2009 + 1;
            cmd[2] = (byte) ((ushort) reg >> 8);
            cmd[3] = (byte) reg;
            cmd[4] = (byte) (n >> 8);
            cmd[5] = (byte) n;
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 10);
        }

// 多个温度或则时间写入
        private bool WriteMultiCmd(int addr, double[] data, int start, int end)
        {
            // Builds a function 0x10 (write multiple registers) frame. It contains the address,
            // the function, the start register, the register count taken from the low byte of
            // data.Length, and a byte count. Then comes one big-endian word per value from start
            // up to end, followed by two bytes that the CRC overwrites.
            List<byte> cmdlist = new List<byte>();

            // 查询起始地址
            // 查询寄存器数量
            cmdlist.Add(0x01);
            cmdlist.Add(0x10);
            cmdlist.Add((byte) (addr >> 8));
            cmdlist.Add((byte) addr);
            cmdlist.Add(0x00);
            cmdlist.Add((byte) data.Length);
            cmdlist.Add((byte) (data.Length * 2));
            for (var i = start; i < end && i < data.Length; i++)
            {
                cmdlist.Add((byte) ((ushort) data[i] >> 8)); //高8位数据
                cmdlist.Add((byte) data[i]); //低8位数据
            }

            cmdlist.Add(0x00);
            cmdlist.Add(0x00);
            byte[] cmd = cmdlist.ToArray();
            modbus_crc16(ref cmd);
            //将命令对象、响应对象、响应对象长度传入sendCommand方法发送命令
            WriteCmd(cmd, 100);
            //发送更新
            byte[] uCmd = {0x01, 0x03, 0x20, 0x0b, 0x00, 0x04, 0xf3, 0xc8};
            modbus_crc16(ref uCmd);
            var response = new byte[128];
            lock (this)
            {
                mProtocolBase?.SendCommand(uCmd, ref response, 30);
            }
            if (response.Length >= 7 && response[0] == 1 && response[1] == 3)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        /**
         * @brief  		向循环炉发送多段温度数据作为程序
         * @param  连续的空间double型温度数组
         * @return 		bool 是否发送成功执行成功
        */
        private bool WriteMultiTempCmd(double[] temperature)
        {
            // Scales the caller's array in place by decadeFactor and truncates the results, so the
            // caller's values change.
            for (var i = 0; i < temperature.Length; i++)
            {
                temperature[i] = (int) (temperature[i] * decadeFactor);
            }

            // Programs of 49 or more values are split. Indices 0–48 go to register 8203, and the
            // rest go from register 8302 on. For example, 60 values go out as 0–48 and then 49–59.
            if (temperature.Length >= 49)
            {
                var dbool = WriteMultiCmd(8203, temperature, 0, 49);
                dbool &= WriteMultiCmd(8302, temperature, 49,
                    temperature.Length);
                return dbool;
            }

            return WriteMultiCmd(8203, temperature, 0, temperature.Length);
        }

        /**
      * @brief  		向循环炉发送多段温度时间作为程序
      * @param  连续的空间double型时间数组
      * @return 		bool 是否发送成功执行成功
     */
        private bool WriteMultiTimeCmd(double[] times)
        {
            // Uses the same split as WriteMultiTempCmd but with registers 8603 and 8702, and the
            // times are sent without scaling.
            if (times.Length >= 49)
            {
                var dbool = WriteMultiCmd(8603, times, 0, 49);
                dbool &= WriteMultiCmd(8702, times, 49,
                    times.Length);
                return dbool;
            }

            return WriteMultiCmd(8603, times, 0, times.Length);
        }

// 单段温度写入
        private bool WriteTempCmd(int segmentId, double temperature)
        {
            // Segments 0–48 map to register 8203 + id, and segments 49 and above map to 8302 + (id
            // − 49). For example, segment 50 maps to 8303.
            int regAddr = 8203;
            if (segmentId >= 49)
            {
                regAddr = 8302;
                segmentId -= 49;
            }

            // A one-register function 0x10 frame: the count is 1, the byte count is 2, the value
            // goes in bytes 7–8 and the CRC in the last two bytes.
            byte[] cmd = {0x01, 0x10, 0x20, 0x0b, 0x00, 0x01, 0x02, 0x00, 0x00, 0xf3, 0xc8};

            // The scaled value is truncated toward zero and only its low 16 bits are sent. With a
            // decadeFactor of 10, −5.0 becomes −50, which is sent as 0xFF 0xCE.
            int n = (int) (temperature * decadeFactor);

            int reg = regAddr + segmentId;
            cmd[2] = (byte) ((ushort) reg >> 8);
            cmd[3] = (byte) reg;

            cmd[7] = (byte) ((ushort) n >> 8);
            cmd[8] = (byte) n;
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 10);
        }

// 单段时间写入
        private bool WriteTimeCmd(int segmentId, double times)
        {
            // Uses the same register mapping as WriteTempCmd with bases 8603 and 8702. The time is
            // sent unscaled with its fraction dropped, and the wait is 20 instead of 10.
            int regAddr = 8603;
            if (segmentId >= 49)
            {
                regAddr = 8702;
                segmentId -= 49;
            }

            byte[] cmd = {0x01, 0x10, 0x20, 0x0b, 0x00, 0x01, 0x02, 0x00, 0x00, 0xf3, 0xc8};

            int reg = regAddr + segmentId;
            cmd[2] = (byte) ((ushort) reg >> 8);
            cmd[3] = (byte) reg;

            cmd[7] = (byte) ((ushort) times >> 8);
            cmd[8] = (byte) times;
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 20);
        }

//该函数貌似没有用途，程序数已经确定
        public override bool SetSegmentAndProgram(uint iProgramId, NumberOfSegmentType iSegmentNum)
        {
            // Returns the current MStatus without contacting the device.
            return MStatus;
        }

        public override bool SetUseSegment(int iUseSegment, NumberOfSegmentType iSegmentNum)
        {
            // Does nothing and reports success.
            return true;
        }

        public override int GetMaxSegment()
        {
            // Fixed limit of 100 segments.
            return 100;
        }


// 设置程序段数
// iSegmentNum:设置最大的段数
        private bool SetSegmentNum(NumberOfSegmentType iSegmentNum)
        {
            // Writes the enum's numeric value big-endian into bytes 4–5 with a 50 wait.
            byte[] cmd = {0x01, 0x10, 0x1e, 0x41, 0x00, 0x00, 0xf3, 0xc8};
            cmd[4] = (byte) ((int) iSegmentNum >> 8);
            cmd[5] = (byte) (int) iSegmentNum;
            modbus_crc16(ref cmd);
            return WriteCmd(cmd, 50);
        }

//设置程序
        private bool SetProgramId(NumberOfSegmentType iSegmentNum, uint iProgramId)
        {
            // Does nothing and reports success.
            return true;
        }

        private bool StructureCmd(int segmentId, double temperature, double times)
        {
            // Writes the temperature and then the time for one segment. The time write is
            // attempted even if the temperature write failed. The result is true only when both
            // writes succeed.
            var dbool = WriteTempCmd(segmentId, temperature);
            dbool &= WriteTimeCmd(segmentId, times);

            return dbool;
        }

// 计算crc循环结果
        private static ushort modbus_crc16(ref byte[] pDataBytes)
        {
            // Standard Modbus CRC-16, using seed 0xFFFF and the reflected polynomial 0xA001. It
            // covers every byte except the last two and stores the result low byte first in those
            // two bytes. Every frame must therefore end with two reserved bytes. Callers ignore
            // the returned value.
            const ushort genPoly = 0xA001;
            var seed = (ushort) 0xffff;
            //因为代码要求返回2个byte[]数组，所以需要减2。倒数第一个值会作为结果传入第二个pDataBytes[pDataBytes.length - 2]
            for (var i = 0; i < pDataBytes.Length - 2; i++)
            {
                seed ^= pDataBytes[i];
                for (var j = 0; j < 8; j++)
                {
                    if ((seed & 1) == 1)
                    {
                        seed >>= 1;
                        seed ^= genPoly;
                    }
                    else
                    {
                        seed >>= 1;
                    }
                }
            }

            pDataBytes[pDataBytes.Length - 1] = (byte) (seed >> 8);
            pDataBytes[pDataBytes.Length - 2] = (byte) seed;
            return seed;
        }

        private bool ReadCmd(ref double[] data, byte[] cmd, int resultFactor, int waitTime)
        {
            // The reply is decoded from bytes 3–4 as a signed big-endian word divided by
            // resultFactor into data[0], even when the header check fails. An untouched zero
            // buffer therefore writes 0.
            var response = new byte[25];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, waitTime);
            }

            if (response.Length >= 7 && response[0] == 1 && response[1] == 3)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            var useBytes = new byte[4];
            int addUse = 0;
            for (int i = 3; i < 5 && i < response.Length; i++)
            {
                useBytes[addUse++] = response[i];
            }

            var dtl = (short) ((useBytes[0] << 8) | useBytes[1]);
            data[0] = dtl / (double) resultFactor;

            return MStatus;
        }

        private bool OperateCmd(byte[] cmd, int waitTime)
        {
            // Accepts any reply whose first byte is 1. The function code is not checked.
            var response = new byte[128];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, waitTime);
            }

            if (response.Length >= 7 && response[0] == 1)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        private bool WriteCmd(byte[] cmd, int waitTime)
        {
            // Uses the same acceptance rule as OperateCmd. It is the common path for every write
            // command in this class.
            var response = new byte[128];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref response, waitTime);
            }

            if (response.Length >= 7 && response[0] == 1)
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
