/*
 * Sets up a pose solver whose joint constraints suit upper-body tracking, and reads head rotations
 * for each frame from the model data. ApplyOptions creates the solver and constrains the root and
 * chest, the clavicles when shoulder tracking is on, the shoulders, forearms, thighs and shins,
 * and the feet when they may slip, before passing the options to the base class. FillSample
 * applies the base sample, smooths the spine, aligns the clavicles unless the video comes from a
 * depth camera, and reads head rotations after the solver's constraint slots. OnPoseApplied then
 * applies foot, toe and hand limits.
 */
using System;
using SharpDX;
using evveTix.CharacterAnimation;

public sealed class ShoulderTrackingModel : PoseSolverBase
{
    protected float angleLimitRadians;
    protected float shoulderLimit = 1f;
    protected float spineLimit = 1f;
    protected float footLimit = 1f;
    protected float basePositionWeight = 0.01f;
    protected float rootLimit = 1f;

    public ShoulderTrackingModel()
    {
    }

    public override int GetOutputCount()
    {
        return 128;
    }

    public override int GetMaxIterations()
    {
        // Fixed at 100 whatever tracking options are set.
        return 100;
    }

    public override int GetFeatureCount()
    {
        int capacity = base.GetFeatureCount();
        // Two values for each added constraint, and a null list adds nothing. With depth video and
        // head tracking, the neck and head constraints add four.
        capacity += (Constraints == null ? 0 : Constraints.Count * 2);

        return capacity;
    }

    protected override void ApplyOptions(CharacterViewport solverOptions)
    {
        solverOptions.CostFunctionOptions.SetExternalForceType(CostFunctionKind.NoForce);
        solverOptions.CostFunctionOptions.SetExtremityNumAuto(true);
        // Hand extremities are removed from the cost here, while the feet stay.
        solverOptions.CostFunctionOptions.SetRemoveHandExtremity(true);
        solverOptions.CostFunctionOptions.SetRemoveFootExtremity(false);

        Character3D character = setup.GetCharacter();

        Solver = new CharacterPoseApplier(character, setup.GetSourcePose(),
           basePositionWeight, basePositionWeight,
           basePositionWeight);
        // Root and chest get 0.1 for their first and third limits.
        Solver.AddJointConstraint(character.Root, 0.1f, rootLimit, 0.1f, solverOptions.JointLimitsType);
        Solver.AddJointConstraint(character.Chest, 0.1f, 0.1f, 0.1f, solverOptions.JointLimitsType);

        if (solverOptions.ShoulderTrackingEnabled)
        {
            // Clavicles are limited only through the third value, 0.3.
            Solver.AddJointConstraint(character.RClavicle, 0, 0, 0.3F, solverOptions.JointLimitsType);
            Solver.AddJointConstraint(character.LClavicle, 0, 0, 0.3F, solverOptions.JointLimitsType);
        }

        // The first shoulder limit comes from the source pose through GetShoulderLimit, not from
        // shoulderLimit.
        float leftShoulderThreshold = GetShoulderLimit(character.LShoulder);
        Solver.AddJointConstraint(character.LShoulder, leftShoulderThreshold, this.shoulderLimit, shoulderLimit, solverOptions.JointLimitsType);
        float rightShoulderThreshold = GetShoulderLimit(character.RShoulder);
        Solver.AddJointConstraint(character.RShoulder, rightShoulderThreshold, shoulderLimit, shoulderLimit, solverOptions.JointLimitsType);
        // Forearms and shins are limited only through the second value.
        Solver.AddJointConstraint(character.LForearm, 0, shoulderLimit, 0, solverOptions.JointLimitsType);
        Solver.AddJointConstraint(character.RForearm, 0, shoulderLimit, 0f, solverOptions.JointLimitsType);
        Solver.AddJointConstraint(character.LThigh, shoulderLimit, shoulderLimit, shoulderLimit, solverOptions.JointLimitsType);
        Solver.AddJointConstraint(character.RThigh, shoulderLimit, shoulderLimit, shoulderLimit, solverOptions.JointLimitsType);
        Solver.AddJointConstraint(character.LShin, 0f, shoulderLimit, 0f, solverOptions.JointLimitsType);
        Solver.AddJointConstraint(character.RShin, 0f, shoulderLimit, 0f, solverOptions.JointLimitsType);

        if (options.IsSlipFootEnabled)
        {
            Solver.AddJointConstraint(character.LFoot, footLimit,
                footLimit, 0.0F, solverOptions.JointLimitsType);
            Solver.AddJointConstraint(character.RFoot, footLimit,
                footLimit, 0.0F, solverOptions.JointLimitsType);
        }

        // 1 degree gives about 0.01745 radians.
        angleLimitRadians = MathUtil.DegreesToRadians(shoulderLimit);
        if (this.options.HeadTrackingEnabled)
        {
            // Only depth video adds neck and head constraints, so otherwise head tracking adds no
            // constraint here.
            if (solverOptions.IsDepthVideo)
            {
                this.AddConstraint(setup.GetCharacter().Neck, this.shoulderLimit);
                this.AddConstraint(setup.GetCharacter().Head, this.shoulderLimit);
            }
        }

        base.ApplyOptions(solverOptions);
    }

    /// <summary>
    /// Measures the angle between the bone's joint direction and its first child's joint direction
    /// turned by that child's source-pose rotation, then maps it to 1 + 2·exp(−angle²/400). An
    /// angle of 0 gives 3, 20 degrees gives 1 + 2/e ≈ 1.74, and wide angles approach 1.
    /// </summary>
    protected float GetShoulderLimit(Bone3D bone)
    {
        Vector3 v0 = bone.Joint.GetDirection();
        Vector3 v1 = Vector3.Transform(bone.Children[0].Joint.GetDirection(), setup.GetSourcePose().Rotations[bone.Children[0].GetDepth()]);
        float vo = Math.Abs(VectorAngles.AngleBetweenDegrees(v0, v1));
        return 1f + 2f * (float)Math.Exp(-vo * vo / 400);
    }

    public override void FillSample(double[] modelData, PoseStore currentFrame)
    {
        base.FillSample(modelData, currentFrame);
        this.SmoothSpine(currentFrame);
        if (!this.options.IsDepthCameraVideo)
        {
            this.AlignClavicles(currentFrame);
        }
        if (this.options.HeadTrackingEnabled)
        {
            // Head rotations start after one slot per solver constraint.
            int index = Solver.GetConstraintCount();
            this.ReadConstraintRotations(ref index, modelData, currentFrame);
        }
    }

    public override void SetInitialPose(Pose3D currentPose)
    {
        base.SetInitialPose(currentPose);
    }

    /// <summary>
    /// Unlike the full-body model, no foot-constraint step runs before the limits.
    /// </summary>
    public override void OnPoseApplied(Pose3D currentPose)
    {
        ApplyFootLimits(currentPose);
        ApplyToeLimits(currentPose);
        ApplyHandLimits(currentPose);
    }
}
