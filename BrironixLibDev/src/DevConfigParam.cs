/*
 * Serial and network connection settings for one device, plus its device and protocol type.
 * XmlSerializer writes each as an element named in its attribute. IsNullable = false means a null
 * string is left out rather than written as nil.
 */
using System.Xml.Serialization;

namespace Brironix.LibDev
{
    public class DevConfigParam
    {
        [XmlElement("comPort", IsNullable = false)]
        public string comPort;

        /// <summary>
        /// 设备类型
        /// </summary>
        [XmlElement("DeviceType", IsNullable = false)]
        public DevType DeviceType { get; set; }

        [XmlElement("ProtocolType", IsNullable = false)]
        public DevProtocolType ProtocolType { get; set; }

        [XmlElement("baudRate", IsNullable = false)]
        public int baudRate;

        /// <summary>
        /// Parity and stop bits are kept as plain integers, not as the System.IO.Ports enums.
        /// </summary>
        [XmlElement("parity", IsNullable = false)]
        public int parity;

        [XmlElement("dataBits", IsNullable = false)]
        public int dataBits;

        [XmlElement("stopBits", IsNullable = false)]
        public int stopBits;

        [XmlElement("ipAddr", IsNullable = false)]
        public string IpAddr { get; set; }

        [XmlElement("port", IsNullable = false)]
        public int Port { get; set; }
    }
}
