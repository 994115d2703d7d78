/*
 * Drives one controller model over a framed ASCII protocol: each request starts with STX and ends
 * with ETX plus a final check byte. Reads go through ReadCmd, which takes the eight characters
 * before ETX in the reply as hex and divides them by a scale factor. Writes go through WriteCmd,
 * which recomputes the check byte, while run, stop, reset and area frames go through OperateCmd
 * with their literal last byte. Every exchange holds the instance lock around mProtocolBase and
 * overwrites the shared MStatus, which most methods return. Structural settings (time unit,
 * segment count) are preceded by ChangeVariableArea and followed by Reset and a three-second pause.
 */
using System;
using System.Text;
using Brironix.LibOther;

namespace Brironix.LibDev
{
    /// <summary>
    /// Each method builds a fresh request array from a literal template, so bytes patched in one
    /// call never carry over to another; at run time only offsets 12–15, 22–29 and the final byte
    /// are ever filled in.
    /// </summary>
    internal class PidE5Art : PidObj
    {
        /// <summary>
        /// Scale for P and for segment times: ReadP divides the raw reply by it, and WriteP and
        /// WriteTimeCmd multiply by it before formatting, so a P of 2.5 is sent as 250. The other
        /// values use the base class's decadeFactor instead.
        /// </summary>
        private readonly int _hundredFactor = 100;

        public PidE5Art(string comPortName, int baudRate, int dataBits, PidConfig cfg) :
            base(comPortName, baudRate, dataBits, cfg)
        {

        }

        public PidE5Art(string ip, int port, PidConfig cfg) : base(ip, port, cfg)
        {

        }

        /// <summary>
        ///     检查串口
        /// </summary>
        /// <returns>成功返回true，失败返回false</returns>
        protected override bool CheckSerial()
        {
            // This is the same request ReadPv sends, and it goes out with its literal final byte.
            // Success only requires reply bytes 5 and 6 to match; the value in the reply is
            // ignored.
            byte[] testCmd = new byte[]
            {
                //起始符	地址	      命令类别	功能码	请求数据	    	    结束符		校验码
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                0x43,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,
                0x30,0x31, 0x03,0x40,
            };
            byte[] result = new byte[128];

            // Holding the instance lock for the whole SendCommand keeps one request and its reply
            // together when several threads share this driver.
            lock (this)
            {
                mProtocolBase?.SendCommand(testCmd, ref result);
            }

            // When mProtocolBase is null the send is skipped, the fresh buffer stays zero and this
            // check fails, so MStatus ends false.
            if (result.Length > 7 && result[5] == 0x30 && result[6] == 0x30)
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
        ///     读取当前温度(结果都保存到传入的数组中)
        /// </summary>
        /// <returns></returns>
        public override bool ReadPv(ref double[] data)
        {
            byte[] rpvCmd = new byte[]
                {
                    //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                    //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                    0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                    0x43,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,
                    0x30,0x31, 0x03,0x40
                };
            // ReadCmd writes only data[0], so data needs at least one element. ReadSp relies on
            // this call leaving data[1] and higher untouched.
            return ReadCmd(ref data, rpvCmd, decadeFactor, 20);
        }

        /// <summary>
        /// 读当前工作段
        /// </summary>
        /// <returns></returns>
        private int ReadSegment()
        {
            int iSegment = 0;

            // Unlike the other read templates, this one has its final byte recomputed just below,
            // so the literal last value in the array has no effect.
            byte[] readSegmentCmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                0x43,0x36,0x30,0x30,0x30,0x39,0x30,0x30,0x30,0x30,
                0x30,0x31, 0x03,0x4F,
            };
            // Check byte: XOR of every byte after STX up to and including ETX (indices 1 to
            // Length-2), stored in the last slot. WriteCmd applies the same rule.
            uint checkData = 0;
            for (int i = 1; i < readSegmentCmd.Length - 1; i++)
            {
                checkData ^= readSegmentCmd[i];
            }
            readSegmentCmd[readSegmentCmd.Length - 1] = (byte)checkData;

            byte[] result = new byte[25];
            lock (this)
            {
                mProtocolBase?.SendCommand(readSegmentCmd, ref result, 20);
            }

            // This header check sets the initial status; the ETX search and the parse below can
            // only lower it to false, never raise it.
            if (result.Length > 7 && result[5] == 0x30 && result[6] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            byte[] segbyte = new byte[16];
            int endf = 0;
            // Finds the first ETX, whose position must exceed 8 so that eight value bytes precede
            // it. Otherwise status drops to false and segbyte stays zero.
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == 0x03)
                {
                    endf = i;
                    break;
                }
            }
            if (endf > 8)
            {
                int k = 0;
                // Copies the eight bytes immediately before ETX into the start of segbyte.
                for (int i = endf - 8; i < endf && i < result.Length; i++)
                {
                    segbyte[k++] = result[i];
                }
            }
            else
            {
                MStatus = false;
            }

