/*
 * Simulated current device whose only behaviour of its own is the connection check below.
 * Everything else comes from CurrentObj.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace Brironix.LibDev
{
    class VirtualCurrent : CurrentObj
    {
        public VirtualCurrent(string comPortName, int baudRate, int dataBits, CurrentConfig cfg) : base(comPortName, baudRate, dataBits, cfg) //构造函数 可不改动
        {

        }
        public VirtualCurrent(string ip, int port, CurrentConfig cfg) : base(ip, port, cfg) //构造函数 可不改动
        {

        }
        /// <summary>
        /// Reports failure when the configured port name matches one of this machine's serial
        /// ports, and success otherwise. The result is stored in MStatus, so the check passes only
        /// for names that no real port uses.
        /// </summary>
        protected override bool CheckSerial()
        {
            List<string> strSellist = new List<string>(SerialPort.GetPortNames());
            foreach (string str in strSellist)
            {
                if (mProtocolBase.CommName == str)
                {
                    MStatus = false;
                    return false;
                }
            }
            MStatus = true;
            return MStatus;

        }
    }
}
