/*
 * Static, stateless helpers that move values into and out of the byte layouts sent to and from the
 * device. They cover size-limited chunking, an 8-bit additive sum, zero-terminated UTF-8 decoding,
 * zero-padded fixed-length encoding, raw float packing, byte-budgeted string shortening and
 * seconds-since-1970 conversion. No method calls another or keeps state, so they can be used in
 * any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Singlechips.Cmd
{
    public class CmdHelper
    {
        /// <summary>
        /// 按给定大小分包
        /// </summary>
        /// <param name="size"></param>
        /// <param name="bytes"></param>
        public static void SubPackage(int size, byte[] bytes, out List<byte[]> packages)
        {
            // The list is always replaced. Each chunk is size bytes, except a shorter last one.
            // Example: 10 bytes with size 4 give count 2 and mod 2, so count becomes 3 and the
            // chunks hold 4, 4 and 2 bytes.
            packages = new List<byte[]>();

            int length = bytes.Length;
            int count = length / size;
            if (count > 0)
            {
                int mod = length % size;
                count = mod > 0 ? count + 1 : count;

                for (int i = 0; i < count; i++)
                {
                    byte[] tempBuf;

                    if (((count - 1) == i) && mod != 0) tempBuf = new byte[mod]; else tempBuf = new byte[size];

                    Array.Copy(bytes, i * size, tempBuf, 0, ((count - 1) == i) && mod != 0 ? mod : size);
                    packages.Add(tempBuf);
                }
            }
            else
            {
                // Inputs shorter than size, including an empty array, are added as the same array
                // object, so later edits to the input also show in the package.
                packages.Add(bytes);
            }

            return;
        }

        /// <summary>
        /// 累加和校验（不含最后一个字节）
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static byte Sum(byte[] buf)
        {
            // The byte accumulator wraps modulo 256 in the default unchecked context, and the
            // break skips the last byte, so an empty or one-byte buffer yields 0. Example: {0x10,
            // 0xF5, 0x20, 0x99} gives 0x10 + 0xF5 = 0x105, kept as 0x05, plus 0x20 = 0x25.
            byte ans = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                if (i == (buf.Length - 1))
                {
                    break;
                }
                else
                {
                    ans += buf[i];
                }
            }

            return ans;
        }

        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static string Bytes2String(byte[] buf)
        {
            if (buf is null) return "";
            else
            {
                // Decoding stops at the first zero byte. With no zero the whole buffer is used,
                // and a zero at index 0 yields an empty string.
                int index = buf.ToList().FindIndex(i => i == 0);
                if (index == -1) index = buf.Length;

                if (index > 0)
                {
                    byte[] bytes = new byte[index];
                    Array.Copy(buf, bytes, index);

                    return Encoding.UTF8.GetString(bytes);
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// 字符串转byte[]
        /// </summary>
        /// <param name="content"></param>
        /// <param name="len"></param>
        public static byte[] String2Bytes(string content, int len, string encoding = "utf-8")
        {
            // The result is always exactly len bytes, zero-padded after the encoded text. Example:
            // "ab中" is 5 bytes in UTF-8, so with len 4 the last character is dropped and the
            // buffer holds 'a', 'b', 0, 0.
            byte[] buf = new byte[len];
            // 按所给编码截到不超过 len 字节：不切断字符，也不带省略号
            while (Encoding.GetEncoding(encoding).GetByteCount(content) > len)
                content = content.Substring(0, content.Length - 1);
            var avaliableBuf = Encoding.GetEncoding(encoding).GetBytes(content);
            avaliableBuf.Take(len).ToArray().CopyTo(buf, 0);

            return buf;
        }

        /// <summary>
        /// float[]转byte[]
        /// </summary>
        /// <param name="floatArray"></param>
        /// <param name="desiredLength"></param>
        /// <returns></returns>
        public static byte[] FloatArrayToByteArray(float[] floatArray, int desiredLength)
        {
            // The floats' in-memory bytes are copied in the machine's byte order. The output
            // always has desiredLength bytes, cut off or zero-padded. Example: 3 floats are 12
            // bytes, so desiredLength 8 keeps two floats and 16 adds four zero bytes.
            int floatArrayByteLength = sizeof(float) * floatArray.Length;

            int byteArrayLength = Math.Min(floatArrayByteLength, desiredLength);

            byte[] byteArray = new byte[desiredLength];

            Buffer.BlockCopy(floatArray, 0, byteArray, 0, byteArrayLength);

            return byteArray;
        }

        /// <summary>
        /// string[]转float[]
        /// </summary>
        /// <param name="stringArray"></param>
        /// <returns></returns>
        public static float[] StringArrayToFloatArray(string[] stringArray)
        {
            float[] floatArray = new float[stringArray.Length];

            for (int i = 0; i < stringArray.Length; i++)
            {
                // A string that fails to parse leaves 0 in its slot instead of throwing. Parsing
                // uses the current culture's number format.
                float.TryParse(stringArray[i], out floatArray[i]);
            }

            return floatArray;
        }

        /// <summary>
        /// 截取字符，一个中文2个字节
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string SubstringByte(string text, int length)
        {
            string cutString = text;
            //如果字符串长度大于length就进行截取
            var bytes = Encoding.Default.GetBytes(text);
            // Only texts whose Encoding.Default byte count exceeds length are shortened. The
            // binary search narrows a character count between length / 2 and length, both capped
            // at text.Length. It lowers lenEnd when a prefix is over budget and raises lenStart
            // otherwise.
            if (bytes.Length > length)
            {
                int lenStart = length / 2;
                int lenEnd = length;
                lenStart = lenStart > text.Length ? text.Length : lenStart;
                lenEnd = lenEnd > text.Length ? text.Length : lenEnd;

                while ((lenStart < lenEnd - 1))
                {
                    int lenMiddle = (lenStart + lenEnd) / 2;
                    if (Encoding.Default.GetBytes(text.Substring(0, lenMiddle)).Length > length)
                    {
                        lenEnd = lenMiddle;
                    }
                    else
                    {
                        lenStart = lenMiddle;
                    }
                }
                bytes = Encoding.Default.GetBytes(text.Substring(0, lenEnd));
                // The lenEnd prefix is kept when it fills length exactly, else the lenStart
                // prefix, and the three dots come on top of the budget. Example: "abcdefghij" in
                // single-byte characters with length 4 searches 2..4, finds 3 fits, stops, and the
                // 4-byte prefix gives "abcd...".
                if (bytes.Length == length)
                {
                    cutString = text.Substring(0, lenEnd) + "...";
                }
                else
                {
                    cutString = text.Substring(0, lenStart) + "...";
                }
            }
            return cutString;
        }

        #region 工具
        /// <summary>
        /// 获取时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static int ConvertDateTimeInt(DateTime time)
        {
            // The epoch is shifted by TimeZone.ToLocalTime, so subtracting it from a local time
            // gives seconds since 1970. The int cast drops fractional seconds.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// int时间转DateTime
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static DateTime ConvertIntDateTime(double d)
        {
            return TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)).AddSeconds(d);
        }
        #endregion
    }
}
