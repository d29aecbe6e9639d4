/*
 * Reduces a hyperspectral SPE image to a chosen number of principal components and writes the
 * result as a new float SPE file with its header. PrincipalComponentAnalysis runs four stages in
 * order. First it takes per-band means, then per-band standard deviations, which need the means.
 * Next it builds a band-by-band matrix from standardized pixels, which needs both. Last, a Jacobi
 * eigen decomposition supplies the leading eigenvectors, and these are applied to each pixel while
 * saving. The first three stages walk the sampled pixels through spe.ParallelFor, and each stage
 * reports progress in its own quarter of the 0 to 100 range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using Hyperspectral.SpectralFile;
using MathNet.Numerics.LinearAlgebra;

namespace Hyperspectral.PCA
{
  /// <summary>
  /// Holds no fields; every intermediate array is local to one PrincipalComponentAnalysis call, so
  /// separate calls share no data.
  /// </summary>
  public class PCAHelper
  {
    /// <summary>
    /// 对光谱数据进行PCA降维处理
    /// </summary>
    /// <param name="spe">SPE文件对象</param>
    /// <param name="fileName">保存的文件路径</param>
    /// <param name="targetComponents">目标降维后波段数（主成分数量）</param>
    /// <param name="stepX">X维度采样步长 取4表示使用第一个第五个第九个元素</param>
    /// <param name="stepY">Y维度采样步长 取4表示使用第一个第五个第九个元素</param>
    /// <param name="onProgress">进度回调函数 (进度百分比, 是否完成)</param>
    /// <param name="interval">回调间隔</param>
    /// <param name="cts">取消令牌</param>
    /// <param name="cancel">取消回调</param>
    /// <exception cref="Exception">参数错误或处理异常</exception>
    public void PrincipalComponentAnalysis(SPE spe, string fileName, int targetComponents, int stepX = 1, int stepY = 1, Action<float, bool> onProgress = null, int interval = 500, CancellationTokenSource cts = null, Action cancel = null)
    {
      // 目标维度必须大于1且小于原始维度
      int orginalComponents = spe.Bands;
      // Accepts 1 to Bands components; asking for exactly Bands keeps every component, only
      // rotated into the eigenvector basis.
      if (targetComponents <= 0 || orginalComponents < targetComponents)
        throw new Exception("Invalid targetComponents");

      // 清洗文件名
      if (fileName.EndsWith(".hdr") || fileName.EndsWith(".spe") || fileName.EndsWith(".gps"))
        fileName = fileName.Substring(0, fileName.Length - 4);
      // 采样参数不能小于1 不能超出图像的范围
      if (stepX < 1 || stepX >= spe.Lines || stepY < 1 || stepY >= spe.Samples)
        throw new Exception("Invalid params");

      // 输出文件名
      string hdrFileName = fileName + ".hdr";
      // A trailing .hdr, .spe or .gps was cut off above (each is four characters, matched
      // case-sensitively), so "out.spe" and "out" both produce out.spe and out.hdr.
      string speFileName = fileName + ".spe";

      // The rectangle uses Lines as its width and Samples as its height, in line with stepX being
      // checked against Lines and stepY against Samples; the helpers derive their pixel-count
      // estimate from it.
      var rect = new Rectangle(0, 0, spe.Lines, spe.Samples);

      // 进度条处理
      float stepProcess = 0;
      // Each of the four stages owns 25 points of progress: stepProcess grows 0, 25, 50, 75 as
      // stages finish, and the helpers add progress × 0.25 × 100 on top.
      float stepProcessFactor = 0.25f;

      // Passed to every stage as its cancel callback; throwing here unwinds to the catch at the
      // end, so hdrTarget.Save and the completion report are skipped and the caller's cancel runs
      // instead.
      void OnCancel() => throw new OperationCanceledException();
      try
      {
        #region 计算过程
        // 求均值向量
        double[] means = CalculateMeans(spe, rect, stepProcessFactor, stepProcess, stepX, stepY, onProgress, interval, cts, OnCancel);
        // The offset advances only after the stage returns, so the next stage starts reporting
        // from 25.
        stepProcess += (stepProcessFactor * 100);

        // 计算标准差
        double[] stdDev = CalculateStdDev(spe, rect, means, stepProcessFactor, stepProcess, stepX, stepY, onProgress, interval, cts, OnCancel);
        stepProcess += (stepProcessFactor * 100);

        // 求协方差矩阵（优化内存和并行）
        var covariance = CalculateCovarianceMatrix(spe, rect, means, stdDev, stepProcessFactor, stepProcess, stepX, stepY, onProgress, interval, cts, OnCancel);
        // The offset is now 75; the Jacobi step sends no progress, and its iteration cap is 10·n²,
        // e.g. 4000 rotations for 20 bands.
        stepProcess += (stepProcessFactor * 100);

        // 使用Jacobi方法计算特征值和特征向量
        var (eigenValues, eigenVectors) = JacobiEigenDecomposition(covariance, 10 * orginalComponents * orginalComponents);

        // 构建投影矩阵
        var projectionMatrix = CreateProjectionMatrix(eigenValues, eigenVectors, targetComponents, orginalComponents);

        #endregion

        #region 写入文件
        // 复制原始头文件信息并更新
        var hdrTarget = spe.Hdr.Clone();
        // The clone keeps the source header's other fields; the changes below make it describe
        // component data instead of wavelength bands.
        hdrTarget.Bands = targetComponents; // 更新波段数
        // With three or more components the default display maps to components 2, 1, 0; with
        // fewer, all three point at component 0.
        if (targetComponents > 2)
          hdrTarget.DefaultBands = new uint[] { 2, 1, 0 };
        else
          hdrTarget.DefaultBands = new uint[] { 0, 0, 0 };
        hdrTarget.WaveLength = null; // 清除原有波长信息
        // Matches the float[] each pixel callback returns.
        hdrTarget.DataType = 4; // 设置为浮点型数据类型
        hdrTarget.DefaultThresholds = null;

        // 写入降维后的数据
        spe.SaveWithHandlePixel(speFileName, hdrTarget, (x, y, data) =>
        {
          // 标准化数据
          var normalizedData = new double[orginalComponents];
          // Standardizes with the same means and deviations the matrix was built from, so pixels
          // are on the scale the eigenvectors were found on; a zero deviation divides by 1,
          // leaving 0 for a constant band.
          for (int i = 0; i < orginalComponents; i++)
          {
            normalizedData[i] = (data[i] - means[i]) / (stdDev[i] == 0 ? 1 : stdDev[i]);
          }

          // 应用投影矩阵得到降维数据
          var projectedData = new float[targetComponents];

          // Row k of the projection holds the eigenvector of the k-th largest eigenvalue, so
          // component 0 comes from the largest one; each product is cast to float before it is
          // added.
          for (int k = 0; k < targetComponents; k++) // 目标成分
          {
            for (int i = 0; i < orginalComponents; i++) // 原始成分
            {
              projectedData[k] += (float)(projectionMatrix[k, i] * normalizedData[i]);
            }
          }

          // Has targetComponents entries, matching hdrTarget.Bands.
          return projectedData;
        }, (float p, bool s) =>
        {
          // Save progress is placed on top of the 75 offset; the call with true is left to the
          // completion report after the header is written.
          onProgress?.Invoke(((p) * stepProcessFactor) + stepProcess - 1, false);
        }, interval, cts, OnCancel);

        // Written only after the data file finishes, so a cancelled save produces no new .hdr.
        hdrTarget.Save(hdrFileName);
        #endregion

        onProgress?.Invoke(100f, true);
      }
      catch (OperationCanceledException)
      {
        // Cancellation ends the call normally; any other exception propagates to the caller.
        cancel?.Invoke();
      }
    }

    /// <summary>
    /// 计算各波段均值
    /// </summary>
    private double[] CalculateMeans(SPE spe, Rectangle rect, float stepProcessFactor, float stepProcess, int stepX = 1, int stepY = 1, Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null)
    {
      var means = new double[spe.Bands];
      var totalPixels = (rect.Width / stepX) * (rect.Height / stepY);
      int count = 0;

      // The lock serializes the sums and the counter across ParallelFor's workers; current is
      // copied inside it so each progress check uses its own count, firing on every interval-th
      // pixel.
      spe.ParallelFor(rect, (x, y, progress, data) =>
      {
        int current;
        lock (means)
        {
          for (int i = 0; i < means.Length; i++)
          {
            means[i] += data[i];
          }
          current = ++count;
        }
        if (current % interval == 0)
          onProgress?.Invoke(progress * stepProcessFactor * 100 + stepProcess, false);
      }, stepX, stepY, null, cts, cancel);

      // 计算均值
      for (int i = 0; i < means.Length; i++)
      {
        // Divides by count, the number of pixels the callback actually visited under the sampling
        // steps; with no pixels visited every mean becomes NaN.
        means[i] /= count;
      }

      return means;
    }

    /// <summary>
    /// 计算各波段标准差
    /// </summary>
    private double[] CalculateStdDev(SPE spe, Rectangle rect, double[] means, float stepProcessFactor, float stepProcess, int stepX = 1, int stepY = 1, Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null)
    {
      // 计算各波段标准差
      var stdDev = new double[spe.Bands];
      // Integer estimate of the sampled pixels: a 100 by 50 rectangle with both steps 4 gives 25 ×
      // 12 = 300.
      var totalPixels = (rect.Width / stepX) * (rect.Height / stepY);
      int count = 0;

      spe.ParallelFor(rect, (x, y, progress, data) =>
      {
        int current;
        lock (stdDev)
        {
          for (int i = 0; i < stdDev.Length; i++)
          {
            double diff = data[i] - means[i];
            stdDev[i] += (diff * diff);
          }
          current = ++count;
        }

        if (current % interval == 0)
          onProgress?.Invoke(progress * stepProcessFactor * 100 + stepProcess, false);
      }, stepX, stepY, null, cts, cancel);

      // 计算标准差
      for (int i = 0; i < stdDev.Length; i++)
      {
        // Population form: summed squared deviations divided by totalPixels from above, then
        // square-rooted.
        stdDev[i] = Math.Sqrt(stdDev[i] / totalPixels);
      }

      return stdDev;
    }

    /// <summary>
    /// 计算协方差矩阵（优化内存和并行）
    /// </summary>
    private double[,] CalculateCovarianceMatrix(SPE spe, Rectangle rect, double[] mean, double[] stdDev, float stepProcessFactor, float stepProcess, int stepX = 1, int stepY = 1, Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null)
    {
      int orginalBands = spe.Bands;
      var covariance = new double[orginalBands, orginalBands];
      var totalPixels = (rect.Width / stepX) * (rect.Height / stepY);
      // Standardized pixel rows wait here until interval of them pile up; the list is only touched
      // inside the lock while ParallelFor runs.
      var batchData = new List<double[]>(); // 批量缓存标准化数据

      // 自适应行分配并注入缓存逻辑
      spe.ParallelFor(rect, (x, y, progress, data) =>
      {
        // 实时标准化计算
        var normalized = new double[orginalBands];
        for (int b = 0; b < orginalBands; b++)
        {
          normalized[b] = (data[b] - mean[b]) / (stdDev[b] == 0 ? 1 : stdDev[b]);
        }

        // 线程安全的批量添加
        lock (batchData)
        {
          batchData.Add(normalized);

          // Flushing inside the lock means ProcessBatch never runs on two threads at once, so
          // covariance needs no lock of its own; interval is both the batch size and the progress
          // cadence.
          if (batchData.Count >= interval)
          {
            ProcessBatch(batchData);
            batchData.Clear();

            onProgress?.Invoke(progress * stepProcessFactor * 100 + stepProcess, false);
          }
        }
      }, stepX, stepY, null, cts, cancel);


      // 处理剩余数据
      if (batchData.Count > 0)
      {
        // Rows left over (fewer than interval) are added after ParallelFor returns.
        ProcessBatch(batchData);
      }

      // 归一化协方差矩阵
      for (int i = 0; i < orginalBands; i++)
      {
        // Only the upper triangle was summed; each entry is divided by totalPixels − 1 and copied
        // to its mirror. Since inputs are standardized, diagonal entries come out close to 1.
        for (int j = i; j < orginalBands; j++)
        {
          covariance[i, j] /= (totalPixels - 1);
          covariance[j, i] = covariance[i, j]; // 对称矩阵优化
        }
      }

      return covariance;

      // 内部批次处理方法（内存安全）
      void ProcessBatch(List<double[]> batch)
      {
        // Adds vec[i]·vec[j] for i ≤ j; e.g. vec (1, 2) adds 1, 2 and 4 to [0,0], [0,1] and [1,1].
        foreach (var vec in batch)
        {
          for (int i = 0; i < orginalBands; i++)
          {
            // 仅计算上三角（含对角线）消除冗余
            for (int j = i; j < orginalBands; j++)
            {
              covariance[i, j] += vec[i] * vec[j];
              // 对称矩阵赋值移到外层统一处理
            }
          }
        }
      }
    }

    /// <summary>
    /// 使用Jacobi方法计算矩阵的特征值和特征向量
    /// </summary>
    /// <param name="matrix">对称矩阵</param>
    /// <param name="maxIterations">最大迭代次数</param>
    /// <returns>特征值和特征向量</returns>
    private (double[] eigenValues, double[,] eigenVectors) JacobiEigenDecomposition(double[,] matrix, int maxIterations = 1000)
    {
      int n = matrix.GetLength(0);
      // Works on a copy so the matrix passed in stays unchanged; v starts as identity and takes
      // every rotation, so its columns end as eigenvectors for the diagonal of mat.
      var mat = (double[,])matrix.Clone();
      var v = CreateIdentityMatrix(n);

      // 迭代过程
      for (int iter = 0; iter < maxIterations; iter++)
      {
        // 找到绝对值最大的非对角线元素
        int p = 0, q = 1;
        // Starts from entry [0,1], so the matrix needs at least two rows.
        double maxVal = Math.Abs(mat[0, 1]);

        for (int i = 0; i < n; i++)
        {
          for (int j = i + 1; j < n; j++)
          {
            if (Math.Abs(mat[i, j]) > maxVal)
            {
              maxVal = Math.Abs(mat[i, j]);
              p = i;
              q = j;
            }
          }
        }

        // 如果最大非对角元素足够小，则停止迭代
        if (maxVal < 1e-10)
          break;

        // 计算旋转角度
        double theta = 0.5 * Math.Atan2(2 * mat[p, q], mat[q, q] - mat[p, p]);
        // theta = ½·atan2(2·apq, aqq − app) is the angle that zeroes mat[p,q]; e.g. app = aqq
        // gives theta = ±π/4.
        double cos = Math.Cos(theta);
        double sin = Math.Sin(theta);

        // 更新矩阵元素
        double app = mat[p, p];
        double aqq = mat[q, q];
        double apq = mat[p, q];

        // app, aqq and apq were saved first because all three updates read the old values.
        mat[p, p] = cos * cos * app - 2 * cos * sin * apq + sin * sin * aqq;
        mat[q, q] = sin * sin * app + 2 * cos * sin * apq + cos * cos * aqq;
        mat[p, q] = mat[q, p] = (cos * cos - sin * sin) * apq + cos * sin * (app - aqq);

        // Rotates rows and columns p and q against every other index, writing both halves to keep
        // mat symmetric.
        for (int i = 0; i < n; i++)
        {
          if (i != p && i != q)
          {
            double mip = mat[i, p];
            double miq = mat[i, q];
            mat[p, i] = mat[i, p] = cos * mip - sin * miq;
            mat[q, i] = mat[i, q] = sin * mip + cos * miq;
          }
        }

        // 更新特征向量矩阵
        for (int i = 0; i < n; i++)
        {
          // Applies the same rotation to columns p and q of v.
          double vip = v[i, p];
          double viq = v[i, q];
          v[i, p] = cos * vip - sin * viq;
          v[i, q] = sin * vip + cos * viq;
        }
      }

      // 提取特征值
      var eigenValues = new double[n];
      for (int i = 0; i < n; i++)
      {
        // Eigenvalues come off the diagonal in index order, unsorted; column i of v belongs to
        // eigenValues[i].
        eigenValues[i] = mat[i, i];
      }

      return (eigenValues, v);
    }

    /// <summary>
    /// 创建单位矩阵
    /// </summary>
    private double[,] CreateIdentityMatrix(int n)
    {
      var identity = new double[n, n];
      for (int i = 0; i < n; i++)
      {
        identity[i, i] = 1.0;
      }

      return identity;
    }

    /// <summary>
    /// 创建投影矩阵
    /// </summary>
    /// <param name="eigenValues">特征值数组</param>
    /// <param name="eigenVectors">特征向量矩阵（n x n，每一列为一个特征向量）</param>
    /// <param name="targetComponents">目标成分维度 &lt;= 原始维度</param>
    /// <param name="orginalComponents">原始维度 = 协方差矩阵的阶数</param>
    /// <returns>投影矩阵（targetComponents x n）</returns>
    private double[,] CreateProjectionMatrix(double[] eigenValues, double[,] eigenVectors, int targetComponents, int orginalComponents)
    {
      // 选择前targetComponents个最大的特征值索引
      var sortedIndices = eigenValues.Select((val, idx) => new { Value = val, Index = idx }).OrderByDescending(x => x.Value).Select(x => x.Index).ToArray();

      // 构建投影矩阵
      var projectionMatrix = new double[targetComponents, orginalComponents];

      // sortedIndices runs from largest eigenvalue to smallest, ties keeping the lower index
      // first; that column becomes row k. Eigenvalues (0.5, 3, 1) with 2 targets pick columns 1
      // then 2.
      for (int k = 0; k < targetComponents; k++)
      {
        int index = sortedIndices[k];
        for (int i = 0; i < orginalComponents; i++)
        {
          projectionMatrix[k, i] = eigenVectors[i, index];
        }
      }

      return projectionMatrix;
    }

    /// <summary>
    /// 获取目标主成分索引（选取特征值最大的若干个，按索引升序返回）
    /// </summary>
    private int[] GetTargetComponentIndex(double[] eigenValues, int targetComponents)
    {
      // Same ordering as CreateProjectionMatrix, but keeps the first targetComponents and re-sorts
      // them ascending: eigenvalues (0.5, 3, 1) with 2 targets give {1, 2}.
      return eigenValues.Select((val, idx) => new { Value = val, Index = idx }).OrderByDescending(x => x.Value).Select(x => x.Index).ToArray().Take(targetComponents).OrderBy(i => i).ToArray();
    }
  }
}
