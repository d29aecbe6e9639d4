using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// 仪器波长校正参数控制结构体
    /// </summary>
    public struct StructMSWave
    {
        /// <summary>
        /// 有效位 0，无效，0xAA，有效 
        /// </summary>
        public byte Flag;
        /// <summary>
        /// 传感器个数 
        /// </summary>
        public byte SensorNum;
        /// <summary>
        /// 传感器序列号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public SensorSN[] SensorSN;
        /// <summary>
        /// 波长标定参数 仪器波长参数（特殊客户用）
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public StructWavelength[] Wavelength;
        /// <summary>
        /// 波长参数个数
        /// </summary>
        public byte WavelengthNum;
        /// <summary>
        /// 预留 43字节
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 43)]
        public byte[] Reserve;
    }

    /// <summary>
    /// 五阶标定参数控制结构体
    /// </summary>
    public struct StructWaveLength
    {
        /// <summary>
        /// 有效位 0，无效，0xAA，有效 
        /// </summary>
        public byte Flag;
        /// <summary>  
        /// 传感器序列号 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SensorSN;
        /// <summary>  
        /// 仪器序列号  
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] InstrumentSN;
        /// <summary> 
        /// 像素合并选项 0：1048，1：512，2：256，3：128，4：64，5：32  
        /// </summary>
        public byte Binning;
        /// <summary> 
        /// 通道数 
        /// </summary>
        public uint Bands;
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
        /// 相关系数 R2  
        /// </summary>
        public float R2;
        /// <summary>  
        /// 拟合点数
        /// </summary>
        public byte FitCount;
        /// <summary> 
        /// 波长列表（纳米） 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Wavelengths;
        /// <summary>
        /// Marshals inline as 30 floats (120 bytes), the same count as Wavelengths, so it must hold
        /// exactly 30 elements. Under default sequential layout, two padding bytes come before
        /// Bands, since Flag, both serial numbers and Binning end at offset 62 and a uint aligns to
        /// 64.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public float[] Pixels;
        /// <summary>
        /// 传感器通道X轴是否反转
        /// </summary>
        public byte ReverseX;
        /// <summary>
        /// 传感器通道Y轴是否反转
        /// </summary>
        public byte ReverseY;
        /// <summary>
        /// 传感器通道起始值
        /// </summary>
        public ushort BandStart;
        /// <summary>
        /// 传感器通道数
        /// </summary>
        public ushort BandNumber;
        /// <summary>
        /// 传感器Pixel Size
        /// </summary>
        public float PixelSize;
        /// <summary>
        /// 是否为固定波长的传感器：0=非固定波长传感器，1=固定波长传感器
        /// </summary>
        public byte FixedWave;
        /// <summary>
        /// 传感器类型
        /// </summary>
        public byte SensorType;
        /// <summary>
        /// 预留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
        public byte[] Reserve;
    }

    /// <summary>
    /// Six ushorts, 12 bytes inline, and StructMSWave embeds 16 of these, 192 bytes. StructMSWave
    /// uses this type and not StructWaveLength, whose name differs only in letter case.
    /// </summary>
    public struct StructWavelength
    {
        /// <summary>
        /// 传感器工作区通道数
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U2)]
        public ushort[] Value;
    }
}
