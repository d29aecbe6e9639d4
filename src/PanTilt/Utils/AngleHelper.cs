/*
 * Converts pan-tilt angles between degrees and the device's two-byte, high-byte-first values at
 * 0.01 degree per unit, and checks angles against the horizontal (0 to 360) and vertical (-60 to
 * 60) limits. Vertical values are signed 16-bit two's complement; horizontal values are unsigned.
 */
using System;

namespace PanTilt.Utils
{
    /// <summary>
    /// 角度转换帮助类
    /// </summary>
    public class AngleHelper
    {
        public const double MaxHAngle = 360;
        public const double MinHAngle = 0;
        public const double MaxVAngle = 60;
        public const double MinVAngle = -60;

        internal static bool HAngleVerify(double hAngle)
        {
            return hAngle <= MaxHAngle && hAngle >= MinHAngle;
        }

        internal static bool VAngleVerify(double vAngle)
        {
            return vAngle <= MaxVAngle && vAngle >= MinVAngle;
        }

        /// <summary>
        /// 将垂直角度的字节转换为对应角度值
        /// 角度范围±60°，转换为实际值时需要除以100
        /// </summary>
        /// <param name="vHAngle">垂直角度的高字节</param>
        /// <param name="vLAngle">垂直角度的低字节</param>
        /// <returns></returns>
        public static double ConvertBytesToVerticalAngle(byte vHAngle, byte vLAngle)
        {
            // Values above 32767 stand for negatives: for example 0xFF6A is 65386, minus 65536
            // gives -150, which is returned as -1.5 degrees.
            ushort unsignedValue = (ushort)(vHAngle << 8 | vLAngle);
            short signedValue;
            if (unsignedValue > short.MaxValue)
            {
                signedValue = (short)(unsignedValue - 65536);
            }
            else
            {
                signedValue = (short)unsignedValue;
            }

            return (double)signedValue / 100;
        }

        /// <summary>
        /// 将垂直角度转换为对应字节
        /// 角度范围±60°
        /// </summary>
        /// <param name="actualAngle"></param>
        public static (byte vHAngle, byte vLAngle) ConvertVerticalAngleToBytes(double actualAngle)
        {
            // Scales to hundredths and rounds to a whole number; for example 12.34 gives 1234
            // (0x04D2), so the high byte is 0x04 and the low byte 0xD2. Negatives are offset by
            // 65536 to get their two's-complement form.
            int signedValue = (int)System.Math.Round(actualAngle * 100, 0);
            ushort unsignedValue;
            if (signedValue < 0)
            {
                unsignedValue = ((ushort)(65536 + signedValue));
            }
            else
            {
                unsignedValue = ((ushort)signedValue);
            }
            byte vHAngle = (byte)(unsignedValue >> 8);
            byte vLAngle = (byte)(unsignedValue & 0xFF);
            return (vHAngle,vLAngle);
        }

        /// <summary>
        /// 将2个字节的数值转换为角度
        /// 角度范围0°-360°
        /// </summary>
        /// <param name="HByte"></param>
        /// <param name="LByte"></param>
        /// <returns></returns>
        public static double ConvertUnsignedBytesToAngle(byte HByte, byte LByte)
        {
            // For example 0x8C and 0xA0 give 140 * 256 + 160 = 36000, which is 360.00 degrees.
            double result = (HByte * 256 + LByte) / (double)100;
            return System.Math.Round(result, 2);
        }
        /// <summary>
        /// 将角度转换为对应两个字节的值
        /// 角度范围0°-360°
        /// </summary>
        /// <param name="angle">角度</param>
        /// <returns>返回二个字节的结果</returns>
        public static (byte HByte,byte LByte) ConvertUnsignedAngleToBytes(double angle)
        {
            // Inverse of the above: 360 gives 36000, which splits into 140 and 160.
            int newValue = (int)System.Math.Round(angle * 100, 0);
            byte HByte = (byte)((newValue) / 256);
            byte LByte = (byte)(newValue % 256);
            return (HByte, LByte);
        }
    }
}
