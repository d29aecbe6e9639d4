using Cameras.Parms;
using System.Collections.Generic;

namespace Cameras
{
    //定义配件的信息
    public interface IBaseParam
    {
        EnumParamType ParamType { get; }
    }

    /// <summary>
    /// These parameter interfaces expose only getters; writing a value is not part of them.
    /// </summary>
    public interface IBoolean : IBaseParam
    {
        bool Value { get;  }
    }

    public interface ICameraInfo
    {
        EnumSensorType SensorType { get; set; }
        /// <summary>
        /// 相机系列号
        /// </summary>
        string SensorSN { get; set; }
        bool SensorSnUnmatched { get;  set; }
        #region 通讯
        EnumConnectionMethod ConnectionMethod { get; set; }
        #endregion
    }

    public interface ICameraInfo2
    {
        /// <summary>
        /// 相机设备型号
        /// </summary>
        int DeviceCode { get; set; }
        /// <summary>
        /// 相机型号
        /// </summary>
        string ModelName { get; set; }
        /// <summary>
        /// 相机序列号
        /// </summary>
        string SerialNumber { get; set; }
        /// <summary>
        /// 是否安装马达
        /// </summary>
        bool EnableMotor { get; set; }
        /// <summary>
        /// 是否是双通道相光电机
        /// </summary>
        bool EnableDoubleTrackMotor { get; set; }
        /// <summary>
        /// 是否安装MCU机械快门
        /// </summary>
        bool EnableMcuShutter { get; set; }
        /// <summary>
        /// 是否有sensor电子快门
        /// </summary>
        bool EnableSensorShutter { get; set; }
        /// <summary>
        /// 样本是否反向
        /// </summary>
        bool IsNeutral { get; set; }
        /// <summary>
        /// 调机人员是否反向
        /// </summary>
        bool IsPrototype { get; set; }
    }

    /// <summary>
    /// Example with the polynomial below: coefficients {400, 2, 0, 0, 0} at band n = 10 give 400 +
    /// 2 × 10 = 420.
    /// </summary>
    public interface ICameraWaveLength
    {
        #region 波长相关
        /// <summary>
        /// 波长系数，默认为0，多项式拟合的公式的系数，lam = k1 + k2 * n + k3 * n^2 + k4 * n^3 + k5 * n^4
        /// </summary>
        float[] Coefficients { get; set; }
        /// <summary>
        /// 波段合并的数量
        /// </summary>
        int Binning { get; set; }
        /// <summary>
        /// Camera interface中获取的波段数量
        /// </summary>
        int Bands { get; set; }
        /// <summary>
        /// 起始波段数量  起始波段必须从0开始，结束波段由bands决定
        /// </summary>
        int BandStart { get; set; }
        /// <summary>
        /// 用于波长数据的计算
        /// </summary>
        int BandNumber { get; set; }
        /// <summary>
        /// 像素倍数
        /// </summary>
        float PixelSize { get; set; }
        /// <summary>
        /// 反转波段
        /// </summary>
        bool RevereseBands { get; set; }
        /// <summary>
        /// 反转样本
        /// </summary>
        bool RevereseSamples { get; set; }
        /// <summary>
        /// 指定波长，如果系数生成的波长不符合要求，则指定系数波长，分别为高中低波长
        /// </summary>
        float[] FixedWavelengths { get; set; }
        #endregion
    }

    /// <summary>
    /// The System.Enum constraint limits T to enum types; Items lists the choices and Value holds
    /// the current one.
    /// </summary>
    public interface IEnumeration<T> : IBaseParam where T : System.Enum
    {
        List<T> Items { get; }
        T Value { get; }
    }

    public interface IFloat : IBaseParam
    {
        float Min { get; }
        float Max { get; }
        float Value { get; }
    }

    public interface IString : IBaseParam
    {
        string Value { get; }
    }

    public interface IUInteger : IBaseParam
    {
        /// <summary>
        /// Inc, Min and Max are read-only here, so callers can read the range and step but cannot
        /// change them through this interface.
        /// </summary>
        uint Inc { get; }
        uint Max { get; }
        uint Min { get; }
        uint Value { get; }
    }
}
