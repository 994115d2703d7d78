/*
 * Drives a text-command PID temperature controller through the inherited protocol object: it sends
 * commands ending in CRLF and parses the replies. ReadSp reads temperatures by retrying a single
 * query. SendOnePoint uploads a program by writing each segment with SendEx and then starting the
 * run. Gain tables 1 to 8 are handled by selecting a table with LOOP:TABL before reading or
 * writing its P, I, D and temperature, so the selection must come first. Every public operation
 * stores its outcome in the shared MStatus and also returns it.
 */
using System.Globalization;
using System.Linq;

namespace Brironix.LibDev
{
    class PidTc600 : PidObj
    {
        /// <summary>
        /// Held around each command exchange, and across whole sequences such as the three writes
        /// in SendEx or a gain table's selection and its reads or writes, so another thread's
        /// commands cannot fall between them. As a System.Threading.Mutex it must be released by
        /// the thread that called WaitOne, which may take it again while it holds it.
        /// </summary>
        private readonly System.Threading.Mutex _tc600Mutex = new System.Threading.Mutex();

        public PidTc600(string comPortName, int baudRate, int dataBits, PidConfig cfg)
            : base(comPortName, baudRate, dataBits, cfg)
        {

        }

        public PidTc600(string ip, int port, PidConfig cfg)
            : base(ip, port, cfg)
        {

        }

        /// <summary>
        /// Sends the version query and counts the device as present only when the reply contains
        /// the expected identification text. With no protocol object the status is false and
        /// nothing is sent.
        /// </summary>
        protected override bool CheckSerial()
        {
            if (mProtocolBase != null)
            {
                string strcmd = "SYST:Version ?\r\n";    // 查询版本号
                string ovalue = "";
                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(strcmd, ref ovalue, 20);
                _tc600Mutex.ReleaseMutex();
                int index = ovalue.IndexOf("BriroNix");
                if (index != -1)
                    MStatus = true;
                else
                    MStatus = false;
            }
            else
                MStatus = false;
            return MStatus;
        }

        /// <summary>
        /// Takes the text before the first 'K' and parses it, so "25.30K" gives 25.30. A field with
        /// no 'K', or with non-numeric text before it, gives false and 0.0.
        /// </summary>
        private bool TryParse(string strVal, out double data)
        {
            int index = strVal.IndexOf('K');
            if (index != -1)
            {
                string wordVal = strVal.Substring(0, index);
                double ret = 0.0;
                if (double.TryParse(wordVal, CultureInfo.InvariantCulture, out ret))
                {
                    data = ret;
                    return true;
                }
                else
                {
                    data = 0.0;
                    return false;
                }
            }
            else
            {
                data = 0.0;
                return false;
            }
        }

