/*
 * Estimates one constant baseline for a spectrum from its second differences and subtracts it.
 * CalculateSecondDerivative must run before FindBaseline, which averages the values whose second
 * difference is below the threshold in magnitude. Corrention then subtracts that average from
 * every point, returning a copy unchanged if FindBaseline never ran.
 */
using System;
using System.Linq;

namespace Hyperspectral.Tools.BaselineCorrection
{
  /// <summary>
  /// 二阶导数基线校正
  /// 通过计算二阶导数，识别基线区域，从而实现基线校正
  /// </summary>
  public class SecondDerivativeBaselineCorrention
  {
    private readonly float[] values;
    /// <summary>
    /// Null until CalculateSecondDerivative runs; FindBaseline indexes it, so that call must come
    /// first.
    /// </summary>
    private float[] secondDerivative;

    private double baseline;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="values">光谱信号</param>
    public SecondDerivativeBaselineCorrention(float[] values)
    {
      this.values = values;
    }

    /// <summary>
    /// 计算光谱信号的二阶导数
    /// </summary>
    /// <returns>二阶导数信号，长度与原始信号相同</returns>
    public float[] CalculateSecondDerivative()
    {
      secondDerivative = new float[values.Length];

      // 对于内部点使用中心差分
      for (int i = 1; i < values.Length - 1; i++)
      {
        // Example: values (1, 2, 4) give interior 4 − 4 + 1 = 1.
        secondDerivative[i] = values[i + 1] - (values[i] * 2) + values[i - 1];
      }

      // 对于边界点使用前向或后向差分
      secondDerivative[0] = values[1] - (values[0] * 2) + values[0];
      // For the same values the edge formulas give 2 − 2 + 1 = 1 and 4 − 8 + 2 = −2.
      secondDerivative[values.Length - 1] = values[values.Length - 1] - (values[values.Length - 1] * 2) + values[values.Length - 2];

      return secondDerivative;
    }

    /// <summary>
    /// 基线识别和校正
    /// </summary>
    /// <param name="threshold">阈值，二阶导数小于此值的点被认为是基线点</param>
    /// <returns>校正后的基线</returns>
    public double FindBaseline(float threshold)
    {
      // 找出二阶导数接近于零的区域作为基线
      // 这些区域是原始光谱变化平缓的区域；没有这样的点时基线取0，即不做校正
      baseline = values
      .Where((x, i) => System.Math.Abs(secondDerivative[i]) < threshold)
      .DefaultIfEmpty()
      .Average();

      // With second differences (1, 1, −2) and threshold 1.5 indices 0 and 1 qualify, so baseline
      // is (1 + 2) / 2 = 1.5.
      return baseline;
    }

    /// <summary>
    /// 对谱线进行基线校正
    /// </summary>
    /// <returns>校正后的谱线</returns>
    public float[] Corrention()
    {
      // Returns a new array; with baseline 1.5 the example becomes (−0.5, 0.5, 2.5).
      return Enumerable.Range(0, values.Length)
        .Select(i => values[i] - (float)baseline)
        .ToArray();
    }
  }
}
