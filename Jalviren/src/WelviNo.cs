/*
 * Wraps a PidUp35A controller on a serial port and returns its readings, with sentinel values when
 * a read fails. Send checks each profile point, builds one rate entry per point, saves the
 * configuration, then sends the table and the profile. Only a successful Send sets the run flag.
 * While that flag is set, each ReadAll call feeds the device one point, until a status bit clears
 * the flag.
 */
using Brironix.LibDev;
using System;
using System.Collections.Generic;

namespace Jalviren
{
    public class WelviNo
    {
        /// <summary>
        /// 测试设备
        /// </summary>
        private PidUp35A _oTstDev;
        /// <summary>
        /// tsp工作标志
        /// </summary>
        private bool _bTspWorkFlag = false;
        /// <summary>
        /// Rate table rebuilt by each Send, holding one entry per accepted point in profile order.
        /// </summary>
        private readonly List<SigmentRadio> _lstSendVol = new List<SigmentRadio>();
        /// <summary>
        /// A point above this makes Send reject the whole profile.
        /// </summary>
        private readonly double _dMaxTemp = 700;
        private readonly double _dMinTemp = -200;
        /// <summary>
        /// 最大加热升温速度
        /// </summary>
        private readonly double _dMaxRate = 0.83;
        /// <summary>
        /// 最小加热速度
        /// </summary>
        private readonly double _dMinRate = -0.42;

        /// <summary>
        /// 配置
        /// </summary>
        public ConfigMapVoltage _oConfMapVolt = null;

        /// <summary>
        /// 实例化设备
        /// </summary>
        /// <param name="comName"></param>
        /// <param name="baudRate"></param>
        public WelviNo(string comName, int baudRate)
        {
            _oTstDev = new PidUp35A(comName, baudRate, 8, default(PidConfig));
            _oConfMapVolt = new ConfigMapVoltage();
            // Bounds the configuration with the same rate limits that Send checks.
            _oConfMapVolt.Open(_dMinRate, _dMaxRate, 1);
        }

        /// <summary>
        /// 启动设备
        /// </summary>
        public void Start()
        {
            if (_oTstDev != null)
            {
                _oTstDev.Start();
            }
        }
        /// <summary>
        /// 关闭设备
        /// </summary>
        public void Stop()
        {
            if (_oTstDev != null)
            {
                // The flag is cleared first, so later ReadAll calls send no more points.
                _bTspWorkFlag = false;
                _oTstDev.Stop();
            }
        }

        /// <summary>
        /// 读取sm数据
        /// </summary>
        /// <returns></returns>
        public double ReadSm()
        {
            // Returned when there is no device or the read fails; ReadPow uses -9999 instead.
            double value = -9996;
            if (_oTstDev != null)
            {
                double[] arrData = new double[4];
                if (_oTstDev.ReadSm(ref arrData))
                {
                    value = arrData[0];
                }
            }
            return value;
        }

        /// <summary>
        /// 读取pow数据
        /// </summary>
        /// <returns></returns>
        public double ReadPow()
        {
            double value = -9999;
            if (_oTstDev != null)
            {
                double[] arrData = new double[2];
                if (_oTstDev.ReadPow(ref arrData))
                {
                    value = arrData[0];
                }
            }
            return value;
        }

        /// <summary>
        /// 读取所有数据
        /// </summary>
        /// <returns></returns>
        public double[] ReadAll()
        {
            double[] arrValue = new double[6];
            double[] arrData = new double[6];
            if (_oTstDev != null)
            {
                if (_oTstDev.ReadSp(ref arrData))
                {
                    // arrValue now refers to arrData, so a value written into arrValue[3] is part
                    // of the returned array; a failed read returns six zeros.
                    arrValue = arrData;
                    if (_bTspWorkFlag)
                    {
                        //运行状态
                        if (arrData[4] != 0)
                        {
                            // Any nonzero status sends one point: element 1 rounded to one
                            // decimal, and element 5 as an integer, with arrValue[3] passed by
                            // reference.
                            _oTstDev.SendWinTempLnpOnePoint(Math.Round(arrData[1], 1), Convert.ToInt32(arrData[5]), ref arrValue[3]);
                        }
                        //停止
                        if ((Convert.ToInt32(arrData[4]) & 0x0010) != 0)
                        {
                            // On this same reading the point above was still sent, because the
                            // status was nonzero.
                            _bTspWorkFlag = false;
                        }
                    }
                }
            }
            return arrValue;
        }

        /// <summary>
        /// 发送任务
        /// </summary>
        /// <param name="arrTemp">温度</param>
        /// <param name="arrTime">时间</param>
        /// <returns></returns>
        public bool Send(double[] arrTemp, double[] arrTime)
        {
            _lstSendVol.Clear();
            double dPassTime = 0.0;
            double hopeT = 0.0, deltaT = 0.0, passSecs = 0.0, nowTemp = 0.0, befTemp = 0.0, befFilter = 0.0;

            // arrTime must be at least as long as arrTemp. An early false return sends nothing and
            // leaves the table partly filled until the next Send.
            for (int i = 0; i < arrTemp.Length; i++)
            {
                nowTemp = arrTemp[i];
                passSecs = arrTime[i];
                if (nowTemp > _dMaxTemp)
                {
                    return false;
                }
                if (i == 0)
                {
                    dPassTime = 0.0;
                    hopeT = nowTemp;
                    // hopeT equals nowTemp, so this rate is 0, or NaN when the time is 0, which
                    // passes the limit check because NaN comparisons are false.
                    deltaT = (nowTemp - hopeT) / passSecs * 60.0;
                    befTemp = nowTemp;
                    befFilter = 0.0;
                }
                else
                {
                    // Scaled by 60 as the first point's rate is. For example, going from 25 to 125
                    // over 150 gives 40, within 0.83 × 60 = 49.8, so the profile passes; over 100
                    // the rate is 60 and the profile is rejected.
                    deltaT = (nowTemp - arrTemp[i - 1]) / passSecs * 60.0;
                    befTemp = arrTemp[i - 1];
                    befFilter = deltaT;
                }
                if ((deltaT < _dMinRate * 60.0) || (deltaT > (_dMaxRate * 60.0)))
                {
                    return false;
                }
                CalcVolMap(nowTemp, dPassTime + passSecs, befFilter);
            }
            if (_oTstDev != null)
            {
                _oConfMapVolt?.Save();
                // The profile is sent after the table, and only its success starts point feeding
                // in ReadAll.
                _oTstDev.LnpSend(_lstSendVol, _oConfMapVolt);
                if (_oTstDev.Send(arrTemp, arrTime))
                {
                    _bTspWorkFlag = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 计算加热电压和温度表
        /// </summary>
        /// <param name="nowTemp"></param>
        /// <param name="passTimes"></param>
        /// <param name="radioT"></param>
        private void CalcVolMap(double nowTemp, double passTimes, double radioT)
        {
            if (_oConfMapVolt == null)
            {
                // With no configuration, no entry is added.
                return;
            }
            int index;
            if (_lstSendVol.Count < 1)
            {
                index = 0;
            }
            else
            {
                // Indices run 0, 0, 1, 2, and so on, so the first two entries share index 0.
                index = _lstSendVol.Count - 1;
            }
            _lstSendVol.Add(new SigmentRadio(index, radioT));
        }
    }
}
