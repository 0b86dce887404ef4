/// <summary>
/// Sets up a pose modifier: it fixes the cost function options, builds a solver for the selected
/// character and pose with the root and both thighs constrained, adds both arms as segments,
/// computes bone targets and sets step sizes, then hands over to the base setup. Solving is capped
/// at 50 iterations.
/// </summary>
public sealed class PoseConstraintSetup : RagdollPoseModifier
{
	public override int GetMaxIterations()
	{
		return 50;
	}
	protected override void ApplyOptions(CharacterViewport viewport)
	{
		viewport.CostFunctionOptions.SetToggleValue(CostFunctionKind.Fast);
		viewport.CostFunctionOptions.SetActive(true);
		viewport.CostFunctionOptions.SetVisible(false);
		viewport.CostFunctionOptions.SetLocked(false);
		evveTix.CharacterAnimation.Character3D character3D = setup.GetSelectedCharacter();
		Solver = new CharacterPoseApplier(character3D, setup.GetSelectedPose(), 0.001, 0.001, 0.001);
		Solver.AddJointConstraint(character3D.Root, 0f, 0.1f, 0f, viewport.JointLimitsType);
		Solver.AddJointConstraint(character3D.LThigh, 0f, 1f, 0f, viewport.JointLimitsType);
		Solver.AddJointConstraint(character3D.RThigh, 0f, 1f, 0f, viewport.JointLimitsType);
		Segments.Add(character3D.LeftArm);
		Segments.Add(character3D.RightArm);
		ComputeBoneTargets(viewport.JointLimitsType);
		PositionStep = 0.01f;
		// 2 degrees is about 0.0349 radians per rotation step, paired with a 0.01 position step.
		RotationStep = SharpDX.MathUtil.DegreesToRadians(2f);
		base.ApplyOptions(viewport);
	}
}
