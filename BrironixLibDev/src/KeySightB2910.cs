/*
 * Drives a source-measure unit over CRLF-terminated text commands under a lock on the instance.
 * Init programs a fixed source voltage of 3 and enables resistance sensing. It also sets a current
 * range, lower limit and protection level, a fixed integration of 4, and turns the output on.
 * CheckSerial looks for "B2910" in the identification reply. Read queries the resistance and keeps
 * the first matched number that parses and is not an overflow.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace Brironix.LibDev
{
    class KeySightB2910 : VoltageObj
    {
        public KeySightB2910(string comPortName, int baudRate, int dataBits, VoltageConfig cfg) :
            base(comPortName, baudRate, cfg, dataBits, true, true)
        {
        }

        public KeySightB2910(string ip, int port, VoltageConfig cfg) : base(ip, port, cfg)
        {
          
        }

        /// <summary>
        /// Waits one second, then sends the setup commands in list order and ignores the replies.
        /// The last command turns the output on.
        /// </summary>
        public override void Init()
        {
            // 正常上电 控制台
            Thread.Sleep(1000);
            
            var cmdArray = new string[]
            {
                ":SOURce:VOLTage:LEVel:IMMediate:AMPLitude 3\r\n",
                ":SOURce:VOLTage:MODE FIXed\r\n",
                ":SOURce:FUNCtion:MODE VOLTage\r\n",
                ":SENSe:FUNCtion:ON \"RES\"\r\n",
                ":SENSe:REMote 1\r\n",
                ":SENSe:CURRent:DC:RANGe:AUTO 1\r\n",
                ":SENSe:CURRent:DC:RANGe:AUTO:LLIMit 1e-08\r\n",
                ":SENSe:CURRent:DC:PROTection:LEVel 0.1\r\n",
                ":SENSe:WAIT:AUTO 1\r\n",
                ":SENSe:RESistance:MODE MANual\r\n",
                ":SENSe:RESistance:NPLCycles:AUTO 0\r\n",
                ":SENSe:RESistance:NPLCycles 4\r\n",
                ":OUTPut:STATe 1\r\n"
            };
            var reData = "";
            lock (this)
            {
                if (mProtocolBase != null)
                {
                    foreach (var t in cmdArray)
                    {
                        mProtocolBase.SendCommand(t, ref reData, 50);
                    }
                }
            }
        }

        protected override bool CheckSerial()
        {
            if (mProtocolBase != null)
            {
                string wrStr = "*IDN?\r\n";
                string rdStr = "";

                lock (this)
                {
                    // The identification query is sent twice, and only the final rdStr is
                    // searched.
                    for (var i = 0; i < 2; i++)
                    {
                        mProtocolBase.SendCommand(wrStr, ref rdStr, 50);
                    }
                }
                var index = rdStr.IndexOf("B2910", StringComparison.Ordinal);
                MStatus = index != -1;
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }

        public override bool Read(ref double[] dt)
        {
            if (mProtocolBase != null)
            {
                const string wrStr = ":MEASure:RESistance?\r\n";
                var rdStr = "";
                lock (this)
                {
                    mProtocolBase.SendCommand(wrStr, ref rdStr, 2);
                }
                
                var regex = new Regex("([+-]?)([^0]\\d\\.\\d{1,})E([+-]?)(\\d+)", RegexOptions.IgnoreCase);
                var match = regex.Matches(rdStr);
                // Fewer than four pattern matches fail at once. Otherwise the matches are tried in
                // order: an overflow above 1e37 zeroes dt[0] and moves on, and the first valid
                // value ends the loop. For example, "+9.910000E+37,+1.234000E+03,..." skips the
                // first match and yields 1234.
                if (match.Count <= 3)
                {
                    MStatus = false;
                    return MStatus;
                }

                foreach (var matchitem in match)
                {
                    var matchStr = ((Match) matchitem).Groups[0].Value;
                    if (double.TryParse(matchStr, CultureInfo.InvariantCulture, out var mRead))
                    {
                        dt[0] = mRead;
                        if (dt[0] > 1e37)
                        {
                            dt[0] = 0;
                            MStatus = false;
                        }
                        else
                        {
                            MStatus = true;
                            break;
                        }
                    }
                    else
                    {
                        MStatus = false;
                    }
                }
            }
            else
            {
                MStatus = false;
            }

            return MStatus;
        }
    }
}
