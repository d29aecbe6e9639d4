/*
 * Smoothing extensions that return new arrays. They apply a MeanFilter at each index, or feed a
 * SlidingFilter in order so each output averages the trailing window. The third runs the
 * Savitzky–Golay filter, with window 3 and order 1 by default.
 */
using System.Linq;

namespace Hyperspectral.Tools;

public static class Smoothing
{
    public static float[] MeanSmooth(this float[] values, int windowSize)
    {
        var _filter = new MeanFilter(windowSize);
        return Enumerable.Range(0, values.Length).Select(i => _filter.Filter(values, i)).ToArray();
    }

    public static float[] SlidingSmooth(this float[] values, int windowSize = 10)
    {
        var _filter = new SlidingFilter(windowSize);
        return values.Select(v => _filter.Filter(v)).ToArray();
    }

    public static float[] SavitzkyGolay(this float[] values, int windowSize = 3, int polynomialOrder = 1)
    {
        return new SavitzkyGolayFilter(windowSize, polynomialOrder).Filter(values);
    }
}
