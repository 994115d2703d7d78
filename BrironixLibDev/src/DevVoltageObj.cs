/*
 * Base class for voltmeter drivers. It holds a VoltageConfig and supplies default Read, WriteCfg
 * and ReadCfg methods that subclasses override. WriteCfg and ReadCfg copy the whole struct in and
 * out.
 */
using System.Collections.Generic;

namespace Brironix.LibDev
{
    public class VoltageObj : DevObj
    {
        private VoltageConfig volCfg;

        public VoltageObj(string comPortName, int baudRate, VoltageConfig cfg, int dataBits = 8, bool rts = false, bool dtr = false)
            : base(comPortName, baudRate, dataBits, rts, dtr)
        {
            // VoltageConfig is a struct, so volCfg is a copy. The defaults below replace four
            // fields of that copy and leave the caller's value unchanged, while the network
            // constructor keeps cfg as passed.
            volCfg = cfg;
            volCfg.mExprose = 20.0f;
            volCfg.mFactor = 1;
            volCfg.mNAverage = 1;
            volCfg.mNBoxcar = 0;
        }

        public VoltageObj(string ip, int port, VoltageConfig cfg)
            : base(ip, port)
        {
            volCfg = cfg;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {

        }

        /// <summary>
        /// 读取电压
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public virtual bool Read(ref double[] dt)
        {
            // The default succeeds without writing to dt.
            return true;
        }

        /// <summary>
        /// 采样扫描
        /// </summary>
        /// <param name="dtx"></param>
        /// <param name="dty"></param>
        /// <returns></returns>
        public virtual bool Read(ref List<double> dtx, ref List<double> dty)
        {
            // The scan overload reports failure unless a subclass overrides it.
            return false;
        }

        /// <summary>
        /// 写控制命令
        /// </summary>
        public override void WriteCmd(DevCmd cmd, double param)
        {
        }

        /// <summary>
        /// 写配置
        /// </summary>
        /// <param name="Cfg"></param>
        public virtual void WriteCfg(VoltageConfig Cfg)
        {
            volCfg = Cfg;
        }

        /// <summary>
        /// 读配置
        /// </summary>
        /// <returns></returns>
        public virtual VoltageConfig ReadCfg()
        {
            return volCfg;
        }
    }

    //电压配置
    public struct VoltageConfig
    {
        //设备序列号的硬件数值
        public int mFactor;

        //曝光时间
        public float mExprose;

        //平均采样
        public int mNAverage;

        //Boxcar窗宽
        public int mNBoxcar;
    }
}
