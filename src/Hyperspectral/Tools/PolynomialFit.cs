/*
 * Fits a polynomial to points by solving the normal equations with Gaussian elimination, and
 * evaluates coefficient arrays in ascending powers. It also samples a polynomial over resampled
 * band positions, and finds the index nearest a target in a monotonic array along with the
 * adjacent pair around it. Coefficients are ordered constant first, so the output of Fit feeds
 * Predict directly.
 */
using System;

namespace Hyperspectral.Tools;

public class PolynomialFitter
{
    public const float TOLERANCE = 0.00001f;

    /// <summary>
    /// Normal equations: A[i, j] = Σ x^(i+j) and B[i] = Σ y·x^i. E.g. points (0, 1), (1, 3), (2, 5)
    /// with degree 1 give A = [[3, 3], [3, 5]], B = [9, 13] and coefficients [1, 2], i.e. y = 1 +
    /// 2x.
    /// </summary>
    public static double[] Fit(double[] xValues, double[] yValues, int degree)
    {
        if (xValues.Length != yValues.Length)
            throw new ArgumentException("xValues and yValues must have the same length.");

        int n = xValues.Length; // 数据点个数
        int p = degree + 1;      // 系数个数

        // 创建正规方程组的矩阵A和向量B
        var A = new double[p, p];
        var B = new double[p];

        // 构建正规方程组A*x = B
        for (int i = 0; i < p; i++)
            for (int j = 0; j < p; j++)
                for (int k = 0; k < n; k++)
                    A[i, j] += Math.Pow(xValues[k], i + j);

        for (int i = 0; i < p; i++)
            for (int k = 0; k < n; k++)
                B[i] += yValues[k] * Math.Pow(xValues[k], i);

        // 求解线性方程组 A*x = B
        return SolveLinearEquations(A, B);
    }

    // 求解线性方程组的简单实现 (高斯消元法)
    private static double[] SolveLinearEquations(double[,] A, double[] b)
    {
        // Gaussian elimination with partial pivoting that overwrites A and b. Rows are swapped
        // from column i onward only, since the earlier columns are already zero in both rows.
        int n = b.Length;
        var x = new double[n];

        for (int i = 0; i < n; i++)
        {
            // 寻找主元
            int maxRow = i;
            for (int j = i + 1; j < n; j++)
                if (Math.Abs(A[j, i]) > Math.Abs(A[maxRow, i]))
                    maxRow = j;

            // 交换行
            for (int k = i; k < n; k++)
            {
                var temp = A[i, k];
                A[i, k] = A[maxRow, k];
                A[maxRow, k] = temp;
            }

            var temp2 = b[i];
            b[i] = b[maxRow];
            b[maxRow] = temp2;

            // 消去
            for (int k = i + 1; k < n; k++)
            {
                // A zero pivot gives factor 0, leaving the column uneliminated instead of dividing
                // by zero.
                var factor = A[i, i] == 0 ? 0 : A[k, i] / A[i, i];
                for (int j = i; j < n; j++)
                    A[k, j] -= factor * A[i, j];
                b[k] -= factor * b[i];
            }
        }

        // 回代求解
        for (int i = n - 1; i >= 0; i--)
        {
            // Back substitution: once x[i] is solved, its term is subtracted from b in every row
            // above. A zero diagonal sets that coefficient to 0.
            x[i] = A[i, i] == 0 ? 0 : b[i] / A[i, i];
            for (int j = i - 1; j >= 0; j--)
                b[j] -= A[j, i] * x[i];
        }

        return x;
    }

    /// <summary>
    /// Sums coefficients[i]·x^i; an empty array gives 0.
    /// </summary>
    public static double Predict(double[] coefficients, double x)
    {
        double result = 0;

        for (int i = 0; i < coefficients.Length; i++)
            result += coefficients[i] * Math.Pow(x, i);

        return result;
    }

    /// <summary>
    /// Same sum as Predict, narrowed to float at the end.
    /// </summary>
    public static float PredictFloat(float[] coefficients, double x)
    {
        double result = 0;

        for (int i = 0; i < coefficients.Length; i++)
            result += coefficients[i] * Math.Pow(x, i);

        return (float)result;
    }

    public static float PredictFloat(double[] coefficients, double x)
    {
        double result = 0;

        for (int i = 0; i < coefficients.Length; i++)
            result += coefficients[i] * Math.Pow(x, i);

        return (float)result;
    }

