/*
 * Sets up a pose solve limited to neck and head. It fixes the cost-function option, builds a
 * CharacterPoseApplier that has no root translation parameters, then adds constraints. Which
 * constraints it adds depends on whether the video carries depth.
 */
using evveTix.CharacterAnimation;

public sealed class NeckHeadConstraint : PoseSolverBase
{
    protected float HeadWeight = 1f;
    protected double Tolerance = 0.01;
    protected float SpineWeight = 1f;
    protected float ArmWeight = 0.3f;

    public NeckHeadConstraint()
    {
    }

    /// <summary>
    /// Adds two features for each constraint to the base count, and none when Constraints is null.
    /// </summary>
    public override int GetFeatureCount() => base.GetFeatureCount() + (Constraints == null ? 0 : Constraints.Count * 2);

    public override int GetOutputCount() => 128;

    public override int GetMaxIterations() => 30;

    protected override void ApplyOptions(CharacterViewport opt)
    {
        base.ApplyOptions(opt);
        opt.CostFunctionOptions.SetToggleValue(CostFunctionKind.WMA_Damp_Pose_Damp);
        opt.CostFunctionOptions.SetActive(true);
        opt.CostFunctionOptions.SetVisible(true);
        opt.CostFunctionOptions.SetLocked(false);

        Character3D defaultSkelet = setup.GetSelectedCharacter();
        Pose3D def = setup.GetSelectedPose();
        // All three translation scales are zero, so the applier reads only joint rotation
        // parameters.
        Solver = new CharacterPoseApplier(defaultSkelet, def, 0d, 0d, 0d);
        // With depth, neck and head both get weighted constraints. Without depth, the head instead
        // gets a joint limit on the applier, with k 1, kMinK 3 and kMaxK 1.
        if (opt.IsDepthVideo)
        {
            AddConstraint(setup.GetSelectedCharacter().Neck, HeadWeight);
            AddConstraint(setup.GetSelectedCharacter().Head, HeadWeight);
        }
        else
        {
            AddConstraint(setup.GetSelectedCharacter().Neck, HeadWeight);
            Solver.AddJointConstraint(defaultSkelet.Head, 1f, 3f, 1f, opt.JointLimitsType);
        }
    }

    public override void OnPoseApplied(Pose3D p)
    {
    }
}
