/*
 * Before handlers are notified, copies the selected camera's field of view to every camera or
 * averages each with it, and builds costs from a field-of-view adjuster over the given camera
 * indices.
 */
using evveTix.Optics;

internal sealed class CameraFovAverager : RelativeCalibration
{
    internal enum FovBlendMode
    {
        None = 0,
        CopySelected = 1,
        Average = 2
    }

    private readonly FovBlendMode mBlendMode;

    public CameraFovAverager(MotionProject project, CharacterViewport viewport, float weight, PointCloudGrouping grouping, int iterations, FovBlendMode blendMode)
        : base(project, viewport, weight, grouping, iterations)
    {
        mBlendMode = blendMode;
    }

    protected override void NotifyHandlers()
    {
        if (mBlendMode != FovBlendMode.None)
        {
            // The first selected frame indexes the camera list, and its value is read once before
            // the loop, so the selected camera averages with itself and keeps its value; with
            // Average, another camera at 40 becomes 50 when the selected one is 60.
            float selectedFov = CalibrationSession.GetCameras()[SelectedFrames[0]].FieldOfViewInDegrees;
            foreach (Camera camera in CalibrationSession.GetCameras())
            {
                camera.FieldOfViewInDegrees = mBlendMode == FovBlendMode.Average
                    ? (camera.FieldOfViewInDegrees + selectedFov) / 2f
                    : selectedFov;
            }
        }
        base.NotifyHandlers();
    }

    protected override CalibrationCost CreateLoader(int[] cameraIndices)
    {
        return new FieldOfViewAdjuster(CalibrationSession, ProcessHost.ContentManagers, cameraIndices);
    }
}
