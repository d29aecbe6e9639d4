using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Hyperspectral.Tools;
using MathNet.Numerics.LinearAlgebra;

namespace Hyperspectral.SpectralProc
{
  /// <summary>
  /// SPE数据的处理类
  /// </summary>
  public abstract class SpectraOfSPE
  {
    /// <summary>
    /// 获取平均数据
    /// </summary>
    /// <param name="spe">光谱仪对象（包含了像素信息数据的位置信息）</param>
    /// <param name="rect">ROI区域信息</param>
    /// <param name="supportBands">支持的波段进行读取和处理支持的波段 传null则为全部波段都支持的</param>
    /// <param name="stepX">x轴采样步长 取4表示使用第一个第五个第九个元素</param>
    /// <param name="stepY">y轴采样步长  取4表示使用第一个第五个第九个元素</param>
    /// <returns>跨线像素点求平均之后的光谱数据——点数据</returns>
    public abstract float[] GetAverageData(SpectralFile.SPE spe, Rectangle rect, int[] supportBands = null, int stepX = 1, int stepY = 1);
    
    /// <summary>
    /// 获取平均数据
    /// </summary>
    /// <param name="spe">光谱仪对象（包含了像素信息数据的位置信息）</param>
    /// <param name="rect">ROI区域信息</param>
    /// <param name="supportBands">支持的波段进行读取和处理支持的波段 传null则为全部波段都支持的</param>
    /// <param name="stepX">x轴采样步长 取4表示使用第一个第五个第九个元素</param>
    /// <param name="stepY">y轴采样步长  取4表示使用第一个第五个第九个元素</param>
    /// <returns>跨线像素点求平均之后的光谱数据——点数据</returns>
    public abstract float[] GetAverageData(SpectralFile.SPE spe, RectangleF rect, int[] supportBands = null, int stepX = 1, int stepY = 1);

    /// <summary>
    ///  获取平均数据
    /// </summary>
    /// <param name="spe">光谱仪对象（包含了像素信息数据的位置信息）</param>
    /// <param name="points">点位列表</param>
    /// <param name="supportBands">支持的波段进行读取和处理支持的波段 传null则为全部波段都支持的</param>
    /// <returns></returns>
    public abstract float[] GetAverageData(SpectralFile.SPE spe, List<Point> points, int[] supportBands = null);
    
    /// <summary>
    /// 获取平均数据
    /// </summary>
    /// <param name="spe">光谱仪对象（包含了像素信息数据的位置信息）</param>
    /// <param name="points">点位数组</param>
    /// <param name="supportBands">支持的波段进行读取和处理支持的波段 传null则为全部波段都支持的</param>
    /// <returns></returns>
    public abstract float[] GetAverageData(SpectralFile.SPE spe, Point[] points, int[] supportBands = null);

    /// <summary>
    /// 获取多张指定帧平均数据
    /// </summary>
    /// <param name="spe"></param>
    /// <param name="start"></param>
    /// <param name="count"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public abstract float[] GetAveragedFrameFromMultiple(SpectralFile.SPE spe, int start, int count, int step = 1);

    /// <summary>
    /// 将一个SPE图片转成Bgr的图片数组，需要指定三个波长通道以及通道的阈值
    /// </summary> 
    /// <param name="spe">SPE对象</param>
    /// <param name="channel">三通道波长的下标（RGB）三个下标只能在[0,Bands — 1]区间内，一般使用光谱最多的三个波段</param>
    /// <param name="threshold">三个波长通道对应的阈值（RGB）</param>
    /// <param name="onProgress">回调可以获取到ToBGR的进度信息 回传值为进度：0 ~ 1，是否合成完毕：bool -> true == >合成完毕，false ==> 进行中</param>
    /// <param name="interval">回调间隔（每转化个数据之后对外回调函数），默认500</param>
    public abstract void ToBGR(SpectralFile.SPE spe, (int Red, int Green, int Blue) channel, (float Red, float Green, float Blue) threshold, Action<byte[], int, int, bool> onProgress = null, int interval = 500);

    /// <summary>
    /// 将一个SPE图片转成Bgr的图片数组，需要指定三个波长通道以及通道的阈值
    /// 回调handleRGB，将使用的波段点数据带出，用户自定义颜色数组
    /// </summary>
    /// <param name="spe">SPE对象</param>
    /// <param name="handleRGB">回调handleRGB，将使用的波段点数据带出，用户自定义颜色数组
    /// 入参：
    /// float[] 所有波段的点数据
    /// int 波段个数
    /// 返回：
    /// 返回一个颜色数组byte[4]
    /// </param>
    /// <param name="onProgress">回调可以获取到ToBGR的进度信息 回传值为进度：0 ~ 1，是否合成完毕：bool -> true == >合成完毕，false ==> 进行中</param>
    /// <param name="interval">回调间隔（每转化个数据之后对外回调函数），默认500</param>
    /// <param name="cts">中断任务句柄</param>
    /// <param name="cancel">中断任务回调</param>
    public abstract void ToBGR(SpectralFile.SPE spe, Func<float[], int, int, byte[]> handleRGB, Action<byte[], int, int, bool> onProgress = null, int interval = 500, CancellationTokenSource cts = null, Action cancel = null);

