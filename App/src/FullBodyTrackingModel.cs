/*
 * Sets up a pose solver for full-body tracking and unpacks each frame's model data into the pose.
 * ApplyOptions must run first: it creates the constraint solver and the forearm and shin solvers
 * that GetFeatureCount and FillSample use, plus either foot constraints or captured foot
 * orientations. GetFeatureCount adds up the values that FillSample later reads in order, starting
 * at Solver.GetConstraintCount(): legs first, then arms in a layout chosen by the camera and spine
 * options, then head rotations. OnPoseApplied then corrects feet, toes and hands after each solve.
 */
using SharpDX;
using evveTix.CharacterAnimation;

public class FullBodyTrackingModel : PoseSolverBase
{
    /// <summary>
    /// Derived from jointLimitDegrees in ApplyOptions, so 1 degree gives about 0.01745.
    /// </summary>
    protected float jointLimitRadians;
    private ArmSolver mLeftArmCharacterSkeleton;
    private ArmSolver mRightArmCharacterSkeleton;
    private ShinTracker mLeftLegCharacterSkeleton;
    private ShinTracker mRightLegCharacterSkeleton;
    private Quaternion mInitialLeftFootOrientation;
    private Quaternion mInitialRightFootOrientation;
    protected float basePositionWeight = 0.01f;
    protected float jointLimitDegrees = 1f;
    protected float rootPositionLimit = 0.5f;
    protected float rootRotationLimit = 1f;
    protected float chestLimit = 0.2f;
    protected float footLimit = 1f;

    public FullBodyTrackingModel()
    {
    }

    public override int GetOutputCount()
    {
        return 128;
    }

    public override int GetMaxIterations()
    {
        // Starts at 100 and adds 50 each for shoulder and head tracking, so with both enabled the
        // result is 200.
        int capacity = 100;
        if (scene.ShoulderTrackingEnabled)
        {
            capacity += 50;
        }
        if (scene.HeadTrackingEnabled)
        {
            capacity += 50;
        }

        return capacity;
    }

    public override int GetFeatureCount()
    {
        int capacity = base.GetFeatureCount();

        // Two values for each added constraint, and a null list adds nothing.
        capacity += ((Constraints == null ? 0 : Constraints.Count * 2));

        // Each branch's counts must match what FillSample reads under the same options, or
        // FillSample's index runs past or short of the data.
        if (options.IsDepthCameraVideo)
        {
            capacity += mLeftArmCharacterSkeleton.ShoulderIndex;
            capacity += mRightArmCharacterSkeleton.ShoulderIndex;
            if (options.HorizontalTorsoMovement == evveTix.MotionCapture.SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                // The extra value is the length that FillSample reads once and shares between both
                // arms.
                capacity += 1;
            }
        }
        else
        {
            capacity += this.mLeftArmCharacterSkeleton.ElbowIndex;
            capacity += this.mRightArmCharacterSkeleton.ElbowIndex;
        }

        // The total is a plain sum, so it need not follow FillSample's order of legs before arms.
        capacity += mLeftLegCharacterSkeleton.DataLength;
        capacity += mRightLegCharacterSkeleton.DataLength;

        return capacity;
    }

