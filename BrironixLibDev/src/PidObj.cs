/*
 * Serves as the shared base for temperature controllers. It holds the loaded program, its total
 * duration and send time, the run count, the divisor for raw readings and a cloned voltage-mode
 * list, and exposes virtual read and write operations for subclasses to override. The public Send
 * methods store a PidPoint and call the subclass's SendOnePoint; Start, Stop and WriteCmd all
 * route to StartOrStop. Most defaults return false or 0.0, so any operation a subclass leaves out
 * reports failure; the exceptions are GetMaxSegment, which returns 32, and WriteAdjustTemp, which
 * returns true. PidPoint stores a program as two parallel lists of temperatures and times.
 */
using System;
using System.Collections.Generic;

namespace Brironix.LibDev
{
    /// <summary>
    /// PID控制器操作对象
    /// </summary>
    public class PidObj : DevObj
    {
        /// <summary>
        /// PID操作参数
        /// </summary>
        public MapVoltage curMapVoltage;
        /// <summary>
        /// Replaced by LnpSend, even when the list passed to LnpSend is null.
        /// </summary>
        protected ConfigMapVoltage listMapVoltage;
        /// <summary>
        /// Reset to 0 by every LnpSend call.
        /// </summary>
        protected int mSendVolIndex;

        protected PidConfig PidCfg;
        /// <summary>
        /// FP93's segment, remaining-time and stability reads also use this, so it must be loaded
        /// through AddSendData or Send before polling.
        /// </summary>
        protected PidPoint mPidSendData = null;   //pid控制器设置程序
        /// <summary>
        /// Holds the CloneMapVoltage results produced by LnpSend, not the caller's items.
        /// </summary>
        protected List<SigmentRadio> mSendVol = new List<SigmentRadio>(); //巩固器需要的电压值
        protected double mCurrentVol = 0.0;       //当前已经设置的电压

        //巩固器的设备值转换10进制的系数
        protected int decadeFactor = 10;
        #region PID基础操作

        /// <summary>
        /// 构造函数【调用PID对象开启为串口】
        /// </summary>
        /// <param name="comPortName">串口名称</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="dataBits">数据位数</param>
        /// <param name="cfg">PID配置</param>
        public PidObj(string comPortName, int baudRate, int dataBits, PidConfig cfg)
            : base(comPortName, baudRate, dataBits, false, false)
        {
            // Raw readings are divided by this factor. Values below 1 are floored to 10 here and
            // in the network constructor.
            decadeFactor = cfg.decadeFactor;
            if (decadeFactor < 1)
            {
                decadeFactor = 10;
            }
            PidCfg = cfg;
        }

        /// <summary>
        /// 构造函数【调用PID对象开启为网口】
        /// </summary>
        /// <param name="ip">IP字符串</param>
        /// <param name="port">端口</param>
        /// <param name="cfg">PID配置</param>
        public PidObj(string ip, int port, PidConfig cfg)
            : base(ip, port)
        {
            decadeFactor = cfg.decadeFactor;
            if (decadeFactor < 1)
            {
                decadeFactor = 10;
            }
            PidCfg = cfg;
        }

        public DateTime PidSendTime { set; get; }       //pid上一次的发送时间
        /// <summary>
        /// Never set in this class. FP93 subtracts elapsed minutes from it to get the remaining
        /// time.
        /// </summary>
        public double PidSpendTotalTime { set; get; }   //pid设置的总时长
        public bool PidSuccess { set; get; }            //pid设置是否已经执行完
        /// <summary>
        /// FP93 resets a negative value to 1 before writing it to the device.
        /// </summary>
        public int RunningTimes { set; get; }           //多次运行的次数

        /// <summary>
        /// Set to 1 by Send(PidPoint).
        /// </summary>
        protected int RunningIndex { set; get; }

        /// <summary>
        /// Stores the program without sending it, so that status reads depending on it also work
        /// for a program already on the device. Passing null clears it.
        /// </summary>
        public void AddSendData(PidPoint pidSendData)
        {
            mPidSendData = pidSendData;
        }

        public bool Send(PidPoint pidSendData)
        {
            // A null program returns false and keeps the previous one. Otherwise RunningIndex
            // restarts at 1 before the send.
            if (pidSendData != null)
            {
                RunningIndex = 1;
                mPidSendData = pidSendData;
            }
            else
            {
                return false;
            }

            return Send();
        }

        /// <summary>
        /// 通过PID对象发送程序
        /// </summary>
        public bool Send()
        {
            // The timestamp is taken before the transfer, so it is set even when SendOnePoint then
            // fails.
            PidSendTime = DateTime.Now;
            return SendOnePoint();
        }

        /// <summary>
        /// 通过PID对象开始程序运行
        /// </summary>
        public void Start()
        {
            StartOrStop(true);
        }

        /// <summary>
        /// 通过PID对象停止程序运行
        /// </summary>
        public void Stop()
        {
            StartOrStop(false);
        }
        #endregion