    /// <summary>
    /// 将反射率数据转换为色度图像数据
    /// </summary>
    /// <param name="spe"></param>
    /// <param name="finder"></param>
    /// <param name="lightSource"></param>
    /// <param name="angle"></param>
    /// <param name="onReflexCalibration"></param>
    /// <param name="onProgress"></param>
    /// <param name="interval"></param>
    /// <param name="cts"></param>
    /// <param name="cancel"></param>
    /// <param name="brightness">亮度默认最高 1f，取值范围[0,1]，亮度最低 0f</param>
    public abstract void ToCIEBGR(SpectralFile.SPE spe, Spectrum43Finder finder, LightSource lightSource, Angle angle, Func<float[], int, int, float[]> onReflexCalibration, Action<byte[], int, int, bool> onProgress = null, int interval = 500, CancellationTokenSource cts = null, Action cancel = null, float brightness = 1f);

    /// <summary>
    /// 获取阈值
    /// </summary>
    /// <param name="spe">SPE对象</param>
    /// <param name="channels">三通道波长的下标（RGB）三个下标只能在[0,Bands — 1]区间内，一般使用光谱最多的三个波段</param>
    /// <param name="ratio">阈值系数0 到 1，0 代表原始阈值 1 代表最大值</param>
    /// <param name="stepX">X轴的采样步长</param>
    /// <param name="stepY">Y轴的采样步长 1没有采样效果 2代表后一个数据是跳过一个数据</param>
    /// <returns>三个波段的阈值</returns>
    public abstract float[] GetThreshold(SpectralFile.SPE spe, int[] channels, float ratio = 0.95f, int stepX = 1, int stepY = 1);

    /// <summary>
    /// 获取系统信息文件中，推荐的三个波段
    /// </summary>
    /// <param name="spe">光谱仪</param>
    /// <param name="stepX">X轴的采样步长</param>
    /// <param name="stepY">Y轴的采样步长 1没有采样效果 2代表后一个数据是跳过一个数据</param>
    /// <returns></returns>
    public abstract int[] GetRGBChannels(SpectralFile.SPE spe, int stepX = 1, int stepY = 1);

    /// <summary>
    /// 将图片spe数据复制到另外一个数据里面，相交的部分进行覆盖
    /// </summary>
    /// <param name="src">原始的SPE对象</param>
    /// <param name="dst">目标SPE对象</param>
    /// <param name="dstPosition">复制到的目标位置（左上角的位置）</param>
    /// <param name="srcRect">原始的复制矩形区域</param>
    /// <param name="cts">可以通过任务取消对象来中途取消任务</param>
    /// <param name="cancel">取消任务的回调 </param>
    /// <exception cref="ArgumentOutOfRangeException">当原始矩形超出了原始spe数据时则报错</exception>
    /// <exception cref="Exception">操作SPE时可能的错误</exception>
    public abstract void Copy(SpectralFile.SPE src, SpectralFile.SPE dst, Point dstPosition, Rectangle srcRect, CancellationTokenSource cts = null, Action cancel = null);

    /// <summary>
    /// 图像旋转（默认逆时针旋转） 向右倾斜则为逆时针（正）
    /// </summary>
    /// <param name="spe">原始的SPE</param>
    /// <param name="angle">旋转角度 >0的情况下则为顺时针旋转 &lt;0的情况下则为逆时针旋转</param>
    /// <returns>旋转后的SPE</returns>
    public abstract SpectralFile.SPE Rotaion(SpectralFile.SPE spe, int angle);
    
    /// <summary>
    /// 图像偏移
    /// </summary>
    /// <param name="spe">原始的SPE</param>
    /// <param name="offset">偏移量（正数向左偏移负数向右偏移）</param> 
    public abstract void ShiftX(SpectralFile.SPE spe, int offset);
    
    /// <summary>
    /// 计算协方差矩阵
    /// </summary>
    /// <param name="spe">原始的SPE</param>
    /// <param name="supportBands">支持的波段进行处理 不传（默认为null）则是计算所有的波段</param>
    /// <param name="onProgress">进度回调</param>
    /// <param name="cts">可以通过任务取消对象来中途取消任务</param>
    /// <param name="cancel">取消任务的回调 </param>
    public abstract Matrix<float> GetCovarianceMatrix(SpectralFile.SPE spe, int[] supportBands = null, Action<float> onProgress = null, CancellationTokenSource cts = null, Action cancel = null);

    /// <summary>
    /// 单像素（逐点）跨线光谱修正并保存到SPE对象
    /// 通过通道对应的中心波长（系统默认值）
    /// 脉冲管原始光谱与修正曲线卷积对齐
    /// 保存的文件查看使用queried_spectrum_am.csv的BandWaveLength
    /// </summary>
    /// <param name="spe">原始文件</param>
    /// <param name="filename">保存成功的文件——不存在会新建</param>
    /// <param name="hdr">原始文件的头文件对象 如果是光谱仪数据传null即可 matlab或者JS需要传规范后的值</param>
    /// <param name="cofficients">标定系数所在数组存放数据 列 * 行</param>
    /// <param name="onProgress">回调可以获取到进度信息 回传值为进度：0 ~ 1，是否完成：bool -> true == >完成，false ==> 进行中</param>
    /// <param name="interval">回调间隔（每转化个数据之后对外回调函数），默认10</param>
    /// <returns></returns>
    public abstract void CorrectWavelengthAndSaveSpe(SpectralFile.SPE spe, string filename, SpectralFile.HDR hdr, List<ZenratorFile.Coefficient> cofficients, Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null, ZenratorFile.WavelengthFitType fitType = ZenratorFile.WavelengthFitType.Quadratic);   
  }
}
