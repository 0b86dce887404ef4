/*
 * Groups items bottom-up. Each item starts as its own cluster, and each pass over all cluster
 * pairs merges the closest allowed pair, until a pass merges nothing. Pairs are ranked by single
 * linkage, the smallest item-to-item distance from the callback, and that value is cached per
 * ordered pair of cluster references. A merge is allowed when complete linkage (the largest
 * distance) is within the cost limit and the combined size is within the size limit, or whenever
 * either side is below the minimum size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class HierarchicalClusterer
{
    /// <summary>
    /// Upper bound on a merge's complete-linkage distance; the constructor's float.MaxValue leaves
    /// it effectively unbounded.
    /// </summary>
    private float maxCost;
    private int maxClusterSize;
    private int minClusterSize;

    public HierarchicalClusterer()
    {
        SetMaxCost(float.MaxValue);
        SetMaxClusterSize(int.MaxValue);
        SetMinClusterSize(1);
    }

    public float GetMaxCost() => maxCost;

    public void SetMaxCost(float value) => maxCost = value;

    public int GetMaxClusterSize() => maxClusterSize;

    public void SetMaxClusterSize(int value) => maxClusterSize = value;

    public int GetMinClusterSize() => minClusterSize;

    public void SetMinClusterSize(int value) => minClusterSize = value;

    public IReadOnlyList<Cluster<T>> Agglomerate<T>(IReadOnlyCollection<T> items, Func<T, T, float> distCallback)
    {
        // Every item becomes a one-item cluster, so linkage never sees an empty cluster; an empty
        // collection returns an empty list after one pass with no merge.
        List<Cluster<T>> clusters = Enumerable.Select(items, Cluster<T>.FromItem).ToList();
        // Keys pair cluster objects, and an entry stays valid until one of its clusters gains
        // items.
        var distanceCache = new Dictionary<Tuple<Cluster<T>, Cluster<T>>, float>();
        int numClustersBefore;

        do {
            numClustersBefore = clusters.Count;
            var best = new BestMerge<T> {Cost = float.PositiveInfinity};

            for (var i = 0; i < clusters.Count; ++i) {
                var firstCluster = clusters[i];

                for (int j = i + 1; j < clusters.Count; j++) {
                    var secondCluster = clusters[j];
                    var key = Tuple.Create(firstCluster, secondCluster);
                    if (!distanceCache.TryGetValue(key, out var distance)) {
                        distance = Cluster<T>.MinLinkage(firstCluster, secondCluster, distCallback);
                        distanceCache.Add(key, distance);
                    }
                    // Pairs no closer than the current best skip the costlier MaxLinkage call; on
                    // a tie the earlier pair is kept.
                    if (distance >= best.Cost) continue;
                    float maxDistance = Cluster<T>.MaxLinkage(firstCluster, secondCluster, distCallback);
                    bool withinLimits = firstCluster.CountItems() + secondCluster.CountItems() <= GetMaxClusterSize() && maxDistance <= GetMaxCost();
                    bool tooSmall = firstCluster.CountItems() < GetMinClusterSize() || secondCluster.CountItems() < GetMinClusterSize();
                    // An undersized side bypasses both limits: with minimum size 3, a one-item
                    // cluster may join even when the sum exceeds the maximum size or the cost
                    // limit.
                    if (withinLimits | tooSmall) {
                        best.Left = firstCluster;
                        best.Right = secondCluster;
                        best.Cost = distance;
                    }
                }
            }

            if (best.Cost < float.PositiveInfinity) {
                // The right cluster's items move into the left one, which survives and keeps its
                // place in the list.
                best.Left.Items.AddRange(best.Right.Items);
                clusters.Remove(best.Right);

                // Only entries involving the grown left cluster go stale; ToList snapshots the
                // keys because removing while enumerating them would throw.
                foreach (var key in distanceCache.Keys
                    .Where(key => key.Item1 == best.Left || key.Item2 == best.Left)
                    .ToList()) distanceCache.Remove(key);
            }
        } while (clusters.Count < numClustersBefore);

        return clusters;
    }

    public sealed class Cluster<T>
    {
        public readonly List<T> Items = new List<T>();

        public int CountItems() => Items.Count;

        public static Cluster<T> FromItem(T item)
        {
            var cluster = new Cluster<T>();
            cluster.Items.Add(item);
            return cluster;
        }

        /// <summary>
        /// Scores every cross pair: a 2-item and a 3-item cluster cost six callback calls.
        /// </summary>
        public static float MinLinkage(Cluster<T> first, Cluster<T> second, Func<T, T, float> distCallback) =>
            Enumerable.Min(
                Enumerable.SelectMany(first.Items, aItem => second.Items, (aItem, bItem) => new Pair2<T, T>(aItem, bItem)),
                pair => distCallback(pair.GetFirst(), pair.GetSecond())
            );

        public static float MaxLinkage(Cluster<T> first, Cluster<T> second, Func<T, T, float> distCallback) =>
            Enumerable.Max(
                Enumerable.SelectMany(first.Items, aItem => second.Items, (aItem, bItem) => new Pair2<T, T>(aItem, bItem)),
                pair => distCallback(pair.GetFirst(), pair.GetSecond())
            );
    }

    private struct BestMerge<T>
    {
        public Cluster<T> Left;
        public Cluster<T> Right;
        public float Cost;
    }
}
