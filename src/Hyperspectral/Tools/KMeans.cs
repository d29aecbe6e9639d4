/*
 * Groups 2-D points into a fixed number of clusters with the k-means scheme, using a
 * caller-supplied distance function. Each pass assigns every point to its nearest centroid in
 * parallel, then moves each centroid to the integer mean of its members. The last pass only
 * assigns. Results come back as DataPoint wrappers in input order, with Index holding the cluster
 * number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Hyperspectral.Tools
{
    public class KMeans
    {
        public class DataPoint
        {
            public Point Point { get; set; }
            /// <summary>
            /// Cluster number, an index into the centroid list; it is 0 before the first pass.
            /// </summary>
            public int Index { get; set; }
        }

        public static List<DataPoint> Cluster(List<Point> points, int count, int iterations, Func<Point, Point, float> calcDistance, Action<float, bool> progress = null, List<Point> initCentroids = null)
        {
            if (count < 2 || iterations < 1)
            {
                throw new ArgumentException();
            }
            if (initCentroids != null && initCentroids.Count != count)
            {
                throw new ArgumentException();
            }

            var data = points.Select(v => new DataPoint() { Index = 0, Point = v }).ToList();
            List<Point> centroids = initCentroids != null ? new List<Point>(initCentroids) : InitCentroids(points, count);

            for (int i = 0; i < iterations; i++)
            {
                long calcCount = 0;
                // Each parallel body writes only data[k] and only reads centroids, which change
                // only after the loop finishes.
                Parallel.For(0, data.Count, (k) =>
                {
                    double minDistance = double.MaxValue;
                    int minDistanceCentroidIndex = 0;

                    for (int j = 0; j < centroids.Count; j++)
                    {
                        var distance = calcDistance(data[k].Point, centroids[j]);

                        // The strict comparison keeps the lowest centroid index on ties.
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            minDistanceCentroidIndex = j;
                        }
                    }
                    //改变簇的Index
                    if (minDistanceCentroidIndex != data[k].Index)
                    {
                        data[k].Index = minDistanceCentroidIndex;
                    }
                    var value = Interlocked.Increment(ref calcCount);
                    // Reports about every 1% of points, with a step of 1 when there are fewer than
                    // 100 points. The value is (pass + done fraction)/iterations, so pass 1 of 4
                    // half done gives 0.375.
                    if (value % Math.Max(1, points.Count / 100) == 0)
                    {
                        progress?.Invoke((i + (float)value / data.Count) / iterations, false);
                    }

                });

                if (i == iterations - 1)
                {
                    //最后一次只进行最短距离，更新簇
                    break;
                }


                //  更新重心
                for (int j = 0; j < centroids.Count; j++)
                {
                    var validData = data.Where(v => v.Index == j).ToList();


                    // An empty cluster keeps its previous centroid. The mean is summed in long and
                    // truncated by integer division, so X values 1 and 2 give 1.
                    if (validData.Count > 0)
                    {
                        long totalX = validData.Sum(v => (long)v.Point.X);
                        long totalY = validData.Sum(v => (long)v.Point.Y);

                        centroids[j] = new Point((int)(totalX / validData.Count), (int)(totalY / validData.Count));
                    }
                }
            }
            progress?.Invoke(1, true);
            return data;
        }

        private static List<Point> InitCentroids(List<Point> points, int count)
        {
            List<Point> ret = new List<Point>();
            for (int i = 0; i < count; i++)
            {
                // Picks evenly spaced points in input order: 100 points and count 3 give indices
                // 25, 50 and 75. An empty list makes points[0] throw.
                float index = (float)(i + 1) / (float)(count + 1) * points.Count;
                ret.Add(points[(int)index]);
            }
            return ret;
        }
    }
}