        // 读取一次温度
        private bool ReadSpOnce(ref double[] data)
        {
            if (mProtocolBase != null)
            {
                string strcmd = "LOOP:TEMP ?\r\n";    // 读温度
                char[] tcharval = new char[17];
                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(strcmd.ToArray(), ref tcharval, 10);
                _tc600Mutex.ReleaseMutex();

                string strTemp = new string(tcharval);
                // The reply has two comma-separated fields: the first goes to data[1] and the
                // second to data[0]. So "25.00K,37.00K" gives data[1] = 25.00 and data[0] = 37.00,
                // and data needs at least two slots. A reply cut short before the second field
                // is a failed read.
                string[] arrStr = strTemp.Split(',');
                double ret = 0.0;
                if (TryParse(arrStr[0], out ret))
                {
                    data[1] = ret;
                    if (arrStr.Length > 1 && TryParse(arrStr[1], out ret))
                    {
                        data[0] = ret;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }
        // 读取温度，最多尝试五次
        public override bool ReadSp(ref double[] data)
        {
            // Makes up to five attempts with no delay between them. If all fail, both readings are
            // set to 0 and MStatus is false, so callers must check the return value rather than
            // treat 0 as a reading.
            int count = 5;
            while (count-- > 0)
            {
                if (ReadSpOnce(ref data))
                {
                    MStatus = true;
                    return MStatus;
                }
            }
            data[0] = 0;
            data[1] = 0;
            MStatus = false;
            return MStatus;
        }

        protected override bool SendOnePoint()
        {
            if (mPidSendData == null)
                return false;

            // Writes each stored point as a program segment numbered from 1, and starts the
            // controller only after every segment was accepted. The first rejected segment ends
            // the loop, leaving earlier segments written and the controller not started.
            for (int i = 0; i < mPidSendData.Count; i++)
            {
                // Index 1 is passed to SendEx as the temperature and index 0 as the time.
                double[] data = mPidSendData.GetOnePoint(i);
                if (!SendEx(i + 1, data[1], data[0]))
                {
                    return false;
                }
            }

            StartOrStop(true);
            return true;
        }

        protected override bool StartOrStop(bool isStart)
        {
            if (mProtocolBase != null)
            {
                // Builds "CONT:START ON" or "CONT:START OFF". The reply is ignored, and when a
                // protocol object exists MStatus is returned with the value it already had.
                string strcmd = "CONT:START";
                if (isStart)
                    strcmd += " ON\r\n";        //启动PID
                else
                    strcmd += " OFF\r\n";      // 关闭PID

                string ovalue = "";
                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(strcmd, ref ovalue, 20);
                _tc600Mutex.ReleaseMutex();
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        public override bool SetOverTempAlarm(double dOverTempAlarm)
        {
            // Accepts any value without sending a command.
            return true;
        }


        // 发送传值 一个时间 一个温度
        private bool SendEx(int index, double temp, double time)
        {
            // 写段号
            string strcmd = "LOOP:PHASE ";
            strcmd += index;
            strcmd += "\r\n";

            // 写温度
            string strcmd2 = "LOOP:TEMP ";
            strcmd2 += temp.ToString("F2", CultureInfo.InvariantCulture);
            strcmd2 += "\r\n";

            // 写时间
            string strcmd3 = "LOOP:TIME ";
            // The uint cast drops the fraction and F2 rounds to two decimals. So SendEx(2, 37.456,
            // 90.7) sends "LOOP:PHASE 2", "LOOP:TEMP 37.46" and "LOOP:TIME 90".
            strcmd3 += (uint)time;
            strcmd3 += "\r\n";

            if (mProtocolBase != null)
            {
                // One mutex hold covers all three writes, so the segment selection, temperature
                // and time reach the device as one sequence, with 50 ms between commands.
                _tc600Mutex.WaitOne();
                char[] clVal = new char[16];
                int success = mProtocolBase.SendCommand(strcmd.ToArray(), ref clVal, 10);
                System.Threading.Thread.Sleep(50);
                success += mProtocolBase.SendCommand(strcmd2.ToArray(), ref clVal, 10);
                System.Threading.Thread.Sleep(50);
                success += mProtocolBase.SendCommand(strcmd3.ToArray(), ref clVal, 10);
                _tc600Mutex.ReleaseMutex();
                // The three SendCommand results are summed; any non-zero total sets MStatus false,
                // and only a total of 0 counts as success.
                if (success > 0)
                {
                    MStatus = false;
                }
                else
                {
                    MStatus = true;
                }
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        public override bool SetTimeUnit(TimeUintType euTimeUnit)
        {
            if (mProtocolBase != null)
            {
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        #region "写参数"

        /// <summary>
        /// Sends a write command and ignores the reply. Success is reported whenever a protocol
        /// object exists, whatever the device answers.
        /// </summary>
        private bool WriteParse(string cmd)
        {
            if (mProtocolBase != null)
            {
                char[] clVal = new char[16];
                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(cmd.ToArray(), ref clVal, 20);
                _tc600Mutex.ReleaseMutex();
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        public override bool WriteP(int sig, double dP)
        {
            // The value is formatted to two decimals, so 1.234 is sent as "1.23". The sig argument
            // is not used; WritellPid selects the table with LOOP:TABL before calling these
            // writers.
            string strcmd = "LOOP:PGAIN " + dP.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
            MStatus = WriteParse(strcmd);
            return MStatus;
        }
        public override bool WriteI(int sig, double dI)
        {
            string strcmd = "LOOP:IGAIN " + dI.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
            MStatus = WriteParse(strcmd);
            return MStatus;
        }
        public override bool WriteD(int sig, double dD)
        {
            string strcmd = "LOOP:DGAIN " + dD.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
            MStatus = WriteParse(strcmd);
            return MStatus;
        }


        #endregion
        #region "读参数"

        /// <summary>
        /// Returns the parsed reply. When the reply is not a number, or there is no protocol
        /// object, it returns 0.0 with MStatus false, so a 0.0 result has to be checked against
        /// MStatus.
        /// </summary>
        private double ReadParse(string cmd)
        {
            double ret = 0.0;
            if (mProtocolBase != null)
            {
                string outCmd = "";
                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(cmd, ref outCmd, 20);
                _tc600Mutex.ReleaseMutex();
                if (double.TryParse(outCmd, CultureInfo.InvariantCulture, out ret))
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
            return ret;
        }

        public override double ReadP(int sig)
        {
            return ReadParse("LOOP:PGAIN ?\r\n");
        }

        /// <summary>
        /// 读取I参数
        /// </summary>
        public override double ReadI(int sig)
        {
            return ReadParse("LOOP:IGAIN ?\r\n");
        }
        public override double ReadD(int sig)
        {
            return ReadParse("LOOP:DGAIN ?\r\n");
        }

        /// <summary>
        /// Sets the temperature for the currently selected gain table, formatted to two decimals;
        /// the reply is ignored.
        /// </summary>
        private bool SetPidTemperature(double temp)
        {
            if(mProtocolBase != null)
            {
                string strcmd = "LOOP:PIDT " + temp.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
                char[] clVal = new char[16];
                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(strcmd.ToArray(), ref clVal, 20);
                _tc600Mutex.ReleaseMutex();
                MStatus = true;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        private double GetPidTemperature()
        {
            double temp = 0.0;
            if(mProtocolBase != null)
            {
                string strcmd = "LOOP:PIDT ?\r\n";
                string outCmd = "";
                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(strcmd, ref outCmd, 20);
                _tc600Mutex.ReleaseMutex();
                MStatus = double.TryParse(outCmd, CultureInfo.InvariantCulture, out temp);
            }
            else
            {
                MStatus = false;
            }
            return temp;
        }

        /// <summary>
        /// 读取一组PID
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool ReadllPid(ref PidParam[] data)
        {
            if(mProtocolBase != null)
            {
                string strcmd = "LOOP:TABL ";
                string outCmd = "";
                bool ret = true;
                // Walks tables 1 to 8 and selects each one before reading its gains and
                // temperature, so data must hold at least eight entries. One failed read makes
                // the result false while the remaining tables are still read.
                for (int i = 0; i < 8; ++i)
                {
                    _tc600Mutex.WaitOne();
                    strcmd = "LOOP:TABL " + (i + 1) + "\r\n";
                    mProtocolBase.SendCommand(strcmd, ref outCmd, 20);

                    data[i].valueP = ReadP(0);
                    ret &= MStatus;
                    data[i].valueI = ReadI(0);
                    ret &= MStatus;
                    data[i].valueD = ReadD(0);
                    ret &= MStatus;
                    data[i].pidTemperature = GetPidTemperature();
                    ret &= MStatus;
                    _tc600Mutex.ReleaseMutex();
                }
                MStatus = ret;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }
        /// <summary>
        /// 写入一组PID
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool WritellPid(ref PidParam[] data)
        {
            if(mProtocolBase != null)
            {
                string strcmd = "LOOP:TABL ";
                string outCmd = "";
                bool ret = true;
                // ret is combined with &=, so one failed write makes the result false while the
                // remaining tables are still written.
                for (int i = 0; i < 8; ++i)
                {
                    _tc600Mutex.WaitOne();
                    strcmd = "LOOP:TABL " + (i + 1) + "\r\n";
                    mProtocolBase.SendCommand(strcmd, ref outCmd, 20);

                    ret &= WriteP(0, data[i].valueP);
                    ret &= WriteI(0, data[i].valueI);
                    ret &= WriteD(0, data[i].valueD);
                    ret &= SetPidTemperature(data[i].pidTemperature);
                    _tc600Mutex.ReleaseMutex();
                }
                MStatus = ret;
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }
        #endregion

        private bool AutoStartOrStop(int tableIndex, double temperature, bool isStart)
        {
            // Only tables 1 to 8 are accepted; any other index returns false before anything is
            // sent.
            if (tableIndex < 1 || tableIndex > 8)
                return false;

            if (mProtocolBase != null)
            {
                string strcmd = "LOOP:TABL " + tableIndex + "\r\n";
                string outCmd = "";

                _tc600Mutex.WaitOne();
                mProtocolBase.SendCommand(strcmd, ref outCmd, 20);

                // StartAutoTun(3, 60) sends "LOOP:TABL 3", then "LOOP:PIDT 60.00", then
                // "CONT:ATPID ON". Stopping sends only the selection and "CONT:ATPID OFF". The
                // result is true whenever a protocol object exists, without checking the device
                // replies.
                string strPidCmd = "CONT:ATPID";
                if(isStart)
                {
                    _tc600Mutex.WaitOne();
                    string settemp = "LOOP:PIDT " + temperature.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
                    mProtocolBase.SendCommand(settemp, ref outCmd, 20);
                    strPidCmd += " ON\r\n";
                    mProtocolBase.SendCommand(strPidCmd, ref outCmd, 20);
                    _tc600Mutex.ReleaseMutex();
                }
                else
                {
                    strPidCmd += " OFF\r\n";
                    _tc600Mutex.WaitOne();
                    mProtocolBase.SendCommand(strPidCmd, ref outCmd, 20);
                    _tc600Mutex.ReleaseMutex();
                }
                // Released only here, so no other table is selected before the tuning command.
                _tc600Mutex.ReleaseMutex();

                return true;
            }

            return false;
        }

        public override bool StartAutoTun(int tableIndex, double temperature)
        {
            return AutoStartOrStop(tableIndex, temperature, true);
        }

        public override bool StopAutoTun(int tableIndex)
        {
            return AutoStartOrStop(tableIndex, 0, false);
        }

        /// <summary>
        /// Accepts the request without sending anything.
        /// </summary>
        public override bool SetSegmentAndProgram(uint iProgramId, NumberOfSegmentType iSegmentNum)
        {
            return true;
        }

        public override bool SetUseSegment(int iUseSegment, NumberOfSegmentType iSegmentNum)
        {
            return true;
        }
    }
}
