// Stand-in for the maker's math library (zalleLixMath): k-means clustering of feature vectors, written from its callers.
using System;
using System.Linq;

namespace zalleLixMath
{
    /// <summary>
    /// Lloyd's k-means over feature vectors, with k-means++ seeding; Cluster keeps the best of
    /// several seeded runs.
    /// </summary>
    public sealed class KMeansClustering
    {
        private readonly int clusterCount;
        private readonly double[][] data;
        private readonly int maxIterations;

        public KMeansClustering(int clusterCount, double[][] data, int maxIterations)
        {
            this.clusterCount = Math.Min(clusterCount, data.Length);
            this.data = data;
            this.maxIterations = maxIterations;
        }

        /// <summary>
        /// Returns the cluster of each sample. ids gives, per cluster, the sample nearest its
        /// centroid, and errors the mean distance of the cluster's samples to its centroid. Of the
        /// attempts, the one with the least total distance wins.
        /// </summary>
        public int[] Cluster(int attempts, out int[] ids, out double[][] centroids, out double[] errors)
        {
            int[] bestAssignment = new int[data.Length];
            double[][] bestCentroids = new double[clusterCount][];
            double bestTotal = double.PositiveInfinity;
            for (int attempt = 0; attempt < attempts && clusterCount > 0; attempt++)
            {
                var random = new Random(attempt);
                double[][] current = Seed(random);
                int[] assignment = new int[data.Length];
                for (int iteration = 0; iteration < maxIterations; iteration++)
                {
                    bool changed = Assign(current, assignment) || iteration == 0;
                    for (int c = 0; c < clusterCount; c++)
                    {
                        var members = Enumerable.Range(0, data.Length).Where(i => assignment[i] == c).ToArray();
                        // An empty cluster keeps its centroid.
                        if (members.Length > 0)
                            current[c] = Enumerable.Range(0, data[0].Length).Select(d => members.Average(i => data[i][d])).ToArray();
                    }
                    if (!changed)
                        break;
                }
                Assign(current, assignment);
                double total = Enumerable.Range(0, data.Length).Sum(i => Distance(data[i], current[assignment[i]]));
                if (total < bestTotal)
                {
                    bestTotal = total;
                    bestAssignment = assignment;
                    bestCentroids = current;
                }
            }

            centroids = bestCentroids;
            errors = new double[clusterCount];
            ids = new int[clusterCount];
            for (int c = 0; c < clusterCount; c++)
            {
                var members = Enumerable.Range(0, data.Length).Where(i => bestAssignment[i] == c).ToArray();
                errors[c] = members.Length > 0 ? members.Average(i => Distance(data[i], bestCentroids[c])) : 0;
                ids[c] = members.Length > 0 ? members.OrderBy(i => Distance(data[i], bestCentroids[c])).First() : -1;
            }
            return bestAssignment;
        }

        private double[][] Seed(Random random)
        {
            var centroids = new double[clusterCount][];
            centroids[0] = data[random.Next(data.Length)];
            for (int c = 1; c < clusterCount; c++)
            {
                // The next seed is drawn with probability proportional to the squared distance to
                // the nearest seed so far.
                double[] weights = data.Select(p => Enumerable.Range(0, c).Min(k => Square(Distance(p, centroids[k])))).ToArray();
                double pick = random.NextDouble() * weights.Sum();
                int chosen = 0;
                for (double sum = weights[0]; sum < pick && chosen < data.Length - 1; sum += weights[++chosen])
                {
                }
                centroids[c] = data[chosen];
            }
            return centroids.Select(p => (double[])p.Clone()).ToArray();
        }

        private bool Assign(double[][] centroids, int[] assignment)
        {
            bool changed = false;
            for (int i = 0; i < data.Length; i++)
            {
                int nearest = 0;
                for (int c = 1; c < clusterCount; c++)
                    if (Distance(data[i], centroids[c]) < Distance(data[i], centroids[nearest]))
                        nearest = c;
                changed |= assignment[i] != nearest;
                assignment[i] = nearest;
            }
            return changed;
        }

        private static double Distance(double[] a, double[] b)
        {
            double sum = 0;
            for (int d = 0; d < a.Length; d++)
                sum += Square(a[d] - b[d]);
            return Math.Sqrt(sum);
        }

        private static double Square(double x) => x * x;
    }
}
