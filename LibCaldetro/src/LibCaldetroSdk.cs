/*
 * Wraps two device objects that share one serial port and baud rate, and exposes polling control,
 * purge switching, value reads and program sending through the one on which every call acts
 * (mPidDev). Each read returns a distinct negative sentinel when the device is absent or the read
 * fails. Send checks every step against the temperature and rate limits first and builds a list of
 * segment rates in _mSendVol through CalcVolMap. Only when all steps pass does it save the voltage
 * map, hand over the list and send the raw arrays.
 */
using Brironix.LibDev;
using System;
using System.Collections.Generic;

namespace LibCaldetro
{
    public class LibCaldetroSdk
    {
        PidUp35A mPidDev;
        MasterV1 _oMasterV1;
        private bool _bTspWorkFlag = false;
        private readonly List<SigmentRadio> _mSendVol = new List<SigmentRadio>();
        /// <summary>
        /// Send rejects any target temperature outside these limits and contacts no device when it
        /// does.
        /// </summary>
        private readonly double _dMaxTemp = 500; private readonly double _dMinTemp = -200;
        /// <summary>
        /// Send multiplies these by 60 before comparing, so the allowed segment rate range is -24
        /// to 60.
        /// </summary>
        private readonly double _dMaxRate = 1; private readonly double _dMinRate = -0.4;//分钟速度

        public ConfigMapVoltage gConfigMapVoltages = null;

        public LibCaldetroSdk(string comName, int baudRate)
        {
            //控制板派生设备
            mPidDev = new PidUp35A(comName, baudRate, 8, new PidConfig());

            //主控板
            _oMasterV1 = new MasterV1(comName, baudRate, 8, new MasterConfig());

            gConfigMapVoltages = new ConfigMapVoltage();
            // The map is opened with the same rate limits that Send enforces.
            gConfigMapVoltages.Open(_dMinRate, _dMaxRate, 1);
        }

        /// <summary>
        /// 开机
        /// </summary>
        public void Start()
        {
            if (mPidDev != null) mPidDev.Start();//开启设备轮巡
        }
        /// <summary>
        /// 关机
        /// </summary>
        public void Stop()
        {
            if (mPidDev != null) mPidDev.Stop();//关闭设备轮询
        }

        /// <summary>
        /// 设置工作状态
        /// </summary>
        /// <param name="flag"></param>
        public void SetWorkFlag(bool flag)
        {
            _bTspWorkFlag = flag;
        }

        /// <summary>
        /// 开电导吹扫
        /// </summary>
        public void OpenPurge()
        {
            if (mPidDev != null) mPidDev.ChangeWinTempLnpControlModel(eControlType.eOpenLiquidPump);
        }
        /// <summary>
        /// 关电导吹扫
        /// </summary>
        public void ClosePurge()
        {
            if (mPidDev != null) mPidDev.ChangeWinTempLnpControlModel(eControlType.eCloseLiquidPump);
        }

        /// <summary>
        /// 读取SM
        /// </summary>
        /// <returns></returns>
        public double ReadSm()
        {
            // The sentinels -9996, -9997 and -9998 differ so a caller can tell which read produced
            // the value.
            double result = -9996;
            if (mPidDev != null)
            {
                double[] temp = new double[4];
                if (mPidDev.ReadSm(ref temp))
                {
                    result = temp[0];
                }
            }
            return result;
        }
        /// <summary>
        /// 读取PV
        /// </summary>
        /// <returns></returns>
        public double ReadPv()
        {
            double result = -9997;
            if (mPidDev != null)
            {
                double[] temp = new double[4];
                if (mPidDev.ReadPv(ref temp))
                {
                    result = temp[0];
                }
            }
            return result;
        }
        /// <summary>
        /// 读取SP
        /// </summary>
        /// <returns></returns>
        public double ReadSp()
        {
            double result = -9998;
            if (mPidDev != null)
            {
                double[] temp = new double[10];
                if (mPidDev.ReadSp(ref temp))
                {
                    //0---》第一通道温度电压
                    //1---》第二通道温度电压
                    result = temp[1];
                }
            }
            return result;

        }
        public double[] ReadAll()//增加温度窗口
        {
            // When there is no device or the read fails, a six-element array of zeros is returned.
            double[] result = new double[6];
            double[] temp = new double[6];

            if (mPidDev != null)
            {
                if (mPidDev.ReadSp(ref temp))
                {
                    // From here result and temp are the same array, so the write into result[3]
                    // below also lands in temp.
                    result = temp;
                    //0---》第一通道温度电压
                    //1---》第二通道温度电压
                    if (_bTspWorkFlag)
                        if (temp[4] != 0)
                            mPidDev.SendWinTempLnpOnePoint(Math.Round(temp[1], 1), Convert.ToInt32(temp[5]), ref result[3]);
                }
            }
            return result;
        }

