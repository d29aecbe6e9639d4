/*
 * Codes naming the kind of status report: preset scan, preset limit or timed task.
 */
namespace PanTilt.Enums
{
    public enum EnumPresetPositionStatusReturnFeedbackType : byte
    {
        P_E_Return = 0x06,//预置位扫描上报状态
        P_L_Return = 0x07,//预置位限制指令上报状态
        P_T_Return = 0x08 //定时任务指令上报状态
    }
}
