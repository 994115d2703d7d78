/*
 * Simulates a PID controller by ramping a set point in memory. Loading takes the first two points
 * of the program: the set point starts at the first temperature and moves a fixed step toward the
 * second on each ReadSp call. After a segment's calls are used up, ReadSp loads the next pair.
 * When fewer than two points remain, the set point returns to 20 with no step. All other commands
 * report success, or 0 for the PID reads, without any effect.
 */
using System.IO.Ports;
using System.Collections.Generic;

namespace Brironix.LibDev
{
    class VirtualPid : PidObj
    {
        /// <summary>
        /// Ramp state shared by SendOnePoint and ReadSp. stepSP is the change per ReadSp call,
        /// baseSP the current set point, totalSec the calls left in the segment, and segment the
        /// reported segment count.
        /// </summary>
        private double stepSP = 0.5;
        private double baseSP = 20;
        private int totalSec = 0;
        private int segment = 0;
        public VirtualPid(string comPortName, int baudRate, int dataBits, PidConfig cfg)
            : base(comPortName, baudRate, dataBits, cfg) //构造函数 可不改动
        {
        }


        public VirtualPid(string ip, int port, PidConfig cfg)
            : base(ip, port, cfg) //构造函数 可不改动
        {
        }

        /// <summary>
        /// Succeeds only when the configured port name is not one of this machine's serial ports.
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
            return true;
        }

        protected override bool SendOnePoint()
        {
            // Fewer than two points leave the state unchanged.
            if (mPidSendData.Count <2)
            {
                return true;
            }
            segment++;
            totalSec = (int)mPidSendData.sendTimes[1];
            baseSP = mPidSendData.sendTemps[0];
            // Temperatures 20 and 80 with sendTimes[1] of 60 give a step of 1.0 for 60 calls. The
            // time is truncated to int for the call count. Remove(0) then drops the first point.
            stepSP = (mPidSendData.sendTemps[1] - mPidSendData.sendTemps[0])/ mPidSendData.sendTimes[1];
            mPidSendData.Remove(0);
            return true;
        }

        public override bool ReadPv(ref double[] data)
        {
            // Leaves data unchanged and reports success.
            return true;
        }

        public override bool ReadSp(ref double[] data)
        {
            if (mPidSendData != null && mPidSendData.Count >= 2)
            {
                // A used-up segment loads the next pair in the same way as SendOnePoint, and the
                // segment count goes up.
                if (totalSec <= 0)
                {
                    segment++;
                    totalSec = (int)mPidSendData.sendTimes[1];
                    baseSP = mPidSendData.sendTemps[0];
                    stepSP = (mPidSendData.sendTemps[1] - mPidSendData.sendTemps[0]) / mPidSendData.sendTimes[1];
                    mPidSendData.Remove(0);
                }
            }
            else
            {
                // With no next pair and the count used up, the set point goes back to 20 with step
                // 0 and segment 0. totalSec keeps falling below zero on later calls.
                if (totalSec <= 0)
                {
                    segment = 0;
                    baseSP = 20;
                    stepSP = 0;
                }
            }
            // Each call is one tick: the counter drops by one and the set point moves one step.
            // After 60 calls from 20 with step 1.0, it reads 80.
            totalSec--;
            baseSP += stepSP;
            // The actual temperature equals the set point. Slots 2, 3 and 4 get the fixed values
            // 0, 100 and 0, and slot 5 gets the segment, so data needs at least six slots.
            data[1] = baseSP;
            data[0] = baseSP;
            data[2] = 0;
            data[3] = 100;
            data[5] = segment;
            data[4] = 0;
            return true;
        }

        public override bool Reset(int waitTime)
        {
            return true;
        }

        public override bool SetTimeUnit(TimeUintType euTimeUnit)
        {
            return true;
        }


        public override bool WriteP(int sig, double dP)
        {
            return true;
        }


        public override bool WriteI(int sig, double dI)
        {
            return true;
        }

        public override bool WriteD(int sig, double dD)
        {
            return true;
        }

        public override double ReadP(int sig)
        {
            return 0;
        }


        public override double ReadI(int sig)
        {
            return 0;
        }

        public override double ReadD(int sig)
        {
            return 0;
        }

        public override bool ReadllPid(ref PidParam[] data)
        {
            return true;
        }
        public override bool WritellPid(ref PidParam[] data)
        {
            return true;
        }

        public override bool StartAutoTun(int tableIndex, double temperature)
        {
            return true;
        }

        public override bool StopAutoTun(int tableIndex)
        {
            return true;
        }

        public override bool SetOverTempAlarm(double dOverTempAlarm)
        {
            return true;
        }

        public override bool SetSegmentAndProgram(uint iProgramId, NumberOfSegmentType iSegmentNum)
        {
            return true;
        }

        public override bool SetUseSegment(int iUseSegment, NumberOfSegmentType iSegmentNum)
        {
            return true;
        }

        public override bool ReadAdjustTemp(ref List<double> adj)
        {
            return true;
        }

        public override bool WriteAdjustTemp(List<double> adj)
        {
            return true;
        }
    }
}
