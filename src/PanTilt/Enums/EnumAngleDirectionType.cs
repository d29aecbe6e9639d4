namespace PanTilt.Enums
{
    /// <summary>
    /// Byte values are not in declaration order, so never map members by index.
    /// </summary>
    public enum EnumAngleDirectionType : byte
    {
        Horizontal = 0x4B, //水平
        Vertical = 0x10, //垂直
        LeftCircle = 0x03, //左循环
        RightCircle = 0x02, //右循环
        RightWithControl = 0x00, //右带控制
        LeftWithControl = 0x01 //左带控制
    }
}
