/*
 * Simulates the master device without any link traffic. Every command reports success and sets
 * MStatus true. Reads return fixed values: 0 in buf[0], a fixed version text, and 9999 as the
 * temperature. Only the connection check can fail.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Brironix.LibDev
{
    class VirtualMaster : MasterObj
    {
        public VirtualMaster(string comPortName, int baudRate, int dataBits, MasterConfig cfg)
            : base(comPortName, baudRate, dataBits, cfg) //构造函数 可不改动
        {
        }

        public VirtualMaster(string ip, int port, MasterConfig cfg)
            : base(ip, port, cfg) //构造函数 可不改动
        {
        }


        /// <summary>
        /// Succeeds only when the configured port name is absent from this machine's serial ports.
        /// A name that does exist there counts as a failure.
        /// </summary>
        protected override bool CheckSerial()
        {
            List<string> strSellist = new List<string>(SerialPort.GetPortNames());
            foreach (string str in strSellist)
            {
                if (mProtocolBase.CommName == str)
                {
                    MStatus = false;
                    return false;
                }
            }

            MStatus = true;
            return MStatus;
        }

        protected override bool StartOrStop(bool isStart)
        {
            MStatus = true;
            return MStatus;
        }

        public override bool ChangeControlModel(ControlType model)
        {
            MStatus = true;
            return MStatus;
        }

        /// <summary>
        /// Only buf[0] is written, so the caller's buf needs at least one slot, and any other slots
        /// keep their old values.
        /// </summary>
        public override bool Read(ref Double[] buf)
        {
            buf[0] = 0;

            MStatus = true;
            return MStatus;
        }

        public override string ReadVersion()
        {
            MStatus = true;
            return "BriroNix";
        }

        /// <summary>
        /// Unlike the two-argument overload, this one returns true without setting MStatus, so
        /// MStatus keeps whatever an earlier call left.
        /// </summary>
        public override bool Write(double vol) //将电压值输出  6000电源时调用 写操作
        {
            return true;

        }

        public override bool Write(double vol, Boolean isHeat) //将电压值输出  6000电源时调用 写操作
        {
            MStatus = true;
            return MStatus;
        }

        public double ReadTemperature()
        {
            MStatus = true;
            return 9999;
        }

        /// <summary>
        /// Ignores the model, set value, segment and remaining time, and always reports 9999
        /// through temperature. PidFormat replaces sample temperatures of 9999 or more with the
        /// actual temperature.
        /// </summary>
        protected override bool SendOnePoint(MasterControlModel model, double sv, int sig, double remainTime,
            ref double temperature)
        {
            temperature = ReadTemperature();
            return true;
        }
    }
}
