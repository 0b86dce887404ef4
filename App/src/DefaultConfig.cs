using evveTix.CharacterAnimation;

/// <summary>
/// Provides the default pose sequence settings.
/// </summary>
public sealed class DefaultConfig : PoseSequence
{
    /// <summary>
    /// Sets the default tolerances before applying the options.
    /// </summary>
    protected override void ApplyOptions(CharacterViewport viewport)
    {
        // Defaults are set before the base call so the options it applies can still override them.
        Tolerance = 0.001;
        Epsilon = 0.1f;
        base.ApplyOptions(viewport);
    }

    /// <summary>
    /// Ignores applied poses.
    /// </summary>
    public override void OnPoseApplied(Pose3D pose)
    {
    }
}
