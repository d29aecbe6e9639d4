/*
 * Smooths a series with a centered window of windowSize samples, repeating the first and last
 * samples beyond the ends. Only column 0 of the coefficient table is used, and that column holds
 * 1/windowSize for every offset. Each output is therefore the plain mean of its window; e.g.
 * window 3 on [3, 6, 9] gives [4, 6, 8].
 */
using System;

namespace Hyperspectral.Tools;

public class SavitzkyGolayFilter(int windowSize, int polynomialOrder)
{
    private readonly int _windowSize = windowSize; // 窗口大小，必须为奇数
    private readonly int _polynomialOrder = polynomialOrder; // 多项式拟合的阶数

    /// <summary>
    /// The coefficient table is rebuilt on each call; an empty input returns an empty array.
    /// </summary>
    public float[] Filter(float[] inputData)
    {
        int halfWindow = _windowSize / 2;
        int length = inputData.Length;
        float[] smoothedData = new float[length];

        // 计算Savitzky-Golay系数
        double[,] coefficients = CalculateCoefficients(_windowSize, _polynomialOrder);

        // 滤波处理
        for (int i = 0; i < length; i++)
        {
            double filteredValue = 0;
            for (int j = -halfWindow; j <= halfWindow; j++)
            {
                int index = i + j;
                if (index < 0)
                {
                    filteredValue += inputData[0] * coefficients[j + halfWindow, 0];
                }
                else if (index >= length)
                {
                    filteredValue += inputData[length - 1] * coefficients[j + halfWindow, 0];
                }
                else
                {
                    filteredValue += inputData[index] * coefficients[j + halfWindow, 0];
                }
            }
            smoothedData[i] = (float)filteredValue;
        }

        return smoothedData;
    }

    // 简单计算Savitzky-Golay系数的方法（适用于小窗口）
    private double[,] CalculateCoefficients(int windowSize, int polyOrder)
    {
        // Even window sizes throw, and polyOrder must be at least 1.
        if (windowSize % 2 == 0)
        {
            throw new ArgumentException("WindowSize must be an even number");
        }

        if (polyOrder <= 0)
        {
            throw new ArgumentException();
        }

        int halfWindow = windowSize / 2;
        double[,] coefficients = new double[windowSize, polyOrder + 1];        

        // 计算每一项的系数
        for (int i = -halfWindow; i <= halfWindow; i++)
        {
            for (int j = 0; j <= polyOrder; j++)
            {
                // 简单实现：均值滤波
                double coeff = 0;
                for (int k = -halfWindow; k <= halfWindow; k++)
                {
                    // Only the k == i term survives, so each entry is i^j / windowSize; since
                    // Math.Pow(0, 0) is 1, column 0 is 1/windowSize at every offset.
                    coeff += Math.Pow(k, j) * (k == i ? 1 : 0);
                }
                coefficients[i + halfWindow, j] = coeff / windowSize;
            }
        }

        return coefficients;
    }
}
