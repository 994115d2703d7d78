/*
 * Talks to the FP93 controller by sending fixed command byte arrays through
 * mProtocolBase.SendCommand, usually inside lock(this). Each read copies four reply bytes from
 * offset 8, parses them as a hex string and scales the result. Each write fills a four-byte data
 * field at offset 11 and rebuilds the two checksum bytes from the sum of all the bytes before
 * them. ReadSp is the polling entry point: it chains ReadPv, a set-value read, ReadSegment,
 * ReadRemainTime and IsStandbyTemperature, and the last three depend on the program held in
 * mPidSendData and on PidSpendTotalTime. SendOnePoint stops the controller, writes the initial
 * temperature, repeat count, step count and every segment, then starts it again. MStatus is shared
 * state that every exchange overwrites.
 */
using System;
using System.Text;
using Brironix.LibOther;

namespace Brironix.LibDev
{
    /// <summary>
    /// FP93 温度控制器
    /// 运行中的FP93可以执行温度控制，所有参数单位是0.1℃，串口协议
    /// </summary>
    internal class PidFp93 : PidObj
    {
        //构造函数,串口设备
        public PidFp93(string comPortName, int baudRate, int dataBits, PidConfig cfg)
            : base(comPortName, baudRate, dataBits, cfg)
        {
        }

        //构造函数,网口设备
        public PidFp93(string ip, int port, PidConfig cfg)
            : base(ip, port, cfg)
        {
        }

        //连接设备
        protected override bool CheckSerial()
        {
            // Probes the device with one fixed read command and sets MStatus from that reply
            // alone. The probe succeeds only when the reply array has at least 16 bytes and bytes
            // 9 and 10 hold two fixed values.
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x30, 0x34, 0x31, 0x30, 0x03, 0x44, 0x45, 0x0D
            };
            byte[] respByte = new byte[128];

            // lock(this) keeps each request and reply pair from interleaving with the other locked
            // exchanges on this object, such as a polling read running beside a program write.
            lock (this)
            {
                mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
            }

            // respByte is passed by ref, so SendCommand may replace the array; the length test
            // guards the index reads when a shorter array comes back.
            if (respByte.Length >= 16 && respByte[9] == 0x39 && respByte[10] == 0x33)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        //温控器实时数据
        public override bool ReadSp(ref double[] data)
        {
            // Fills data[0] with the actual value first. data must have at least six slots,
            // because indexes 0 to 5 are written: 0 actual, 1 set value, 2 elapsed, 3 remaining, 4
            // stability flag, 5 current segment.
            bool read = ReadPv(ref data);

            if (mProtocolBase != null)
            {
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x31, 0x30, 0x31, 0x30, 0x03, 0x44, 0x42, 0x0D
                };
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                // A reply counts as valid only when bytes 4 to 6 match fixed values. Parsing below
                // still runs after a mismatch, so the check affects only MStatus.
                if (respByte.Length > 6 && respByte[4] == 0x52 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] temp = new byte[16];
                // Bytes 8 to 11 are the four-character data field. The bound on respByte.Length
                // stops the copy early on a short reply, and any remaining slots in temp stay
                // zero.
                for (int i = 8; (i < 12) && (i < respByte.Length); i++)
                {
                    temp[i - 8] = respByte[i];
                }

                string strResult = Encoding.ASCII.GetString(temp, 0, 4);
                try
                {
                    // The four characters are read as hex and divided by decadeFactor, so "00FA"
                    // is 250 and becomes 25.0 with the default factor of 10. A parse failure only
                    // clears MStatus and leaves data[1] as it was.
                    int intSp = Int32.Parse(strResult, System.Globalization.NumberStyles.AllowHexSpecifier);
                    data[1] = ((double)intSp) / decadeFactor;
                }
                catch
                {
                    MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }
            read &= MStatus;

            //温控器内第几段
            int iSegment = ReadSegment();

            // Both values start at -1.0 and stay there if ReadRemainTime fails before parsing. On
            // success ReadRemainTime replaces them.
            double passTime = -1.0, remainTime = -1.0;
            ReadRemainTime(iSegment, ref passTime, ref remainTime);
            data[2] = passTime;     //已经运行时间
            data[3] = remainTime;   //剩余运行时间

            // The segment is queried a second time instead of reusing iSegment, so data[5] can
            // differ from the segment used for the times if the controller moves on between the
            // two reads. A -1 from a failed read is stored as is, and IsStandbyTemperature then
            // returns -1. The cast of data[3] drops any fraction of a minute.
            data[5] = ReadSegment();
            data[4] = IsStandbyTemperature((int)data[5], (int)data[3]);

            // The result is whether both temperature reads succeeded; the segment and time reads
            // only leave their status in MStatus.
            return read;
        }

