/*
 * Simulates a voltmeter without hardware: Read fills dt[0] with a random value from 0 up to, but
 * not including, 1e-8.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Brironix.LibDev
{
    class VirtualVoltage : VoltageObj
    {
        public VirtualVoltage(string comPortName, int baudRate, int dataBits, VoltageConfig cfg)
            : base(comPortName, baudRate, cfg, dataBits, false, false)
        {

        }

        public VirtualVoltage(string ip, int port, VoltageConfig cfg)
            : base(ip, port, cfg)
        {

        }

        /// <summary>
        /// Reports connected only when its configured port name is not one of the serial ports
        /// present on the machine; a matching real port gives false.
        /// </summary>
        protected override bool CheckSerial()
        {
            List<string> strPorts = new List<string>(SerialPort.GetPortNames());
            foreach (string str in strPorts)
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

        public override void Init()
        {
        }

        public override bool Read(ref double[] dt)
        {
            Random rd = new Random();
            dt[0] = rd.NextDouble() * 1e-8;
            return true;
        }
    }
}
