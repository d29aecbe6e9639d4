namespace PanTilt.Enums
{
    public enum EnumPresetPositionStatusReturnSet : byte
    {
        /// <summary>
        /// On/off parity differs: P_E_on is odd, but P_L_on and P_T_on are even.
        /// </summary>
        P_E_on = 0x01,//预置位扫描上报状态
        P_E_off = 0x00,//预置位扫描不上报状态
        P_L_on = 0x02,//预置位限制指令上报状态
        P_L_off = 0x03,//预置位限制指令不上报状态
        P_T_on = 0x04,//定时任务上报状态
        P_T_off = 0x05 //定时任务不上报状态
    }
}
