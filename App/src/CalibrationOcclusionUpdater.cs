/*
 * Rebuilds, for each calibration frame in the project's region of interest, a camera-by-marker
 * occlusion grid and a per-marker inlier flag from the groups in a PointCloudGrouping, then
 * notifies handlers. A marker counts as an inlier when any group's occupancy is set for that frame
 * and marker. Each entry of such a group's extents is used as a camera index, and that camera is
 * marked unoccluded unless the frame reports the marker as misdetected there. Every other camera
 * stays occluded.
 */
using System;

// Marker set의 occlusion과 inlier 변수 생성
internal sealed class CalibrationOcclusionUpdater : ObservableBase
{
    private MotionProject project;
    private CharacterViewport viewport;
    private PointCloudGrouping grouping;
    public CalibrationOcclusionUpdater(MotionProject motionProject, CharacterViewport characterViewport, PointCloudGrouping pointGrouping)
    {
        project = motionProject;
        grouping = pointGrouping;
        viewport = characterViewport;
    }
    public override double ComputeValue()
    {
        // A constant, independent of project state.
        return 10.0;
    }
    public override void Execute()
    {
        int i;
        evveTix.MotionCapture.Calibration.CalibrationFrame frame;
        int f, m;
        int notnulljj = 0;
        int inlCnt = 0;
        // Both ends of the region are inclusive; frames with no calibration entry are skipped and
        // left untouched.
        for (f = project.RegionOfInterest.BeginFrame; f <= project.RegionOfInterest.EndFrame; ++f)
        {
            if (project.GetCalibrationFrames()[f] != null)
            {
                ++notnulljj;
                frame = project.GetCalibrationFrames()[f];
                // A new grid replaces any earlier one, so results never carry over between runs;
                // its first dimension is the camera count and its second the markers per frame.
                frame.Occlusion = new bool[project.GetCameras().Count, project.GetMarkersPerFrame()];
                for (i = 0; i < project.GetMarkersPerFrame(); ++i)
                {
                    frame.IsInlier[i] = false;
                    // Every camera starts as occluded; only groups covering this marker in this
                    // frame clear entries below.
                    for (int mm = 0; mm < frame.Occlusion.GetLength(0); ++mm) frame.Occlusion[mm, i] = true;
                    for (m = 0; m < grouping.GetGroupCount(); ++m)
                    {
                        var mset = grouping.GetGroup(m);
                        if (!mset.occupancy[f, i]) continue;

                        frame.IsInlier[i] = true;
                        foreach (var markerID in mset.extents)
                        {
                            // Values from extents index the first dimension of Occlusion, so each
                            // must be below the camera count.
                            if (!frame.IsMisdetected(markerID, i))
                            {
                                frame.Occlusion[markerID, i] = false;
                            }
                        }
                    }
                    if (frame.IsInlier[i]) inlCnt++;
                }
            }
        }
        // Handlers are notified once, after all frames are processed, not per frame.
        base.NotifyHandlers();
        return;
    }
}
