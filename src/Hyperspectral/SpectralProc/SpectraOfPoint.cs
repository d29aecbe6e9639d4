using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;

namespace Hyperspectral.SpectralProc
{
  /// <summary>
  /// 点数据的处理类
  /// </summary>
  public abstract class SpectraOfPoint
  {
    /// <summary>
    /// 将点数据里面的数据转换为BGR
    /// </summary>
    /// <param name="spe">光谱仪对象（包含了点数据的位置信息）</param>
    /// <param name="point">指定的点数据</param>
    /// <param name="channels">R G B数据的通道</param>
    /// <param name="thresholds">R G B 阈值</param>
    /// <returns>BGR的24位图片数据</returns>
    public abstract byte[] ToBGR(SpectralFile.SPE spe, System.Drawing.Point point, (int channel_r, int channel_g, int channel_b) channels, (float threshold_r, float threshold_g, float threshold_b) thresholds);
     
    /// <summary>
    /// 获取多个支持波段（并不是光谱仪中全部的波段）
    /// </summary>
    /// <param name="spe">光谱仪对象（包含了点数据的位置信息）</param>
    /// <param name="point">指定的点坐标</param>
    /// <param name="supportBands">支持的波段进行读取和处理支持的波段：传null则为全部波段都支持的。</param>
    /// <returns>点数据</returns>
    public abstract float[] GetSupportBands(SpectralFile.SPE spe, System.Drawing.Point point, int[] supportBands = null);
    
    /// <summary>
    /// 对点数据进行黑线标定
    /// </summary>
    /// <param name="pointData">点的数据</param>
    /// <param name="blackData">黑色数据</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    public abstract byte[] BlackCalibration(byte[] pointData, byte[] blackData, int bands, int dataType);

    /// <summary>
    /// 对点数据进行黑线标定
    /// </summary>
    /// <param name="pointData">点的数据</param>
    /// <param name="blackData">黑色数据线数据（每个波段一个值）</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    public abstract byte[] BlackCalibration(byte[] pointData, float[] blackData, int bands, int dataType);

    /// <summary>
    /// 对点数据进行暗线标定
    /// </summary>
    /// <param name="pointData">点的数据</param>
    /// <param name="blackData">黑色数据线数据（每个波段一个值）</param>
    /// <returns></returns>
    public abstract float[] BlackCalibration(float[] pointData, float[] blackData);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// </summary>
    /// <param name="pointData">输入数据</param>
    /// <param name="blackPointData">每一个波段对应的dark</param>
    /// <param name="whitePointData">每一个波段对应的white</param>
    /// <param name="whiteCoefficient">S</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <returns></returns>
    public abstract byte[] ReflexCalibrationFromPoint(byte[] pointData, float[] blackPointData, float[] whitePointData, float[] whiteCoefficient, int bands, int dataType);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// </summary>
    /// <param name="pointData">输入数据</param>
    /// <param name="blackPointData">每一个波段对应的dark</param>
    /// <param name="whitePointData">每一个波段对应的white</param>
    /// <param name="whiteCoefficient">S</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromPoint(float[] pointData, float[] blackPointData, float[] whitePointData, float[] whiteCoefficient);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// </summary>
    /// <param name="pointData">输入数据</param>
    /// <param name="pointK">K</param>
    /// <param name="pointB">B</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromPoint(float[] pointData, float[] pointK, float[] pointB);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// </summary>
    /// <param name="pointData">输入数据</param>
    /// <param name="pointK">K</param>
    /// <param name="pointB">B</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">源数据类型</param>
    /// <returns></returns>
    public abstract byte[] ReflexCalibrationFromPoint(byte[] pointData, float[] pointK, float[] pointB, int samples, int bands, int dataType);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 线反射率标定
    /// 非线性标定
    /// </summary>
    /// <param name="pointData">输入数据</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="curSample">当前点所在的采样下标</param>
    /// <param name="blackPointData">每一个波段对应的dark</param>
    /// <param name="whiteLineData">每一个波段对应的white</param>
    /// <param name="whiteCoefficient">S</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromLine(float[] pointData, int samples, int bands, int curSample, float[] blackPointData, float[] whiteLineData, float[] whiteCoefficient);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 线反射率标定
    /// </summary>
    /// <param name="pointData">输入数据</param>
    /// <param name="appointSample">获取某一个点的列的数据[0,samples — 1]</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="lineK">K</param>
    /// <param name="lineB">B</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromPoint(float[] pointData, int appointSample, int samples, int bands, float[] lineK, float[] lineB);

    /// <summary>
    /// 将点数据转换为线数据
    /// </summary>
    /// <param name="pointData">点数据</param>
    /// <param name="samples">采样</param>
    /// <param name="bands">波段</param>
    /// <returns>线数据</returns>
    public abstract float[] PointDataToLineData(float[] pointData, int samples, int bands);

    /// <summary>
    /// 将点数据转换为线数据
    /// </summary>
    /// <param name="pointData">点数据</param>
    /// <param name="samples">采样</param>
    /// <param name="bands">波段</param>
    /// <param name="lines">总行数据</param>
    /// <returns>线数据</returns>
    public abstract float[] PointDataToLineData(float[] pointData, int samples, int bands, int lines);

    /// <summary>
    /// 将同一像素（逐点）不同波长反射率数据——>转换为截面线数据为某一个值
    /// </summary>
    /// <param name="srcWavelengths">原始数据集合的波长信息</param>
    /// <param name="data">同一像素的数据，包含多个波段及其相应的数据值</param>
    /// <param name="targetWavelengths">一个或多个中心波长</param>
    /// <param name="dataType">dataType 3即uint16, 4即float32</param>
    /// <returns>与一个x一线数据同位置同类型数据</returns>
    public abstract byte[] GetTargetWavelengthData(float[] srcWavelengths, byte[] data, float[] targetWavelengths, int dataType);

    /// <summary>
    /// 将同一像素（逐点）不同波长反射率数据——>转换为截面线数据为某一个值
    /// </summary>
    /// <param name="srcWavelengths">原始数据集合的波长信息</param>
    /// <param name="data">同一像素的数据，包含多个波段及其相应的数据值</param>
    /// <param name="targetWavelengths">一个或多个中心波长</param>
    /// <returns>与一个x一线数据同位置浮点数数据</returns>
    public abstract float[] GetTargetWavelengthData(float[] srcWavelengths, float[] data, float[] targetWavelengths);
  }
}
