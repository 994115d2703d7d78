/*
 * Base of every device. The serial constructor builds a SerialClass, the network one a
 * NetWorkClass; each starts its link and checks the device once, so MStatus tells the caller
 * whether it answered. A subclass overrides the check and the commands its device knows.
 */
using Brironix.LibComm;

namespace Brironix.LibDev
{
    public class DevObj
    {
        protected CommObj mProtocolBase;

        /// <summary>
        /// Outcome of the last exchange with the device.
        /// </summary>
        public bool MStatus { get; protected set; }

        public DevObj(string comPortName, int baudRate, int dataBits, bool rts, bool dtr)
        {
            Open(new SerialClass(comPortName, baudRate, dataBits, rts, dtr));
        }

        public DevObj(string ip, int port)
        {
            Open(new NetWorkClass(ip, port));
        }

        private void Open(CommObj link)
        {
            mProtocolBase = link;
            mProtocolBase.Start();
            CheckSerial();
        }

        /// <summary>
        /// 检查设备是否连接
        /// </summary>
        protected virtual bool CheckSerial()
        {
            return false;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// 写控制命令
        /// </summary>
        public virtual void WriteCmd(DevCmd cmd, double param)
        {
        }
    }
}
