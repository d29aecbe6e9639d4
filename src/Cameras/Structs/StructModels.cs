using System.Runtime.InteropServices;

namespace Cameras.Structs
{
    /// <summary>
    /// Each member is a single bit, so one Properties value can combine several. The ulong base
    /// makes this field 8 bytes in the marshalled StructCameraInfo.
    /// </summary>
    public enum EnumProperties : ulong
    {
        IsPrototype = 0x01,
        IsNeutral = 0x02,
        RevereseSamples = 0x04,
        RevereseBands = 0x08,
        EnableMotor = 0x10,
        EnableMcuShutter = 0x20,
        EnableSensorShutter = 0x40,
        EnableDoubleTrackMotor = 0x80
    }

    #region 结构体
    /// <summary>
    /// Field order and SizeConst values fix the marshalled layout. With sequential layout and
    /// padding it is 200 bytes (1+1, 2 padding, 4, 8, then 32+32+32+88). That size is also the
    /// user-memory offset of the wavelength block.
    /// </summary>
    public struct StructCameraInfo
    {
        /// <summary>
        /// 调机标志 0：出厂设置 1：调机设置
        /// </summary>
        public byte Flag1;
        /// <summary>
        /// 测试标志 0：正常出厂数据
        /// </summary>
        public byte Flag2;
        /// <summary>
        /// 相机设备代码
        /// </summary>
        public int DeviceCode;
        /// <summary>
        /// 相机属性位
        /// </summary>
        public EnumProperties Properties;
        /// <summary>
        /// 相机英文型号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] ModelName;
        /// <summary>
        /// 相机序列号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SerialNumber;
        /// <summary>
        /// 相机工厂名
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Manufacturer;
        /// <summary>
        /// 保留字段
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 88)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Marshalled size is 100 bytes: 5×4 for the coefficients, five ushorts, and 70 reserved. It is
    /// stored directly after StructCameraInfo, so its layout must stay the same for cameras already
    /// written.
    /// </summary>
    public struct StructCameraWaveLength
    {
        /// <summary>
        /// 波长系数
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] Coefficients;
        /// <summary>
        /// 波段合并数量，新机无用，现场调机可用。
        /// </summary>
        public ushort Binning;
        /// <summary>
        /// 波长数量
        /// </summary>
        public ushort Bands;
        /// <summary>
        /// 起始波长数量
        /// </summary>
        public ushort BandStart;
        /// <summary>
        /// 波长计算波程
        /// </summary>
        public ushort BandNumber;
        /// <summary>
        /// 像素倍数，代表插值后长度
        /// </summary>
        public ushort PixelSize;
        /// <summary>
        /// 保留字段
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 70)]
        public byte[] Reserved;
    }
    #endregion
}
