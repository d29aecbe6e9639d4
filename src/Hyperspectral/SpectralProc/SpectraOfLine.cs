using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;

namespace Hyperspectral.SpectralProc
{
  /// <summary>
  /// 线数据的处理类
  /// </summary>
  public abstract class SpectraOfLine
  {
    /// <summary>
    /// 获取发光阈值
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="samples">一线里面样本的个数</param>
    /// <param name="bands">一像素里面的波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="channels">通道数组</param>
    /// <param name="ratio">预留比例默认0.95f</param>
    /// <param name="stepX">X轴的采样步长</param>
    /// <param name="stepY">Y轴的采样步长</param>
    /// <returns>阈值</returns>
    public abstract float[] GetThreshold(byte[] lineData, int samples, int bands, int dataType, int[] channels, float ratio = 0.95f, int stepX = 1, int stepY = 1);

    /// <summary>
    /// 将线数据里面的数据转换为BGR数据
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="samples">一线里面样本的个数</param>
    /// <param name="bands">一像素里面的波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="channel">R G B通道的值</param>
    /// <param name="threshold">R G B三个通道需要进行阈值的值 如果threshold与channel的不匹配会抛出异常</param>
    /// <param name="handleRGB">对处理好的数据做特殊处理（比如归一化等）</param>
    /// <returns></returns>
    public abstract byte[] ToBGR(byte[] lineData, int samples, int bands, int dataType, (int R, int G, int B) channel, (float R, float G, float B) threshold, Func<float[], int, byte[]> handleRGB = null);

    /// <summary>
    /// 将线数据里面的数据转换为BGR数据
    /// 对所有的波段进行处理 用户对数据进行自定义处理
    /// </summary><param name="lineData">线数据</param>
    /// <param name="samples">一线里面样本的个数</param>
    /// <param name="bands">一像素里面的波段数目</param>
    /// <param name="dataType">数据类型</param><param name="handleRGB">接受像素 R G B 返回处理之后的数据 函数入参为 float[] 存储像素的数据 int 返回 颜色字节数组</param>
    /// <returns></returns>
    public abstract byte[] ToBGR(byte[] lineData, int samples, int bands, int dataType, Func<float[], int, byte[]> handleRGB);

    /// <summary>
    /// 将线数据里面的数据转换为BGR数据
    /// 对所有的波段进行处理 用户对数据进行自定义处理
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="samples">一线里面样本的个数</param>
    /// <param name="bands">一像素里面的波段数目</param>
    /// <param name="handleRGB">接受像素 R G B 返回处理之后的数据 函数入参为 float[] 存储像素的数据 int 返回 颜色字节数组</param>
    /// <returns></returns>
    public abstract byte[] ToBGR(float[] lineData, int samples, int bands, Func<float[], int, byte[]> handleRGB);


    /// <summary>
    /// 将反射率数据，转换色度
    /// </summary>
    /// <param name="lineData">数据</param> 
    /// <param name="samples">样本数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="finder">光谱范围</param>
    /// <param name="onReflexCalibration">反射率标定函数——单个波段映射</param>
    /// <param name="lightSource">标准一</param>
    /// <param name="angle">标准二</param>
    /// <returns></returns>
    public abstract byte[] ToCIEBGR(byte[] lineData, int samples, int bands, int dataType, Tools.Spectrum43Finder finder, Func<float[], int, float[]> onReflexCalibration = null, Tools.LightSource lightSource = Tools.LightSource.D65, Tools.Angle angle = Tools.Angle.TenDegree);


    /// <summary>
    /// 将反射率数据，转换色度
    /// </summary>
    /// <param name="lineData">数据</param> 
    /// <param name="samples">样本数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="finder">光谱范围</param>
    /// <param name="onReflexCalibration">反射率标定函数——单个波段映射</param>
    /// <param name="lightSource">标准一</param>
    /// <param name="angle">标准二</param>
    /// <returns></returns>
    public abstract byte[] ToCIEBGR(float[] lineData, int samples, int bands, Tools.Spectrum43Finder finder, Func<float[], int, float[]> onReflexCalibration = null, Tools.LightSource lightSource = Tools.LightSource.D65, Tools.Angle angle = Tools.Angle.TenDegree);

