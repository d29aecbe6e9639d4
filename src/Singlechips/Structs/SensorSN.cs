/*
 * Wraps a byte array that is marshalled inline as exactly 32 single-byte elements.
 */
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    public struct SensorSN
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U1)]
        public byte[] Value;
    }
}
