/*
 * Defines the enumerations that describe camera settings and states, and EnumParamType tags each
 * parameter class. Members with a Description attribute carry display text that can be read
 * through System.ComponentModel. Enums with a None member get it as their default zero value.
 */
using System.ComponentModel;

namespace Cameras
{
    /// <summary>
    /// 像素合并
    /// </summary>
    public enum EnumBinning
    {
        /// <summary>
        /// Each member's number is its merge factor, so casting to int gives the factor directly;
        /// for example, Binning4 gives 4.
        /// </summary>
        Binning1 = 1,
        Binning2 = 2,
        Binning4 = 4,
        Binning8 = 8
    }

    public enum EnumBinningMode
    {
        Sum = 0,//求和
        Average = 1,//求平均
        TDI = 2,
        LSF = 3,
        HORIZONTAL_BINNING = 4,
        VERTICAL_BINNING = 5,
    }

    public enum EnumConnectionMethod
    {
        /// <summary>
        /// None is 0, so it is what an unassigned EnumConnectionMethod field or
        /// default(EnumConnectionMethod) holds.
        /// </summary>
        None = 0,
        [Description("USB 2.0")]
        USB2 = 1,
        [Description("USB 3.0")]
        USB3 = 2,
        [Description("GigE")]
        GigE = 3,
        [Description("CameraLink")]
        CameraLink = 4,
        [Description("CoaXPress 8")]
        CXP8 = 5
    }

    public enum EnumDirection
    {
        Original = 0,
        Reverse = 1,
    }

    public enum EnumExposureMode
    {
        Off = 0,
        Once = 1,
        Continuous = 2,
    }

    public enum EnumMechanicalShutter
    {
        Off = 0,
        On = 1,
    }

    public enum EnumParamType
    {
        /// <summary>
        /// Every value is explicit, and each parameter class returns the member of the same name
        /// from ParamType.
        /// </summary>
        TriggerMode = 0,
        TriggerActivation = 1,
        PixelFormat = 2,
        BandBinning = 3,
        SampleBinning = 4,
        BandROI = 5,
        ExposureMode = 6,
        ExposureTime = 7,
        AcquisitionFrameRate = 8,
        Gain = 9,
        SampleDirection = 10,
        BandDirection = 11,
        Samples = 12,
        Bands = 13,
        Wavelength = 14,
        DigitalShift = 15,
        AutoExposureTimeUpperLimit = 16,
        BinningMode = 17,
        MechanicalShutter = 18,
        Rotate = 19,
        UserSetSelector = 20,
        UserSet = 21,
    }

    public enum EnumPixelFormat
    {
        None = 0,
        /// <summary>
        /// Values equal the bit depth named in the member, so Mono12 casts to 12.
        /// </summary>
        [Description("Mono 8")]
        Mono8 = 8,
        [Description("Mono 10")]
        Mono10 = 10,
        [Description("Mono 12")]
        Mono12 = 12,
        [Description("Mono 14")]
        Mono14 = 14,
        [Description("Mono 16")]
        Mono16 = 16,
    }

    public enum EnumResultErrorCode
    {
        /// <summary>
        /// Only the first member has an explicit value and the rest count up by one from 0, so
        /// inserting a member shifts the number of every member after it.
        /// </summary>
        未知错误 = 0,
        未找到相机参数文件,
        未找到采集卡配置文件,
        未找到串口,
        获取相机列表失败,
        初始化相机失败,
        找不到网络,
        设置网络失败,
        开启相机失败,
        关闭相机失败,
        开始采集失败,
        停止采集失败,
        获取相机参数失败,
        读取波长数据失败,
        读取口径信息失败,
        读取工作模式失败,
        设置工作模式失败,
        未找到相机,
        USB3相机被插入USB2端口,
        相机已开启,
        设置相机参数失败,
        参数超出范围,
        等待相机初始化完成,
        未找到匹配的相机,
    }

    public enum EnumRotate
    {
        /// <summary>
        /// A member's value times 90 is the angle in its name; for example, RotateDegree270 is 3,
        /// and 3 × 90 = 270.
        /// </summary>
        RotateDegree0 = 0,
        RotateDegree90 = 1,
        RotateDegree180 = 2,
        RotateDegree270 = 3
    }

    public enum EnumSensorType
    {
        /// <summary>
        /// Values are explicit and skip 10, 11 and 13, so casts between numbers and members must
        /// use these exact values.
        /// </summary>
        None = 0,
        /// <summary>
        /// 黑白相机
        /// </summary>
        CamB = 1,
        /// <summary>
        /// 纹理相机
        /// </summary>
        CamH = 2,
        /// <summary>
        /// 激光相机
        /// </summary>
        CamT = 3,
        /// <summary>
        /// TCL激光相机
        /// </summary>
        CamTCL = 4,
        /// <summary>
        /// 高光谱成像相机
        /// </summary>
        CamHam = 5,
        /// <summary>
        /// 单透相机
        /// </summary>
        CamMV = 6,
        /// <summary>
        /// 3ccd相机
        /// </summary>
        CamTH = 7,
        /// <summary>
        /// 3ccd相机TCL
        /// </summary>
        CamTHCL = 8,
        /// <summary>
        /// 彩色相机
        /// </summary>
        CamR = 9,
        /// <summary>
        /// 卡钙相机
        /// </summary>
        CamTG = 12,
        /// <summary>
        /// 谱线相机
        /// </summary>
        CamV = 14


    }

    public enum EnumTriggerActivation
    {
        RisingEdge = 0,
        FallingEdge = 1,
        LevelHigh = 2,
        LevelLow = 3,
        AnyEdge = 4,
    }

    public enum EnumTriggerMode
    {
        Off = 0,
        Software = 1,
        Line1 = 2,
        Line2 = 3,
    }

    public enum EnumUserSet
    {
        Default = 0,
        UserSet1 = 1,
        UserSet2 = 2,
        UserSet3 = 3,
    }
}
