using System;

/// <summary>
/// Depth view of a height grid region for BlobFinder: LoadRegion takes the depths of a region in
/// millimetres (the negated heights), GetDepth reads one cell, GetMinDepth is the smallest depth of
/// the region's non-empty cells and GetMaxDepth one past the largest, so GetMaxDepth - GetMinDepth
/// is never zero once a cell was taken.
/// </summary>
internal sealed class DepthViewCache
{
    private readonly int width;
    private readonly int[] depths;
    private int minDepth;
    private int maxDepth;

    public DepthViewCache(int width, int height)
    {
        this.width = width;
        depths = new int[width * height];
        Clear();
    }

    /// <summary>
    /// Clears the taken depths and the range.
    /// </summary>
    public void Clear()
    {
        Array.Clear(depths, 0, depths.Length);
        minDepth = int.MaxValue;
        maxDepth = int.MinValue;
    }

    /// <summary>
    /// Takes the depths of the region [x, x + w) x [y, y + h) of the grid; the range covers this
    /// region only.
    /// </summary>
    public void LoadRegion(HeightGrid grid, int x, int y, int w, int h)
    {
        minDepth = int.MaxValue;
        maxDepth = int.MinValue;
        for (int v = y; v < y + h; v++)
        {
            for (int u = x; u < x + w; u++)
            {
                int depth = -grid.Heights[u + v * grid.Width];
                depths[u + v * width] = depth;
                if (depth == 0)
                    continue;
                minDepth = Math.Min(minDepth, depth);
                maxDepth = Math.Max(maxDepth, depth + 1);
            }
        }
    }

    public int GetDepth(int u, int v)
    {
        return depths[u + v * width];
    }

    public int GetMinDepth()
    {
        return minDepth;
    }

    public int GetMaxDepth()
    {
        return maxDepth;
    }
}
