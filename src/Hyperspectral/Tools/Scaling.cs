/*
 * Rescaling extensions that each return a new array. They cover min–max to [0, 1], division by the
 * maximum, deviation relative to the mean, division by the Euclidean norm, and z-scores using the
 * sample (n − 1) standard deviation.
 */
using System;
using System.Linq;

namespace Hyperspectral.Tools;

public static class Scaling
{
    public static float[] MaxMinNormailize(this float[] values)
    {
        var max = values.Max();
        var min = values.Min();
        // E.g. [2, 4, 6] gives [0, 0.5, 1].
        return values.Select(v => (v - min) / (max - min)).ToArray();
    }

    public static float[] MaxNormalize(this float[] values)
    {
        var max = values.Max();
        return values.Select(v => v / max).ToArray();
    }

    public static float[] MeanNormalize(this float[] values)
    {
        var mean = values.Average();
        return values.Select(v => (v - mean) / mean).ToArray();
    }

    public static float[] VectorNormalize(this float[] values)
    {
        var magnitude = (float)Math.Sqrt(values.Select(x => x * x).Sum());
        return values.Select(v => v / magnitude).ToArray();
    }

    public static float[] Standardize(this float[] values)
    {
        var mean = values.Average();
        var stdDev = (float)Math.Sqrt(values.Select(x => (x - mean) * (x - mean)).Sum() / (values.Length - 1));
        return values.Select(v => (v - mean) / stdDev).ToArray();
    }
}
