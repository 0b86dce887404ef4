using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Defines the <see cref="DefaultTuningProfile" />.
/// </summary>
public sealed class DefaultTuningProfile : PoseEditorBase
{
    /// <summary>
    /// Gets the sample capacity.
    /// </summary>
    /// <returns>The capacity.</returns>
    public override int SampleCapacity()
    {
        // A fixed capacity of 350 samples for this profile.
        return 350;
    }

    /// <summary>
    /// Sets the default tolerances.
    /// </summary>
    /// <param name="viewport">The viewport.</param>
    protected override void ApplyDefaults(CharacterViewport viewport)
    {
        // One shared tolerance of 0.001 is applied to five fields, while wkr gets the finer 1e-05.
        float tolerance = 0.001f;
        this.wkr = 1e-05f;
        this.wks = tolerance;
        this.nrp = tolerance;
        this.nrq = tolerance;
        this.nrr = tolerance;
        this.nrs = tolerance;
        // The base call comes last so it sees the values set above.
        base.ApplyDefaults(viewport);
    }

    /// <summary>
    /// Applies the pose.
    /// </summary>
    /// <param name="context">The pose.</param>
    public override void ApplyPose(Pose3D context)
    {
        this.sxe(context);
    }
}