    /// <summary>
    /// 图像翻转180
    /// </summary>
    /// <param name="lineData"></param>
    /// <param name="samples"></param>
    /// <param name="bands"></param>
    /// <param name="dataType">数据类型</param>
    /// <returns></returns>
    public abstract byte[] Mirror(byte[] lineData, int samples, int bands, int dataType);

    /// <summary>
    /// 黑线标定
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="blackPointData">黑色线数据</param>
    /// <param name="samples">线点数量</param>
    /// <param name="bands">线波段数量</param>
    /// <param name="dataType">类型</param>
    /// <returns></returns>
    public abstract byte[] BlackCalibrationFormPoint(byte[] lineData, float[] blackPointData, int samples, int bands, int dataType);

    /// <summary>
    /// 黑线标定
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="blackPointData">黑色线数据</param>
    /// <param name="samples">线点数量</param>
    /// <param name="bands">线波段数量</param>
    /// <returns></returns>
    public abstract float[] BlackCalibrationFormPoint(float[] lineData, float[] blackPointData, int samples, int bands);

    /// <summary>
    /// 黑线标定
    /// </summary>
    /// <param name="lineData">原始数据</param>
    /// <param name="blackLineData">暗线数据（每个波段一个暗电流）</param>
    /// <param name="samples">点数量</param>
    /// <param name="bands">波段数量</param>
    /// <param name="dataType">数据类型</param>
    /// <returns></returns>
    public abstract byte[] BlackCalibrationFormLine(byte[] lineData, float[] blackLineData, int samples, int bands, int dataType);

    /// <summary>
    /// 黑线标定
    /// </summary>
    /// <param name="lineData">原始数据</param>
    /// <param name="blackLineData">暗线数据（每个波段一个暗电流）</param>
    /// <param name="samples">点数量</param>
    /// <param name="bands">波段数量</param>
    /// <returns></returns>
    public abstract float[] BlackCalibrationFormLine(float[] lineData, float[] blackLineData, int samples, int bands);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 线反射率标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="lineK">K</param>
    /// <param name="lineB">B</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromLine(float[] lineData, float[] lineK, float[] lineB, int samples, int bands);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 线反射率标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="lineK">K</param>
    /// <param name="lineB">B</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">源数据类型</param>
    /// <returns></returns>
    public abstract byte[] ReflexCalibrationFromLine(byte[] lineData, float[] lineK, float[] lineB, int samples, int bands, int dataType);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="pointK">K</param>
    /// <param name="pointB">B</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromPoint(float[] lineData, float[] pointK, float[] pointB, int samples, int bands);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="pointK">K</param>
    /// <param name="pointB">B</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">源数据类型</param>
    /// <returns></returns>
    public abstract byte[] ReflexCalibrationFromPoint(byte[] lineData, float[] pointK, float[] pointB, int samples, int bands, int dataType);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 线反射率标定
    /// 非线性标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="blackLineData">每一个波段对应的dark</param>
    /// <param name="whiteLineData">每一个波段对应的white</param>
    /// <param name="whiteCoefficient">S</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">源数据类型</param>
    /// <returns></returns>
    public abstract byte[] ReflexCalibrationFromLine(byte[] lineData, float[] blackLineData, float[] whiteLineData, float[] whiteCoefficient, int samples, int bands, int dataType);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 线反射率标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="blackLineData">每一个波段对应的dark</param>
    /// <param name="whiteLineData">每一个波段对应的white</param>
    /// <param name="whiteCoefficient">S</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromLine(float[] lineData, float[] blackLineData, float[] whiteLineData, float[] whiteCoefficient, int samples, int bands);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// 非线性标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="blackPointData">每一个波段对应的dark</param>
    /// <param name="whitePointData">每一个波段对应的white</param>
    /// <param name="whiteCoefficient">S</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <returns></returns>
    public abstract byte[] ReflexCalibrationFromPoint(byte[] lineData, float[] blackPointData, float[] whitePointData, float[] whiteCoefficient, int samples, int bands, int dataType);

