/*
 * Scatter-correction entry points. Standard normal variate shifts a spectrum to zero mean and
 * scales it by its sample standard deviation, while the multiplicative variant delegates to
 * MultipleScatterCorrection with the given reference.
 */
using System;
using System.Linq;

namespace Hyperspectral.Tools.ScatterCorrection;

public static class ScatterCorrection
{
    public static float[] StandardNormalTransform(this float[] values)
    {
        var mean = values.Average();
        var stdDev = (float)Math.Sqrt(values.Select(x => Math.Pow(x - mean, 2)).Sum() / (values.Length - 1));
        return values.Select(v => (v - mean) / stdDev).ToArray();
    }

    public static float[] MultipScatterCorrection(this float[] values, float[] refValues)
    {
        return new MultipleScatterCorrection(values, refValues).Correction();
    }
}
