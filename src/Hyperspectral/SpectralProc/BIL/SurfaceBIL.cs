/*
 * Clusters the pixels of a rectangular region of a spectral image with a k-means loop whose
 * centres are pixel positions. Each round reads the spectra at the centre points and labels every
 * pixel, or every binned block, with the nearest centre under the caller's distance function. It
 * then moves each centre to the spatial mean of its pixels, overwriting the caller's centre array.
 * Two helpers choose start centres, other methods average the per-line data of correction data,
 * and one streams spectra to a single thread that accumulates a band covariance matrix.
 */
using Hyperspectral.Expections;
using Hyperspectral.ReflCharFile;
using Hyperspectral.Tools;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;

namespace Hyperspectral.SpectralProc.BIL
{
    public class SurfaceBIL : SpectraOfSurface
    {
        public override byte[] KMean(
            SpectralFile.SPE spe,
            int x,
            int y,
            int width,
            int height,
            int clusters,
            int iterations,
            Point[] startClusters,
            Func<float[], float[], float> calcDistance,
            int[] supportBands = null,
            Func<int, int, float[], float[]> action = null,
            Action<int, int, float, bool> progress = null,
            int interval = 1000,
            CancellationTokenSource cts = null,
            Action cancel = null
        )
        {
            // Rejects a region with a negative origin or no area, fewer than two clusters, no
            // iterations, or a start array whose length differs from clusters; labels are
            // width*height bytes indexed as (px - x) + (py - y) * width.
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || clusters <= 1 || iterations <= 0 || startClusters.Length != clusters)     
                throw new InvalidArgumentsException();
            var result = new byte[width * height];

            var startClustersValues = new List<float[]>();

            // Set by the cancel callback and checked only at the top of the next round, so a
            // cancelled call returns the labels as they stand.
            bool isCancel = false;

            for (int iterition = 0; iterition < iterations; iterition++)
            {
                if (isCancel)
                    return result;

                // Centre spectra are rebuilt every round because the centre points move, and the
                // list is looked up by cluster number below.
                startClustersValues.Clear();
                spe.For(startClusters, (int clusterX, int clusterY, float[] values) =>
                {
                    if (supportBands == null)
                    {
                        startClustersValues.Add(values);
                        return;
                    }

                    // Keeps only the listed band indices, e.g. bands {2, 5} give {values[2],
                    // values[5]}, the same subset passed to ParallelFor for the pixels.
                    var newValues = supportBands.Select(band => values[band]).ToArray();
                    startClustersValues.Add(newValues);

                });

                int index = 0;
                spe.ParallelFor(x, y, width, height, (int currX, int currY, float progressValue, float[] values) =>
                {
                    float[] actionValues;
                    // The action transforms pixel spectra only; centre spectra are compared
                    // untransformed.
                    if (action == null)
                        actionValues = values;
                    else actionValues = action(currX, currY, values);
                    float distance = float.MaxValue;
                    int best = 0;
                    // Strict less-than keeps the lowest index on ties: distances {2, 1, 1} choose
                    // cluster 1, and a pixel with no distance below float.MaxValue gets cluster 0.
                    for (int i = 0; i < clusters; i++)
                    {
                        float dst = calcDistance(startClustersValues[i], actionValues);
                        if (dst < distance)
                        {
                            best = i;
                            distance = dst;
                        }
                    }
                    if(best != result[currX - x + (currY - y) * width])
                        result[currX - x + (currY - y) * width] = (byte)best;

                    // The thread whose increment reaches exactly interval subtracts it and
                    // reports, so with interval 1000 a report comes about every 1000 pixels.
                    if(Interlocked.Increment(ref index) == interval)
                    {
                        Interlocked.Add(ref index, -interval);
                        progress?.Invoke(iterition, iterations, progressValue, false);
                    }
                        

                }, 1, 1, supportBands, cts, () =>
                {
                    cancel?.Invoke();
                    isCancel = true;
                });
                // The last round stops here, so the centres stay the ones that produced the
                // returned labels.
                if (iterition == iterations - 1)
                    break;

                // Moves each centre to the integer mean of its pixels' region coordinates, summed
                // in long: pixels (0,0), (1,0), (3,2) give 4/3=1 and 2/3=0, so the centre becomes
                // (x+1, y). A cluster with no pixels keeps its old centre.
                for (int i = 0; i < clusters; i++)
                {
                    long clusterX = 0;
                    long clusterY = 0;
                    int count = 0;

                    for (int _y = 0; _y < height; _y++)
                    {
                        for (int _x = 0; _x < width; _x++)
                        {
                            if (result[_x + _y * width] != i)
                                continue;
                            clusterX += _x;
                            clusterY += _y;
                            count++;
                        }
                    }

                    if (count > 0)
                    {
                        long newX = x + clusterX / count;
                        long newY = y + clusterY / count;
                        startClusters[i] = new Point((int)newX, (int)newY);
                    }
                }

                progress?.Invoke(iterition, iterations, 1, false);
            }
            // Done report; a cancellation seen before the last round returns earlier and skips it.
            progress?.Invoke(iterations, iterations, 1, true);

