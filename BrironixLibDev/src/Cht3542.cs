/*
 * Drives a resistance meter with newline-terminated text commands sent through mProtocolBase under
 * a lock on the instance. Init sends four setup commands in a fixed order and ignores the replies.
 * CheckSerial matches the identification reply, and Read triggers a single measurement and parses
 * the reply as a number.
 */
using System;
using System.Globalization;

namespace Brironix.LibDev
{
    public class Cht3542: VoltageObj
    {
        public Cht3542(string comPortName, int baudRate, int dataBits, VoltageConfig cfg) :
            base(comPortName, baudRate, cfg,dataBits,false,false)
        {
        }

        public Cht3542(string ip, int port, VoltageConfig cfg) : base(ip, port, cfg)
        {
          
        }

        /// <summary>
        /// Configures auto range and three further measurement settings. When mProtocolBase is
        /// null, nothing is sent.
        /// </summary>
        public override void Init()
        {
            
            string wrStr1 = "RESsistance:RANGe:AUTO 1\n";
            string wrStr2 = "RESsistance:OVC 1\n";
            string wrStr3 = "TRIGger:SOURce 0\n";
            string wrStr4 = "SAMPle:RATE 2\n";
            string rdStr = "";
            lock (this)
            {
                mProtocolBase?.SendCommand(wrStr1, ref rdStr, 20);
                mProtocolBase?.SendCommand(wrStr2, ref rdStr, 20);
                mProtocolBase?.SendCommand(wrStr3, ref rdStr, 20);
                mProtocolBase?.SendCommand(wrStr4, ref rdStr, 20);
            }
        }

        /// <summary>
        /// Presence depends only on whether the *IDN? reply contains the model family "CHT354", as
        /// a 3542 or a 3545 answers. A null transport gives false.
        /// </summary>
        protected override bool CheckSerial()
        {
            if (mProtocolBase != null)
            {
                var wrStr = "*IDN?\n";
                var rdStr = "";
                lock (this)
                {
                    mProtocolBase.SendCommand(wrStr, ref rdStr, 20);
                }
                var index = rdStr.IndexOf("CHT354", StringComparison.Ordinal);
                MStatus = index != -1;
            }
            else
            {
                MStatus = false;
            }
            return MStatus;
        }

        /// <summary>
        /// Sends *TRG and parses the whole reply with double.TryParse. dt needs at least one
        /// element.
        /// </summary>
        public override bool Read(ref double[] dt)
        {
            if (mProtocolBase != null)
            {
                var wrStr = "*TRG\n";
                var rdStr = "";
                lock (this)
                {
                    mProtocolBase.SendCommand(wrStr, ref rdStr, 50);
                }
                var index = rdStr.IndexOf("E", StringComparison.Ordinal);
                MStatus = index != -1;
                if (double.TryParse(rdStr, CultureInfo.InvariantCulture, out var mRead))
                {
                    dt[0] = mRead;
                    // A parsed value above 1e24 is treated as over range: dt[0] is set to 0 and
                    // false is returned. Any other parsed value sets true.
                    if (dt[0] > 1e24)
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
            else
            {
                MStatus = false;
            }
            return MStatus;
        }
    }
}