    /// <summary>
    /// 反射率定标 一个文件使用一套参数 点反射率标定
    /// </summary>
    /// <param name="lineData">输入数据</param>
    /// <param name="blackPointData">每一个波段对应的dark</param>
    /// <param name="whitePointData">每一个波段对应的white</param>
    /// <param name="whiteCoefficient">S</param>
    /// <param name="samples">采样数目</param>
    /// <param name="bands">波段数目</param>
    /// <returns></returns>
    public abstract float[] ReflexCalibrationFromPoint(float[] lineData, float[] blackPointData, float[] whitePointData, float[] whiteCoefficient, int samples, int bands);

    /// <summary>
    /// 对线数据进行透镜标定线抖动校正
    /// </summary>
    /// <param name="lineData">数据</param>
    /// <param name="samples">样本数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="coefficient">透镜系数 对应波段的系数——转换为像素的偏移量（横坐标）</param>
    /// <param name="coefficient_band">系数中波段的数据</param>
    /// <param name="coefficient_samples">系数中样本的数目</param>
    /// <param name="supportBands">支持处理的波段 不传默认为全部支持</param>
    public abstract void LineLensCalibration(byte[] lineData, int samples, int bands, int dataType, Dictionary<int, float[]> coefficient, int coefficient_band, int coefficient_samples, int[] supportBands = null);

    /// <summary>
    /// 对面数据进行透镜标定线抖动校正
    /// </summary>
    /// <param name="lineData">数据</param>
    /// <param name="line">在表面中的位置</param>
    /// <param name="samples">样本数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="coefficient">透镜系数 偏移量，对应波段的系数——转换为像素的偏移量（横坐标）[line,[band,col]]</param>
    /// <param name="coefficient_band">系数中波段的数据</param>
    /// <param name="coefficient_samples">系数中样本的数目</param>
    /// <param name="supportBands">支持处理的波段 不传默认为全部支持</param>
    public abstract void SufaceLensCalibration(byte[] lineData, int line, int samples, int bands, int dataType, Dictionary<int, float[][]> coefficient, int coefficient_band, int coefficient_samples, int[] supportBands = null);

    /// <summary>
    /// 对线数据进行透镜标定线抖动校正
    /// </summary>
    /// <param name="lineData">数据</param>
    /// <param name="samples">样本数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="coefficient">波段对应的偏移量</param>
    /// <param name="supportBands">支持处理的波段 不传默认为全部支持</param>
    public abstract void LineLensCalibration(byte[] lineData, int samples, int bands, int dataType, float[] coefficient, int[] supportBands = null);

    /// <summary>
    /// 对线数据进行透镜标定线抖动校正
    /// </summary>
    /// <param name="lineData">数据</param>
    /// <param name="samples">样本数目</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="coefficient">透镜系数 与2024年10月所规定的校正文件形式一致 [band,value]</param>
    /// <param name="coefficient_band">系数中波段的数据</param>
    /// <param name="coefficient_samples">系数中样本的数目</param>
    /// <param name="supportBands">支持处理的波段 不传默认为全部支持</param>
    public abstract void LineLensCalibration(byte[] lineData, int samples, int bands, int dataType, float[] coefficient, int coefficient_band, int coefficient_samples, int[] supportBands = null);

    /// <summary>
    /// 将线数据按样本叠加求平均
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="lines">样本的数目</param>
    /// <returns>叠加平均的单线数据</returns>
    public abstract float[] LineDataToLineData(float[] lineData, int lines);

