/*
 * Shared enums and small configuration structs used to pick device types, control commands,
 * communication modes and controller options.
 */
namespace Brironix.LibDev
{
    // 控制类型
    public enum ControlType
    {
        /// <summary>
        /// The default value of a ControlType is 0, which is EHeating, not EUnknown.
        /// </summary>
        EUnknown = -1,
        EHeating = 0,
        ECooling = 1,
    }

    // 电流配置
    public struct CurrentConfig
    {
        public int factor;
    }

    // 设备控制命令
    public enum DevCmd
    {
        eUnknown = -1,
        eReset = 0,
        eStart = 1,
        eStop = 2,
        eHeat = 3,
        eCool = 4,
        eSearch = 5,
    }

    // 通讯方式
    public enum DevProtocolType
    {
        /// <summary>
        /// EUnknow is 0, so a default-initialized DevProtocolType reads as unknown.
        /// </summary>
        EUnknow = 0,
        ESerialType = 1,
        ENetWorkType = 2,
    }

    // 设备类型
    public enum DevType : ulong
    {
        /// <summary>
        /// Values fall into ranges: below 0x100, from 0x100, from 0x10000 and from 0x1000000. They
        /// are not independent bit flags, since EVirtualVoltage (0x300) equals ECht3542 | EMR354X.
        /// </summary>
        EPidFp93 = 0x1,
        EPidFp23 = 0x2,
        EPidTc600 = 0x3,
        EPidE5Art = 0x4,
        EPidHeatTable = 0x5,
        EPidE5An = 0x6,
        EVirtualPid = 0x7,
        EPidUP35A = 0x8,
        EPidUP55A = 0x9,
        ECht3542 = 0x100,
        EMR354X = 0x200,
        EVirtualVoltage = 0x300,
        EB2910 = 0x400,
        ESpec500 = 0x800,
        EK2400S = 0x1000,
        EK2000S = 0x2000,
        ECurrentStm32V1 = 0x10000,
        EEVirtualCurrent = 0x20000,
        EHardwareMasterV1 = 0x1000000,
        EVirtualMasterV1 = 0x2000000,
    }

    // 主控配置
    public struct MasterConfig
    {
        public int factor;
    }

    // 主控控制模式
    public enum MasterControlModel
    {
        EProgram = 0,
        EBlow = 1,
        EPull = 2,
    }

    // 主控状态
    public enum MasterStateMachine
    {
        EUnknown = -1,
        EReset = 0,
        EClear = 1,
        EForward = 2,
        EBackward = 3,
        EStop = 4,
    }

    // 程序段数
    public enum NumberOfSegmentType
    {
        /// <summary>
        /// These are codes 0 to 4, not segment counts; ESixteen is 2.
        /// </summary>
        EEight = 0,
        ETwelve = 1,
        ESixteen = 2,
        ETwenty = 3,
        EThirtyTwo = 4,
    }

    // PID配置
    public struct PidConfig
    {
        public int decadeFactor;
    }

    // 时间单位
    public enum TimeUintType
    {
        EHhmm = 0,
        EMmss = 1,
        EMmssd = 2,
    }

    // 液泵控制
    public enum eControlType
    {
        eUnknown = -1,
        eOpenLiquidPump = 0,
        eCloseLiquidPump = 1,
    }

    // PID参数
    public struct PidParam
    {
        public double valueP;
        public double valueI;
        public double valueD;
        public double pidTemperature;
    }
}