        //读取剩余时长 分钟,当前已执行时长
        private bool ReadRemainTime(int segment, ref double passTimes, ref double remainTimes)
        {
            // Reads a time value from the controller and converts it to minutes. It then adds the
            // configured durations of every segment before the given one, and sets remainTimes to
            // PidSpendTotalTime minus that total.
            if (mProtocolBase != null)
            {
                short val = 0;
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x31, 0x32, 0x35, 0x30, 0x03, 0x44, 0x42, 0x0D
                };
                byte[] respByte = new byte[128];

                //校验字节
                uint tmpCount = 0;
                // The checksum sums every byte except the last three. The last two characters of
                // ConvertHex's result for that sum overwrite the two bytes just before the final
                // byte, replacing the preset checksum.
                for (int i = 0; i < cmdByte.Length - 3; i++)
                {
                    tmpCount += cmdByte[i];
                }

                string strHex = StringFormat.ConvertHex(tmpCount.ToString());
                string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

                byte[] strHexByte = StringFormat.StringToByte(strHexTwo);
                cmdByte[cmdByte.Length - 3] = strHexByte[0];
                cmdByte[cmdByte.Length - 2] = strHexByte[1];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                if (respByte.Length > 6 && respByte[4] == 0x52 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] temp = new byte[16];
                for (int i = 8; (i < 12) && (i < respByte.Length); i++)
                {
                    temp[i - 8] = respByte[i];
                }

                string strResult = Encoding.ASCII.GetString(temp, 0, 4);
                try
                {
                    // Uses integer arithmetic, (val / 100) * 60 + val % 100; for val 130 this gives
                    // 1 * 60 + 30 = 90 minutes.
                    val = Int16.Parse(strResult, System.Globalization.NumberStyles.AllowHexSpecifier);
                    passTimes = ((val / 100) * 60 + val % 100);  //已经运行时间
                    if (mPidSendData != null && mPidSendData.sendTimes.Count > 0)
                    {
                        // Adds the configured minutes of the earlier segments. With segment 2 and
                        // sendTimes [30, 60, ...], 30 + 60 is added, and the remaining time is
                        // PidSpendTotalTime minus the new total.
                        for (int i = 0; i < segment && i < mPidSendData.sendTimes.Count; ++i)
                        {
                            passTimes += mPidSendData.sendTimes[i];
                        }
                        remainTimes = PidSpendTotalTime - passTimes;  //剩余运行时间
                    }
                    else
                    {
                        // Without a loaded program both outputs are forced to 0, and the value
                        // read is discarded.
                        passTimes = 0.0;
                        remainTimes = 0.0;
                    }
                }
                catch
                {
                    MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        //温控器当前执行的是第几段 范围[0, 31]，-1 表示读取数据出错
        private int ReadSegment()
        {
            // Returns a zero-based segment index, or -1 when there is no transport or the reply
            // does not parse. A raw reading of 3 returns 2.
            if (mProtocolBase != null)
            {
                Int16 val = 0;
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x31, 0x32, 0x34, 0x30, 0x03, 0x44, 0x42, 0x0D
                };
                byte[] respByte = new byte[128];

                //校验字节
                uint tmpCount = 0;
                for (int i = 0; i < cmdByte.Length - 3; i++)
                {
                    tmpCount += cmdByte[i];
                }

                string strHex = StringFormat.ConvertHex(
                                    tmpCount.ToString()
                                );
                string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

                byte[] strHexByte = StringFormat.StringToByte(strHexTwo);
                cmdByte[cmdByte.Length - 3] = strHexByte[0];
                cmdByte[cmdByte.Length - 2] = strHexByte[1];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                if (respByte.Length > 6 && respByte[4] == 0x52 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] temp = new byte[16];
                for (int i = 8; (i < 12) && (i < respByte.Length); i++)
                {
                    temp[i - 8] = respByte[i];
                }

                string strResult = Encoding.ASCII.GetString(temp, 0, 4);
                try
                {
                    // Int16.Parse with AllowHexSpecifier reads "FFFF" as -1. After the decrement
                    // that becomes -2, which the range check below maps to 0.
                    val = Int16.Parse(strResult, System.Globalization.NumberStyles.AllowHexSpecifier);
                    val--;  //温控器内的段为[1，32]

                    // A raw 1 (0 after the decrement) and any value outside 1 to 31 both end as 0,
                    // so segment 0 is also what an idle controller reports.
                    if (val <= 0 || (val > 31))
                    {   //在没运行时为0xFFFF，下一步运行时会为0x0001
                        val = 0;
                    }

                    if (mPidSendData != null && mPidSendData.sendTimes.Count > 0)
                    {
                        // Clamps to Count, not Count - 1. A value at or past the program length
                        // therefore returns Count, and IsStandbyTemperature answers -1 for it.
                        if (val >= mPidSendData.sendTimes.Count)
                        {
                            val = (Int16)mPidSendData.sendTimes.Count;
                        }
                    }
                    else
                    {
                        // With no loaded program the index is always 0.
                        val = 0;
                    }

                    return val;
                }
                catch
                {
                    MStatus = false;
                    return -1;
                }
            }
            else
            {
                MStatus = false;
                return -1;
            }
        }

        //温控器 运行到第segment 段 是否达到稳定状态，-1 表示当前还没有开始运行，0 表示没有稳定，1 表示已经稳定
        private int IsStandbyTemperature(int segment, int remainTime)
        {
            // Returns 1 when the segment is a hold and the remaining time has dropped below a
            // threshold, 0 for any other segment after the first, and -1 for segment 0, a failed
            // segment read, a segment past the program or a missing program.
            if (segment <= 0 || mPidSendData == null || segment >= mPidSendData.sendTemps.Count)
            {
                return -1;
            }

            // tempDelta is the rise from the previous segment's target. A rise of 0.5 or less, or
            // any fall, counts as a hold segment.
            double tempDelta = mPidSendData.sendTemps[segment] - mPidSendData.sendTemps[segment - 1];
            double temptime = 0;
            // Sums durations up to and including segment, which relies on sendTimes being as long
            // as sendTemps, as PidPoint.Add keeps them. With sendTimes [30, 60, 90],
            // PidSpendTotalTime 180 and segment 1, the threshold is 180 - 90 + 10 = 100, so a
            // remainTime of 95 returns 1.
            for (int i = 0; i <= segment; ++i)
            {
                temptime += mPidSendData.sendTimes[i];
            }
            temptime = PidSpendTotalTime - temptime + 10;  //所有段烧结的总剩余时长 + 10

            if (tempDelta <= 0.5 && remainTime < temptime)
            {
                return 1;
            }

            return 0;
        }

        //读取过程值(给定值)PV
        public override bool ReadPv(ref double[] data)
        {
            if (mProtocolBase != null)
            {
                //读取过程值(给定值)PV
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x31, 0x30, 0x30, 0x30, 0x03, 0x44, 0x41, 0x0D
                };
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                if (respByte.Length > 6 && respByte[4] == 0x52 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] temp = new byte[16];
                for (int i = 8; (i < 12) && (i < respByte.Length); i++)
                {
                    temp[i - 8] = respByte[i];
                }

                string strResult = Encoding.ASCII.GetString(temp, 0, 4);
                try
                {
                    int intSp = Int32.Parse(strResult, System.Globalization.NumberStyles.AllowHexSpecifier);
                    // Scaled by decadeFactor like the set value in ReadSp, so both temperatures
                    // come out in the same unit. A parse failure leaves data[0] unchanged.
                    data[0] = ((double)intSp) / decadeFactor;
                }
                catch
                {
                    MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        //pid p值写入
        public override bool WriteP(int sig, double dP)
        {
            // StructureCmd overwrites the data field at offsets 11 to 14 with the encoded value
            // and then recomputes the checksum. sig is not used.
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x34, 0x30, 0x30, 0x30,
                0x2C, 0x30, 0x30, 0x30, 0x31, 0x03, 0x44, 0x35, 0x0D
            };

            StructureCmd(dP, false, ref cmdByte);

            if (mProtocolBase != null)
            {
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                // True only when the controller acknowledges the write.
                MStatus = respByte.Length > 6 && respByte[4] == 0x57 && respByte[5] == 0x30 && respByte[6] == 0x30;
                return MStatus;
            }

            return false;
        }

        //pid i值写入
        public override bool WriteI(int sig, double dI)
        {
            // Differs from WriteP only at byte 8 of the frame. It uses the same StructureCmd
            // encoding and the same check of the reply.
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x34, 0x30, 0x31, 0x30,
                0x2C, 0x30, 0x30, 0x30, 0x31, 0x03, 0x44, 0x35, 0x0D
            };

            StructureCmd(dI, false, ref cmdByte);

            if (mProtocolBase != null)
            {
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                MStatus = respByte.Length > 6 && respByte[4] == 0x57 && respByte[5] == 0x30 && respByte[6] == 0x30;
                return MStatus;
            }

            return false;
        }

        //pid d值写入
        public override bool WriteD(int sig, double dD)
        {
            // Differs from WriteP only at byte 8 of the frame.
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x34, 0x30, 0x32, 0x30,
                0x2C, 0x30, 0x30, 0x30, 0x31, 0x03, 0x44, 0x35, 0x0D
            };

            StructureCmd(dD, false, ref cmdByte);

            if (mProtocolBase != null)
            {
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                MStatus = respByte.Length > 6 && respByte[4] == 0x57 && respByte[5] == 0x30 && respByte[6] == 0x30;
                return MStatus;
            }

            return false;
        }