    protected override void ApplyOptions(CharacterViewport solverOptions)
    {
        solverOptions.CostFunctionOptions.SetExternalForceType(CostFunctionKind.NoForce);
        solverOptions.CostFunctionOptions.SetExtremityNumAuto(true);
        // Hand and foot extremities both stay in the cost, while ShoulderTrackingModel removes the
        // hands.
        solverOptions.CostFunctionOptions.SetRemoveHandExtremity(false);
        solverOptions.CostFunctionOptions.SetRemoveFootExtremity(false);

        Character3D character = setup.GetCharacter();

        jointLimitRadians = MathUtil.DegreesToRadians(jointLimitDegrees);

        // The same weight, 0.01 by default, is passed for all three arguments.
        Solver = new CharacterPoseApplier(character, setup.GetSourcePose(), basePositionWeight,
            basePositionWeight,
            basePositionWeight);
        Solver.AddJointConstraint(character.Root, rootPositionLimit, rootRotationLimit, rootPositionLimit, solverOptions.JointLimitsType);
        Solver.AddJointConstraint(character.Chest, chestLimit, chestLimit, chestLimit, solverOptions.JointLimitsType);

        // These solvers must exist before GetFeatureCount or FillSample runs, because both use
        // them without null checks.
        mLeftArmCharacterSkeleton = new ArmSolver(character.LForearm, jointLimitDegrees);
        mRightArmCharacterSkeleton = new ArmSolver(character.RForearm, jointLimitDegrees);

        mLeftLegCharacterSkeleton = new ShinTracker(character.LShin, jointLimitDegrees);
        mRightLegCharacterSkeleton = new ShinTracker(character.RShin, jointLimitDegrees);

        // Slipping feet get solver constraints with zero as the third limit. Otherwise each foot's
        // absolute rotation in the source pose is stored so that FillSample can hold the foot at
        // that orientation.
        if (options.IsSlipFootEnabled)
        {
            Solver.AddJointConstraint(character.LFoot, footLimit, footLimit, 0.0F, solverOptions.JointLimitsType);
            Solver.AddJointConstraint(character.RFoot, footLimit, footLimit, 0.0F, solverOptions.JointLimitsType);
        }
        else
        {
            mInitialLeftFootOrientation = character.LFoot.GetAbsoluteRotation(setup.GetSourcePose());
            mInitialRightFootOrientation = character.RFoot.GetAbsoluteRotation(setup.GetSourcePose());
        }

        // Head constraints are added before base.ApplyOptions runs.
        ConfigureHead(solverOptions);

        base.ApplyOptions(solverOptions);

        // The clavicle and shin set-up runs after the base set-up, against the same source pose.
        mLeftArmCharacterSkeleton.SolveClavicle(setup.GetSourcePose());
        mRightArmCharacterSkeleton.SolveClavicle(setup.GetSourcePose());
        mLeftLegCharacterSkeleton.SetInitialOrientation(setup.GetSourcePose());
        mRightLegCharacterSkeleton.SetInitialOrientation(setup.GetSourcePose());
    }

    /// <summary>
    /// With depth video, both neck and head go through AddConstraint, which adds to Constraints and
    /// so to GetFeatureCount. Otherwise only the neck does, and the head becomes a solver joint
    /// constraint with jointLimitDegrees for all three limits.
    /// </summary>
    public virtual void ConfigureHead(CharacterViewport solverOptions)
    {
        if (solverOptions.HeadTrackingEnabled)
        {
            if (solverOptions.IsDepthVideo)
            {
                this.AddConstraint(setup.GetCharacter().Neck, this.jointLimitDegrees);
                this.AddConstraint(setup.GetCharacter().Head, this.jointLimitDegrees);
                return;
            }
            this.AddConstraint(setup.GetCharacter().Neck, this.jointLimitDegrees);
            this.Solver.AddJointConstraint(setup.GetCharacter().Head, this.jointLimitDegrees, this.jointLimitDegrees, this.jointLimitDegrees, solverOptions.JointLimitsType);
        }
    }

