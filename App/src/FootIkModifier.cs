/*
 * A pose solver that adds inverse kinematics for both feet on top of the base solver. ApplyOptions
 * sets the cost-function options, builds a CharacterPoseApplier, one TwoBoneIkSolver per shin and
 * joint constraints on both feet, then gives each foot solver the pose from setup. FillSample lets
 * the base fill the sample, then reads both foot solvers' values from the buffer after the
 * constraint entries. After each pose is applied, foot limits are enforced and then toe limits.
 */
using SharpDX;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport;

public class FootIkModifier : PoseSolverBase
{
    protected float angleRadians;
    private TwoBoneIkSolver leftFootSolver;
    private TwoBoneIkSolver rightFootSolver;
    protected float angleDegrees = 1f;
    protected float footWeight = 1f;

    public FootIkModifier()
        : base()
    {
    }
    public override int GetOutputCount() { return 128; }
    public override int GetMaxIterations() { return 1 * 50; }
    /// <summary>
    /// The count is the base count, plus two per constraint when Constraints exists, plus each foot
    /// solver's MaxIterations. It reads the foot solvers, so ApplyOptions must have created them
    /// first.
    /// </summary>
    public override int GetFeatureCount() {
        return base.GetFeatureCount()
            + (Constraints != null ? 2 * Constraints.Count : 0)
            + leftFootSolver.MaxIterations
            + rightFootSolver.MaxIterations;
    }
    protected override void ApplyOptions(CharacterViewport options)
    {
        base.ApplyOptions(options);

        options.CostFunctionOptions.__na8f3c8505cc3bb089e4b11bd(CostFunctionKind.OnJointAngleOnly);
        options.CostFunctionOptions.__n36f0ff8e76c79de524971992(true);
        options.CostFunctionOptions.__n1e29a79014f2e06f3a6aceb7(false);
        options.CostFunctionOptions.__ne980b626835fd15884f2e759(false);

        evveTix.CharacterAnimation.Character3D ch = setup.slp();

        // angleDegrees defaults to 1, which gives about 0.01745 radians.
        angleRadians = SharpDX.MathUtil.DegreesToRadians(this.angleDegrees);
        Solver = new CharacterPoseApplier(ch, setup.slq(), 0d, 0d, 0d);
        
        leftFootSolver = new TwoBoneIkSolver(ch.LShin, this.angleDegrees);
        rightFootSolver = new TwoBoneIkSolver(ch.RShin, this.angleDegrees);
        Solver.AddJointConstraint(ch.LFoot, footWeight, footWeight, 0f, options.JointLimitsType);
        Solver.AddJointConstraint(ch.RFoot, footWeight, footWeight, 0f, options.JointLimitsType);

        leftFootSolver.ApplyPose(setup.slq());
        rightFootSolver.ApplyPose(setup.slq());
    }
    public override void FillSample(double[] x, PoseStore y)
    {
        base.FillSample(x, y);
        
        // Reading starts right after the solver's constraint entries. The left foot reads first
        // and advances pos, then the right foot reads from where the left one stopped.
        int pos = Solver.GetConstraintCount();
        leftFootSolver.SolveFromBuffer(x, ref pos, y.KeyPose1);
        rightFootSolver.SolveFromBuffer(x, ref pos, y.KeyPose1);
    }

    /// <summary>
    /// Deliberately empty: no initial pose is set.
    /// </summary>
    public override void SetInitialPose(Pose3D pose)
    {
    }
    public override void OnPoseApplied(Pose3D pose)
    {
        this.ApplyFootLimits(pose);
        this.ApplyToeLimits(pose);
    }
}