        //pid p值读取
        public override double ReadP(int sig)
        {
            // Returns 0.0 when there is no transport or parsing fails. Callers can tell that apart
            // from a real zero only through MStatus.
            double dResult = 0.0;
            if (mProtocolBase != null)
            {
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x34, 0x30, 0x30, 0x30, 0x03, 0x44, 0x44, 0x0D
                };
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                if (respByte.Length > 6 && respByte[4] == 0x52 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] temp = new byte[16];
                for (int i = 8; (i < 12) && (i < respByte.Length); i++)
                {
                    temp[i - 8] = respByte[i];
                }

                string strResult = Encoding.ASCII.GetString(temp, 0, 4);
                try
                {
                    int iResult = Int32.Parse(strResult, System.Globalization.NumberStyles.AllowHexSpecifier);
                    // Divides by a fixed 10.0, not by decadeFactor, so "0064" parses to 100 and
                    // yields 10.0.
                    dResult = iResult / 10.0;
                }
                catch
                {
                    MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }

            return dResult;
        }

        //pid i值读取
        public override double ReadI(int sig)
        {
            double dResult = 0.0;
            if (mProtocolBase != null)
            {
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x34, 0x30, 0x31, 0x30, 0x03, 0x44, 0x45, 0x0D
                };
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                if (respByte.Length > 6 && respByte[4] == 0x52 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] temp = new byte[16];
                for (int i = 8; (i < 12) && (i < respByte.Length); i++)
                {
                    temp[i - 8] = respByte[i];
                }

                string strResult = Encoding.ASCII.GetString(temp, 0, 4);
                try
                {
                    int iResult = Int32.Parse(strResult, System.Globalization.NumberStyles.AllowHexSpecifier);
                    // Uses the same fixed 10.0 divisor as ReadP.
                    dResult = iResult / 10.0;
                }
                catch
                {
                    MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }

            return dResult;
        }

