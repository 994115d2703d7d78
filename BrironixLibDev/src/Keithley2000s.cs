/*
 * Drives a meter over CRLF-terminated text commands. Init resets it and selects the FRESistance
 * function with auto range. CheckSerial looks for "2000" in the identification reply. Read sends
 * :READ? and takes the first number that matches an exponent pattern. Every exchange runs under a
 * lock on the instance.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace Brironix.LibDev
{
    class Keithley2000s : VoltageObj
    {
        public Keithley2000s(string comPortName, int baudRate, int dataBits, VoltageConfig cfg) :
            base(comPortName, baudRate, cfg, dataBits, true, true)
        {
        }


        public Keithley2000s(string ip, int port, VoltageConfig cfg) : base(ip, port, cfg)
        {
          
        }

        /// <summary>
        /// Waits one second before the reset and setup sequence. The replies are ignored, and
        /// nothing is sent when the transport is null.
        /// </summary>
        public override void Init()
        {
            // 正常上电 控制台
            Thread.Sleep(1000);
            
            var cmdArray = new string[]
            {
                "*Rst\r\n",
                ":SENSe:FUNCtion \"FRESistance\"\r\n",
                ":SENSe:FRESistance:RANGe:AUTO 1\r\n",
                ":SENSe:FRESistance:NPLCycles 1\r\n"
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
                var wrStr = "*IDN?\r\n";
                var rdStr = "";

                lock (this)
                {
                    // *IDN? is sent twice, and the check looks at rdStr after the second exchange.
                    for (var i = 0; i < 2; i++)
                    {
                        mProtocolBase.SendCommand(wrStr, ref rdStr, 50);
                    }
                }
                var index = rdStr.IndexOf("2000", StringComparison.Ordinal);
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
                var wrStr = ":READ?\r\n";
                var rdStr = "";
                lock (this)
                {
                    mProtocolBase.SendCommand(wrStr, ref rdStr, 20);
                }
                // The pattern needs one character other than '0', a digit, a point, decimals and
                // an E exponent. A reply of "+1.234567E+02" matches as a whole, and the match
                // parses to 123.4567.
                var regex = new Regex("([+-]?)([^0]\\d\\.\\d{1,})E([+-]?)(\\d+)", RegexOptions.IgnoreCase);
                var match = regex.Matches(rdStr);
                if (match.Count < 1)
                {
                    MStatus = false;
                    return MStatus;
                }

                var matchStr = match[0].Groups[0].Value;
                if (double.TryParse(matchStr, CultureInfo.InvariantCulture, out var mRead))
                {
                    dt[0] = mRead;
                    // Values above 1e37 are treated as overflow: dt[0] becomes 0 and false is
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
