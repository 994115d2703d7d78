/*
 * Drives a second controller model whose frames, per their own comments, are STX, a two-character
 * address, R or W, a register number, data, ETX, a two-character sum and CR. Reads and the
 * start/stop frame go out with literal sums. StructureCmd patches a four-character value field and
 * recomputes the sum for frames that carry profile values. SendOnePoint takes an initial value and
 * two segments from mPidSendData, and Send pushes a fixed sequence of nineteen frames under one
 * lock. Every exchange sets the shared MStatus, which the methods return.
 */
using System;
using System.Text;
using Brironix.LibOther;

namespace Brironix.LibDev
{
    internal class PidFp23 : PidObj
    {
        /// <summary>
        /// Scale between the controller's integers and degrees: ReadPv divides by it, and
        /// StructureCmd multiplies temperatures by it (times use 100 instead).
        /// </summary>
        private const int _decaFactor = 10;

        public PidFp23(string comPortName, int baudRate, int dataBits, PidConfig cfg) :
            base(comPortName, baudRate, dataBits, cfg)
        {

        }

       public PidFp23(string ip, int port, PidConfig cfg) : base(ip, port, cfg)
        {

        }

        /// <summary>
        ///     检查串口
        /// </summary>
        /// <returns>成功返回true，失败返回false</returns>
        protected override bool CheckSerial()
        {
            // Sent with its literal sum. Success needs a reply of at least 16 bytes whose bytes 9
            // and 10 match fixed values.
            byte[] cmd = new byte[]
            {
                //步骤一：开始
                0x02,0x30,0x31,0x31,0x52,0x30,0x30,0x34,0x31,0x30,
                0x03,0x44,0x45,0x0D,
            };
            byte[] result = new byte[128];

            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref result);
            }

            if (result.Length >= 16 && result[9] == 0x32 && result[10] == 0x33)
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
        ///     读取当前温度
        /// </summary>
        /// <returns></returns>
        public override bool ReadPv(ref double[] data)
        {
            // With no link nothing is sent and MStatus is set false.
            if (mProtocolBase != null)
            {
             byte[] cmd = new byte[]
            {
                //步骤二：读当前温度
                //字符STX	2字符地址	字符R	2字符Rx序数	6字符数据	1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x52,0x30,0x31,0x30,0x30,0x30,
                0x03,0x44,0x41,0x0D
            };

                byte[] result = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(cmd, ref result);
                }
                // Header check on reply bytes 4–6. The value is still parsed even when this check
                // fails.
                if (result.Length > 6 && result[4] == 0x52 && result[5] == 0x30 && result[6] == 0x30)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }

