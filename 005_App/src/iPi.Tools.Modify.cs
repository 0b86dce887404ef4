using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;

/// <summary>
/// Solves a character pose with joint limits on root, chest and feet, and per-limb parameter blocks
/// for forearms, shins and head read in a fixed order from the solver parameter vector.
/// </summary>
public class CharacterPoseTracker : PoseSolverBase
{
    protected float maxAngleRadians;
    private ArmChain _leftWristController;
    private ArmChain _rightWristController;
    private TwoBoneIkSolver _leftShinController;
    private TwoBoneIkSolver _rightShinController;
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
        // Fixed output size, independent of which limbs are tracked.
        return 128;
    }

    public override int GetMaxIterations()
    {
        var cc = options.PropertiesDefinition;
        // Base budget of 100 iterations; each enabled tracking group adds 50, so with forearm and
        // head tracking the count is 200 before ScaleToSpeed.
        int count = 100;
        if (scene.ShoulderTrackingEnabled == true)
        {
            if (cc.TrackLeftForearm == true || cc.TrackRightForearm == true)
            {
                count += 50;
            }
        }
        if (scene.HeadTrackingEnabled == true)
        {
            if (cc.TrackHead == true)
            {
                count += 50;
            }
        }
        return ScaleToSpeed(count);
    }

    public override int GetFeatureCount()
    {
        var cc = options.PropertiesDefinition;
        int count = base.GetFeatureCount();

        // Each constraint contributes two features.
        count += Constraints == null ? 0 : Constraints.Count * 2;

        // The counts added here must match, per limb and in the same order, the number of values
        // FillSample reads from the parameter array, or later blocks read the wrong slots.
        if (options.ArmTrackingEnabled == true)
        {
            if (cc.TrackLeftForearm == true)
            {
                count += _leftWristController.Parameters;
            }
            if (cc.TrackRightForearm == true)
            {
                count += _rightWristController.Parameters;
            }
            // One shared flexibility value is added once when either forearm is tracked in
            // super-flexible mode; FillSample reads it before any forearm block.
            if (options.ArmTrackingMode == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE && (cc.TrackLeftForearm == true || cc.TrackRightForearm == true))
            {
                count += 1;
            }
        }
        else
        {
            // Without arm tracking each forearm reads four values in FillSample, so
            // SimplifiedParameters must equal four.
            if (cc.TrackLeftForearm == true)
            {
                count += _leftWristController.SimplifiedParameters;
            }
            if (cc.TrackRightForearm == true)
            {
                count += _rightWristController.SimplifiedParameters;
            }
        }

        // Shin blocks are counted by MaxIterations, and FillSample reads shins first, before the
        // arm blocks.
        if (cc.TrackLeftShin == true)
        {
            count += _leftShinController.MaxIterations;
        }
        if (cc.TrackRightShin == true)
        {
            count += _rightShinController.MaxIterations;
        }

        return count;
    }

    protected override void ApplyOptions(CharacterViewport smoother)
    {
        base.ApplyOptions(smoother);
        smoother.CostFunctionOptions.Algorithm = CostFunctionKind.FarrinMethod;
        smoother.CostFunctionOptions.UseLineSearch = true;
        smoother.CostFunctionOptions.EnforceZCorrectionSold = false;
        smoother.CostFunctionOptions.UseAdaptiveConvergence = false;
        var model = setup.GetSkeletonModel();
        // Stored once in radians; the controllers and constraints below still receive the degree
        // value.
        maxAngleRadians = SharpDX.MathUtil.DegreesToRadians(maxAngleDegrees);
        var cc = options.PropertiesDefinition;
        if (cc.ApplySkeletonModelJointLimits == true)
        {
            // With joint limits, every joint gets the minimum weight and root and chest get their
            // own limit weights; without them all weights are zero.
            Solver = new CharacterPoseApplier(model, setup.GetTPose(), minJointWeight, minJointWeight, minJointWeight);
            Solver.AddJointConstraint(model.Root, rootLimitWeight, rootLimitScale, rootLimitWeight, smoother.JointLimitsType);
            Solver.AddJointConstraint(model.Chest, chestLimitWeight, chestLimitWeight, chestLimitWeight, smoother.JointLimitsType);
        }
        else
        {
            Solver = new CharacterPoseApplier(model, setup.GetTPose(), 0d, 0d, 0d);
        }
        // Controllers are rebuilt on each ApplyOptions call, so they must be created before
        // GetFeatureCount or FillSample dereference them.
        _leftWristController = new ArmChain(model.LForearm, maxAngleDegrees);
        _rightWristController = new ArmChain(model.RForearm, maxAngleDegrees);

        _leftShinController = new TwoBoneIkSolver(model.LShin, maxAngleDegrees);
        _rightShinController = new TwoBoneIkSolver(model.RShin, maxAngleDegrees);

        if (options.FeetTrackingEnabled == true)
        {
            if (cc.TrackLeftShin == true)
            {
                // The last weight is zero, so foot constraints act on two axes only.
                Solver.AddJointConstraint(model.LFoot, footLimitWeight, footLimitWeight, 0f, smoother.JointLimitsType);
            }
            if (cc.TrackRightShin == true)
            {
                Solver.AddJointConstraint(model.RFoot, footLimitWeight, footLimitWeight, 0f, smoother.JointLimitsType);
            }
        }
        else
        {
            // With feet tracking off, the foot world rotations from the T-pose are kept so
            // FillSample can hold each foot at that orientation.
            _leftShinQuaternion = model.LFoot.GetAbsoluteRotation(setup.GetTPose());
            _rightShinQuaternion = model.RFoot.GetAbsoluteRotation(setup.GetTPose());
        }

        // Head constraints are added after the limb setup, so their parameters come after the limb
        // blocks, matching the read order in FillSample.
        ApplyHeadTracking(smoother);

        _leftWristController.Initialize(setup.GetTPose());
        _rightWristController.Initialize(setup.GetTPose());
        _leftShinController.ApplyPose(setup.GetTPose());
        _rightShinController.ApplyPose(setup.GetTPose());
    }

    public virtual void ApplyHeadTracking(CharacterViewport smoother)
    {
        if (smoother.HeadTrackingEnabled == true && options.PropertiesDefinition.TrackHead == true)
        {
            if (smoother.IsDepthVideo == true)
            {
                // Depth video constrains the head like the neck; other sources put a joint-limit
                // constraint on the head instead.
                AddConstraint(setup.GetSkeletonModel().Neck, maxAngleDegrees);
                AddConstraint(setup.GetSkeletonModel().Head, maxAngleDegrees);
            }
            else
            {
                AddConstraint(setup.GetSkeletonModel().Neck, maxAngleDegrees);
                Solver.AddJointConstraint(setup.GetSkeletonModel().Head, maxAngleDegrees, maxAngleDegrees, maxAngleDegrees, smoother.JointLimitsType);
            }
        }
    }

    public override void FillSample(double[] parameters, PoseStore frame)
    {
        base.FillSample(parameters, frame);

        var cc = options.PropertiesDefinition;

        if (cc.ApplySkeletonModelJointLimits == true)
        {
            SmoothSpine(frame);
        }

        // Limb parameters start right after the solver's own constraint values; start advances
        // through each block in the same order used by GetFeatureCount.
        int start = Solver.GetConstraintCount();

        if (cc.TrackLeftShin == true)
        {
            _leftShinController.SolveFromBuffer(parameters, ref start, frame.KeyPose1);
        }
        if (cc.TrackRightShin == true)
        {
            _rightShinController.SolveFromBuffer(parameters, ref start, frame.KeyPose1);
        }
        if (options.ArmTrackingEnabled == true)
        {
            if (options.ArmTrackingMode == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                if (cc.HasTrackedLimbs())
                {
                    // Read before either forearm block, and only once for both arms.
                    float flexibility = (float)parameters[start++];
                    if (cc.TrackLeftForearm == true)
                    {
                        // Arguments are evaluated left to right, so the five values are consumed
                        // in array order.
                        _leftWristController.ComputeSuperFlexibleWristResidual(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], flexibility);
                    }
                    if (cc.TrackRightForearm == true)
                    {
                        _rightWristController.ComputeSuperFlexibleWristResidual(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], flexibility);
                    }
                }
            }
            else
            {
                if (cc.TrackLeftForearm == true)
                {
                    _leftWristController.ComputeResidual(parameters, ref start, frame.KeyPose1);
                }
                if (cc.TrackRightForearm == true)
                {
                    _rightWristController.ComputeResidual(parameters, ref start, frame.KeyPose1);
                }
            }
        }
        else
        {
            if (cc.TrackLeftForearm == true)
            {
                _leftWristController.ComputeResidualInOrientedBoxCoordinateSystem(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++]);
            }
            if (cc.TrackRightForearm == true)
            {
                _rightWristController.ComputeResidualInOrientedBoxCoordinateSystem(frame.KeyPose1, (float)parameters[start++], (float)parameters[start++], (float)parameters[start++], (float)parameters[start++]);
            }
        }
        if (options.HeadTrackingEnabled == true && cc.TrackHead == true)
        {
            ReadConstraintRotations(ref start, parameters, frame);
        }

        // Feet untracked: re-express the stored world foot rotation relative to the shin's current
        // pose, so the foot keeps its T-pose orientation as the leg moves.
        if (options.FeetTrackingEnabled == false)
        {
            var model = setup.GetSkeletonModel();
            if (cc.TrackLeftShin == true)
            {
                ApplyFootRotation(model.LFoot, frame.KeyPose1, _leftShinQuaternion);
            }
            if (cc.TrackRightShin == true)
            {
                ApplyFootRotation(model.RFoot, frame.KeyPose1, _rightShinQuaternion);
            }
        }
    }

    protected void ApplyFootRotation(Bone3D boneComputedFromChild, Pose3D pose3d, Quaternion q)
    {
        // Local rotation equals the inverse of the parent's world rotation times the target world
        // rotation, so parent times local gives q.
        var qAnatomicalInParentLocalRef = Quaternion.Invert(boneComputedFromChild.Parent.GetAbsoluteRotation(pose3d)) * q;
        pose3d.Rotations[boneComputedFromChild.GetDepth()] = qAnatomicalInParentLocalRef;
    }

    public override void SetInitialPose(Pose3D c)
    {
        base.SetInitialPose(c);
    }

    public override void OnPoseApplied(Pose3D pose)
    {
        // Feet are reset before the foot, toe and hand limits are applied, so those limits act on
        // the reset pose.
        ResetFootRotations(pose);
        ApplyFootLimits(pose);
        ApplyToeLimits(pose);
        ApplyHandLimits(pose);
    }

    protected void ResetFootRotations(Pose3D pose)
    {
        var cc = options.PropertiesDefinition;
        if (options.FeetTrackingEnabled == false)
        {
            var model = setup.GetSkeletonModel();
            if (cc.TrackLeftShin == true)
            {
                // Copies the T-pose local foot rotation, then re-solves the shin with zero weight
                // to respect joint limits.
                pose.Rotations[model.LFoot.GetDepth()] = model.TPose.Rotations[model.LFoot.GetDepth()];
                PoseOptimizer.Optimize(setup.GetSkeletonModel().LShin, pose, 0f, setup.GetSettings().JointLimitsType);
            }
            if (cc.TrackRightShin == true)
            {
                pose.Rotations[model.RFoot.GetDepth()] = model.TPose.Rotations[model.RFoot.GetDepth()];
                PoseOptimizer.Optimize(setup.GetSkeletonModel().RShin, pose, 0f, setup.GetSettings().JointLimitsType);
            }
        }
    }
}
