/*
 * Sets up and runs a pose solver for a tracked character, turning each solver parameter vector
 * into joint rotations for a frame. ApplyOptions builds the joint solver, the arm and shin helpers
 * and the foot targets from the calibration flags. It must run before GetFeatureCount or
 * FillSample, which use those helpers. GetFeatureCount sizes the parameter vector from the same
 * flags that FillSample uses to read it block by block through a shared cursor. OnPoseApplied then
 * resets and limits the feet, toes and hands on the result.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;

public class CharacterPoseTracker : PoseSolverBase
{
    /// <summary>
    /// Set in ApplyOptions from maxAngleDegrees, where 1 degree gives about 0.01745 radians.
    /// </summary>
    protected float maxAngleRadians;
    private ArmSolver _leftWristController;
    private ArmSolver _rightWristController;
    private ShinTracker _leftShinController;
    private ShinTracker _rightShinController;
    private Quaternion _leftShinQuaternion;
    private Quaternion _rightShinQuaternion;

    protected float minJointWeight = 0.01f;
    protected float maxAngleDegrees = 1.0f;
    protected float rootLimitWeight = 0.5f;
    protected float rootLimitScale = 1.0f;
    protected float chestLimitWeight = 0.2f;
    protected float footLimitWeight = 1.0f;

    public CharacterPoseTracker() : base()
    {
    }

    public override int GetOutputCount()
    {
        return 128;
    }

    public override int GetMaxIterations()
    {
        var cc = options.Calibration;
        // The base is 100 iterations. Add 50 when shoulder tracking is on and either arm is
        // calibrated, and 50 more when head tracking is on and the head is calibrated, so both
        // give 200 before ScaleToSpeed.
        int count = 100;
        if (scene.ShoulderTrackingEnabled == true)
        {
            if (cc.LeftArm == true || cc.RightArm == true)
            {
                count += 50;
            }
        }
        if (scene.HeadTrackingEnabled == true)
        {
            if (cc.Head == true)
            {
                count += 50;
            }
        }
        return ScaleToSpeed(count);
    }

    public override int GetFeatureCount()
    {
        var cc = options.Calibration;
        int count = base.GetFeatureCount();

        // Each constraint adds two values, and a null list adds none.
        count += Constraints == null ? 0 : Constraints.Count * 2;

        // The per-limb terms below follow the same flags that FillSample checks, so a change to a
        // branch here goes with a change to the matching reads there.
        if (options.SmoothTrajectory == true)
        {
            if (cc.LeftArm == true)
            {
                count += _leftWristController.ShoulderIndex;
            }
            if (cc.RightArm == true)
            {
                count += _rightWristController.ShoulderIndex;
            }
            // One extra value for the flexibility that both arms share; FillSample reads it once,
            // before either arm's block.
            if (options.SpineOptions == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE && (cc.LeftArm == true || cc.RightArm == true))
            {
                count += 1;
            }
        }
        else
        {
            // Without arm tracking each forearm reads four values in FillSample, so
            // ElbowIndex must equal four.
            if (cc.LeftArm == true)
            {
                count += _leftWristController.ElbowIndex;
            }
            if (cc.RightArm == true)
            {
                count += _rightWristController.ElbowIndex;
            }
        }

        // Shin blocks are counted by ValueCount, and FillSample reads shins first, before the
        // arm blocks.
        if (cc.LeftLeg == true)
        {
            count += _leftShinController.ValueCount;
        }
        if (cc.RightLeg == true)
        {
            count += _rightShinController.ValueCount;
        }

        return count;
    }

    protected override void ApplyOptions(CharacterViewport smoother)
    {
        base.ApplyOptions(smoother);
        smoother.CostFunctionOptions.SetToggleValue(CostFunctionKind.FarrinMethod);
        smoother.CostFunctionOptions.SetActive(true);
        smoother.CostFunctionOptions.SetVisible(false);
        smoother.CostFunctionOptions.SetLocked(false);
        var model = setup.GetSelectedCharacter();
        maxAngleRadians = SharpDX.MathUtil.DegreesToRadians(maxAngleDegrees);
        var cc = options.Calibration;
        // With the torso calibrated, the solver gets small minimum weights plus constraints on the
        // root and chest. Otherwise all three weights are zero and no torso constraint is added.
        if (cc.Torso == true)
        {
            Solver = new CharacterPoseApplier(model, setup.GetSelectedPose(), minJointWeight, minJointWeight, minJointWeight);
            Solver.AddJointConstraint(model.Root, rootLimitWeight, rootLimitScale, rootLimitWeight, smoother.JointLimitsType);
            Solver.AddJointConstraint(model.Chest, chestLimitWeight, chestLimitWeight, chestLimitWeight, smoother.JointLimitsType);
        }
        else
        {
            Solver = new CharacterPoseApplier(model, setup.GetSelectedPose(), 0d, 0d, 0d);
        }
        _leftWristController = new ArmSolver(model.LForearm, maxAngleDegrees);
        _rightWristController = new ArmSolver(model.RForearm, maxAngleDegrees);

        _leftShinController = new ShinTracker(model.LShin, maxAngleDegrees);
        _rightShinController = new ShinTracker(model.RShin, maxAngleDegrees);

        // With depth, each calibrated foot is constrained in the solver with zero as its third
        // weight. Without depth, the feet's absolute rotations in the selected pose are stored
        // instead and applied again in FillSample.
        if (options.UseDepth == true)
        {
            if (cc.LeftLeg == true)
            {
                Solver.AddJointConstraint(model.LFoot, footLimitWeight, footLimitWeight, 0f, smoother.JointLimitsType);
            }
            if (cc.RightLeg == true)
            {
                Solver.AddJointConstraint(model.RFoot, footLimitWeight, footLimitWeight, 0f, smoother.JointLimitsType);
            }
        }
        else
        {
            _leftShinQuaternion = model.LFoot.GetAbsoluteRotation(setup.GetSelectedPose());
            _rightShinQuaternion = model.RFoot.GetAbsoluteRotation(setup.GetSelectedPose());
        }

        // Must come after Solver is assigned, since the non-depth head branch adds a joint
        // constraint to Solver.
        ApplyHeadTracking(smoother);

        _leftWristController.SolveClavicle(setup.GetSelectedPose());
        _rightWristController.SolveClavicle(setup.GetSelectedPose());
        _leftShinController.UpdateAngle(setup.GetSelectedPose());
        _rightShinController.UpdateAngle(setup.GetSelectedPose());
    }

    public virtual void ApplyHeadTracking(CharacterViewport smoother)
    {
        // Nothing is added unless head tracking is on in the viewport and the head is calibrated.
        // The neck always goes through AddConstraint. The head uses AddConstraint for depth video
        // and a direct solver joint constraint otherwise, with maxAngleDegrees as all three
        // weights.
        if (smoother.HeadTrackingEnabled == true && options.Calibration.Head == true)
        {
            if (smoother.IsDepthVideo == true)
            {
                AddConstraint(setup.GetSelectedCharacter().Neck, maxAngleDegrees);
                AddConstraint(setup.GetSelectedCharacter().Head, maxAngleDegrees);
            }
            else
            {
                AddConstraint(setup.GetSelectedCharacter().Neck, maxAngleDegrees);
                Solver.AddJointConstraint(setup.GetSelectedCharacter().Head, maxAngleDegrees, maxAngleDegrees, maxAngleDegrees, smoother.JointLimitsType);
            }
        }
    }

    public override void FillSample(double[] parameters, PoseStore frame)
    {
        base.FillSample(parameters, frame);

        var cc = options.Calibration;

        if (cc.Torso == true)
        {
            SmoothSpine(frame);
        }

        // Reading starts after the solver's constraint values. Each block below moves start
        // forward by the values it uses, so the order of the blocks fixes the layout of
        // parameters.
        int start = Solver.GetConstraintCount();

        if (cc.LeftLeg == true)
        {
            _leftShinController.ApplyValues(parameters, ref start, frame.KeyPose1);
        }
        if (cc.RightLeg == true)
        {
            _rightShinController.ApplyValues(parameters, ref start, frame.KeyPose1);
        }
        if (options.SmoothTrajectory == true)
        {
            if (options.SpineOptions == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                if (cc.IsAnyArmRotated())
                {
                    // C# evaluates arguments left to right. With both arms and start at 6, the
                    // flexibility is parameters[6], the left arm reads 7 to 11 and the right arm
                    // reads 12 to 16.
                    float flexibility = (float)parameters[start++];
                    if (cc.LeftArm == true)
                    {
                        _leftWristController.ApplyArmTargetWithAngles(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], flexibility);
                    }
                    if (cc.RightArm == true)
                    {
                        _rightWristController.ApplyArmTargetWithAngles(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], flexibility);
                    }
                }
            }
            else
            {
                if (cc.LeftArm == true)
                {
                    // ReadArmTarget moves start forward itself through the ref argument.
                    _leftWristController.ReadArmTarget(parameters, ref start, frame.KeyPose1);
                }
                if (cc.RightArm == true)
                {
                    _rightWristController.ReadArmTarget(parameters, ref start, frame.KeyPose1);
                }
            }
        }
        else
        {
            if (cc.LeftArm == true)
            {
                // Each arm reads four values in order. With both arms and start at 10, the left
                // arm reads 10 to 13 and the right arm reads 14 to 17.
                _leftWristController.ApplyArmTarget(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++]);
            }
            if (cc.RightArm == true)
            {
                _rightWristController.ApplyArmTarget(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++]);
            }
        }
        if (options.TrackHands == true && cc.Head == true)
        {
            ReadConstraintRotations(ref start, parameters, frame);
        }

        // Foot rotations are set last, after the shins and arms, because ApplyFootRotation reads
        // the parent's absolute rotation from this pose.
        if (options.UseDepth == false)
        {
            var model = setup.GetSelectedCharacter();
            if (cc.LeftLeg == true)
            {
                ApplyFootRotation(model.LFoot, frame.KeyPose1, _leftShinQuaternion);
            }
            if (cc.RightLeg == true)
            {
                ApplyFootRotation(model.RFoot, frame.KeyPose1, _rightShinQuaternion);
            }
        }
    }

    protected void ApplyFootRotation(Bone3D boneComputedFromChild, Pose3D pose3d, Quaternion q)
    {
        // Converts the stored absolute rotation into the parent's local frame for this pose. The
        // foot then keeps the orientation captured in ApplyOptions however the leg above it moves.
        var qAnatomicalInParentLocalRef = Quaternion.Invert(boneComputedFromChild.Parent.GetAbsoluteRotation(pose3d)) * q;
        pose3d.Rotations[boneComputedFromChild.GetDepth()] = qAnatomicalInParentLocalRef;
    }

    public override void SetInitialPose(Pose3D c)
    {
        base.SetInitialPose(c);
    }

    public override void OnPoseApplied(Pose3D pose)
    {
        // ResetFootRotations runs before ApplyFootLimits, so the foot limits act on the reset
        // rotations rather than the solved ones.
        ResetFootRotations(pose);
        ApplyFootLimits(pose);
        ApplyToeLimits(pose);
        ApplyHandLimits(pose);
    }

    protected void ResetFootRotations(Pose3D pose)
    {
        var cc = options.Calibration;
        // Only without depth: each calibrated foot returns to its T-pose local rotation, and then
        // PoseOptimizer.Optimize runs on that leg's shin in the same pose.
        if (options.UseDepth == false)
        {
            var model = setup.GetSelectedCharacter();
            if (cc.LeftLeg == true)
            {
                pose.Rotations[model.LFoot.GetDepth()] = model.TPose.Rotations[model.LFoot.GetDepth()];
                PoseOptimizer.Optimize(setup.GetSelectedCharacter().LShin, pose, 0f, setup.GetTrackingOptions().JointLimitsMode);
            }
            if (cc.RightLeg == true)
            {
                pose.Rotations[model.RFoot.GetDepth()] = model.TPose.Rotations[model.RFoot.GetDepth()];
                PoseOptimizer.Optimize(setup.GetSelectedCharacter().RShin, pose, 0f, setup.GetTrackingOptions().JointLimitsMode);
            }
        }
    }
}