                byte[] pvbyte = new byte[16];
                // The value is the four characters at reply offsets 8–11. A shorter reply leaves
                // the remaining bytes of pvbyte zero.
                for (int i = 8; i < 12 && i < result.Length; i++)
                {
                    pvbyte[i - 8] = result[i];
                }
                string mypv = Encoding.ASCII.GetString(pvbyte, 0, 4);
                try
                {
                    // Read as hex and divided by 10, so 03E8 gives 1000 and then 100.0. A parse
                    // failure leaves data[0] unchanged and MStatus false.
                    int ms = int.Parse(mypv, System.Globalization.NumberStyles.AllowHexSpecifier);
                    data[0] = (double)ms / _decaFactor;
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

   
        /// <summary>
        /// Needs more than two points. Point 0's element 1 becomes the initial value, and points 1
        /// and 2 supply time (element 0) and temperature (element 1) for the two segments Send
        /// writes.
        /// </summary>
        protected override bool SendOnePoint()
        {
            if (mPidSendData == null)
            {
                return false;
            }

            double[] eTemp = new double[2];
            double[] eTime = new double[2];
            double dInitTemp = 0;

            //Init Temp
            double[] dIt = mPidSendData.GetOnePoint(0);
            dInitTemp = dIt[1];

            if (mPidSendData.Count > 2)
            {
                double[] d = mPidSendData.GetOnePoint(1);
                eTime[0] = d[0];
                eTemp[0] = d[1];
                Array.Clear(d, 0, d.Length);

                d = mPidSendData.GetOnePoint(2);
                eTime[1] = d[0];
                eTemp[1] = d[1];
                //索引为0和1的已经被使用了，移除掉
                mPidSendData.Remove(0);
                // The removals run only after points 1 and 2 have both been read.
                mPidSendData.Remove(1);
            }
            else
            {
                // With two points or fewer nothing is sent, and false is returned without changing
                // MStatus.
                return false;
            }

            return Send(eTemp, eTime, dInitTemp);
        }


        /// <summary>
        ///     开始
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private bool Send(double[] temp, double[] time, double initTemp)
        {
            // Every frame follows the layout in its comment: value field at offsets 11–14, ETX at
            // 15, sum at 16–17 and CR at 18. StructureCmd depends on these positions.
            byte[] szstep_1 = new byte[]
            {
                //步骤一： 开始
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x31,0x39,0x30,0x30,
                0x2C,0x30,0x30,0x30,0x30,0x03,0x44,0x34,0x0D,
            };

            byte[] qdh1 = new byte[]
            {
                //步骤二：起点1
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x31,0x38,0x43,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x45,0x37,0x0D,
            };


            byte[] qdwd2 = new byte[]
            {
                //步骤二：起点2
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x38,0x30,0x30,0x30,
                0x2C,0x30,0x30,0x30,0x30,0x03,0x44,0x32,0x0D,
            };

            byte[] qdsj2 = new byte[]
            {
                //步骤二：起点2
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x38,0x31,0x39,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x44,0x44,0x0D,
            };

            byte[] sec_1_sc = new byte[]
            {
                //步骤三， 段1输出
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x30,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x44,0x34,0x0D,
            };


            byte[] sec_1_wd = new byte[]
            {
                //步骤四：100度
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x31,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x44,0x35,0x0D,
            };

            byte[] sec_1_sj = new byte[]
            {
                //步骤五：时间
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x32,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x44,0x36,0x0D,
            };

            byte[] sec_2_sc = new byte[]
            {
                //步骤六： 段2输出
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x33,0x30,
                0x2C,0x30,0x30,0x30,0x32,0x03,0x44,0x38,0x0D,
            };

            byte[] sec_2_wd = new byte[]
            {
                //步骤七 ：104度
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x36,0x30,
                0x2C,0x30,0x30,0x30,0x30,0x03,0x44,0x39,0x0D,
            };

            byte[] sec_2_sj1 = new byte[]
            {
                //步骤八： 5:20
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x35,0x30,0x30,
                0x2C,0x30,0x31,0x46,0x34,0x03,0x46,0x45,0x0D,
            };

            byte[] sec_2_sj2 = new byte[]
            {
                //步骤九： 50:20
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x35,0x31,0x30,
                0x2C,0x30,0x33,0x32,0x30,0x03,0x45,0x39,0x0D,
            };

            byte[] sec_3_sc = new byte[]
            {
                //步骤十 段3 输出
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x35,0x32,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x44,0x42,0x0D,
            };

            byte[] sec_3_wd = new byte[]
            {
                //步骤十一：200度
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x30,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x44,0x34,0x0D,
            };

            byte[] sec_3_sj = new byte[]
            {
                //步骤十二：时间
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x31,0x30,
                0x2C,0x30,0x30,0x30,0x32,0x03,0x44,0x36,0x0D,
            };

            byte[] sec_4_wd = new byte[]
            {
                //步骤十二：时间
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x32,0x30,
                0x2C,0x30,0x30,0x30,0x31,0x03,0x44,0x36,0x0D,
            };

            byte[] sec_4_sj = new byte[]
            {
                //步骤十二：时间
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x33,0x30,
                0x2C,0x30,0x30,0x30,0x32,0x03,0x44,0x38,0x0D,
            };


            byte[] sec_5_sj1 = new byte[]
            {
                //步骤八： 5:20
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x35,0x30,0x30,
                0x2C,0x30,0x31,0x46,0x34,0x03,0x46,0x33,0x0D,
            };

            byte[] sec_5_sj2 = new byte[]
            {
                //步骤九： 50:20
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x35,0x31,0x30,
                0x2C,0x30,0x33,0x32,0x30,0x03,0x44,0x45,0x0D,
            };


            byte[] sec_6_sc = new byte[]
            {
                //步骤十六： 段4 输出
                //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x33,0x30,
                0x2C,0x30,0x30,0x30,0x32,0x03,0x44,0x38,0x0D,
            };

            byte[] sec_6_wd = new byte[]
            {
                //步骤七 ：104度
                0x02,0x30,0x31,0x31,0x57,0x30,0x39,0x30,0x36,0x30,
                0x2C,0x30,0x30,0x30,0x30,0x03,0x44,0x39,0x0D,
            };

            // Only these five frames carry run-time values, written in place together with their
            // sums. Every other frame is sent exactly as declared.
            StructureCmd(initTemp, false, ref sec_6_wd);
            StructureCmd(temp[0], false, ref sec_1_wd);
            // Times take the decimal ×100 path, while temperatures take the ×10 path through
            // ConvertHex.
            StructureCmd(time[0], true, ref sec_1_sj);
            StructureCmd(temp[1], false, ref sec_2_wd);
            StructureCmd(time[1], true, ref sec_2_sj1);

            if (mProtocolBase != null)
            {
                byte[] result = new byte[128];
                // All nineteen frames go out under one lock, in this fixed order, sharing one
                // result buffer.
                lock (this)
                {
                    mProtocolBase.SendCommand(szstep_1, ref result);
                    mProtocolBase.SendCommand(qdh1, ref result);
                    mProtocolBase.SendCommand(qdwd2, ref result);
                    mProtocolBase.SendCommand(qdsj2, ref result);
                    mProtocolBase.SendCommand(sec_1_sc, ref result);
                    mProtocolBase.SendCommand(sec_1_wd, ref result);
                    mProtocolBase.SendCommand(sec_1_sj, ref result);
                    mProtocolBase.SendCommand(sec_2_sc, ref result);
                    mProtocolBase.SendCommand(sec_2_wd, ref result);
                    mProtocolBase.SendCommand(sec_2_sj1, ref result);
                    mProtocolBase.SendCommand(sec_3_sc, ref result);
                    mProtocolBase.SendCommand(sec_3_wd, ref result);
                    mProtocolBase.SendCommand(sec_3_sj, ref result);
                    mProtocolBase.SendCommand(sec_4_wd, ref result);
                    mProtocolBase.SendCommand(sec_4_sj, ref result);
                    mProtocolBase.SendCommand(sec_5_sj1, ref result);
                    mProtocolBase.SendCommand(sec_5_sj2, ref result);
                    mProtocolBase.SendCommand(sec_6_sc, ref result);
                    mProtocolBase.SendCommand(sec_6_wd, ref result);
                }

                // Each send replaces result, so the status reflects only the reply to the last
                // frame, sec_6_wd.
                if (result.Length > 6 && result[4] == 0x57 && result[5] == 0x30 && result[6] == 0x30)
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



        /// <summary>
        ///     开始运行
        /// </summary>
        /// <param name="isStart" : true--开始，false--停止 ></param>
        /// <returns></returns>
        protected override bool StartOrStop(bool isStart)
        {
            if (mProtocolBase != null)
            {
                byte[] szstep_1 = new byte[]
                {
                    //步骤一： 开始
                    //字符STX	2字符地址	字符W	2字符w序数	1字符0	  4字符00	  4字符逗号0	  1字符ETX	2字符SUM	字符CR
                    0x02,0x30,0x31,0x31,0x57,0x30,0x31,0x39,0x30,0x30,
                    0x2C,0x30,0x30,0x30,0x30,0x03,0x44,0x34,0x0D,
                };

                // For start, the last value character (index 14) and the second sum character
                // (index 17) are replaced together; the sum is not recomputed here.
                if (isStart)
                {
                    szstep_1[14] = 0x31;
                    szstep_1[17] = 0x35;
                }
                byte[] result = new byte[128];

                lock (this)
                {
                    mProtocolBase.SendCommand(szstep_1, ref result);
                }

                // Same reply check on bytes 4–6 as in Send.
                if (result.Length > 7 && result[4] == 0x57 && result[5] == 0x30 && result[6] == 0x30)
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

        /// <summary>
        /// Writes a value into the four-character field at offsets 11–14 and recomputes the two sum
        /// characters in place. outByte must follow the 19-byte layout, ending with ETX, two sum
        /// bytes and CR.
        /// </summary>
        private void StructureCmd(double value, bool isTime, ref byte[] outByte)
        {
            // Times: value ×100, truncated, as decimal text, so 5.2 gives 520. Temperatures: value
            // ×10, truncated, with its decimal text passed through StringFormat.ConvertHex.
            string strValue = isTime ? ((int)(value * 100)).ToString() : StringFormat.ConvertHex(((int)(value * _decaFactor)).ToString());
            byte[] tempByte = StringFormat.StringToByte(strValue);
            int i = 0;
            // Left-pads with 0x30 bytes to four characters: 520 gets one pad byte at offset 11 and
            // its digits at 12–14. Text longer than four characters would run past offset 14 into
            // ETX.
            for (; i < (4 - tempByte.Length); i++)
            {
                outByte[i + 11] = 0x30;
            }

            for (int j = 0; j < tempByte.Length; j++)
            {
                outByte[i + j + 11] = tempByte[j];
            }

            // Sum of every byte from STX through ETX, that is, all but the last three, kept as an
            // unsigned integer.
            uint iSum = 0;
            for (int index = 0; index < outByte.Length - 3; index++)
            {
                iSum += outByte[index];
            }
            // The last two characters of ConvertHex's text for the sum fill the two sum slots just
            // before CR; CR itself is left untouched.
            string strTmp = StringFormat.ConvertHex(iSum.ToString());
            string strSendSum = strTmp.Substring(strTmp.Length - 2, 2);
            tempByte = StringFormat.StringToByte(strSendSum);
            outByte[outByte.Length - 3] = tempByte[0];
            outByte[outByte.Length - 2] = tempByte[1];
        }
    }
}
