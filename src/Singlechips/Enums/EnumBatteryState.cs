namespace Singlechips.Enums
{
    /// <summary>
    /// Values are fixed at 0–2; a cast from an out-of-range number is not rejected.
    /// </summary>
    public enum EnumBatteryState
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 0,
        /// <summary>
        /// 充电
        /// </summary>
        Charging = 1,
        /// <summary>
        /// 放电
        /// </summary>
        Discharge = 2,
    }
}
