/*
 * Base type for master boards. Its virtual members default to failure (false or an empty text), so
 * a board reports failure for any operation it leaves out. WriteCmd routes start and stop to
 * StartOrStop, and Send hands one point on to the board's SendOnePoint.
 */
using System;

namespace Brironix.LibDev
{
    public class MasterObj : DevObj
    {
        public MasterObj(string comPortName, int baudRate, int dataBits, MasterConfig cfg)
            : base(comPortName, baudRate, dataBits, false, false)
        {
        }

        public MasterObj(string ip, int port, MasterConfig cfg)
            : base(ip, port)
        {
        }

        public override void WriteCmd(DevCmd cmd, double param)
        {
            switch (cmd)
            {
                case DevCmd.eStart:
                    StartOrStop(true);
                    break;
                case DevCmd.eStop:
                    StartOrStop(false);
                    break;
            }
        }

        /// <summary>
        /// 发送一个点数据
        /// </summary>
        public bool Send(MasterControlModel model, double sv, int sig, double remainTime, ref double temperature)
        {
            return SendOnePoint(model, sv, sig, remainTime, ref temperature);
        }

        protected virtual bool StartOrStop(bool isStart) { return false; }

        public virtual bool ChangeControlModel(ControlType model) { return false; }

        public virtual bool Read(ref Double[] buf) { return false; }

        public virtual string ReadVersion() { return ""; }

        public virtual bool Write(double vol) { return false; }

        public virtual bool Write(double vol, Boolean isHeat) { return false; }

        protected virtual bool SendOnePoint(MasterControlModel model, double sv, int sig, double remainTime,
            ref double temperature)
        {
            return false;
        }
    }
}
