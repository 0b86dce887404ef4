using System;

/// <summary>
/// Depth view of a height grid region for BlobFinder: qwh takes the depths of a region in
/// millimetres (the negated heights), qwi reads one cell, qwj is the smallest depth of the region's
/// non-empty cells and qwl one past the largest, so qwl - qwj is never zero once a cell was taken.
/// </summary>
internal sealed class atr
{
    private readonly int width;
    private readonly int[] depths;
    private int minDepth;
    private int maxDepth;

    public atr(int width, int height)
    {
        this.width = width;
        depths = new int[width * height];
        qwg();
    }

    /// <summary>
    /// Clears the taken depths and the range.
    /// </summary>
    public void qwg()
    {
        Array.Clear(depths, 0, depths.Length);
        minDepth = int.MaxValue;
        maxDepth = int.MinValue;
    }

    /// <summary>
    /// Takes the depths of the region [x, x + w) x [y, y + h) of the grid; the range covers this
    /// region only.
    /// </summary>
    public void qwh(HeightGrid grid, int x, int y, int w, int h)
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

    public int qwi(int u, int v)
    {
        return depths[u + v * width];
    }

    public int qwj()
    {
        return minDepth;
    }

    public int qwl()
    {
        return maxDepth;
    }
}