            string segvalue = Encoding.ASCII.GetString(segbyte, 0, 8);
            try
            {
                // The field is hex text, e.g. 0000000A gives segment 10. On a parse failure
                // iSegment stays 0 and MStatus is false.
                iSegment = int.Parse(segvalue, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch
            {
                MStatus = false;
            }

            return iSegment;
        }

        /// <summary>
        /// 剩余时间
        /// </summary>
        /// <returns></returns>
        private bool ReadRemainTime(ref double passTimes, ref double remainTimes)
        {
            // Starts at 9999 so that a failed parse still yields a number below: 99 hundreds
            // become 5940, plus 99, giving an elapsed value of 6039.
            int leftTime = 9999;
            byte[] readRemainTimeCmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                0x43,0x36,0x30,0x30,0x30,0x42,0x30,0x30,0x30,0x30,
                0x30,0x31, 0x03,0x34,
            };
            // Same XOR check byte as in ReadSegment, over indices 1 to Length-2.
            uint checkData = 0;
            for (int i = 1; i < readRemainTimeCmd.Length - 1; i++)
            {
                checkData ^= readRemainTimeCmd[i];
            }
            readRemainTimeCmd[readRemainTimeCmd.Length - 1] = (byte)checkData;

            byte[] result = new byte[25];
            // With no link, or a negative SendCommand result, the method returns false at once and
            // leaves passTimes and remainTimes at the caller's values.
            lock (this)
            {
                if (mProtocolBase == null || mProtocolBase.SendCommand(readRemainTimeCmd, ref result, 20) < 0)
                {
                    MStatus = false;
                    return MStatus;
                }
            }
              

            if (result.Length > 7 && result[5] == 0x30 && result[6] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            byte[] lefttimesbytes = new byte[16];
            int endf = 0;
            // Same ETX search as ReadCmd: the eight bytes before the first ETX form the value
            // field.
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == 0x03)
                {
                    endf = i;
                    break;
                }
            }
            if (endf > 8)
            {
                int k = 0;
                for (int i = endf - 8; i < endf && i < result.Length; i++)
                {
                    lefttimesbytes[k++] = result[i];
                }
            }
            else
            {
                MStatus = false;
            }

            string leftTimeValue = Encoding.ASCII.GetString(lefttimesbytes, 0, 8);
            try
            {
                // Parsed as decimal, not hex as in ReadCmd and ReadSegment, so the field's digits
                // are read literally.
                leftTime = int.Parse(leftTimeValue);
            }
            catch
            {
                MStatus = false;
            }

            // Splits the number into hundreds and remainder and multiplies the hundreds by 60. For
            // example, 520 gives iMinutes 300 and iSeconds 20, so passTimes becomes 320.
            int iMinutes = (leftTime / 100) * 60;
            int iSeconds = leftTime % 100;
            // leftTime2 is PidSpendTotalTime divided evenly over RunningTimes + 1 runs.
            // RunningIndex advances on every call whose elapsed value has reached that share, e.g.
            // total 1200 with RunningTimes 1 gives 600. The check is skipped when the total is 0
            // or less.
            double leftTime2 = (PidSpendTotalTime / (RunningTimes + 1));
            if (leftTime2 <= iMinutes + iSeconds && PidSpendTotalTime > 0)
            {
                RunningIndex++;
            }