        public override void WriteCmd(DevCmd cmd, double param)
        {
            // Only start and stop reach the device. Reset, cool, heat, search and any other value
            // do nothing, and param is never used.
            switch (cmd)
            {
                case DevCmd.eStart:
                    StartOrStop(true);
                    break;
                case DevCmd.eStop:
                    StartOrStop(false);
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

        /// <summary>
        /// 开始/停止 温控器
        /// </summary>
        /// <param name="isStart"></param>
        /// <returns></returns>
        protected virtual bool StartOrStop(bool isStart) { return false; }

        /// <summary>
        /// 发送一个点数据
        /// </summary>
        /// <returns></returns>
        protected virtual bool SendOnePoint() { return false; }

        #region  通用读取控制器信息

        /// <summary>
        /// 读PID的输入值(PV)搜索对象读取PID输入值[当前显示值]
        /// </summary>
        /// <param name="data">接收数据</param>
        public virtual bool ReadPv(ref double[] data)
        {
            return false;
        }

        /// <summary>
        /// 读取控制器的秤定值（SV）
        /// </summary>
        /// <param name="data">接收数据</param>
        public virtual bool ReadSp(ref double[] data)
        {
            return false;
        }

        /// <summary>
        /// 读取控制器的秤定值（SM）
        /// </summary>
        /// <param name="data">接收数据</param>
        public virtual bool ReadSm(ref double[] data)
        {
            return false;
        }

        /// <summary>
        /// 读取控制器输出值(MV)
        /// </summary>
        /// <param name="data">接收数据</param>
        public virtual bool ReadPow(ref double[] data)
        {
            return false;
        }

        /// <summary>
        /// 设置按预设初始温度停止且关闭设备
        /// </summary>
        /// <param name="waitTime">待机时间（单位：m）</param>
        public virtual bool Reset(int waitTime)
        {
            return false;
        }
        /// <summary>
        /// 设置时间显示单位
        /// </summary>
        /// <param name="euTimeUnit">单位类型</param>
        public virtual bool SetTimeUnit(TimeUintType euTimeUnit)
        {
            return false;
        }
        #endregion

        /// <summary>
        /// pid p值写入
        /// </summary>
        public virtual bool WriteP(int sig, double dP)
        {
            return false;
        }

        /// <summary>
        /// pid i值写入
        /// </summary>
        public virtual bool WriteI(int sig, double dI)
        {
            return false;
        }

        /// <summary>
        /// pid d值写入
        /// </summary>
        public virtual bool WriteD(int sig, double dD)
        {
            return false;
        }

        /// <summary>
        /// pid p值读取
        /// </summary>
        public virtual double ReadP(int sig)
        {
            return 0.0;
        }

        /// <summary>
        /// pid i值读取
        /// </summary>
        public virtual double ReadI(int sig)
        {
            return 0.0;
        }

        /// <summary>
        /// pid d值读取
        /// </summary>
        public virtual double ReadD(int sig)
        {
            return 0.0;
        }

        /// <summary>
        /// 读取4组 pid 参数值（温度，P，I，D）
        /// </summary>
        /// <param name="data">接收数据[4] 每组4个数据（温度，P，I，D）</param>
        public virtual bool ReadllPid(ref PidParam[] data)
        {
            return false;
        }

        /// <summary>
        /// 写入4组 pid 参数值（温度，P，I，D）
        /// </summary>
        /// <param name="data">发送数据[4] 每组4个数据（温度，P，I，D）</param>
        public virtual bool WritellPid(ref PidParam[] data)
        {
            return false;
        }

        /// <summary>
        /// 启动设备进行自动 PID 整定
        /// </summary>
        public virtual bool StartAutoTun(int tableIndex, double temperature)
        {
            return false;
        }

        /// <summary>
        /// 结束自动 PID 整定
        /// </summary>
        public virtual bool StopAutoTun(int tableIndex)
        {
            return false;
        }

        /// <summary>
        /// 指定某控制表的过温报警温度
        /// </summary>
        /// <param name="dOverTempAlarm">过温报警温度(0.1摄氏度)</param>
        public virtual bool SetOverTempAlarm(double dOverTempAlarm)
        {
            return false;
        }

        /// <summary>
        /// 设置默认执行段和程序
        /// </summary>
        /// <param name="iProgramId">程序ID号</param>
        /// <param name="iSegmentNum">程序包含的分支个数</param>
        public virtual bool SetSegmentAndProgram(UInt32 iProgramId, NumberOfSegmentType iSegmentNum)
        {
            return false;
        }

        /// <summary>
        /// 设置服务程序(进入服务程序)
        /// </summary>
        /// <param name="iUseSegment">是否配置服务程序</param>
        /// <param name="iSegmentNum">服务段数</param>
        public virtual bool SetUseSegment(int iUseSegment, NumberOfSegmentType iSegmentNum)
        {
            return false;
        }

        /// <summary>
        /// 读取设备自己支持最大多少段程序
        /// </summary>
        public virtual int GetMaxSegment()
        {
            // Default cap of 32 segments, which matches FP93's segment range check.
            return 32;
        }

        public virtual bool ReadAdjustTemp(ref List<double> adj)
        {
            return false;
        }

        public virtual bool WriteAdjustTemp(List<double> adj)
        {
            // Unlike the other defaults, this reports success without doing anything.
            return true;
        }

        public virtual bool OpenPurge() { return false; }

        public virtual bool ClosePurge() { return false; }

        /// <summary>
        ///  通过PID对象通信控制设备闭环控制
        ///  控制方式为电压模式输出时使用
        /// </summary>
        public bool LnpSend(List<SigmentRadio> sendDt, ConfigMapVoltage listMapConfig)
        {
            //保存映射表
            listMapVoltage = listMapConfig;

            // The index and voltage are reset before the null check. A null list therefore returns
            // false after listMapVoltage has already been replaced and these two fields zeroed,
            // while the old mSendVol stays as it was.
            mSendVolIndex = 0;      //当前设置的程数序据索引
            mCurrentVol = 0.0;      //和温度映射表没有关系，电压置为0
            if (sendDt != null)
            {
                mSendVol.Clear();
                // A non-null list clears curMapVoltage along with the stored list.
                curMapVoltage = null;
                foreach (var item in sendDt)
                {
                    mSendVol.Add(item.CloneMapVoltage());
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 设置电压值
        /// </summary>
        /// <param name="volt">
        /// 输入值为0~10v
        /// </param>
        public virtual bool SetWinTempLnpVolt(double volt, bool isHeat)
        {
            return false;
        }

        /// <summary>
        /// 读取设定的值电压输出值
        /// </summary>
        /// <param name="volt">电压值</param>
        /// <returns></returns>
        public virtual bool GetWinTempLnpVolt(ref double volt)
        {
            return false;
        }

        /// <summary>
        /// 清空参数
        /// </summary>
        /// <returns></returns>
        public virtual bool ClearWinTempLnpSendVol()
        {
            return false;
        }

        /// <summary>
        /// 巩固器发送一个点数据
        /// </summary>
        /// <param name="sv">工艺值温度</param>
        /// <param name="sig">当前执行的段</param>
        /// <returns></returns>
        public virtual bool SendWinTempLnpOnePoint(double sv, int sig, ref double temperature)
        {
            return false;
        }

        /// <summary>
        /// 改变控制模式(PID控制或者纯电压控制)
        /// </summary>
        /// <param name="model">模式</param>
        /// <returns></returns>
        public virtual bool ChangeWinTempLnpControlModel(eControlType model)
        {
            return false;
        }
    }

    /// <summary>
    /// 烤箱程序点
    /// </summary>
    public class PidPoint
    {
        /// <summary>
        /// Parallel lists where index i of each describes one segment. Add, Remove and Clear keep
        /// them the same length, but both lists are public and can still be changed separately.
        /// </summary>
        public readonly List<double> sendTemps;
        public readonly List<double> sendTimes;

        public PidPoint()
        {
            sendTemps = new List<double>();
            sendTimes = new List<double>();
        }

        /// <summary>
        /// Counts temperatures only, so it relies on both lists having the same length.
        /// </summary>
        public int Count { get { return sendTemps.Count; } }   //点数

        public void Clear()
        {
            sendTemps.Clear();
            sendTimes.Clear();
        }

        /// <summary>
        /// 添加一个程序点
        /// </summary>
        /// <param name="time">时间</param>
        /// <param name="temp">温度</param>
        public void Add(double time, double temp)
        {
            sendTemps.Add(temp);
            sendTimes.Add(time);
        }

        /// <summary>
        /// 添加一个程序点
        /// </summary>
        /// <param name="point">第一个是时间，第二个是温度</param>
        public void Add(double[] point)
        {
            // point[0] is the time and point[1] the temperature. An array shorter than two
            // elements throws.
            sendTemps.Add(point[1]);
            sendTimes.Add(point[0]);
        }

        /// <summary>
        /// 移除一个节点
        /// </summary>
        /// <param name="index">位置</param>
        public void Remove(int index)
        {
            // Out-of-range indexes are ignored without error.
            if (index >= 0 && index < sendTemps.Count)
            {
                sendTemps.RemoveAt(index);
                sendTimes.RemoveAt(index);
            }
        }

        /// <summary>
        /// 获取一个点的数据
        /// </summary>
        /// <param name="index">制定点</param>
        /// <returns>时间和温度合并的数组,第一个是时间，第二个是温度</returns>
        public double[] GetOnePoint(int index)
        {
            // An out-of-range index returns {0, 0} instead of throwing, which looks like a real
            // zero-minute, zero-degree point.
            double[] point = new double[2];
            if (index >= 0 && index < sendTemps.Count)
            {

                point[0] = sendTimes[index];
                point[1] = sendTemps[index];
            }
            return point;
        }

        /// <summary>
        /// 修改某一个点
        /// </summary>
        /// <param name="index"></param>
        /// <param name="point"></param>
        public void Modify(int index, double[] point)
        {
            // Out-of-range indexes are ignored, and point must hold at least two elements.
            if (index >= 0 && index < sendTemps.Count)
            {
                sendTimes[index] = point[0];
                sendTemps[index] = point[1];
            }
        }
    }
}
