/*
 * Each value is the raw word written to the control register, so 启动定位 writes 0x07.
 */
namespace StepMotors.Enums
{
    /// <summary>
    /// 电机的运行状态（控制字，寄存器 0x0051）
    /// </summary>
    public enum EnumRunningState
    {
        重置 = 0x06,
        启动定位 = 0x07,
        启动寻找原点 = 0x0F,
        电机回零 = 0x10,
        启动相对模式 = 0x40
    }
}
