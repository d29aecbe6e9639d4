using Singlechips.Enums;

namespace Singlechips.Enums
{
    /// <summary>
    /// Values are distinct powers of two, so several can be combined in one value and tested with a
    /// bitwise AND.
    /// </summary>
    public enum EnumProperties
    {
        /// <summary>
        /// 是否支持MUC曝光
        /// </summary>
        EnableMcuShutter = 1,

        /// <summary>
        /// 不支持波长
        /// </summary>
        DisableWavelength = 2,

        /// <summary>
        /// 没有马达
        /// </summary>
        DisableMotor = 4,

        /// <summary>
        /// 支持传感器曝光
        /// </summary>
        EnableSensorShutter = 8,
        
    }
}
