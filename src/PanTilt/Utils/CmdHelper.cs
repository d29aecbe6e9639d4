/*
 * Gathers stateless helpers for building and parsing device commands. They split a buffer into
 * fixed-size packets, compute an additive checksum, and convert between strings and fixed-length
 * byte arrays. They also trim a string to a byte budget, convert Unix time, encode numbers in two
 * bytes and parse enums. No method shares state with another, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PanTilt.Utils
{
    /// <summary>
    /// 命令辅助类
    /// </summary>
    public class CmdHelper
    {

        /// <summary>
        /// 切割字节数组
        /// </summary>
        /// <param name="size"></param>
        /// <param name="bytes"></param>
        /// <param name="packages"></param>
        public static void SubPackage(int size, byte[] bytes, out List<byte[]> packages)
        {
            packages = new List<byte[]>();
            int fileTotalLength = bytes.Length;
            // Example: 10 bytes with size 4 gives chunks of 4, 4 and 2, the last one holding the
            // remainder. A size of 0 throws DivideByZeroException here.
            int packageCount = fileTotalLength / size;
            if (packageCount > 0)
            {
                byte[] subpackage;

                int mod = fileTotalLength % size;
                packageCount = (mod > 0) ? (packageCount + 1) : packageCount;
                for (int packageNumber = 0; packageNumber < packageCount; packageNumber++)
                {
                    if ((packageCount - 1) == packageNumber && mod != 0)
                        subpackage = new byte[mod];
                    else
                        subpackage = new byte[size];
                    Array.Copy(bytes, packageNumber * size, subpackage, 0, ((packageCount - 1) == packageNumber && mod != 0) ? mod : size);
                    packages.Add(subpackage);
                }
            }
            else
            {
                // For input shorter than size, including an empty array, the caller's own array is
                // the single element rather than a copy, so later changes to it show in the
                // package.
                packages.Add(bytes);
            }
        }

        /// <summary>
        /// 累和校验方法
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static byte Sum(byte[] buf)
        {
            // Wraps modulo 256. For [0xAA, 0x01, 0x02, 0xFF, 0x55] it adds 1 + 2 + 255 = 258,
            // giving 0x02. Buffers of two bytes or fewer give 0.
            byte sum = 0;

            //从第二个字节开始累加，不含最后一个字节
            for (int i = 1; i < buf.Length; i++)
            {
                if (i == buf.Length - 1)
                {
                    break;
                }
                sum = (byte)(sum + buf[i]);
            }

            return sum;
        }
        public static string Bytes2String(byte[] duf)
        {
            if (duf == null) return string.Empty;
            // Reads the buffer as zero-terminated: decoding stops at the first 0 byte, or uses the
            // whole array if there is none. A leading 0 gives an empty string.
            int len = duf.ToList().FindIndex(i => i == 0);
            if (len == -1) len = duf.Length;
            if (len > 0)
            {
                byte[] str_int = new byte[len];
                Array.Copy(duf, str_int, len);
                return Encoding.UTF8.GetString(str_int);
            }
            else
            {
                return string.Empty;
            }
        }
        public static byte[] String2Bytes(string content, int len, string encoding = "utf-8")
        {
            byte[] res = new byte[len];
            // The text is trimmed by SubstringByte, encoded with the named encoding, and at most
            // len bytes are copied into a zero-filled array of exactly len. A shorter result stays
            // zero-padded, which Bytes2String reads back as the terminator.
            byte[] buffer = Encoding.GetEncoding(encoding).GetBytes(SubstringByte(content, len));
            buffer.Take(len).ToArray().CopyTo(res, 0);
            return res;
        }

        public static byte[] FloatArrayToByteArray(float[] floatArray, int desiredLength)
        {
            // Copies each float's raw four bytes in memory order, truncating or zero-padding to
            // desiredLength; for example three floats into 8 bytes keeps only the first two.
            int copyLength = 4 * floatArray.Length;
            byte[] bytes = new byte[desiredLength];
            Buffer.BlockCopy(floatArray, 0, bytes, 0, Math.Min(copyLength, desiredLength));
            return bytes;
        }
  
        /// <summary>
        /// 将字符串数组转换为浮点数组
        /// </summary>
        /// <param name="stringArray"></param>
        /// <returns></returns>
        public static float[] StringArrayToFloatArray(string[] stringArray)
        {
            float[] floatArray = new float[stringArray.Length];

            for (int i = 0; i < stringArray.Length; i++)
            {
                // An entry that fails to parse stays 0, so a 0 in the result can be either a
                // parsed zero or bad input. Parsing uses the current culture.
                if (float.TryParse(stringArray[i], out float result))
                {
                    floatArray[i] = result;
                }
            }

            return floatArray;
        }
        public static string SubstringByte(string text, int length)
        {
            string ret = text;
            byte[] bs = Encoding.Default.GetBytes(text);
            // Text that already fits within length bytes, as counted by Encoding.Default, comes
            // back unchanged. Otherwise a binary search over prefix lengths between length/2 and
            // length characters picks a prefix, and "..." is appended. The result can therefore
            // run up to three bytes past length; String2Bytes drops the extra with Take.
            if (bs.Length > length)
            {
                int start = length / 2;
                int end = length;
                start = start > text.Length ? text.Length : start;
                end = end > text.Length ? text.Length : end;
                while (start < end - 1)
                {
                    int mid = (start + end) / 2;
                    if (Encoding.Default.GetBytes(text.Substring(0, mid)).Length > length)
                    {
                        end = mid;
                    }
                    else
                    {
                        start = mid;
                    }
                }

                bs = Encoding.Default.GetBytes(text.Substring(0, end));
                // The longer end prefix is used only when it encodes to exactly length bytes;
                // otherwise the start prefix is taken.
                if (bs.Length == length)
                {
                    ret = text.Substring(0, end) + "...";
                }
                else
                {
                    ret = text.Substring(0, start) + "...";
                }
            }
            return ret;
        }

        /// <summary>
        /// DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"> DateTime时间格式</param>
        /// <returns>Unix时间戳格式</returns>
        public static int ConvertDateTimeInt(System.DateTime time)
        {
            // The Unix epoch is converted to local time before subtracting, so time should be a
            // local time; the int cast drops fractions of a second.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// Unix时间戳转为C#格式时间
        /// </summary>
        /// <param name="d">Unix时间戳格式</param>
        /// <returns>C#格式时间</returns>
        public static System.DateTime ConvertIntDateTime(double d)
        {
            System.DateTime time = System.DateTime.MinValue;
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // Inverse of ConvertDateTimeInt: adds d seconds to the epoch in local time, so the
            // result is a local time.
            time = startTime.AddSeconds(d);
            return time;
        }
 
        /// <summary>
        /// 将2个字节的数值转换为数值
        /// </summary>
        /// <param name="HByte">高8位</param>
        /// <param name="LByte">低8位</param>
        /// <param name="accuracy">精度</param>
        /// <param name="ZoomFactor">放大倍数</param>
        /// <returns></returns>
        public static double ConvertUnsignedBytesToDouble(byte HByte, byte LByte, int accuracy = 2, int ZoomFactor = 1)
        {
            // For example 0x01 and 0x2C with ZoomFactor 10 give 300 / 10 = 30. Because the
            // division is done in double, a ZoomFactor of 0 gives infinity or NaN rather than an
            // exception.
            double result = ((HByte * 256 + LByte) / (double)ZoomFactor);
            return System.Math.Round(result, accuracy);
        }

        /// <summary>
        /// 将数值放大后转换为对应一个字节的值
        /// </summary>
        /// <param name="dValue">数值</param>
        /// <returns>返回一个字节的结果</returns>
        public static double ConvertDoubleToUnsignedByte(double dValue,int ZoomFactor=1)
        {
            // Scales before converting, so 2.5 with ZoomFactor 10 becomes 25; the byte comes back
            // widened to double.
            return ConvertUnsignedDoubleToByte(dValue * ZoomFactor);
        }
        /// <summary>
        /// 将数值转换为对应两个字节的值
        /// </summary>
        /// <param name="dValue">数值</param>
        /// <returns>返回二个字节的结果</returns>
        public static (byte HByte, byte LByte) ConvertUnsignedDoubleToBytes(double dValue)
        {
            // Rounds to a whole number first and then splits it; for example 300.4 gives 300,
            // which is high byte 1 and low byte 44.
            int newValue = (int)System.Math.Round(dValue, 0);
            byte HByte = (byte)((newValue) / 256);
            byte LByte = (byte)(newValue % 256);
            return (HByte, LByte);
        }

        /// <summary>
        /// 将数值转换为对应一个字节的值
        /// </summary>
        /// <param name="dValue">数值</param>
        /// <returns>返回一个字节的结果</returns>
        public static byte ConvertUnsignedDoubleToByte(double dValue)
        {
           // Convert.ToByte rounds to the nearest value with ties going to even, and throws
           // OverflowException outside 0 to 255 instead of wrapping.
           return System.Convert.ToByte(dValue);
        }

        /// <summary>
        /// 转换字符串为字节
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte? ToByte(string str)
        {
            // Returns null for null or for anything that is not a whole number from 0 to 255.
            if (byte.TryParse(str, out byte result))
            {
                return result;
            }
            return null;
        }
        public static bool IsTargetEnum<T>(byte value) where T : struct, Enum
        {
            // T must have byte as its underlying type, or Enum.IsDefined throws ArgumentException.
            return Enum.IsDefined(typeof(T), value);
        }
        public static TEnum? StringToEnum<TEnum>(string enumStr, bool ignoreCase = false) where TEnum : struct, Enum
        {
            // Null signals failure; Enum.TryParse also accepts numeric strings, so a number that
            // matches no member still parses to that value.
            if (Enum.TryParse(enumStr, ignoreCase, out TEnum result))
            {
                return result;
            }
            return null;
        }

    }
}
