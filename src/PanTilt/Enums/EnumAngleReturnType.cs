namespace PanTilt.Enums
{
    public enum EnumAngleReturnType : byte
    {
        /// <summary>
        /// LOFF is 0, so an unset value reads as LOFF.
        /// </summary>
        LON = 0x01,//开启
        LOFF = 0x00,//关闭
        LHori = 0x02,//水平
        LVert = 0x03,//垂直
    }
}
