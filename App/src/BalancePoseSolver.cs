using evveTix.CharacterAnimation;

/// <summary>
/// Balance fitting moves only the root and thighs with small steps, with both arms as extra
/// segments.
/// </summary>
public sealed class BalancePoseSolver : RagdollPoseModifier
{
    public override int GetMaxIterations()
    {
        return 100;
    }
    protected override void ApplyOptions(CharacterViewport s)
    {
        s.CostFunctionOptions.SetToggleValue(CostFunctionKind.Default);
        s.CostFunctionOptions.SetActive(true);
        s.CostFunctionOptions.SetVisible(true);
        s.CostFunctionOptions.SetLocked(false);
        var c = setup.GetSelectedCharacter();
        Solver = new CharacterPoseApplier(c, setup.GetSelectedPose(), 0.001, 0.001, 0.001);
        // Root gets a small second limit and thighs a larger one; the meaning of each slot belongs
        // to AddJointConstraint.
        Solver.AddJointConstraint(c.Root, 0, 0.1f, 0, s.JointLimitsType);
        Solver.AddJointConstraint(c.LThigh, 0, 5, 0, s.JointLimitsType);
        Solver.AddJointConstraint(c.RThigh, 0, 5, 0, s.JointLimitsType);
        Segments.Add(c.LeftArm);
        Segments.Add(c.RightArm);

        ComputeBoneTargets(s.JointLimitsType);
        PositionStep = 0.005f;
        RotationStep = SharpDX.MathUtil.DegreesToRadians(1);
        // The base runs last so that it sees the solver, segments and steps set above.
        base.ApplyOptions(s);
    }
}
