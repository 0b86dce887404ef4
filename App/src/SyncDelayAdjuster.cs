/*
 * Extends extrinsics refinement with one sync-delay parameter per camera group. The constructor
 * records each camera's starting sync delay. ApplyParameters resets every camera to that starting
 * value and then adds its group's scaled parameter. Each evaluation therefore starts from the
 * initial delays instead of adding onto the previous step.
 */
using evveTix;
using evveTix.MotionCapture;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport;
using MC = evveTix.MotionCapture;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using cytaRia;

internal sealed class SyncDelayAdjuster : ExtrinsicsRefiner
{
    protected float delayScale;
    private float[] initialSyncDelays;
    public SyncDelayAdjuster(MotionProject project, SharpDX.Toolkit.Content.ContentManager[] _cms, int[][] frameIndices, int[] recordingId, float _secondsPerVideoFrame, bool unidirectional)
        : base(project, _cms, frameIndices, recordingId, _secondsPerVideoFrame, unidirectional)
    {
        // One-directional runs use a smaller step: a parameter of 1 shifts the delay by 0.02
        // instead of 0.1.
        this.delayScale = unidirectional ? 0.02f : 0.1f;
        this.initialSyncDelays = new float[cameraIndices.Length];
        for (int c = 0; c < cameraIndices.Length; c++)
            this.initialSyncDelays[c] = project.GetCameras()[cameraIndices[c]].SyncDelay;
    }
    public override int GetFeatureCount()
    {
        return base.GetFeatureCount() + CameraCount();
    }
    protected override void ApplyParameters(double[] x)
    {
        base.ApplyParameters(x);
        for (int c = 0; c < cameraIndices.Length; c++)
            this.calibration.GetCameras()[cameraIndices[c]].SyncDelay = initialSyncDelays[c];
        // Group r's parameter sits at index base.GetFeatureCount() + r, after the base features.
        // Every camera in that group gets the same shift.
        for (int r = 0; r < CameraCount(); r++)
            for (int c = 0; c < CameraGroups[r].Length; c++)
            {
                this.calibration.GetCameras()[CameraGroups[r][c]].SyncDelay += delayScale * (float)x[base.GetFeatureCount() + r];
            }
    }
}