    /// <summary>
    /// 线数据转波长数据
    /// </summary>
    /// <param name="srcWavelengths">线数据对应的原始波长信息列表</param>
    /// <param name="targetWavelengths">想要转换成的新波长信息列表，即目标波长</param>
    /// <param name="lineData">原始的线数据，包含多个波段及其相应的数据值</param>
    /// <param name="samples">采样点个数</param>
    /// <param name="dataType">数据类型</param>
    /// <returns>如果是浮点型则是一行p*w的矩阵——即单波段图片，整形则返回多波段图片</returns>
    public abstract byte[] GetTargetWavelengthData(float[] srcWavelengths, float[] targetWavelengths, byte[] lineData, int samples, int dataType);

    /// <summary>
    /// 线数据转波长数据
    /// </summary>
    /// <param name="srcWavelengths">线数据对应的原始波长信息列表</param>
    /// <param name="targetWavelengths">想要转换成的新波长信息列表，即目标波长</param>
    /// <param name="lineData">原始的线数据，包含多个波段及其相应的数据值</param>
    /// <param name="samples">采样点个数</param>
    /// <returns>如果是浮点型则是一行p*w的矩阵——即单波段图片，整形则返回多波段图片</returns>
    public abstract float[] GetTargetWavelengthData(float[] srcWavelengths, float[] targetWavelengths, float[] lineData, int samples);

    /// <summary>
    /// 将线数据转成点数据（取x点的数据）
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="samples">样本数</param>
    /// <param name="bands">波段数</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="appointSamples">获取某一个点的列的数据[0,samples — 1]</param>
    /// <returns>点数据</returns>
    public abstract float[] ToPoint(byte[] lineData, int samples, int bands, int dataType, int appointSamples);

    /// <summary>
    /// 将线数据转成点数据（取x点的数据）
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="samples">样本数</param>
    /// <param name="bands">波段数</param>
    /// <param name="appointSample">获取某一个点的列的数据[0,samples — 1]</param>
    /// <returns>点数据</returns>
    public abstract float[] ToPoint(float[] lineData, int samples, int bands, int appointSample);

    /// <summary>
    /// 线数据剪切
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="samples">样本点个数</param>
    /// <param name="bands">波段数目</param>
    /// <param name="dataType">数据类型</param>
    /// <param name="appointSamples">截取范围 一共截取多少个样本点——这个参数代表着截取框的宽度</param>
    /// <param name="appointOffsetSamples">对样本点的偏移量</param>
    /// <param name="appointBands">截取波段范围</param>
    /// <param name="appointOffsetBands">对波段的偏移量</param>
    /// <returns></returns>
    public abstract byte[] Crop(byte[] lineData, int samples, int bands, int dataType, int appointSamples, int appointOffsetSamples, int appointBands, int appointOffsetBands);

    /// <summary>
    /// 将线数据转成点数据（取全部数据转平均值）
    /// </summary>
    /// <param name="lineData">线数据</param>
    /// <param name="samples">样本数</param>
    /// <param name="bands">波段数</param>
    /// <returns>点数据</returns>
    public abstract float[] AverageToPoint(float[] lineData, int samples, int bands);

    /// <summary>
    /// 根据一线数据中心波长偏移值校正波长（指针层面，通过滚转轴的角度求出的结果，与本仪器无关）
    /// </summary>
    /// <param name="scrPtr">原始一线数据</param>
    /// <param name="destPtr">目标一线数据</param>
    /// <param name="offsetBands">偏移波段数（浮点型则为刻度值）</param>
    /// <param name="samples">采样点数</param>
    /// <param name="ratios">如果整型似的 则传null即可，否则传像素修正系数rhi/2 即可</param>
    /// <param name="bands">波段数</param>
    /// <param name="sizeOfBand">一个波段数据的大小</param>
    /// <param name="dataType">整型还是浮点型</param>
    public unsafe abstract void CorrectWavelengthPerFrame(byte* scrPtr, byte* destPtr, int[] offsetBands, double[] ratios, int samples, int bands, int sizeOfBand, int dataType);
  }
}
