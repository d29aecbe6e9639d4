/*
 * Maps drive parameters to the Modbus register addresses that the command classes cast to Int16.
 * Members holding 32-bit values sit two addresses apart, such as TYPE_MAX_SPEED 0x005B and
 * TYPE_MIN_SPEED 0x005D, because each Int32 fills two 16-bit registers.
 */
namespace StepMotors
{
    /// <summary>
    /// Members are not in numeric order: TYPE_MOTOR_POSITION at 0x0021 is declared last.
    /// </summary>
    public enum EnumRegusterAddress
    {
        //从机地址
        TYPE_SLAVE_ADDRESS = 0x0000,
        //细分
        TYPE_SUBDIVISION = 0x001A,
        //当前运行速度
        TYPE_CURRENT_RUN_SPEED = 0x0023,
        //运行模式
        TYPE_RUN_MODE = 0x0039,
        //操作停止减速模式
        TYPE_OPERATION_STOP_MODE = 0x003a,
        //紧急停止减速模式
        TYPE_EMERGENCY_STOP_MODE = 0x003b,
        //故障停止减速模式
        TYPE_FAULT_STOP_MODE = 0x003c,
        //电机的运行状态
        TYPE_MOTOR_RUNNING_STATE = 0x0051,
        //电机方向
        TYPE_MOTOR_DIRECTION = 0x0052,
        //电机的目标位置
        TYPE_TARGET_POSITION = 0x0053,
        //电机的目标转速
        TYPE_TARGET_SPEED = 0x0055,
        //电机的最大速度
        TYPE_MAX_SPEED = 0x005B,
        //最小速度
        TYPE_MIN_SPEED = 0x005D,
        //加速度
        TYPE_ACCELERATION = 0x005F,
        //减速度
        TYPE_DECELERATION = 0x0061,
        //最大加速度
        TYPE_MAX_ACCELERATION = 0x0063,
        //最大减速度
        TYPE_MAX_DECELERATION = 0x0065,
        //停止减速度
        TYPE_STOP_DECELERATION = 0x0067,
        //回原点速度
        TYPE_FIND_ORIGIN_SPEED = 0x006C,
        //靠近原点速度
        TYPE_APPROACHING_ORIGIN_SPEED = 0x006E,
        //电机当前位置
        TYPE_MOTOR_POSITION = 0x0021,
    }
}
