using System;
using evveTix.Optics;
using SharpDX.Toolkit.Content;

/// <summary>
/// Calibration cost that also tunes the camera sync delays.
/// </summary>
internal class DelayAdjustedCameraSet : CalibrationCost
{
    /// <summary>
    /// Defines the weight of the delay parameters.
    /// </summary>
    protected float SyncWeight;

    /// <summary>
    /// Defines the initial delays.
    /// </summary>
    private float[] initialDelays;

    /// <summary>
    /// Initializes a new instance of the <see cref="DelayAdjustedCameraSet"/> class.
    /// </summary>
    /// <param name="project">The project.</param>
    /// <param name="contents">The content managers.</param>
    /// <param name="indices">The camera indices.</param>
    /// <param name="fineTuning">Whether the finer settings are used.</param>
    public DelayAdjustedCameraSet(MotionProject project, ContentManager[] contents, int[] indices, bool fineTuning)
        : base(project, contents, indices, false)
    {
        // Fine tuning uses 0.02 for both confidence values and the sync weight; coarse uses 0.05,
        // 0.1 and 0.1.
        this.confidenceHigh = fineTuning ? 0.02f : 0.05f;
        this.confidenceLow = fineTuning ? 0.02f : 0.1f;
        this.SyncWeight = fineTuning ? 0.02f : 0.1f;
        // Delays are read from the project once, so ApplyParameters offsets from the starting
        // values and not from the previous step.
        this.initialDelays = new float[this.cameraIndices.Length];
        for (var i = 0; i < indices.Length; i++)
        {
            this.initialDelays[i] = project.GetCameras()[this.cameraIndices[i]].SyncDelay;
        }
    }

    /// <summary>
    /// Gets the feature count.
    /// </summary>
    /// <returns>The count.</returns>
    public override int GetFeatureCount()
    {
        // One extra parameter per camera except the first, which keeps its delay as the reference;
        // e.g. 4 cameras add 3.
        return base.GetFeatureCount() + this.cameraIndices.Length - 1;
    }

    /// <summary>
    /// Applies the parameters, including the delays.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    protected override void ApplyParameters(double[] parameters)
    {
        base.ApplyParameters(parameters);
        // Starts at 1 so the first camera's delay is never changed.
        for (var i = 1; i < this.cameraIndices.Length; i++)
        {
            // Camera i reads parameter base count plus i minus 1; e.g. with 20 base features and
            // sync weight 0.1, camera 2 gets its start delay plus 0.1 times parameter 21.
            this.calibration.GetCameras()[this.cameraIndices[i]].SyncDelay = this.initialDelays[i] + this.SyncWeight * (float)parameters[base.GetFeatureCount() + i - 1];
        }
    }

    /// <summary>
    /// Gets the penalty of the camera.
    /// </summary>
    /// <param name="camera">The camera.</param>
    /// <returns>The <see cref="double"/>.</returns>
    protected override double FovPenalty(Camera camera)
    {
        var num = base.FovPenalty(camera);
        // Delays within plus or minus 2 add nothing; each unit beyond adds 10000, e.g. a delay of
        // 2.5 adds 5000.
        if (Math.Abs(camera.SyncDelay) > 2f)
        {
            num += (Math.Abs(camera.SyncDelay) - 2f) * 10000d;
        }

        return num;
    }
}
