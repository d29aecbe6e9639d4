/*
 * Enumerates named light sources. The members have no explicit values, so each one's number is its
 * position starting from A = 0, and inserting or reordering members changes the number any stored
 * value maps to.
 */
using System.ComponentModel;

namespace Hyperspectral.Tools
{
    /// <summary>
    /// 光源枚举类型
    /// </summary>
    public enum LightSource
    {
        A,
        C,
        D50,
        D55,
        D65,
        D75,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12,
        CWF,
        U30,
        DLF,
        NBF,
        TL83,
        TL84,
        U35,
        B,
        ID50,
        ID65,
        /// <summary>
        /// These members carry Description text because the hyphenated names cannot be C#
        /// identifiers.
        /// </summary>
        [Description("LED-B1")]
        LED_B1,
        [Description("LED-B2")]
        LED_B2,
        [Description("LED-B3")]
        LED_B3,
        [Description("LED-B4")]
        LED_B4,
        [Description("LED-B5")]
        LED_B5,
        [Description("LED-BH1")]
        LED_BH1,
        [Description("LED-RGB1")]
        LED_RGB1,
        [Description("LED-V1")]
        LED_V1,
        [Description("LED-V2")]
        LED_V2,
        LEDT8G
    }
}
