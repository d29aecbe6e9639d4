/*
 * Checks pan-tilt speeds against per-axis limits and encodes a speed in degrees per second as one
 * protocol byte.
 */
using System;

namespace PanTilt.Utils
{
    public class SpeedHelper
    {
        /// <summary>
        /// 车载线路水平模式最大限制，实际值37.5（默认值 15）
        /// </summary>
        public const double MaxHSpeeed = 37.5;

        /// <summary>
        /// 车载线路水平模式最小限制，实际值0.12（默认值 1.5 ）
        /// </summary>
        public const double MinHSpeeed = 0.12;

        /// <summary>
        /// 车载线路竖直模式最大限制，实际值15（默认值 15）
        /// </summary>
        public const double MaxVSpeeed = 15;

        /// <summary>
        /// 车载线路竖直模式最小限制，实际值0.12（默认值 1.5 ）
        /// </summary>
        public const double MinVSpeeed = 0.12;


        /// <summary>
        /// 转换速度为字节
        ///   水平码速：速度范围0.12-37.5°/s，每个单位0.25°/s，转换为实际值时精度需要除以4，其中0x00为速度为0°/s
        ///       当水平码速为0时，代表不对水平进行动作；
        ///   垂直码速：速度范围0.12-15.0°/s，每个单位0.1°/s，转换为实际值时精度需要除以10，其中0x00为速度为0°/s
        ///<br> 数值转换为字节已经补正 2024年1月16日</br>
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public static byte SpeedConvert(double speed)
        {
            // Divides by 6 and multiplies by 10 before rounding: 15 gives 25, and 37.5 gives 62.5,
            // which Math.Round takes to 62 because ties go to even.
            return (byte)Math.Round(speed / 6 * 10);
        }

        public static bool HSpeedVerify(double hSpeed)
        {
            // Inclusive at both ends: 0.12 and 37.5 pass but 0 fails, so a zero speed never passes
            // validation.
            return hSpeed <= MaxHSpeeed && hSpeed >= MinHSpeeed;
        }

        public static bool VSpeedVerify(double vSpeed)
        {
            // Inclusive from 0.12 to 15; this is the limit every non-horizontal axis type gets.
            return vSpeed <= MaxVSpeeed && vSpeed >= MinVSpeeed;
        }
    }
}
