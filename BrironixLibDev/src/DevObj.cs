/*
 * Base of every device. The serial constructor builds a SerialClass, the network one a
 * NetWorkClass; each starts its link and checks the device once, so MStatus tells the caller
 * whether it answered. A subclass overrides the check and the commands its device knows. Create
 * builds the device that a DevConfigParam describes.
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

        /// <summary>
        /// Builds the device that param describes: DeviceType picks the class and ProtocolType
        /// its serial or network constructor, with default settings. A type that has no class
        /// here, or an unknown protocol, gives null.
        /// </summary>
        public static DevObj Create(DevConfigParam param)
        {
            bool serial = param.ProtocolType == DevProtocolType.ESerialType;
            if (!serial && param.ProtocolType != DevProtocolType.ENetWorkType)
            {
                return null;
            }
            string com = param.comPort, ip = param.IpAddr;
            int baud = param.baudRate, bits = param.dataBits, port = param.Port;
            PidConfig pid = default;
            VoltageConfig vol = default;
            CurrentConfig cur = default;
            MasterConfig master = default;
            switch (param.DeviceType)
            {
                case DevType.EPidFp93:
                    return serial ? new PidFp93(com, baud, bits, pid) : new PidFp93(ip, port, pid);
                case DevType.EPidFp23:
                    return serial ? new PidFp23(com, baud, bits, pid) : new PidFp23(ip, port, pid);
                case DevType.EPidTc600:
                    return serial ? new PidTc600(com, baud, bits, pid) : new PidTc600(ip, port, pid);
                case DevType.EPidE5Art:
                    return serial ? new PidE5Art(com, baud, bits, pid) : new PidE5Art(ip, port, pid);
                case DevType.EPidE5An:
                    return serial ? new PidE5An(com, baud, bits, pid) : new PidE5An(ip, port, pid);
                case DevType.EVirtualPid:
                    return serial ? new VirtualPid(com, baud, bits, pid) : new VirtualPid(ip, port, pid);
                case DevType.EPidUP35A:
                    return serial ? new PidUp35A(com, baud, bits, pid) : new PidUp35A(ip, port, pid);
                case DevType.EPidUP55A:
                    return serial ? new PidUp55A(com, baud, bits, pid) : new PidUp55A(ip, port, pid);
                case DevType.ECht3542:
                    return serial ? new Cht3542(com, baud, bits, vol) : new Cht3542(ip, port, vol);
                case DevType.EMR354X:
                    return serial ? new Mr3544(com, baud, bits, vol) : new Mr3544(ip, port, vol);
                case DevType.EVirtualVoltage:
                    return serial ? new VirtualVoltage(com, baud, bits, vol) : new VirtualVoltage(ip, port, vol);
                case DevType.EB2910:
                    return serial ? new KeySightB2910(com, baud, bits, vol) : new KeySightB2910(ip, port, vol);
                case DevType.EK2400S:
                    return serial ? new Keithley2400s(com, baud, bits, vol) : new Keithley2400s(ip, port, vol);
                case DevType.EK2000S:
                    return serial ? new Keithley2000s(com, baud, bits, vol) : new Keithley2000s(ip, port, vol);
                case DevType.EEVirtualCurrent:
                    return serial ? new VirtualCurrent(com, baud, bits, cur) : new VirtualCurrent(ip, port, cur);
                case DevType.EHardwareMasterV1:
                    return serial ? new MasterV1(com, baud, bits, master) : new MasterV1(ip, port, master);
                case DevType.EVirtualMasterV1:
                    return serial ? new VirtualMaster(com, baud, bits, master) : new VirtualMaster(ip, port, master);
                default:
                    return null;
            }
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
