/*
 * Accumulates running sums and cross-products of spectra so a band-by-band sample covariance
 * matrix can be produced after any number of updates without keeping the spectra. Update and
 * UpdateParallel add into the same counters, the latter under a lock, and ComputeCovariance reads
 * them.
 */
using System.Collections.Concurrent;
using MathNet.Numerics.LinearAlgebra;

namespace Hyperspectral.Tools
{
    /// <summary>
    /// 渐进式协方差矩阵（Welford算法扩展）
    /// </summary>
    public class IncrementalCovarianceMatrix
    {
        private long _count;
        private double[] _sums;
        /// <summary>
        /// Only the upper triangle (j &gt;= i) is accumulated; ComputeCovariance mirrors it into
        /// the lower half.
        /// </summary>
        private double[,] _products;
        private readonly object _lockObj = new object();

        public IncrementalCovarianceMatrix(int bands)
        {
            _sums = new double[bands];
            _products = new double[bands, bands];
        }

        /// <summary>
        /// spectrum must have no more entries than the bands given to the constructor, or the
        /// indexing throws IndexOutOfRangeException.
        /// </summary>
        public void Update(float[] spectrum)
        {
            _count++;
            for (int i = 0; i < spectrum.Length; i++)
            {
                _sums[i] += spectrum[i];
                for (int j = i; j < spectrum.Length; j++)
                {
                    _products[i, j] += spectrum[i] * spectrum[j];
                }
            }
        }

        /// <summary>
        /// 线程安全的更新方法，用于并行处理
        /// </summary>
        public void UpdateParallel(float[] spectrum)
        {
            lock (_lockObj)
            {
                _count++;
                for (int i = 0; i < spectrum.Length; i++)
                {
                    _sums[i] += spectrum[i];
                    for (int j = i; j < spectrum.Length; j++)
                    {
                        _products[i, j] += spectrum[i] * spectrum[j];
                    }
                }
            }
        }

        public Matrix<float> ComputeCovariance()
        {
            int bandCount = _sums.Length;
            var cov = CreateMatrix.Dense<float>(bandCount, bandCount);

            for (int i = 0; i < bandCount; i++)
            {
                for (int j = i; j < bandCount; j++)
                {
                    double meanProduct = _sums[i] * _sums[j] / _count;

                    // Uses (Σxy − ΣxΣy/n)/(n−1). Spectra [1,2] and [3,4] give n=2, sums [4,6] and
                    // Σx0x1=14, so cov[0,1]=(14−24/2)/1=2. With a single update the divisor is
                    // zero, giving NaN or infinity.
                    cov[i, j] = (float)((_products[i, j] - meanProduct) / (_count - 1));

                    if (i != j)
                        cov[j, i] = cov[i, j];
                }
            }
            return cov;
        }
    }
}
