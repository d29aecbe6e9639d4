using System;
using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// There is no StructLayout attribute, so marshalling uses the default sequential layout. A pad
    /// byte follows Flag, so DeviceCode sits at offset 2. Another pad byte follows NeutralFlag, and
    /// the struct marshals to 168 bytes. Each byte array is marshalled as a fixed 30-byte inline
    /// block.
    /// </summary>
    public struct StructDeviceInfo
    {
        /// <summary>
        /// 标志位（值固定为0xAA)
        /// </summary>
        public byte Flag;
        /// <summary>
        /// 设备ID
        /// </summary>
        public UInt16 DeviceCode;
        /// <summary>
        /// 内部型号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] InternalNumber;
        /// <summary>
        /// 显示型号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] DisplayModel;
        /// <summary>
        /// 序列号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SerialNumber;
        /// <summary>
        /// 软件版本号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SoftwareVersion;
        /// <summary>
        /// 硬件版本号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] HardwareVersion;
        /// <summary>
        /// 显示型号标志(默认0xFF)
        /// </summary>
        public byte ModelDisplayFlag;
        /// <summary>
        /// 打样机标志
        /// </summary>
        public byte PrototypeFlag;
        /// <summary>
        /// 中性笔标志
        /// </summary>
        public byte NeutralFlag;

        /// <summary>
        /// 测量次数
        /// </summary>
        public ushort LimitTimes;
        /// <summary>
        /// 相机启始点X
        /// </summary>
        public ushort CameraXStart;
        /// <summary>
        /// 相机启始点Y
        /// </summary>
        public ushort CameraYStart;
        /// <summary>
        /// 属性
        /// </summary>
        public UInt32 Properties;
    }
    /// <summary>
    /// AreaName and the per-area coordinate arrays are fixed at five inline entries, so only areas
    /// 0–4 can be stored, whatever Num holds. Motor_DIR is a char, which marshals as one byte under
    /// the default ANSI charset, not two.
    /// </summary>
    public struct StructCaliberInfo
    {
        /// <summary>
        /// 标志位（值固定为0xAA)
        /// </summary>
        public byte Flag;

        /// <summary>
        /// 类型(0:片内1:片外)
        /// </summary>
        public byte Type;
        /// <summary>
        /// 摄影区个数(一共m*n个区域，m个2通道(外区域)、n个3通道(内区域), 外区域与内区域的总个数m+n)
        /// </summary>
        public byte Num;
        /// <summary>
        /// 摄影区名称(若是外区域则记录0,[min=0, max=99],若是内区域则记录1)(若不是m*n矩形阵，只有区域1必须存在，其他选项允许无值0)(区域1是最后的采集数据区域)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public AreaName[] AreaName;
        /// <summary>
        /// 摄影区遮板区域1～5(区域1是最后的采集数据区域)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] StartX;
        /// <summary>
        /// One entry per area, indexed the same as StartX and AreaName.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] StartY;
        /// <summary>
        /// Z start per area, with the same five-slot indexing.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] StartZ;
        /// <summary>
        /// End coordinates pair with the start arrays at the same index.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] EndX;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] EndY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] EndZ;
        /// <summary>
        /// 摄影区预览遮板区域
        /// </summary>
        public float PreviewX;
        /// <summary>
        /// Preview has only a single X/Y/Z point, with no end coordinates.
        /// </summary>
        public float PreviewY;
        public float PreviewZ;
        /// <summary>
        /// 摄影区黑区遮板区域
        /// </summary>
        public float BlackStartX;
        public float BlackStartY;
        public float BlackStartZ;
        /// <summary>
        /// End values follow the three start values in the same axis order.
        /// </summary>
        public float BlackEndX;
        public float BlackEndY;
        public float BlackEndZ;
        /// <summary>
        /// 摄影区白平衡遮板区域
        /// </summary>
        public float WhiteStartX;
        public float WhiteStartY;
        public float WhiteStartZ;
        public float WhiteEndX;
        public float WhiteEndY;
        public float WhiteEndZ;
        /// <summary>
        /// 厚度验证参比遮板区域
        /// </summary>
        public float CalStartX;
        /// <summary>
        /// Start and end values follow the same X, Y, Z order as the other masking regions.
        /// </summary>
        public float CalStartY;
        public float CalStartZ;
        public float CalEndX;
        public float CalEndY;
        public float CalEndZ;
        /// <summary>
        /// 厚度验证备选遮板区域
        /// </summary>
        public float VerifyStartX;
        public float VerifyStartY;
        public float VerifyStartZ;
        public float VerifyEndX;
        public float VerifyEndY;
        public float VerifyEndZ;
        /// <summary>
        /// 片外标定色块(白色区域，对应像素区域横坐标，用于8通道白平衡，1道3色像素)
        /// </summary>
        public float InternalWhite_StartX;
        /// <summary>
        /// Only X bounds are given for this calibration patch.
        /// </summary>
        public float InternalWhite_EndX;
        /// <summary>
        /// 传感器像素尺寸，单位(μm)
        /// </summary>
        public float PixelPitch;
        /// <summary>
        /// 机械最小单位脉冲对应的步距角, 单位:毫米
        /// </summary>
        public float Pitch;
        /// <summary>
        /// 拍摄延时(单位:微秒)
        /// </summary>
        public Int16 Motor_Delay;
        /// <summary>
        /// 电机方向
        /// </summary>
        public Char Motor_DIR;
      
        /// <summary>
        /// 电机细分
        /// </summary>
        public Int16 Motor_Subdivision;
        /// <summary>
        /// 电机测量速度
        /// </summary>
        public Int16 Motor_MeasuringSpeed;
        /// <summary>
        /// 电机恢复速度
        /// </summary>
        public Int16 Motor_ResetSpeed;
        /// <summary>
        /// 电机归零速度
        /// </summary>
        public Int16 Motor_ZeroSpeed;
        /// <summary>
        /// 电机出零速度
        /// </summary>
        public Int16 Motor_OutZeroSpeed;
        /// <summary>
        /// 电机加速度
        /// </summary>
        public Int16 Motor_Acceleration;
        /// <summary>
        /// 电机减速度
        /// </summary>
        public Int16 Motor_Deceleration;
        /// <summary>
        /// 电机最大速度
        /// </summary>
        public float Motor_MaxSpeed;
        /// <summary>
        /// 舵机最大位置
        /// </summary>
        public UInt16 Servo_MaxPosition;
        /// <summary>
        /// 摄像设备物镜焦距，单位(mm)
        /// </summary>
        public float FocalLength;
        /// <summary>
        /// 预留环境检测赋值距离，单位(mm)
        /// </summary>
        public float Distance;
        /// <summary>
        /// 预留字节
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Int16[] Reserve;
    }
}