        //pid d值读取
        public override double ReadD(int sig)
        {
            double dResult = 0.0;
            if (mProtocolBase != null)
            {
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x52, 0x30, 0x34, 0x30, 0x32,
                    0x30, 0x03, 0x44, 0x46, 0x0D
                };
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }

                if (respByte.Length > 6 && respByte[4] == 0x52 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] temp = new byte[16];
                for (int i = 8; (i < 12) && (i < respByte.Length); i++)
                {
                    temp[i - 8] = respByte[i];
                }

                string strResult = Encoding.ASCII.GetString(temp, 0, 4);
                try
                {
                    int iResult = Int32.Parse(strResult, System.Globalization.NumberStyles.AllowHexSpecifier);
                    // Uses the same fixed 10.0 divisor as ReadP.
                    dResult = iResult / 10.0;
                }
                catch
                {
                    MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }

            return dResult;
        }

        /// <summary>
        /// Adjustment tables are not supported here: both methods return false and leave adj
        /// untouched.
        /// </summary>
        public override bool ReadAdjustTemp(ref System.Collections.Generic.List<double> adj)
        {
            return false;
        }

        public override bool WriteAdjustTemp(System.Collections.Generic.List<double> adj)
        {
            return false;
        }

        //过温报警
        public override bool SetOverTempAlarm(double dOverTempAlarm)
        {
            //无操作
            return true;
        }

