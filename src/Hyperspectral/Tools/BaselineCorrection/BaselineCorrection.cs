/*
 * Removes a spectrum's baseline with a derivative threshold. Each method builds a corrector over
 * the input and computes the first or second derivative. It runs FindBaseline only when the
 * threshold is not NaN, then returns the corrector's Corrention result.
 */
namespace Hyperspectral.Tools.BaselineCorrection;

public static class BaselineCorrection
{
    /// <summary>
    /// 使用1阶导数的阈值法去除波谱的基线
    /// </summary>
    /// <param name="values">输入波谱</param>
    /// <param name="threshold">阈值</param>
    /// <returns></returns>
    public static float[] FirstDerivativeBaselineCorrention(this float[] values, float threshold)
    {
        // The derivative must be calculated before FindBaseline and Corrention, which are called
        // on this same corrector in this order.
        var baselineCorrector = new FirstDerivativeBaselineCorrention(values);

        baselineCorrector.CalculateFirstDerivative();
        if (!float.IsNaN(threshold))
        {
            baselineCorrector.FindBaseline(threshold);
        }

        return baselineCorrector.Corrention();
    }

    /// <summary>
    /// 使用二阶导数的阈值法去除波谱的基线
    /// </summary>
    /// <param name="values">输入波谱</param>
    /// <param name="threshold">阈值</param>
    /// <returns></returns>
    public static float[] SecondDerivativeBaselineCorrention(this float[] values, float threshold)
    {
        var baselineCorrector = new SecondDerivativeBaselineCorrention(values);

        baselineCorrector.CalculateSecondDerivative();
        if (!float.IsNaN(threshold))
        {
            baselineCorrector.FindBaseline(threshold);
        }

        return baselineCorrector.Corrention();
    }
}
