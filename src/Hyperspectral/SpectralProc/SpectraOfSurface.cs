using System.Drawing;
using System;
using Hyperspectral.ReflCharFile;
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;
using System.Threading;

namespace Hyperspectral.SpectralProc
{
  /// <summary>
  /// 表面数据处理类
  /// BIL-->instance
  /// </summary>
  public abstract class SpectraOfSurface
  {
    /// <summary>
    /// 执行KMean聚类操作并将结果转换为BGR颜色图像
    /// </summary>
    /// <param name="spe">SPE文件对象</param>
    /// <param name="x">感兴趣区域的左上角X坐标</param>
    /// <param name="y">感兴趣区域的左上角Y坐标</param>
    /// <param name="width">ROI宽度</param>
    /// <param name="height">ROI高度</param>
    /// <param name="clusters">聚类中心数量</param>
    /// <param name="iterations">最大迭代次数</param>
    /// <param name="startClusters">初始聚类中心点数组 聚类中心数量由这个参数决定，这个参数参与面数据计算，默认按照矩形对角线初始化 待聚类初始化的中心点起始下标必须>0(比如坐标系内部目标面的第一个点默认从图像的（1，1）位置开始)</param>
    /// <param name="calcDistance">距离计算方法 参数一表示测量目标 参数二表示存储在聚类对象中的聚类中心</param>
    /// <param name="supportBands">表面支持的波段 null表示支持全部波段 数组存储波段的下标</param>
    /// <param name="action">处理自定义像素数据——苹果处理A级果效果使用</param>
    /// <param name="progress">进度回调参数 进度0-1，最后一次回调表示结束 bool （true完成，false未完成）</param>
    /// <param name="interval">回调间隔（每转化个数据之后对外回调函数），默认1000</param>
    /// <param name="cts">中断任务句柄</param>
    /// <param name="cancel">中断任务回调</param>
    /// <returns>聚类的支持波段转换成BGR的颜色在数组中存储的结果 col * row</returns>
    /// <exception cref="ArgumentException"></exception>
    public abstract byte[] KMean(SpectralFile.SPE spe, int x, int y, int width, int height, int clusters, int iterations, Point[] startClusters, Func<float[], float[], float> calcDistance, int[] supportBands = null, Func<int, int, float[], float[]> action = null, Action<int, int, float, bool> progress = null, int interval = 1000, CancellationTokenSource cts = null, Action cancel = null);

    /// <summary>
    /// 执行KMean聚类操作并将结果转换为BGR颜色图像
    /// </summary>
    /// <param name="spe">SPE文件对象</param>
    /// <param name="x">感兴趣区域的左上角X坐标</param>
    /// <param name="y">感兴趣区域的左上角Y坐标</param>
    /// <param name="width">ROI宽度</param>
    /// <param name="height">ROI高度</param>
    /// <param name="clusters">聚类中心数量</param>
    /// <param name="iterations">最大迭代次数</param>
    /// <param name="startClusters">初始聚类中心点数组 聚类中心数量由这个参数决定，这个参数参与面数据计算，默认按照矩形对角线初始化 待聚类初始化的中心点起始下标必须>0(比如坐标系内部目标面的第一个点默认从图像的（1，1）位置开始)</param>
    /// <param name="calcDistance">距离计算方法 参数一表示测量目标 参数二表示存储在聚类对象中的聚类中心</param>
    /// <param name="supportBands">表面支持的波段 null表示支持全部波段 数组存储波段的下标</param>
    /// <param name="action">处理自定义像素数据——苹果处理A级果效果使用</param>
    /// <param name="progress">进度回调参数 进度0-1，最后一次回调表示结束 bool （true完成，false未完成）</param>
    /// <param name="interval">回调间隔（每转化个数据之后对外回调函数），默认1000</param>
    /// <param name="cts">中断任务句柄</param>
    /// <param name="cancel">中断任务回调</param>
    /// <param name="binningX">数据合并X</param>
    /// <param name="binningY">数据合并Y</param>
    /// <returns>聚类的支持波段转换成BGR的颜色在数组中存储的结果 col * row</returns>
    /// <exception cref="ArgumentException"></exception>
    public abstract byte[] KMean(SpectralFile.SPE spe, int x, int y, int width, int height, int clusters, int iterations, Point[] startClusters, Func<float[], float[], float> calcDistance, int[] supportBands, Func<int, int, float[], float[]> action, Action<int, int, float, bool> progress, int interval, CancellationTokenSource cts, Action cancel, int binningX, int binningY);

    /// <summary>
    /// 沿着对角线的方向取几个点通过平均法来初始化K的值
    /// </summary>
    /// <param name="x">起始点的X</param>
    /// <param name="y">起始点的Y</param>
    /// <param name="width">矩形的宽度 >=16才会正常的返回，否则返回默认聚类中心，均匀分布在对角线上</param>
    /// <param name="height">矩形的高度 >=16才会正常的返回，否则返回默认聚类中心，均匀分布在对角线上</param>
    /// <param name="clusters">你想要的聚类个数</param>
    /// <returns>聚类中心数组</returns>
    public abstract Point[] CreateDiagonalAverageClusters(int x, int y, int width, int height, int clusters);

    /// <summary>
    /// 在RGB波长范围内的寻找聚类中心
    /// </summary>
    /// <param name="spe">光谱仪</param>
    /// <param name="x">感兴趣区域的左上角X坐标</param>
    /// <param name="y">感兴趣区域的左上角Y坐标</param>
    /// <param name="width">ROI宽度</param>
    /// <param name="height">ROI高度</param>
    /// <param name="channels">RGB三个波段的下标 使用spe文件中的GetRGBChannels方法获取</param>
    /// <param name="threshold">RGB三个波段的阈值</param>
    /// <param name="clusters">聚类中心数量</param>
    /// <returns>聚类中心点</returns>
    public abstract Point[] CreateRgbAverageClusters(SpectralFile.SPE spe, int x, int y, int width, int height, int[] channels, (float, float, float) threshold, int clusters);

    /// <summary>
    /// 处理谱面的result文件数据
    /// </summary>
    /// <param name="correctionData">result文件对象</param>
    /// <returns>返回线数据——目前设计1xband大小（col*row*band）仅仅截面的线数据一行曲线 跟系数数据对应</returns>
    public abstract float[] SufaceRawToLineRaw(CorrectionData correctionData);
    
    /// <summary>
    /// 获取协方差
    /// </summary>
    /// <param name="spe">SPE</param>
    /// <param name="x">CROP起始的X</param>
    /// <param name="y">CROP起始的Y</param>
    /// <param name="width">CROP的宽度</param>
    /// <param name="height">CROP的高度</param>
    /// <param name="supportBands">支持的波段 null表示支持全部波段 数组存储波段的下标</param>
    /// <param name="onProgress">CROP的进度回调</param>
    /// <param name="cts">可以通过任务取消对象来中途取消任务</param>
    /// <param name="cancel">取消任务的回调 </param>
    /// <returns></returns>
    public abstract Matrix<float> GetCovarianceMatrix(SpectralFile.SPE spe, int x, int y, int width, int height, int[] supportBands = null, Action<float> onProgress = null, CancellationTokenSource cts = null, Action cancel = null);
  }
}
