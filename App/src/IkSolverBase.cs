/*
 * Sets up an inverse-kinematics pose solver: ApplyOptions configures the viewport's cost-function
 * options, builds a CharacterPoseApplier for the selected character and pose, and registers joint
 * constraints. SetInitialPose then copies T-pose rotations for the end joints. Subclasses rely on
 * Solver and AngleDegrees being ready once the base ApplyOptions returns.
 */
using SharpDX;
using evveTix.CharacterAnimation;

public abstract class IkSolverBase : PoseSolverBase
{
	protected float AngleRadians;
	/// <summary>
	/// Kept in degrees for the constraint calls; ApplyOptions derives AngleRadians from it, so the
	/// default of 1 gives about 0.01745.
	/// </summary>
	protected float AngleDegrees = 1.0f;
	protected float Tolerance = 1e-2f;
	protected float RootStiffness = 1.0f;
	public override int GetOutputCount() => 128;
	public override int GetMaxIterations() => 100;
	protected override void ApplyOptions(CharacterViewport options)
	{
		base.ApplyOptions(options);
		AngleRadians = MathUtil.DegreesToRadians(AngleDegrees);
		options.CostFunctionOptions.SetToggleValue(CostFunctionKind.Disabled);
		options.CostFunctionOptions.SetActive(true);
		options.CostFunctionOptions.SetVisible(true);
		options.CostFunctionOptions.SetLocked(false);
		Character3D c = setup.GetSelectedCharacter();
		// Solver is replaced on every call, so constraints here and in subclasses must be added
		// after this line.
		Solver = new CharacterPoseApplier(c, setup.GetSelectedPose(), Tolerance, Tolerance, Tolerance);
		Solver.AddJointConstraint(c.Root, 0.1f, RootStiffness, 0.1f, options.JointLimitsType);
		Solver.AddJointConstraint(c.Chest, 0.1f, 0.1f, 0.1f, options.JointLimitsType);
		if (options.ShoulderTrackingEnabled)
		{
			Solver.AddJointConstraint(c.RClavicle, 0.0f, 0.0f, 0.3f, options.JointLimitsType);
			Solver.AddJointConstraint(c.LClavicle, 0.0f, 0.0f, 0.3f, options.JointLimitsType);
		}
		AddConstraint(c.LShoulder, AngleDegrees);
		AddConstraint(c.RShoulder, AngleDegrees);
		AddConstraint(c.LForearm, AngleDegrees);
		AddConstraint(c.RForearm, AngleDegrees);
		AddConstraint(c.LThigh, AngleDegrees);
		AddConstraint(c.RThigh, AngleDegrees);
		AddConstraint(c.LShin, AngleDegrees);
		AddConstraint(c.RShin, AngleDegrees);
	}
	public override void SetInitialPose(evveTix.CharacterAnimation.Pose3D a)
	{
		base.SetInitialPose(a);
		// Clavicle rotations are copied only when trajectory smoothing is off, while feet and toes
		// always are.
		if (!options.SmoothTrajectory)
		{
			CopyTPoseRotation(a, setup.GetSelectedCharacter().RClavicle); CopyTPoseRotation(a, setup.GetSelectedCharacter().LClavicle);
		}
		CopyTPoseRotation(a, setup.GetSelectedCharacter().RFoot); CopyTPoseRotation(a, setup.GetSelectedCharacter().LFoot);
		CopyTPoseRotation(a, setup.GetSelectedCharacter().RToe); CopyTPoseRotation(a, setup.GetSelectedCharacter().LToe);
	}
}
