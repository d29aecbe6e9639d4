/*
 * Extension methods that convert between a struct and its bytes by marshaling through a temporary
 * unmanaged buffer. The bytes therefore follow the struct's marshaled layout, sized by
 * Marshal.SizeOf, rather than its managed layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Singlechips
{
    /// <summary>
    /// 结构帮助器，将任意结构转为byte数组
    /// </summary>
    public static class StructHelper
    {
        /// <summary>
        /// 将结构转为byte数组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] ToBytes<T>(this T obj) where T : struct
        {
            int size = Marshal.SizeOf(obj);
            byte[] buf = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            // fDeleteOld is false because the buffer was just allocated and holds no earlier
            // structure.
            Marshal.StructureToPtr(obj, buffer, false);
            Marshal.Copy(buffer, buf, 0, size);
            Marshal.FreeHGlobal(buffer);
            return buf;
        }

        /// <summary>
        /// 将byte数组转为结构
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static T ToStruct<T>(this byte[] bytes) where T : struct
        {
            Type t = typeof(T);
            int size = Marshal.SizeOf(t);

            // A too-short array yields default(T) instead of throwing, and bytes past size are
            // ignored. Example: an 8-byte struct read from 5 bytes gives default, while 10 bytes
            // use only the first 8.
            if (size > bytes.Length)
            {
                return default(T);
            }

            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, buffer, size);

            T obj = (T)Marshal.PtrToStructure(buffer, t);
            Marshal.FreeHGlobal(buffer);

            return obj;
        }

    }
}
