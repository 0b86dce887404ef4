/*
 * Caps iterations at 250, sets Tolerance and Epsilon before base.ApplyOptions runs, and answers
 * each applied pose with ApplyFootLimits.
 */
using evveTix.CharacterAnimation;

public sealed class SolverSettings : PoseSequence
{
    public override int GetMaxIterations()
    {
        return 250;
    }

    protected override void ApplyOptions(CharacterViewport orientation)
    {
        this.Tolerance = 0.0001;
        this.Epsilon = 0.01f;
        base.ApplyOptions(orientation);
    }

    public override void OnPoseApplied(Pose3D pose)
    {
        this.ApplyFootLimits(pose);
    }
}
