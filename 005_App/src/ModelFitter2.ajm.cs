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
        s.CostFunctionOptions.__na8f3c8505cc3bb089e4b11bd(CostFunctionKind.Default);
        s.CostFunctionOptions.__n36f0ff8e76c79de524971992(true);
        s.CostFunctionOptions.__n1e29a79014f2e06f3a6aceb7(true);
        s.CostFunctionOptions.__ne980b626835fd15884f2e759(false);
        var c = setup.slp();
        Solver = new CharacterPoseApplier(c, setup.slq(), 0.001, 0.001, 0.001);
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