            return result;
        }


        /// <summary>
        /// Same loop, but binningX and binningY go to ParallelFor, whose callback receives a list
        /// of points with one spectrum each; the block's spectra are averaged and every point in it
        /// gets one label.
        /// </summary>
        public override byte[] KMean(
            SpectralFile.SPE spe,
            int x,
            int y,
            int width,
            int height,
            int clusters,
            int iterations,
            Point[] startClusters,
            Func<float[], float[], float> calcDistance,
            int[] supportBands,
            Func<int, int, float[], float[]> action,
            Action<int, int, float, bool> progress,
            int interval,
            CancellationTokenSource cts,
            Action cancel,
            int binningX,
            int binningY
        )
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || clusters <= 1 || iterations <= 0 || startClusters.Length != clusters)
                throw new InvalidArgumentsException();
            var result = new byte[width * height];
            var startClustersValues = new List<float[]>();

            bool isCancel = false;
            for (int iterition = 0; iterition < iterations; iterition++)
            {
                if (isCancel)
                    return result;

                startClustersValues.Clear();
                spe.For(startClusters, (int clusterX, int clusterY, float[] values) =>
                {
                    if (supportBands == null)
                    {
                        startClustersValues.Add(values);
                        return;
                    }
                    var newValues = supportBands.Select(band => values[band]).ToArray();
                    startClustersValues.Add(newValues);
                });

                
                int index = 0;
                spe.ParallelFor(
                    x, y, width, height, (points, progressValue, values) =>
                    {
                        float[] spectrValue;
                        if(action != null)
                        for (int i = 0; i < points.Count; i++)
                        {
                            values[i] = action(points[i].X, points[i].Y, values[i]);
                        }
                        // Band-by-band mean of the block, its length taken from the first
                        // spectrum: {1, 3} and {3, 5} give {2, 4}.
                        spectrValue = new float[values[0].Length];
                        for (int i = 0; i < spectrValue.Length; i++)
                        {
                            float v = 0;
                            for(int j = 0; j < values.Count; j++)
                            {
                                v += values[j][i];
                            }
                            spectrValue[i] = v / values.Count;
                        }
                        float distance = float.MaxValue;
                        int best = 0;
                        for (int i = 0; i < clusters; i++)
                        {
                            float dst = calcDistance(startClustersValues[i], spectrValue);
                            if (dst < distance)
                            {
                                best = i;
                                distance = dst;
                            }
                        }
                        
                        foreach(var point in points)
                        {
                            if (best != result[point.X - x + (point.Y - y) * width])
                                result[point.X - x + (point.Y - y) * width] = (byte)best;

                            Interlocked.Increment(ref index);
                        }
                        // The counter grows by a whole block per callback and can step past
                        // interval, which >= still catches; with 2x2 binning and interval 1000 a
                        // report comes about every 250 blocks.
                        if (index >= interval)
                        {
                            Interlocked.Add(ref index, -interval);
                            progress?.Invoke(iterition, iterations, progressValue, false);
                        }
                    }, binningX,  binningY, supportBands, cts, () =>
                    {
                        cancel?.Invoke();
                        isCancel = true;
                    });


                if (iterition == iterations - 1)
                    break;

                for (int i = 0; i < clusters; i++)
                {
                    long clusterX = 0;
                    long clusterY = 0;
                    int count = 0;

                    for (int _y = 0; _y < height; _y++)
                    {
                        for (int _x = 0; _x < width; _x++)
                        {
                            if (result[_x + _y * width] != i)
                                continue;
                            clusterX += _x;
                            clusterY += _y;
                            count++;
                        }
                    }

                    if (count > 0)
                    {
                        long newX = x + clusterX / count;
                        long newY = y + clusterY / count;
                        startClusters[i] = new Point((int)newX, (int)newY);
                    }
                }

                progress?.Invoke(iterition, iterations, 1, false);
            }
            progress?.Invoke(iterations, iterations, 1, true);

            return result;
        }

        /// <summary>
        /// Spaces centres along the region's main diagonal without the corners: width 100, height
        /// 50, 3 clusters give fractions 1/4, 2/4, 3/4 and points (x+25, y+12), (x+50, y+25),
        /// (x+75, y+37), truncated.
        /// </summary>
        public override Point[] CreateDiagonalAverageClusters(int x, int y, int width, int height, int clusters)
        {
            Point[] result = new Point[clusters];

            for (int i = 0; i < clusters; i++)
            {
                float x1 = (i + 1) / (float)(clusters + 1) * width;
                float y1 = (i + 1) / (float)(clusters + 1) * height;
                result[i] = new Point(x + (int)x1, y + (int)y1);
            }

            return result;
        }

        public override Point[] CreateRgbAverageClusters(SpectralFile.SPE spe, int x, int y, int width, int height, int[] channels, (float, float, float) threshold, int clusters)
        {
            var grayBytes = new byte[width * height];

            // channels goes where other calls pass supportBands; values[0..2] are read as red,
            // green and blue, each divided by its threshold and scaled by 255, then averaged into
            // one gray byte.
            spe.ParallelFor(x, y, width, height, (_x, _y, progress, values) => {
                var r = Numbers.ToByte(values[0] / threshold.Item1 * 255f);
                var g = Numbers.ToByte(values[1] / threshold.Item2 * 255f);
                var b = Numbers.ToByte(values[2] / threshold.Item3 * 255f);
                grayBytes[_x - x + (_y - y) * width] = (byte)((r + g + b) / 3);
            }, 1, 1, channels);

            List<(Point, byte)> points = new List<(Point, byte)>();
            // Columns outer, rows inner; the descending sort is stable, so equally bright pixels
            // keep this column-by-column order.
            for (int i = 0; i < width; i++)
                for (int j = 0; j < height; j++)
                    points.Add((new Point(x + i, y + j), grayBytes[i + j * width]));

            points = points.OrderByDescending(v => v.Item2).ToList();

            Point[] results = new Point[clusters];
            for (int i = 0; i < clusters; i++)
            {
                // Picks rank (i+1)/(clusters+1) of the pixel count: 100 pixels and 4 clusters give
                // ranks 20, 40, 60, 80, brightest first.
                int place = (int)(((float)(i + 1) / (clusters + 1)) * points.Count);
                results[i] = points[place].Item1;
            }
            return results;
        }

        public override float[] SufaceRawToLineRaw(CorrectionData correctionData)
        {
            float[] result = new float[correctionData.Bands * correctionData.Samples];

            Parallel.For(0, correctionData.Lines, (i) => {
                float[] lineData = correctionData.GetLineData(i);
                // Lines are read in parallel but summed under a lock, since unsynchronised += on
                // shared floats could lose additions.
                lock (result)
                {
                    for (int j = 0; j < lineData.Length; j++)
                        result[j] += lineData[j];
                }
            });

            // Lines holding 4 and 6 at one position average to 5; with zero lines every element
            // becomes 0/0, which is NaN.
            for (int i = 0; i < result.Length; i++)
                result[i] /= correctionData.Lines;

            return result;
        }
        public override Matrix<float> GetCovarianceMatrix(SpectralFile.SPE spe, int x, int y, int width, int height,
            int[] supportBands = null,
            Action<float> onProgress = null,
            CancellationTokenSource cts = null, Action cancel = null
            )
        { 
            var incCov = new IncrementalCovarianceMatrix(supportBands?.Length ?? spe.Bands);
            // Parallel readers enqueue and one thread dequeues, so incCov is updated from that
            // single thread only.
            var dataQueue = new ConcurrentQueue<float[]>();

            bool threadRunning = true;
            Thread computeThread = new Thread(() => {
                // Keeps going until producers finish and the queue is drained, so nothing enqueued
                // before shutdown is dropped.
                while (threadRunning || !dataQueue.IsEmpty)
                {
                    if (dataQueue.TryDequeue(out float[] spectrum))
                    {
                        incCov.Update(spectrum);
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            });

            computeThread.Start();

            try
            {
                spe.ParallelFor(x, y, width, height, (cx, cy, progress, spectrum) => {
                    dataQueue.Enqueue(spectrum);
                    // Scanning maps to the first 90 percent; 1 is reported only after the
                    // covariance is computed.
                    onProgress?.Invoke(progress * 0.9f);
                }, cts: cts, cancel: cancel, supportBands: supportBands);
            }
            finally
            {
                // In the finally so the foreground worker is stopped and joined even when
                // ParallelFor throws; the join guarantees every queued spectrum reached incCov
                // before the covariance is read.
                threadRunning = false;

                computeThread.Join();
            }

            var covMatrix = incCov.ComputeCovariance();
            onProgress?.Invoke(1);
            return covMatrix;
        }

    }
}