            passTimes = iMinutes + iSeconds;
            // Uses RunningIndex after any increment above. With total 1200, elapsed 320 and
            // RunningIndex 1 this gives 880; the result is truncated to a whole number.
            remainTimes = (int)(PidSpendTotalTime - (iMinutes + iSeconds) * RunningIndex);
            

            return MStatus;
        }

        /// <summary>
        /// Returns 1 when the segment's temperature rose by 0.5 or less over the previous one (any
        /// drop counts) and remainTime is below the time left after this segment plus 10; otherwise
        /// it returns -1. Segment 0 or a null profile always gives -1.
        /// </summary>
        private int IsStandbyTemperature(int segment, int remainTime)
        {
            if (segment <= 0 || mPidSendData == null)
            {
                return -1;
            }

            // sendTemps and sendTimes must both have at least segment + 1 entries, since they are
            // indexed up to segment.
            double dtemp = mPidSendData.sendTemps[segment] - mPidSendData.sendTemps[segment - 1];
            double dStandbytime = 0.0;
            for (int i = 0; i <= segment; i++)
            {
                dStandbytime += mPidSendData.sendTimes[i];
            }
            // Example: sendTimes 100, 200, 300, segment 1 and PidSpendTotalTime 600. The loop sums
            // 300, the threshold is 600 - 300 + 10 = 310, and a remainTime of 250 qualifies.
            dStandbytime = PidSpendTotalTime - dStandbytime + 10.0;
            if (dtemp <= 0.5 && remainTime < dStandbytime)
            {
                return 1;
            }
           
            return -1;
        }

        public override bool ReadSp(ref double[] data)
        { 
            byte[] rspCmd = new byte[]
                {
                    //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                    //2＜HH＜FF	1＜H＜15	 “C”	    PV、SP         “A”    1、2、3、4           	    00000000～FFFFFFFF	
                    0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                    0x43,0x30,0x30,0x30,0x30,0x32,0x30,0x30,0x30,0x30,
                    0x30,0x31, 0x03,0x42,
            };
            // The set point lands in data[0] and is copied to data[1] next, which frees data[0]
            // for the actual temperature.
            bool bRet = ReadCmd(ref data, rspCmd, decadeFactor, 20);

            data[1] = data[0];

            double[] dtemp = new double[2];
            // With &= the result is true only if both the set-point and the temperature read
            // succeeded. The time, segment and standby reads below never affect the return value.
            bRet &= ReadPv(ref dtemp);

            data[0] = dtemp[0];

            double iTime = -1, iLeftTime = -1;
            // Both outputs start at -1 and keep that value when ReadRemainTime returns early for
            // lack of a link or a failed send.
            ReadRemainTime(ref iTime, ref iLeftTime);
            data[2] = iTime;
            data[3] = iLeftTime;

            // data must have at least six slots: [0] actual, [1] set point, [2] elapsed, [3]
            // remaining, [4] standby flag, [5] segment.
            data[5] = ReadSegment();
            // The standby check needs the segment number, so ReadSegment runs first. Both
            // arguments are truncated from double to int.
            data[4] = IsStandbyTemperature((int)data[5], (int)data[3]);
            
            return bRet;
        }


        /// <summary>
        /// 发送程序段温度
        /// </summary>
        /// <returns></returns>
        protected override bool SendOnePoint()
        {
            // Without a loaded profile nothing is sent and false is returned, leaving MStatus as
            // it was.
            if (mPidSendData == null)
            {
                return false;
            }

            double[] eTemp = new double[mPidSendData.Count];
            double[] eTime = new double[mPidSendData.Count];

            // Each point's element 0 is its time and element 1 its temperature.
            for (int i = 0; i < mPidSendData.Count; i++)
            {
                double[] d = mPidSendData.GetOnePoint(i);
                eTime[i] = d[0];
                eTemp[i] = d[1];
            }

 
            return Send(eTemp, eTime);
        }

