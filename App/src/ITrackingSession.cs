/// <summary>
/// Read-only session view; TrackingOptions is a struct, so its getter returns a copy that callers
/// cannot write through.
/// </summary>
public interface ITrackingSession
{
    IMotionSource[] ICharacterMocaps { get; }
    TrackingOptions TrackingOptions { get; }
    int CharacterCount { get; }
    App.Views.JointLimits.JointLimitsType JointLimitsTypeAsEnum { get; }
    int GetCurrentFrameIndex();
    PoseStore CurrentMocapFrame { get; }
    int TrajectoryFilterPasses { get; }
    bool HasDepth { get; }
}
