namespace Hyperspectral.SpectralFile
{
    /// <summary>
    /// 数据格式
    /// </summary>
    public enum EnumInterleave
    {
        /// <summary>
        /// 按波段存储
        /// </summary>
        bsq,
        /// <summary>
        /// 隔行存储
        /// </summary>
        bil,
        /// <summary>
        /// 隔点存储
        /// </summary>
        bip
    }

    /// <summary>
    /// 镜头校正方式
    /// </summary>
    public enum EnumLensAdjustMode
    {
        /// <summary>
        /// Members take implicit values, line = 0 and surface = 1; reordering them changes the
        /// number each name maps to.
        /// </summary>
        line, surface
    }

    /// <summary>
    /// 测量方式
    /// </summary>
    public enum EnumMeasureMethod
    {
        /// <summary>
        /// 飞行拍摄
        /// </summary>
        [System.ComponentModel.Description("飞行拍摄")]
        FlightGrab,
        /// <summary>
        /// 悬停拍摄
        /// </summary>
        [System.ComponentModel.Description("悬停拍摄")]
        HoverGrab
    }

    /// <summary>
    /// 基准校正方式
    /// </summary>
    public enum EnumRefAdjustMode
    {
        point, line, surface
    }

    /// <summary>
    /// 波长单位
    /// </summary>
    public enum EnumWavelengthUnits
    {
        /// <summary>
        /// Micrometers is 0 and Nanometers is 1; the declaration order fixes these values.
        /// </summary>
        Micrometers, Nanometers
    }
}