        /// <summary>
        /// Downloads the profile: stop, then a temperature write and a time write per point with
        /// 100 ms between points, then an end frame, a 500 ms pause and start. The first failed
        /// write returns false at once, without the end frame or the start command.
        /// </summary>
        private bool Send(double[] temp, double[] time)
        {
            byte[] result = new byte[128];
            //停止
            StartOrStop(false);

            // The point at array index i is written to segment i, whose addresses WriteTempCmd and
            // WriteTimeCmd derive from that index.
            for (int i = 0; i < temp.Length; i++)
            {
                if (!StructureCmd(i, temp[i], time[i]))
                {
                    return MStatus;
                }
                System.Threading.Thread.Sleep(100);
            }

            //结束段设置(1段输出), 发送温度
            byte[] endCmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x33,0x30,0x30,0x35,
                0x30,0x35,0x30,0x30,0x03,0x31,
            };

            // The end frame goes out with its literal final byte and its reply is not examined.
            // The returned status comes only from the start command that follows.
            lock (this)
            {
                mProtocolBase?.SendCommand(endCmd, ref result);
            }
            System.Threading.Thread.Sleep(500);

            //开始运行
            StartOrStop(true);

            return MStatus;
        }

        /// <summary>
        ///     开始运行
        /// </summary>
        /// <param name="isStart" : true--开始，false--停止 ></param>
        /// <returns></returns>
        protected override bool StartOrStop(bool isStart)
        {
            // The template is the stop frame. For start, byte 13 and the final byte are replaced
            // together, because OperateCmd sends the frame as given and does not recompute its
            // last byte.
            byte[] startCmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x33,0x30,0x30,0x35,
                0x30,0x31,0x30,0x31,0x03,0x34,
            };
            if (isStart)
            {
                startCmd[13] = 0x30;
                startCmd[15] = 0x35;
            }

            return OperateCmd(startCmd, 10);
        }

        /// <summary>
        ///     清除当前运行的程序
        /// </summary>
        /// <param name="waitTime"></param>
        /// <returns></returns>
        public override bool Reset(int waitTime)
        {
            // Same frame family as start and stop, differing in bytes 11, 13 and the final byte.
            // Callers choose the reply wait; SetTimeUnit and SetSegmentNum pass 10 and then pause
            // three seconds themselves.
            byte[] resetCmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x33,0x30,0x30,0x35,
                0x30,0x36,0x30,0x30,0x03,0x32,
            };

            return OperateCmd(resetCmd, waitTime);
        }
        //启动承载区写入
        private bool ChangeVariableArea()
        {
            // Differs from the reset frame only in byte 11 and the final byte. SetTimeUnit and
            // SetSegmentNum send it first and abort if it fails.
            byte[] resetCmd = new byte[]
            {
//STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码	
//2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
 0x02,0x30,0x31,0x30,0x30,0x30,0x33,0x30,0x30,0x35,
0x30,0x37,0x30,0x30,0x03,0x33,
            };

            return OperateCmd(resetCmd, 10);
        }

        /// <summary>
        /// 设置时间单位
        /// </summary>
        /// <param name="euTimeUnit">时间单位类型</param>
        /// <returns></returns>
        public override bool SetTimeUnit(TimeUintType euTimeUnit)
        {
            // If the area switch is not acknowledged, nothing is written and false is returned.
            if (!ChangeVariableArea())
            {
                return false;
            }

            byte[] cmd = new byte[]
            {
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                0x43,0x44,0x30,0x30,0x31,0x36,0x30,0x30,0x30,0x30,
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,
                0x03,0x30
            };

            // The enum value is written as eight decimal digits (D8), not hex as in the PID
            // writes. A value of 12 therefore becomes 00000012 rather than 0000000C.
            string strvalue = ((int)euTimeUnit).ToString("D8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            // On a failed write the reset and the pause are both skipped.
            if (!WriteCmd(cmd, 100)) return false;

            // After a successful write the controller is reset and given three seconds. The result
            // is the reset's status.
            bool bRet = Reset(10);
            System.Threading.Thread.Sleep(3000);
            return bRet;
        }

        /// <summary>
        ///     读取P
        /// </summary>
        /// <param name="sig"></param>
        /// <returns></returns>
        public override double ReadP(int sig)
        {
            // The double result cannot signal failure: a reply that cannot be parsed returns 0
            // from the fresh array, and only MStatus shows whether the read worked.
            double[] dTemp = new double[2];
            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                0x43,0x41,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,
                0x30,0x31, 0x03,0x31,
            };

            ReadCmd(ref dTemp, cmd, _hundredFactor, 20);

            return dTemp[0];
        }

        /// <summary>
        ///     读取I
        /// </summary>
        /// <param name="sig"></param>
        /// <returns></returns>
        public override double ReadI(int sig)
        {
            double[] dTemp = new double[2];

            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	 “C”	    PV、SP         “A”    1、2、3、4           	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                0x43,0x41,0x30,0x30,0x30,0x31,0x30,0x30,0x30,0x30,
                0x30,0x31, 0x03,0x30,
            };

            // Same as ReadP, but scaled by decadeFactor. An unparsable reply returns 0, so check
            // MStatus afterwards.
            ReadCmd(ref dTemp, cmd, decadeFactor, 20);

            return dTemp[0];
        }

        /// <summary>
        ///     读取D
        /// </summary>
        /// <param name="sig"></param>
        /// <returns></returns>
        public override double ReadD(int sig)
        {
            double[] dTemp = new double[2];

            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x31,
                0x43,0x41,0x30,0x30,0x30,0x32,0x30,0x30,0x30,0x30,
                0x30,0x31, 0x03,0x33,
            };

            // Differs from ReadI only in request byte 15 and the final byte.
            ReadCmd(ref dTemp, cmd, decadeFactor, 20);

            return dTemp[0];
        }
        /// <summary>
        ///     设置P
        /// </summary>
        /// <param name="dP"></param>
        /// <returns></returns>
        public override bool WriteP(int sig, double dP)
        {
            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                0x43,0x41,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x33,0x38,0x34,
                0x03,0x3D,
            };
            // The value is scaled, truncated and written as eight hex characters at offsets 22–29.
            // A P of 2.5 becomes 250, text 000000FA.
            string strvalue = ((int)(dP * _hundredFactor)).ToString("X8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            return WriteCmd(cmd, 10);
        }

        /// <summary>
        ///     设置I
        /// </summary>
        /// <param name="dI"></param>
        /// <returns></returns>
        public override bool WriteI(int sig, double dI)
        {
            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                0x43,0x41,0x30,0x30,0x30,0x31,0x30,0x30,0x30,0x30,
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,0x32,0x38,
                0x03,0x39,
            };

            string strvalue = ((int)(dI * decadeFactor)).ToString("X8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            return WriteCmd(cmd, 10);
        }

        /// <summary>
        ///     设置D
        /// </summary>
        /// <param name="dD"></param>
        /// <returns></returns>
        public override bool WriteD(int sig, double dD)
        {
            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                0x43,0x41,0x30,0x30,0x30,0x32,0x30,0x30,0x30,0x30,
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x41,
                0x03,0x41,
            };
            // Identical to WriteI apart from request byte 15.
            string strvalue = ((int)(dD * decadeFactor)).ToString("X8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            return WriteCmd(cmd, 10);
        }

        /// <summary>
        ///     设置上限温度报警
        /// </summary>
        /// <param name="dOverTempAlarm"></param>
        /// <returns></returns>
        public override bool SetOverTempAlarm(double dOverTempAlarm)
        {
            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                0x43,0x39,0x30,0x30,0x30,0x32,0x30,0x30,0x30,0x30,
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x46,0x41,0x30,
                0x03,0x4F,
            };

            // The alarm limit uses decadeFactor, like temperatures. A negative limit formats as
            // 32-bit two's complement (e.g. -10 becomes FFFFFFF6), which ReadCmd's hex parse turns
            // back into -10.
            string strvalue = ((int)(dOverTempAlarm * decadeFactor)).ToString("X8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            return WriteCmd(cmd, 10);
        }

        private bool WriteTempCmd(int segmentId, double temperature)
        {
            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                //字符D	  字符A      字符0	字符2	4个字符	              1个数据长度	      8个字符	
                0x44,0x41,0x30,0x30,0x30,0x32,0x30,0x30,0x30,0x30,
                //程序工作段地址之***	1个字符	                  8个字符	
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,
                0x30,0x30,
                0x03,0x4D,
            };

            // Truncated toward zero after scaling by decadeFactor.
            int temptmpvalue = (int)(temperature * decadeFactor);

            // Each segment takes a block of 1024: segment 0 gets 1024 (X4 text 0400) and segment 2
            // gets 3072 (0C00). This text goes to offsets 12–15.
            uint iSegment = (uint)(1024 + segmentId * 1024);
            string strvalue = iSegment.ToString("X4");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 12] = value[i];
            }

            // The value goes to offsets 22–29. WriteCmd then overwrites the final byte, so the
            // template's last value is irrelevant.
            string strdata = temptmpvalue.ToString("X8");
            byte[] szdata = StringFormat.StringToByte(strdata);
            for (int i = 0; i < szdata.Length; i++)
            {
                cmd[i + 22] = szdata[i];
            }

            return WriteCmd(cmd, 10);
        }
        /// <summary>
        /// Converts a duration into whole multiples of 60 plus the remainder taken as hundredths,
        /// then scales by _hundredFactor and writes it to the segment's time address.
        /// </summary>
        private bool WriteTimeCmd(int segmentId, double times)
        {
            byte[] cmd = new byte[]
            {
                //STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
                //2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                //字符D	  字符A      字符0	字符2	4个字符	              1个数据长度	      8个字符	
                0x44,0x41,0x30,0x30,0x30,0x32,0x30,0x30,0x30,0x30,
                //程序工作段地址之***	1个字符	                  8个字符	
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,
                0x30,0x30,
                0x03,0x4D,
            };

            int iMinutes = (int)(times / 60);
            // Example: 360 gives iMinutes 6 and remainder 0, so pidtimes is 600 (00000258). The
            // remainder is divided by 100 and rounded to two decimals: 75 gives 1 and 0.15, so 115.
            times = Math.Round((times - iMinutes * 60) / 100, 2);

            int pidtimes = (int)Math.Round((iMinutes + times) * _hundredFactor);

            // The time for segment n sits at 1026 + n*1024, two above its temperature address.
            uint iSegment = (uint)(1026 + segmentId * 1024);
            string strvalue = iSegment.ToString("X4");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 12] = value[i];
            }

            string strdata = pidtimes.ToString("X8");
            byte[] szdata = StringFormat.StringToByte(strdata);
            for (int i = 0; i < szdata.Length; i++)
            {
                cmd[i + 22] = szdata[i];
            }

            return WriteCmd(cmd, 10);

        }

        /// <summary>
        /// set segment and progress
        /// </summary>
        /// <param name="iProgramId">program id</param>
        /// <param name="iSegmentNum">segment number</param>
        /// <returns>true/false</returns>
        public override bool SetSegmentAndProgram(uint iProgramId, NumberOfSegmentType iSegmentNum)
        {
            // Both steps run whatever the other's outcome; the result is the MStatus left by the
            // last exchange.
            SetSegmentNum(iSegmentNum);
            SetProgramId(iSegmentNum, iProgramId);

            return MStatus;
        }

        /// <summary>
        /// setusesegment 1-16
        /// </summary>
        /// <param name="iUseSegment">1-16 </param>
        /// <returns></returns>
        public override bool SetUseSegment(int iUseSegment, NumberOfSegmentType iSegmentNum)
        {
            int segments = 0;
            // Maps the segment-count setting to its capacity; any other value counts as 8.
            switch (iSegmentNum)
            {
                case NumberOfSegmentType.EEight:
                    segments = 8;
                    break;
                case NumberOfSegmentType.ETwelve:
                    segments = 12;
                    break;
                case NumberOfSegmentType.ESixteen:
                    segments = 16;
                    break;
                case NumberOfSegmentType.ETwenty:
                    segments = 20;
                    break;
                case NumberOfSegmentType.EThirtyTwo:
                    segments = 32;
                    break;
                default:
                    segments = 8;
                    break;
            }

            // Zero, or a count above capacity (e.g. 13 with ETwelve), sends nothing and returns
            // the previous MStatus unchanged.
            if (iUseSegment > segments || iUseSegment == 0)
            {
                return MStatus;
            }

            byte[] cmd = new byte[]
            {
                0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
                0x44,0x41,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x30,
                0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x34,
                0x03,0x31,
            };
            // Written as hex, so 12 becomes 0000000C.
            string strvalue = iUseSegment.ToString("X8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            return WriteCmd(cmd, 50);
        }

        /// <summary>
        /// set segment number
        /// </summary>
        /// <param name="iSegmentNum">segment number</param>
        /// <returns>T/F</returns>
        private bool SetSegmentNum(NumberOfSegmentType iSegmentNum)
        {
            //启动承载区写入
            if (!ChangeVariableArea()) return false;

            byte[] cmd = new byte[]
            {
//STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码	STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码	STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码	STX（02H）	2个字符ASCII码	1个字符	   4个字符ASCII码	   8个字符ASCII码    ETX（03H）	2个字符ASCII码
//2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	2＜HH＜FF	1＜H＜15	  1＜C＜F	    PV、SP等	    00000000～FFFFFFFF	
 0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
0x43,0x44,0x30,0x30,0x31,0x35,0x30,0x30,0x30,0x30,
0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x34,
0x03,0x37,
            };

            // The segment-count enum value is written as eight decimal digits, as in SetTimeUnit.
            string strvalue = ((int)iSegmentNum).ToString("D8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            if (!WriteCmd(cmd, 100)) return false;

            // Reset and three-second pause, as in SetTimeUnit.
            bool bRet = Reset(10);
            System.Threading.Thread.Sleep(3000);
            return bRet;
        }

        /// <summary>
        /// set program id
        /// </summary>
        /// <param name="iSegmentNum">segment number</param>
        /// <param name="iProgramId">program id</param>
        /// <returns>T/F</returns>
        private bool SetProgramId(NumberOfSegmentType iSegmentNum, uint iProgramId)
        {
            int programIdMaxLimit = 0;
            // The program-id limit falls as segments per program rise (8→32, 12→20, 16→16, 20→12,
            // 32→8), keeping segments times programs at or below 256.
            switch (iSegmentNum)
            {
                case NumberOfSegmentType.EEight:
                    programIdMaxLimit = 32;
                    break;
                case NumberOfSegmentType.ETwelve:
                    programIdMaxLimit = 20;
                    break;
                case NumberOfSegmentType.ESixteen:
                    programIdMaxLimit = 16;
                    break;
                case NumberOfSegmentType.ETwenty:
                    programIdMaxLimit = 12;
                    break;
                case NumberOfSegmentType.EThirtyTwo:
                    programIdMaxLimit = 8;
                    break;
                default:
                    programIdMaxLimit = 8;
                    break;
            }

            // An id of 0, or one above the limit, is not sent, and the previous MStatus is
            // returned.
            if (iProgramId > programIdMaxLimit || iProgramId == 0)
            {
                return MStatus;
            }

            byte[] cmd = new byte[]
            {
0x02,0x30,0x31,0x30,0x30,0x30,0x30,0x31,0x30,0x32,
0x43,0x36,0x30,0x30,0x30,0x38,0x30,0x30,0x30,0x30,
0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x30,0x30,0x31,
0x03,0x4c,
            };
            // Hex text, so id 16 becomes 00000010.
            string strvalue = iProgramId.ToString("X8");
            byte[] value = StringFormat.StringToByte(strvalue);
            for (int i = 0; i < value.Length; i++)
            {
                cmd[i + 22] = value[i];
            }

            return WriteCmd(cmd, 10);
        }

        /// <summary>
        ///     创建段温度发送命令
        /// </summary>
        /// <param name="temperature"></param>
        /// <returns></returns>
        private bool StructureCmd(int segmentId, double temperature, double times)
        {
            // Because of &&, a failed temperature write stops here and that segment's time is not
            // sent.
            return WriteTempCmd(segmentId, temperature)
                && WriteTimeCmd(segmentId, times);
        }

        /// <summary>
        ///     读命令
        /// </summary>
        /// <param name="data">读出的数据</param>
        /// <param name="cmd">发送命令</param>
        /// <param name="resultFactor">读取数值的除数因子</param>
        private bool ReadCmd(ref double[] data, byte[] cmd, int resultFactor, int waitTime)
        {
            // Shared read path: send, check the reply header, take the eight characters before
            // ETX, parse them as hex and divide by resultFactor into data[0].
            byte[] result = new byte[25];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref result, waitTime);
            }

            // This sets the initial status; the later steps can only lower it.
            if (result.Length > 7 && result[5] == 0x30 && result[6] == 0x30)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }

            byte[] pvtbytes = new byte[16];
            // The first ETX must sit beyond index 8 for a full eight-byte value field to precede
            // it.
            int endf = 0;
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == 0x03)
                {
                    endf = i;
                    break;
                }
            }
            if (endf > 8)
            {
                int k = 0;
                for (int i = endf - 8; i < endf && i < result.Length; i++)
                {
                    pvtbytes[k++] = result[i];
                }
            }
            else
            {
                MStatus = false;
            }

            string mypv = Encoding.ASCII.GetString(pvtbytes, 0, 8);
            try
            {
                // AllowHexSpecifier reads the eight characters as a 32-bit hex number, so FFFFFFF6
                // yields -10. With resultFactor 10, 000003E8 gives 1000 and then 100.0.
                int ipv = int.Parse(mypv, System.Globalization.NumberStyles.AllowHexSpecifier);
                // Parsing runs even after a failed header check, so data[0] may be updated while
                // the method returns false.
                data[0] = ipv / (double)resultFactor;
            }
            catch
            {
                MStatus = false;
            }

            return MStatus;
        }

        /// <summary>
        ///     执行命令
        /// </summary>
        /// <param name="cmd">发送命令</param>
        /// <returns></returns>
        private bool OperateCmd(byte[] cmd, int waitTime)
        {
            // Sends the frame exactly as given, with no check-byte recomputation, so templates
            // routed here must carry their correct final byte.
            byte[] startResultBytes = new byte[128];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref startResultBytes, waitTime);
            }

            // Success requires a reply longer than 14 bytes whose bytes 7 to 14 match a fixed
            // pattern, different from the one WriteCmd accepts.
            if (startResultBytes.Length > 14 && startResultBytes[7] == 0x33 && startResultBytes[8] == 0x30 &&
                startResultBytes[9] == 0x30 && startResultBytes[10] == 0x35 && startResultBytes[11] == 0x30 &&
                startResultBytes[12] == 0x30 && startResultBytes[13] == 0x30 && startResultBytes[14] == 0x30)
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
        ///     发送报文
        /// </summary>
        /// <param name="cmd">发送命令</param>
        /// <returns></returns>
        private bool WriteCmd(byte[] cmd, int waitTime)
        {
            // Overwrites cmd's final byte in place with the XOR of bytes 1 to Length-2, so
            // callers' templates may carry any last value.
            uint checkData = 0;
            for (int i = 1; i < cmd.Length - 1; i++)
            {
                checkData ^= cmd[i];
            }

            cmd[cmd.Length - 1] = (byte)checkData;
            byte[] startResultBytes = new byte[128];
            lock (this)
            {
                mProtocolBase?.SendCommand(cmd, ref startResultBytes, waitTime);
            }

            // Accepts only replies whose bytes 7 to 14 match this fixed pattern; anything else,
            // including a zero buffer when there is no link, gives false.
            if (startResultBytes.Length > 14 && startResultBytes[7] == 0x30 && startResultBytes[8] == 0x31 &&
                startResultBytes[9] == 0x30 && startResultBytes[10] == 0x32 && startResultBytes[11] == 0x30 &&
                startResultBytes[12] == 0x30 && startResultBytes[13] == 0x30 && startResultBytes[14] == 0x30)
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
