/*
 * Drives a source-measure unit over CRLF-terminated text commands. Init configures resistance
 * measurement, sets auto ranges and a voltage protection of 10, and turns the output on.
 * CheckSerial looks for "2400" in the identification reply. Read sends :READ? and takes the third
 * number from the reply.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace Brironix.LibDev
{
    class Keithley2400s : VoltageObj
    {
        public Keithley2400s(string comPortName, int baudRate, int dataBits, VoltageConfig cfg) :
            base(comPortName, baudRate, cfg, dataBits, true, true)
        {
        }


        public Keithley2400s(string ip, int port, VoltageConfig cfg) : base(ip, port, cfg)
        {
          
        }

        /// <summary>
        /// The setup list ends with :OUTPut 1, so a successful Init leaves the output switched on.
        /// </summary>
        public override void Init()
        {
            // 正常上电 控制台
            Thread.Sleep(1000);
            
            var cmdArray = new string[]
            {
                ":SENSe:FUNCtion \"RESistance\"\r\n",
                ":SENSe:RESistance:RANGe:AUTO 1\r\n",
                ":SENSe:RESistance:MODE AUTO\r\n",
                ":SENSe:RESistance:OCOMpensated 1\r\n",
                ":SENSe:VOLTage:PROTection 10\r\n",
                ":SENSe:VOLTage:RANGe:AUTO 1\r\n",
                ":SENSe:RESistance:NPLCycles 1\r\n",
                ":SYSTem:RSENse 1\r\n",
                //打开输出
                ":OUTPut 1\r\n"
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
                    // *IDN? is sent twice, and only rdStr after the second exchange is searched.
                    for (var i = 0; i < 2; i++)
                    {
                        mProtocolBase.SendCommand(wrStr, ref rdStr, 50);
                    }
                }
                var index = rdStr.IndexOf("2400", StringComparison.Ordinal);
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
                const string wrStr = ":READ?\r\n";
                var rdStr = "";
                lock (this)
                {
                    mProtocolBase.SendCommand(wrStr, ref rdStr, 20);
                }
                
                var regex = new Regex("([+-]?)([^0]\\d\\.\\d{1,})E([+-]?)(\\d+)", RegexOptions.IgnoreCase);
                var match = regex.Matches(rdStr);
                // The reply must contain at least four numbers that match the pattern, and the
                // third one (index 2) is used. For example,
                // "+1.000000E+00,+2.000000E-03,+5.000000E+02,+9.9E+37" gives 500.
                if (match.Count <= 3)
                {
                    MStatus = false;
                    return MStatus;
                }

                var matchStr = match[2].Groups[0].Value;
                if (double.TryParse(matchStr, CultureInfo.InvariantCulture, out var mRead))
                {
                    dt[0] = mRead;
                    // A value above 1e37 is treated as overflow: dt[0] becomes 0 and false is
                    // returned.
                    if (dt[0] > 1e37)
                    {
                        dt[0] = 0;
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
            }


            return MStatus;
        }
    }
}
