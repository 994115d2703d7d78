/*
 * A current source that adds nothing to CurrentObj; its two constructors forward to the serial or
 * network base constructor.
 */

namespace Brironix.LibDev
{
    public class ZenlaNex : CurrentObj
    {
        public ZenlaNex(string comPortName, int baudRate, int dataBits, CurrentConfig cfg) : base(comPortName,
            baudRate, dataBits, cfg)
        {
        }

        public ZenlaNex(string ip, int port, CurrentConfig cfg) : base(ip, port, cfg)
        {
            
        }
    }
}
