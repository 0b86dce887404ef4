using evveTix.MotionCapture;

/// <summary>
/// This is a plain value struct, so copies don't share state. JointLimitsMode only matters
/// alongside LimitJoints.
/// </summary>
public struct TrackingOptions
{
    public bool UseDepth;
    public bool UseColor;
    public bool SmoothTrajectory;
    public bool TrackHands;
    public SpineTrackingOptions SpineOptions;
    public bool PredictPose;
    public bool LimitJoints;
    public App.Views.JointLimits.JointLimitsType JointLimitsMode;
    public PredictionType PredictionMode;
    public TrackingFlags Calibration;
    public bool IsPlaybackMode;
    public SolverOptions Solver;
}

/// <summary>
/// The pose solver's options inside TrackingOptions, a plain value struct like it.
/// </summary>
public struct SolverOptions
{
    public bool UseLimbLength;
}
