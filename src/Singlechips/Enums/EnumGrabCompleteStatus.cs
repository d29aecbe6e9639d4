namespace Singlechips.Enums
{
    /// <summary>
    /// Status passed to Singlechip.MeasureComplete when the device reports that a capture has
    /// finished.
    /// </summary>
    public enum EnumGrabCompleteStatus
    {
        /// <summary>
        /// 数据传输完成
        /// </summary>
        DataCompletion = 0,
        /// <summary>
        /// 数据和马达全部完成
        /// </summary>
        DataAndMotorCompletion = 1,
        /// <summary>
        /// 失败
        /// </summary>
        Failed = 2,
    }
}
