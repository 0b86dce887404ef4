using System.Linq;

/// <summary>
/// Picks the next camera triple of the trifocal pass automatically and adds it to the shared
/// grouping, in place of the fixed triple {i, i+1, i+2}: of the triples that take in at least one
/// camera not yet grouped (and, once there are groups, keep one grouped camera to link to), the one
/// seeing the most markers together in the region of interest wins. A triple sharing fewer than
/// minimumSharedMarkers markers is not taken; frames are scanned up to maximumFrames from the
/// region's start. The range of the relative calibration that follows is not used here.
/// </summary>
internal sealed class CameraSyncAligner : ObservableBase
{
    private readonly MotionProject project;
    private readonly CharacterViewport viewport;
    private readonly PointCloudGrouping grouping;
    private readonly int minimumSharedMarkers;
    private readonly int maximumFrames;

    public CameraSyncAligner(MotionProject project, CharacterViewport viewport, PointCloudGrouping grouping, int minimumSharedMarkers, float range, int maximumFrames)
    {
        this.project = project;
        this.viewport = viewport;
        this.grouping = grouping;
        this.minimumSharedMarkers = minimumSharedMarkers;
        this.maximumFrames = maximumFrames;
    }

    public override double ComputeValue()
    {
        return 1d;
    }

    public override void Execute()
    {
        int begin = project.RegionOfInterest.BeginFrame;
        int end = System.Math.Min(project.RegionOfInterest.EndFrame + 1, begin + maximumFrames);
        int cameraCount = project.GetCameras().Count;
        int[] best = null;
        int bestCount = minimumSharedMarkers - 1;
        for (int a = 0; a < cameraCount; a++)
            for (int b = a + 1; b < cameraCount; b++)
                for (int c = b + 1; c < cameraCount; c++)
                {
                    int[] triple = new int[] { a, b, c };
                    if (!triple.Any(x => grouping.candidates.Contains(x)))
                        continue;
                    if (grouping.selected.Length > 0 && !triple.Any(x => grouping.selected.Contains(x)))
                        continue;
                    int count = ReprojectionAnalyzer.CountValidMarkersInRange(project, begin, end, triple);
                    if (count > bestCount)
                    {
                        bestCount = count;
                        best = triple;
                    }
                }
        if (best != null)
            grouping.AddGroup(best);
        viewport.NotifyStateChanged();
        base.NotifyHandlers();
    }
}
