/// <summary>
/// Integer bounds on a grid. Empty is all zeros.
/// </summary>
internal struct GridExtents
{
    public static readonly GridExtents Empty = new GridExtents(0, 0, 0, 0);
    private readonly int minX;
    private readonly int minY;
    private readonly int maxX;
    private readonly int maxY;

    public GridExtents(int minX, int minY, int maxX, int maxY)
    {
        this.minX = minX;
        this.minY = minY;
        this.maxX = maxX;
        this.maxY = maxY;
    }

    public int GetMinX()
    {
        return minX;
    }

    public int GetMinY()
    {
        return minY;
    }

    public int GetMaxX()
    {
        return maxX;
    }

    public int GetMaxY()
    {
        return maxY;
    }

    /// <summary>
    /// A zero max on either axis counts as empty, whatever the minimums are.
    /// </summary>
    public bool IsEmpty()
    {
        return GetMaxX() == 0 || GetMaxY() == 0;
    }
}
