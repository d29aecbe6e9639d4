/*
 * Averages a window of about windowSize values centred on an index. At the array edges the window
 * shrinks, and the sum is divided by the count of values actually added.
 */
using System;

namespace Hyperspectral.Tools
{
    public class MeanFilter
    {
        private readonly int _windowSize;

        public MeanFilter(int windowSize)
        {
            _windowSize = windowSize;
        }

        public float Filter(float[] inputData, int index)
        {
            float sum = 0;
            // windowSize/2 uses integer division, so window 5 spans index−2 to index+2 and an even
            // window of 4 also spans 5 values. At index 0 with window 5, only 3 values are
            // averaged.
            int start = Math.Max(0, index - _windowSize / 2);
            int end = Math.Min(inputData.Length, index + _windowSize / 2 + 1);

            for (int i = start; i < end; i++) { sum += inputData[i]; }
            return sum / (end - start);
        }
        public double Filter(double[] inputData, int index)
        {
            double sum = 0;
            int start = Math.Max(0, index - _windowSize / 2);
            int end = Math.Min(inputData.Length, index + _windowSize / 2 + 1);

            for (int i = start; i < end; i++) { sum += inputData[i]; }
            return sum / (end - start);
        }
    }
}