    public override void FillSample(double[] modelData, PoseStore currentFrame)
    {
        base.FillSample(modelData, currentFrame);
        this.SmoothSpine(currentFrame);
        // This class's values start after the slots read by the base, one per solver constraint.
        int index = Solver.GetConstraintCount();
        this.mLeftLegCharacterSkeleton.SetConstraint(modelData, ref index, currentFrame.KeyPose1);
        this.mRightLegCharacterSkeleton.SetConstraint(modelData, ref index, currentFrame.KeyPose1);

        if (options.IsDepthCameraVideo)
        {
            if (options.HorizontalTorsoMovement == evveTix.MotionCapture.SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                // In this layout one shared length value comes first, then each arm takes five
                // values, for 1 + 5 + 5 = 11 in all.
                float len = (float)modelData[index++];
                this.mLeftArmCharacterSkeleton.ApplyArmTargetWithAngles(currentFrame.KeyPose1,
                    (float)modelData[index++], (float)modelData[index++], (float)modelData[index++],
                    (float)modelData[index++], (float)modelData[index++], len);
                this.mRightArmCharacterSkeleton.ApplyArmTargetWithAngles(currentFrame.KeyPose1,
                    (float)modelData[index++], (float)modelData[index++], (float)modelData[index++],
                    (float)modelData[index++], (float)modelData[index++], len);
            }
            else
            {
                this.mLeftArmCharacterSkeleton.ReadArmTarget(modelData, ref index, currentFrame.KeyPose1);
                this.mRightArmCharacterSkeleton.ReadArmTarget(modelData, ref index, currentFrame.KeyPose1);
            }
        }
        else
        {
            // Without depth camera video, each arm takes four consecutive values.
            this.mLeftArmCharacterSkeleton.ApplyArmTarget(currentFrame.KeyPose1,
                (float)modelData[index++], (float)modelData[index++], (float)modelData[index++],
                (float)modelData[index++]);
            this.mRightArmCharacterSkeleton.ApplyArmTarget(currentFrame.KeyPose1,
                (float)modelData[index++], (float)modelData[index++], (float)modelData[index++],
                (float)modelData[index++]);
        }

        if (this.options.HeadTrackingEnabled)
        {
            // Head rotations come last and advance the same index.
            this.ReadConstraintRotations(ref index, modelData, currentFrame);
        }

        // Runs after the arm and leg targets are applied, so the feet keep their captured
        // orientation whatever the legs now do.
        if (!this.options.IsSlipFootEnabled)
        {
            Character3D character = setup.GetCharacter();

            ApplyFootRotation(character.LFoot, currentFrame.KeyPose1, mInitialLeftFootOrientation);
            ApplyFootRotation(character.RFoot, currentFrame.KeyPose1, mInitialRightFootOrientation);
        }
    }

    /// <summary>
    /// Sets the bone's local rotation to the inverse of its parent's absolute rotation times the
    /// target, which makes the bone's absolute rotation equal aOrientation. Pose rotations are
    /// indexed by bone depth.
    /// </summary>
    protected void ApplyFootRotation(Bone3D aBone, Pose3D aPose, Quaternion aOrientation)
    {
        Quaternion invP = Quaternion.Invert(aBone.Parent.GetAbsoluteRotation(aPose));
        Quaternion q = invP * aOrientation;

        aPose.Rotations[aBone.GetDepth()] = q;
    }

    public override void SetInitialPose(Pose3D currentPose)
    {
        base.SetInitialPose(currentPose);
    }

    public override void OnPoseApplied(Pose3D currentPose)
    {
        // Foot constraints run before the limit passes.
        ApplyFootConstraints(currentPose);
        ApplyFootLimits(currentPose);
        ApplyToeLimits(currentPose);
        ApplyHandLimits(currentPose);
    }

    protected void ApplyFootConstraints(Pose3D currentPose)
    {
        if (!options.IsSlipFootEnabled)
        {
            Character3D character = setup.GetCharacter();
            Pose3D tpose = character.TPose;
            // With fixed feet, each foot's local rotation is reset to the T-pose, then each shin
            // is optimised again with a zero threshold. PoseOptimizer only changes a shin bent
            // less than 15 degrees.
            currentPose.Rotations[character.LFoot.GetDepth()] = tpose.Rotations[character.LFoot.GetDepth()];
            currentPose.Rotations[character.RFoot.GetDepth()] = tpose.Rotations[character.RFoot.GetDepth()];
            PoseOptimizer.Optimize(setup.GetCharacter().LShin, currentPose, 0f, setup.GetSolverOptions().JointLimitsType);
            PoseOptimizer.Optimize(setup.GetCharacter().RShin, currentPose, 0f, setup.GetSolverOptions().JointLimitsType);
        }
    }
}
