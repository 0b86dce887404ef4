/*
 * Sets fixed solver parameters for a ragdoll pose modifier: ten outputs per feature, 60
 * iterations, default cost function options, a pose applier for the selected character and pose,
 * and small step sizes.
 */
using SharpDX;

internal abstract class SkeletonSolverBase : RagdollPoseModifier
{
	public override int GetOutputCount()
	{
		// Four features give 40 outputs.
		return GetFeatureCount() * 10;
	}

	public override int GetMaxIterations()
	{
		return 60;
	}

	protected override void ApplyOptions(CharacterViewport a)
	{
		a.CostFunctionOptions.SetToggleValue(default(CostFunctionKind));
		a.CostFunctionOptions.SetActive(true);
		a.CostFunctionOptions.SetVisible(true);
		a.CostFunctionOptions.SetLocked(false);
		Solver = new CharacterPoseApplier(setup.GetSelectedCharacter(), setup.GetSelectedPose(), 0d, 0d, 0d);
	}

	protected override void ComputeBoneTargets(Animation2.JointLimits.JointLimitsType a)
	{
		base.ComputeBoneTargets(a);

		PositionStep = 0.001f;
		LegPositionStep = 0.001f;
		// 0.3 degrees is about 0.0052 radians.
		RotationStep = MathUtil.DegreesToRadians(0.3f);
	}
}
