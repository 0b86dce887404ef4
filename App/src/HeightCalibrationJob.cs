using System.Collections.Generic;

/// <summary>
/// Last step of scale-and-ground with several markers (body joints) per frame: scales the camera
/// system so that the actor's measured height, the median over the region's frames of the vertical
/// extent of its valid inlier markers, becomes the first character's appearance height.
/// </summary>
internal sealed class HeightCalibrationJob : ObservableBase
{
    private readonly MotionProject project;
    private readonly CharacterViewport viewport;

    public HeightCalibrationJob(MotionProject project, CharacterViewport viewport)
    {
        this.project = project;
        this.viewport = viewport;
    }

    public override double ComputeValue()
    {
        return 1d;
    }

    public override void Execute()
    {
        var heights = new List<float>();
        for (int frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; frame++)
        {
            evveTix.MotionCapture.Calibration.CalibrationFrame calibrationFrame = project.GetCalibrationFrames()[frame];
            if (calibrationFrame == null)
                continue;
            float top = float.MinValue, bottom = float.MaxValue;
            for (int marker = 0; marker < project.GetMarkersPerFrame(); marker++)
            {
                if (calibrationFrame.MarkerPosition3DValid[marker] && calibrationFrame.IsInlier[marker])
                {
                    top = System.Math.Max(top, calibrationFrame.MarkerPosition3D[marker].Y);
                    bottom = System.Math.Min(bottom, calibrationFrame.MarkerPosition3D[marker].Y);
                }
            }
            if (top > bottom)
                heights.Add(top - bottom);
        }
        if (heights.Count > 0 && project.GetCharacters() != null && project.GetCharacters().Length > 0)
        {
            heights.Sort();
            float measured = heights[heights.Count / 2];
            ReprojectionAnalyzer.ScaleCameraSystem(project.GetCharacters()[0].Appearance.Height / measured, project);
            ReprojectionAnalyzer.RefreshState(project);
        }
        viewport.NotifyStateChanged();
        base.NotifyHandlers();
    }
}