        protected override bool SendOnePoint()
        {
            if (mPidSendData == null || mPidSendData.Count == 0)
            {
                return false;
            }

            // Splits the loaded program into parallel temperature and time arrays, then hands them
            // to Send, which writes the whole program at once. A null or empty program returns
            // false.
            double[] temp = new double[mPidSendData.Count];
            double[] time = new double[mPidSendData.Count];
            for (int i = 0; i < mPidSendData.Count; ++i)
            {
                double[] point = mPidSendData.GetOnePoint(i);
                time[i] = point[0];
                temp[i] = point[1];
            }

            return Send(temp, time, temp[0]);
        }

        //自定义程序（段式程序）
        private bool Send(double[] temp, double[] time, double initTemp)
        {
            //设定运行段数
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x31, 0x38, 0x43, 0x30, 0x2C,
                0x30, 0x30, 0x30, 0x31, 0x03, 0x45, 0x37, 0x0D
            };
            //设定运行段数
            byte[] cmd11Byte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x38, 0x30, 0x30, 0x30,
                0x2C, 0x30, 0x30, 0x30, 0x30, 0x03, 0x44, 0x32, 0x0D
            };
            //设定运行次数
            byte[] cmd19Byte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x38, 0x31, 0x39, 0x30, 0x2C,
                0x30, 0x30, 0x30, 0x31, 0x03, 0x44, 0x44, 0x0D
            };

            // Order matters: the controller is stopped before anything is written. The initial
            // temperature, repeat count and step count go out under one lock; the three fixed
            // frames and every segment's temperature and time go out under the next; the run is
            // started last.
            StartOrStop(false);

            // temp[0] goes out in tenths of a degree, as the segment temperatures do, so 25.7 is
            // sent as 257. These writes hold the lock too, one exchange at a time.
            lock (this)
            {
                WriteInitTemp(temp[0]);

                WriteProgramRepeat();

                WriteProgramSteps(temp.Length);
            }

            if (mProtocolBase != null)
            {
                byte[] respByte = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                    mProtocolBase.SendCommand(cmd11Byte, ref respByte, 10);
                    mProtocolBase.SendCommand(cmd19Byte, ref respByte, 10);

                    // Segment i writes its temperature to address 0x08A0 + 4i and its time to
                    // 0x08A1 + 4i, so segment 2 uses 0x08A8 and 0x08A9. The loop writes all
                    // temp.Length segments with no cap.
                    for (int i = 0; i < temp.Length; ++i)
                    {
                        StructureTemp(temp[i], i);
                        StructureTime(time[i], i);
                    }

                    // StartOrStop takes lock(this) again. Monitor locks are re-entrant, so calling
                    // it here while the lock is already held does not block.
                    StartOrStop(true);
                }

                // Only the reply to the last fixed frame is checked, because respByte is reused
                // across those three sends while the segment and start writes use their own
                // buffers.
                if (respByte.Length > 6 && respByte[4] == 0x57 &&
                        respByte[5] == 0x30 && respByte[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        //开始/停止 温控器
        protected override bool StartOrStop(bool isStart)
        {
            if (mProtocolBase != null)
            {
                byte[] cmdByte = new byte[] {
                    0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x31, 0x39, 0x30, 0x30, 0x2C,
                    0x30, 0x30, 0x30, 0x30, 0x03, 0x44, 0x34, 0x0D
                };

                // Stop sends the frame unchanged. Start replaces byte 14 (the last data byte) and
                // byte 17 (a checksum byte) with preset values and does not recompute the
                // checksum.
                if (isStart)
                {
                    cmdByte[14] = 0x31;
                    cmdByte[17] = 0x35;
                }

                byte[] respByte = new byte[128];
                lock (this)
                {
                    mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
                }
            }
            else
            {
                MStatus = false;
            }

            // With a transport present MStatus is returned as it was, because the reply is never
            // inspected.
            return MStatus;
        }

        //构造 写入PV 指令
        private void StructureTemp(double value, int segmentId)
        {
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x38, 0x41, 0x30, 0x30, 0x2C,
                0x30, 0x31, 0x46, 0x34, 0x03, 0x46, 0x45, 0x0D
            };

            //数据区 第segmentId段 写入的值 温度 * 10
            string strTemp = ((int)(value * 10)).ToString("X4");
            // X4 gives four uppercase hex digits, so 25.5 becomes 255 and then "00FF". These bytes
            // are written from offset 11 onward.
            byte[] tempByte = StringFormat.StringToByte(strTemp);
            for (int i = 0; i < tempByte.Length; ++i)
            {
                cmdByte[i + 11] = tempByte[i];
            }

            //读写区域
            uint varseg = (uint)(0x08A0 + segmentId * 4);
            // The address for the segment, such as 0x08A8 for segment 2, is written as four hex
            // characters from offset 5 onward.
            string strVarsegTemp = varseg.ToString("X4");
            byte[] segBytes = StringFormat.StringToByte(strVarsegTemp);
            for (int i = 0; i < segBytes.Length; ++i)
            {
                cmdByte[i + 5] = segBytes[i];
            }

            //校验值
            uint iHex = 0;
            // Recomputed after both fields are filled, because the checksum covers the address and
            // data bytes.
            for (int i = 0; i < cmdByte.Length - 3; i++)
            {
                iHex += cmdByte[i];
            }
            string strHex = StringFormat.ConvertHex(iHex.ToString());
            string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

            tempByte = StringFormat.StringToByte(strHexTwo);
            cmdByte[cmdByte.Length - 3] = tempByte[0];
            cmdByte[cmdByte.Length - 2] = tempByte[1];

            byte[] respByte = new byte[128];
            // Sent without its own lock and without a null check on mProtocolBase. Send calls it
            // while holding the lock.
            mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
        }

        //设置 初始值
        private void WriteInitTemp(double temperature)
        {
            byte[] cmdByte = new byte[]{
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x38, 0x38, 0x34,
                0x30, 0x2C, 0x30, 0x30, 0x30, 0x30, 0x03, 0x44, 0x45, 0x0D
            };

            // Tenths of a degree, so 25 becomes 250 and then "00FA".
            string strTemp = ((int)(temperature * 10)).ToString("X4");
            byte[] tempByte = StringFormat.StringToByte(strTemp);
            for (int i = 0; i < tempByte.Length; ++i)
            {
                cmdByte[i + 11] = tempByte[i];
            }


            uint hexCnt = 0;
            for (int i = 0; i < (cmdByte.Length - 3); i++)
            {
                hexCnt += cmdByte[i];
            }
            string strHex = StringFormat.ConvertHex(hexCnt.ToString());
            string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

            tempByte = StringFormat.StringToByte(strHexTwo);
            cmdByte[cmdByte.Length - 3] = tempByte[0];
            cmdByte[cmdByte.Length - 2] = tempByte[1];


            byte[] respByte = new byte[128];
            // Like the other program writes, this ignores the reply; Send holds the lock.
            mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
        }

        //设置程序运行次数
        private void WriteProgramRepeat()
        {
            // A negative RunningTimes is reset to 1 on the property itself, so later reads also
            // see 1. A value of 0 is sent unchanged.
            if (RunningTimes < 0)
            {
                RunningTimes = 1;       //设置程序运行次数
            }
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x38, 0x38, 0x33, 0x30, 0x2C,
                0x30, 0x30, 0x30, 0x32, 0x03, 0x44, 0x45, 0x0D
            };

            //数据区 写入的值 运行次数
            string strtempRec = RunningTimes.ToString("X4");
            // The run count as four hex digits, so 3 becomes "0003".
            byte[] bytetempRec = StringFormat.StringToByte(strtempRec);
            for (int i = 0; i < bytetempRec.Length; ++i)
            {
                cmdByte[i + 11] = bytetempRec[i];
            }

            uint hexCnt = 0;
            for (int i = 0; i < (cmdByte.Length - 3); i++)
            {
                hexCnt += cmdByte[i];
            }

            string strHex = StringFormat.ConvertHex(hexCnt.ToString());

            string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

            bytetempRec = StringFormat.StringToByte(strHexTwo);
            cmdByte[cmdByte.Length - 3] = bytetempRec[0];
            cmdByte[cmdByte.Length - 2] = bytetempRec[1];

            byte[] respByte = new byte[128];
            mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
        }

        //设置程序运行的段数
        private void WriteProgramSteps(int length)
        {
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x38, 0x38, 0x32, 0x30, 0x2C,
                0x30, 0x30, 0x30, 0x32, 0x03, 0x44, 0x45, 0x0D
            };

            // The segment count as four hex digits, so 5 becomes "0005".
            string strLength = length.ToString("X4");
            byte[] bytelength = StringFormat.StringToByte(strLength);
            for (int i = 0; i < bytelength.Length; ++i)
            {
                cmdByte[i + 11] = bytelength[i];
            }

            uint hexCnt = 0;
            for (int i = 0; i < (cmdByte.Length - 3); i++)
            {
                hexCnt += cmdByte[i];
            }
            string strHex = StringFormat.ConvertHex(hexCnt.ToString());
            string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

            bytelength = StringFormat.StringToByte(strHexTwo);
            cmdByte[cmdByte.Length - 3] = bytelength[0];
            cmdByte[cmdByte.Length - 2] = bytelength[1];

            byte[] respByte = new byte[128];
            mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
        }

        //构造 写入时间 指令
        private void StructureTime(double value, int segmentId)
        {
            byte[] cmdByte = new byte[] {
                0x02, 0x30, 0x31, 0x31, 0x57, 0x30, 0x38, 0x41, 0x30, 0x30, 0x2C,
                0x30, 0x31, 0x46, 0x34, 0x03, 0x46, 0x45, 0x0D
            };

            // Any fraction of a minute is dropped before encoding.
            int tmp = (int)value;
            //数据区 第segment段 写入的值 时*100+分
            string strTime = (tmp / 60 * 100 + tmp % 60).ToString("D4");
            // Minutes are encoded as whole hours * 100 + leftover minutes in decimal, so 90
            // becomes 1 * 100 + 30 = 130 and then "0130". D4 is decimal, unlike the hex
            // temperature field.
            byte[] timeByte = StringFormat.StringToByte(strTime);
            for (int i = 0; i < timeByte.Length; ++i)
            {
                cmdByte[i + 11] = timeByte[i];
            }

            //往读写区域写入数据
            //读写区域
            uint varseg = (uint)(0x08A1 + segmentId * 4);
            // Each time address sits one above its segment's temperature address.
            string strVartime = varseg.ToString("X4");
            byte[] segBytes = StringFormat.StringToByte(strVartime);
            for (int i = 0; i < segBytes.Length; ++i)
            {
                cmdByte[i + 5] = segBytes[i];
            }

            uint iHex = 0;
            for (int i = 0; i < (cmdByte.Length - 3); i++)
            {
                iHex += cmdByte[i];
            }

            string strHex = StringFormat.ConvertHex(iHex.ToString());
            string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

            timeByte = StringFormat.StringToByte(strHexTwo);
            cmdByte[cmdByte.Length - 3] = timeByte[0];
            cmdByte[cmdByte.Length - 2] = timeByte[1];

            byte[] respByte = new byte[128];
            mProtocolBase.SendCommand(cmdByte, ref respByte, 10);
        }

        //数值写入指令
        private void StructureCmd(double value, bool isTime, ref byte[] outByte)
        {
            // Time values are written as decimal hundredths, so 1.5 becomes "150" and is padded to
            // "0150". Other values pass their tenths through ConvertHex. The padding loops assume
            // the result has at most four characters.
            string strValue = isTime ? ((int)(value * 100)).ToString() : StringFormat.ConvertHex(((int)(value * 10)).ToString());
            byte[] byteValue = StringFormat.StringToByte(strValue);

            int j = 0;
            for (; j < (4 - byteValue.Length); ++j)
            {//前面不足改为0，例如1补成0001
                outByte[j + 11] = (byte)('0');
            }
            for (int i = 0; i < byteValue.Length; ++i)
            {
                outByte[j + i + 11] = byteValue[i];
            }

            // The checksum is rebuilt on the caller's array, replacing the preset checksum bytes
            // in the frame.
            uint hexCnt = 0;
            for (int i = 0; i < (outByte.Length - 3); i++)
            {
                hexCnt += outByte[i];
            }
            string strHex = StringFormat.ConvertHex(hexCnt.ToString());
            string strHexTwo = strHex.Substring(strHex.Length - 2, 2);

            byteValue = StringFormat.StringToByte(strHexTwo);
            outByte[outByte.Length - 3] = byteValue[0];
            outByte[outByte.Length - 2] = byteValue[1];
        }
    }
}
