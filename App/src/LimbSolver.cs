/*
 * Extends the base solver by giving the eight arm and leg joints AngleDegrees limits on all three
 * axes. Each sample is post-processed by smoothing the spine and reading back constraint
 * rotations.
 */
using evveTix.CharacterAnimation;

public sealed class LimbSolver : IkSolverBase
{
	protected override void ApplyOptions(CharacterViewport options)
	{
		// This must run first, because the base creates the Solver that these calls add to.
		base.ApplyOptions(options);
		Character3D c = setup.GetSelectedCharacter();
		Solver.AddJointConstraint(c.LShoulder, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
		Solver.AddJointConstraint(c.RShoulder, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
		Solver.AddJointConstraint(c.LForearm, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
		Solver.AddJointConstraint(c.RForearm, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
		Solver.AddJointConstraint(c.LThigh, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
		Solver.AddJointConstraint(c.RThigh, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
		Solver.AddJointConstraint(c.LShin, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
		Solver.AddJointConstraint(c.RShin, AngleDegrees, AngleDegrees, AngleDegrees, options.JointLimitsType);
	}
	public override void FillSample(double[] a, PoseStore b)
	{
		base.FillSample(a, b);
		SmoothSpine(b);
		// The count is read at call time, so it includes the clavicle pair only when shoulder
		// tracking was enabled.
		int n = Solver.GetConstraintCount();
		ReadConstraintRotations(ref n, a, b);
	}
}
