using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 固定（Fixed Wavelength)波长校正参数控制结构体
    /// </summary>
    public struct StructFixedWave
    {
        /// <summary>
        /// 有效位，0，无效，0xAA，有效
        /// </summary>
        public byte Flag;
        /// <summary>
        /// 固定波长个数
        /// </summary>
        public ushort Num;
        /// <summary>
        /// 固定波长列表
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 300)]
        public ushort[] FixedWavelengths;
        /// <summary>
        /// 预留40  uint16
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public ushort[] Reserve;
    }
}
