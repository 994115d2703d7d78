/*
 * Base type for current sources. It keeps a CurrentConfig and passes serial or network settings to
 * DevObj, with both flags false for serial use. WriteCmd accepts every listed DevCmd but does
 * nothing for any of them.
 */

namespace Brironix.LibDev
{
    public class CurrentObj : DevObj
    {
     
        /// <summary>
        /// The configuration supplied to either constructor, kept for derived drivers.
        /// </summary>
        protected CurrentConfig mCurrentCfg;

        public CurrentObj(string comPortName, int baudRate, int dataBits,
            CurrentConfig cfg) : base(comPortName, baudRate, dataBits, false, false)
        {
            mCurrentCfg = cfg;
            
        }

        public CurrentObj(string ip, int port, CurrentConfig cfg)
            : base(ip, port)
        {
            mCurrentCfg = cfg;
            
        }
        public override void WriteCmd(DevCmd cmd, double param)
        {
            // Every case, and any value not listed, falls through without contacting the device,
            // and param is ignored.
            switch (cmd)
            {
                case DevCmd.eStart:
                    break;
                case DevCmd.eStop:
                    break;
                case DevCmd.eReset:
                    break;
                case DevCmd.eCool:
                    break;
                case DevCmd.eHeat:
                    break;
                case DevCmd.eSearch:
                    break;
            }

        }
    }
}
