/*
 * Wraps a byte array that is marshalled inline as exactly 40 single-byte elements.
 */
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    public struct AreaName
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40, ArraySubType = UnmanagedType.U1)]
        public byte[] Value;
    }
}