    /// <summary>
    /// Evaluates the polynomial at targetBand evenly spaced positions i·band/targetBand; e.g. band
    /// 200 and targetBand 100 give positions 0, 2, …, 198, so band itself is never reached.
    /// </summary>
    public static float[] GetWaveLength(int band, float[] coefficients, int targetBand)
    {
        float[] waveLengths = new float[targetBand];

        var xValues = new double[targetBand];
        for (int i = 0; i < targetBand; i++)
        {
            xValues[i] = (double)i * band / targetBand;
        }

        for (int i = 0; i < xValues.Length; i++)
        {
            waveLengths[i] = PredictFloat(coefficients, xValues[i]);
        }

        return waveLengths;
    }

    /// <summary>
    /// 查找靠近目标值的两个波段
    /// </summary>
    /// <param name="orderArray">波长数组</param>
    /// <param name="targetValue">目标值</param>
    /// <param name="startIndex">查找的起始位置</param>
    /// <returns>波段组</returns>
    public static (int previous, int next) FindClosestBands(float[] orderArray, float targetValue, int startIndex = 0)
    {
        // Returns two adjacent indices around the nearest element, clamped to the first or last
        // pair at the ends. E.g. [400, 410, 420] with target 412: the nearest is index 1, and 420
        // is closer than 400, so the result is (1, 2).
        var findIndex = FindClosestBand(orderArray, targetValue, startIndex);
        if (findIndex == 0)
        {
            return (0, 1);
        }
        if (findIndex == orderArray.Length - 1)
        {
            return (orderArray.Length - 2, orderArray.Length - 1);
        }

        // 判断哪个波段更接近目标值
        int closerIndex = Math.Abs(orderArray[findIndex - 1] - targetValue) < Math.Abs(orderArray[findIndex + 1] - targetValue)
            ? findIndex - 1
            : findIndex;

        return (closerIndex, closerIndex + 1);
    }

    /// <summary>
    /// 从数组中寻找最接近目标值的索引
    /// </summary>
    /// <param name="orderArray">有序数组（升序或降序）</param>
    /// <param name="targetValue">目标值</param>
    /// <param name="startIndex">查找的起始位置</param>
    /// <returns>最接近目标值的索引</returns>
    public static int FindClosestBand(float[] orderArray, float targetValue, int startIndex = 0)
    {
        // Searches outward from startIndex on both sides at once and keeps the first index with
        // the smallest distance. It drops a side once its values pass target ± the current
        // minimum, which holds only for a monotonic array. An out-of-range startIndex falls back
        // to 0.
        if (orderArray == null || orderArray.Length == 0)
            throw new ArgumentException("Array cannot be null or empty");

        if (startIndex < 0 || startIndex >= orderArray.Length)
            startIndex = 0;

        // 判断是升序还是降序数组
        bool isAscending = orderArray.Length <= 1 || orderArray[0] < orderArray[1];

        // 初始化为边界值
        int closestIndex = startIndex;
        // E.g. ascending [400, 410, 420, 430], target 412, start 0: index 1 gives distance 2; 420
        // exceeds 414, so the right side stops and 1 is returned.
        float minDifference = Math.Abs(orderArray[startIndex] - targetValue);

        // 双指针向两侧搜索
        int left = startIndex - 1;
        int right = startIndex + 1;

        while (left >= 0 || right < orderArray.Length)
        {
            // 检查左侧方向
            if (left >= 0)
            {
                float diff = Math.Abs(orderArray[left] - targetValue);
                if (diff < minDifference)
                {
                    minDifference = diff;
                    closestIndex = left;
                }

                // 剪枝：如果左侧已经小于 (目标值 - 当前最小差值)，则无需继续向左搜索
                if (isAscending && orderArray[left] < targetValue - minDifference)
                {
                    left = -1;
                }
                else if (!isAscending && orderArray[left] > targetValue + minDifference)
                {
                    left = -1;
                }
                else
                {
                    left--;
                }
            }

            // 检查右侧方向
            if (right < orderArray.Length)
            {
                float diff = Math.Abs(orderArray[right] - targetValue);
                if (diff < minDifference)
                {
                    minDifference = diff;
                    closestIndex = right;
                }

                // 剪枝：如果右侧已经大于 (目标值 + 当前最小差值)，则无需继续向右搜索
                if (isAscending && orderArray[right] > targetValue + minDifference)
                {
                    right = orderArray.Length;
                }
                else if (!isAscending && orderArray[right] < targetValue - minDifference)
                {
                    right = orderArray.Length;
                }
                else
                {
                    right++;
                }
            }
        }

        return closestIndex;
    }
}
