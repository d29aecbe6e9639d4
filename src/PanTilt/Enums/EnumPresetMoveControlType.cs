namespace PanTilt.Enums
{
    /// <summary>
    /// Values run 1 to 4; 0 is not a named member.
    /// </summary>
    public enum EnumPresetMoveControlType : byte
    {
        Start = 0x01,//开始
        Pause = 0x02,//暂停
        Continue = 0x03,//继续
        Close = 0x04//关闭
    }
}
