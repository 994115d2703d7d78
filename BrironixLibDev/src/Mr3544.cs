/*
 * Reads a voltmeter over text commands. CheckSerial confirms the instrument by its identification
 * reply, and Read fetches one value into dt[0]. Both keep the outcome in MStatus and return it.
 */
using System.Globalization;

namespace Brironix.LibDev
{
    class Mr3544 : VoltageObj
    {
        /// <summary>
        /// Passes true for the base class's rts and dtr parameters.
        /// </summary>
        public Mr3544(string comPortName, int baudRate, int dataBits, VoltageConfig cfg)
            : base(comPortName, baudRate, cfg, dataBits, true, true)
        {
        }

        public Mr3544(string ip, int port, VoltageConfig cfg)
            : base(ip, port, cfg)
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {

        }

        /// <summary>
        /// 检查串口是否连接
        /// </summary>
        /// <returns></returns>
        protected override bool CheckSerial()
        {
            if (mProtocolBase != null)
            {
                string strcmd = "*IDN?\r\n";    // 查询版本号
                string ovalue = "";
                lock (this)
                {
                    // The identification query is sent twice and only the second reply stays in
                    // ovalue. The device counts as present when that reply contains the expected
                    // model text.
                    for (int i = 0; i < 2; ++i)
                    {
                        mProtocolBase.SendCommand(strcmd, ref ovalue, 20);
                    }
                }
                int index = ovalue.IndexOf("RM354");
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
        /// 读取电压
        /// </summary>
        public override bool Read(ref double[] dt)
        {
            if (mProtocolBase != null)
            {
                string strcmd = "FETC?\r\n";
                string strBack = "";
                lock (this)
                {
                    mProtocolBase.SendCommand(strcmd, ref strBack, 10);
                }
                int index = strBack.IndexOf("E");
                if (index != -1)
                {
                    MStatus = true;
                }
                else
                {
                    MStatus = false;
                }
                double outdt = 0.0;
                // A reply such as "1.234E-03" parses to 0.001234 and is stored in dt[0]. Values
                // above 1e24 are rejected: dt[0] is reset to 0 and MStatus is false. A reply that
                // does not parse leaves dt[0] unchanged and MStatus false.
                if(double.TryParse(strBack, CultureInfo.InvariantCulture, out outdt))
                {
                    dt[0] = outdt;
                    if(dt[0] > 1e24)
                    {
                        dt[0] = 0.0;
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
