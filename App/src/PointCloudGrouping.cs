/*
 * Tracks groups of point ids, each built into a VoxelGrid from its first three ids, and keeps two
 * id lists in step. selected holds every id used by any group, without duplicates. candidates
 * holds the ids not yet used, starting as 0 to pointCount - 1.
 */
using System;
using System.Linq;

internal sealed class PointCloudGrouping
{
    public readonly int pointCount;
    public int[] selected;
    public int[] candidates;
    public int[] excluded;
    public readonly int dimension;
    private readonly VoxelGrid[] groups;
    private readonly int resolution;
    private int groupCount;
    public PointCloudGrouping(int numPoints, int numDimensions, int gridResolution)
    {
        pointCount = numPoints;
        dimension = numDimensions;
        selected = new int[0];
        candidates = Enumerable.Range(0, pointCount).ToArray();
        // Room for pointCount - 2 groups; fewer than 2 points makes construction throw, and
        // AddGroup throws once the array is full.
        groups = new VoxelGrid[pointCount - 2];
        groupCount = 0;
        resolution = gridResolution;
    }

    public int GetGroupCount()
    {
        return groupCount;
    }
    public VoxelGrid GetGroup(int masID)
    {
        return groups[masID];
    }
    public void AddGroup(int[] marIDs)
    {
        var h = new { marIDs };
        int i = groupCount;
        groupCount = i + 1;
        // Only the first three ids shape the grid, but every id passed updates selected and
        // candidates; arrays shorter than three throw here.
        groups[i] = new VoxelGrid(h.marIDs[0], h.marIDs[1], h.marIDs[2], dimension, resolution);
        selected = selected.Concat(h.marIDs).Distinct().ToArray();
        candidates = candidates.Where(x => !h.marIDs.Contains(x)).ToArray();
    }
}