        /// <summary>
        /// 分段线性发送
        /// </summary>
        /// <param name="arrTemp">目标温度</param>
        /// <param name="arrTime">保持时间</param>
        /// <returns></returns>
        public bool Send(double[] arrTemp, double[] arrTime)
        {
            _mSendVol.Clear();

            double passTime = 0;
            double nextStartTemp = 0;
            double dEndTemp = 0;
            double dNeedTime = 0;
            double dSegmentRate = 0;
            double dStart = 0;
            double dSectionRate = 0;
            // arrTime must hold at least as many entries as arrTemp, or indexing it throws.
            for (int i = 0; i < arrTemp.Length; i++)
            {
                dEndTemp = arrTemp[i];
                dNeedTime = arrTime[i];

                //判断dEndTemp是否在上下限范围内
                if (dEndTemp > _dMaxTemp || dEndTemp < _dMinTemp)//超过限制温度
                    return false;

                #region//计算曲线
                if (i == 0)
                {
                    nextStartTemp = dEndTemp;

                    // nextStartTemp was just set to dEndTemp, so the first step's rate is always 0
                    // and passes the check below.
                    dSegmentRate = (dEndTemp - nextStartTemp) / dNeedTime * 60;//单位---》分钟
                    dStart = dEndTemp;
                    dSectionRate = 0;
                }
                else
                {
                    // Scaled by 60 as the first step's rate is. For example, going from 100 to 200
                    // with time 300 gives 20, which lies inside the -24 to 60 range. A zero time
                    // with different temperatures gives an infinite rate, which is rejected.
                    dSegmentRate = (dEndTemp - arrTemp[i - 1]) / dNeedTime * 60;
                    dStart = arrTemp[i - 1];
                    dSectionRate = dSegmentRate;
                }
                #endregion

                //计算计算曲线是否超限
                if (dSegmentRate < (_dMinRate * 60) || dSegmentRate > (_dMaxRate * 60))
                    return false;

                CalcVolMap(dEndTemp, passTime + dNeedTime, dSectionRate);
            }
            //电压值输入给控制板派生类
            if (mPidDev != null)
            {
                // Segments are only handed over after every step has passed both checks. A
                // rejected call leaves a partial list, which the next call clears at its start.
                if (gConfigMapVoltages != null) gConfigMapVoltages.Save();//保存到ini
                mPidDev.LnpSend(_mSendVol,gConfigMapVoltages);
                // The caller gets the device's own result for the raw program.
                return mPidDev.Send(arrTemp, arrTime);
            }
            return false;
        }

        private void CalcVolMap(double nowTemp, double passTimes, double radioT)
        {
            if (gConfigMapVoltages==null)return;
            int mode = 0;
            if (_mSendVol.Count < 1)
                mode = 0;
            else
                mode = _mSendVol.Count - 1;
            // The index is 0 for both the first and the second entry, then one less than the
            // count. Three calls therefore give indices 0, 0 and 1.
            _mSendVol.Add(new SigmentRadio(mode, radioT));
        }

    }
}
