/*
 * The hardware master board. It adds nothing to MasterObj; its constructors forward to the serial
 * or network base constructor.
 */
namespace Brironix.LibDev
{
    public class MasterV1 : MasterObj
    {
        public MasterV1(string comPortName, int baudRate, int dataBits, MasterConfig cfg)
            : base(comPortName, baudRate, dataBits, cfg)
        {
        }

        public MasterV1(string ip, int port, MasterConfig cfg)
            : base(ip, port, cfg)
        {
        }
    }
}
