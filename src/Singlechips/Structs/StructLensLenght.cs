using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 镜头透镜长度校准参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StructLensLenght
    {
        /// <summary>
        /// 有效位，0，无效，0xAA，有效
        /// </summary>
        public byte Flag;
        /// <summary>  
        /// 传感器序列号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SN;
        /// <summary>
        /// 波长通道数 
        /// </summary>
        public byte Num;
        /// <summary>
        /// 拟合方程 A 系数  
        /// </summary>
        public float A;
        /// <summary>
        /// 拟合方程 B 系数
        /// </summary>
        public float B;
        /// <summary>
        /// 拟合方程 C 系数
        /// </summary>
        public float C;
        /// <summary>
        /// 拟合方程 D 系数
        /// </summary>
        public float D;
        /// <summary>
        /// 拟合方程 E 系数
        /// </summary>
        public float E;
        /// <summary>
        /// 保留，此校准方式下此数据填0
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] STD;
        /// <summary>
        /// 保留，此校准方式下此数据填0
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Raw;
    }
}
