/*
 * Multiplicative scatter correction: fits the spectrum against the reference by ordinary least
 * squares, y ≈ k·ref + b, and returns (y − b)/k for each value. The arrays are paired by index
 * over the reference's length.
 */
using System.Linq;

namespace Hyperspectral.Tools.ScatterCorrection;

public class MultipleScatterCorrection(float[] values, float[] refValue)
{
    private readonly float[] values = values;
    private readonly float[] refValue = refValue;

    public float[] Correction()
    {
        (var k, var b) = CalculateLinearRegression(refValue, values);
        return values.Select(x => (x - b) / k).ToArray();
    }

    private (float k, float b) CalculateLinearRegression(float[] x, float[] y)
    {
        var xm = x.Average();
        var ym = y.Average();

        double sum1 = 0;
        double sum2 = 0;

        for (int i = 0; i < x.Length; i++)
        {
            sum1 += (x[i] - xm) * (y[i] - ym);
            sum2 += (x[i] - xm) * (x[i] - xm);
        }

        double k = sum1 / sum2;
        var b = ym - k * xm;

        return ((float)k, (float)b);
    }
}
