/// <summary>
/// One group of a PointCloudGrouping: the three cameras calibrated together (extents) and, for
/// each frame and marker, whether the marker was a valid inlier after the group's relative
/// calibration (occupancy).
/// </summary>
internal sealed class VoxelGrid
{
    public readonly int[] extents;
    public readonly bool[,] occupancy;

    public VoxelGrid(int first, int second, int third, int frameCount, int markerCount)
    {
        extents = new int[] { first, second, third };
        occupancy = new bool[frameCount, markerCount];
    }
}
