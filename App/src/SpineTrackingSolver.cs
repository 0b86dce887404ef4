/*
 * Configures a pose solver that tracks a character's spine, limbs and head, with joint limits that
 * depend on the options and the viewport. ApplyOptions must run first, because it creates the
 * Solver that ConfigureSpine and ConfigureHeadTracking add constraints to; it calls
 * base.ApplyOptions last. With smooth trajectories, the super flexible spine mode and the clavicle
 * constraints exclude each other. That mode adds three features instead, which FillSample fills
 * after the base ones.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;

public class SpineTrackingSolver : RagdollPoseModifier
{
    /// <summary>
    /// limitWeight is passed as all three solver weights; spineLimit bounds the root's first and
    /// third axes and every chest axis, while hipLimit bounds the root's middle axis.
    /// </summary>
    protected float headWeight = 1.0f;
    protected double limitWeight = 0.01;
    protected float spineLimit = 0.1f;
    protected float hipLimit = 1.0f;
    protected float headLimit = 1.0f;

    public override int GetFeatureCount()
    {
        int count = base.GetFeatureCount();

        if (options.SmoothTrajectory)
        {
            if (options.SpineOptions == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                // These three extra slots start at base.GetFeatureCount(), where FillSample writes
                // the clavicle rotations; a base count of 40 gives 43.
                count += 3;
            }
        }
        return count;
    }

    public override int GetOutputCount()
    { return 128; }

    public override int GetMaxIterations()
    { return 150; }

    protected override void ApplyOptions(CharacterViewport viewport)
    {
        viewport.CostFunctionOptions.SetToggleValue(CostFunctionKind.None);
        viewport.CostFunctionOptions.SetActive(true);
        viewport.CostFunctionOptions.SetVisible(true);
        viewport.CostFunctionOptions.SetLocked(false);
        var character = setup.GetSelectedCharacter();
        // A new Solver replaces any earlier one each time options are applied, so constraints from
        // a previous call do not carry over.
        Solver = new CharacterPoseApplier(character, setup.GetSelectedPose(), limitWeight, limitWeight, limitWeight);
        Solver.AddJointConstraint(character.Root, spineLimit, hipLimit, spineLimit, viewport.JointLimitsType);
        Solver.AddJointConstraint(character.Chest, spineLimit, spineLimit, spineLimit, viewport.JointLimitsType);
        ConfigureSpine();

        if (options.UseDepth)
        {
            // With depth, each foot is limited on its first two axes by BlendWeight and left at 0
            // on the third.
            Solver.AddJointConstraint(character.LFoot, BlendWeight, BlendWeight, 0.0f, viewport.JointLimitsType);
            Solver.AddJointConstraint(character.RFoot, BlendWeight, BlendWeight, 0.0f, viewport.JointLimitsType);
        }

        Segments.Add(character.LeftArm);
        Segments.Add(character.LeftLeg);
        Segments.Add(character.RightArm);
        Segments.Add(character.RightLeg);

        ComputeBoneTargets(viewport.JointLimitsType);
        ConfigureHeadTracking(viewport);
        base.ApplyOptions(viewport);
    }

    public virtual void ConfigureHeadTracking(CharacterViewport viewport)
    {
        if (viewport.HeadTrackingEnabled)
        {
            if (viewport.IsDepthVideo)
            {
                AddConstraint(setup.GetSelectedCharacter().Neck, headWeight);
                AddConstraint(setup.GetSelectedCharacter().Head, headWeight);
            }
            else
            {
                AddConstraint(setup.GetSelectedCharacter().Neck, headWeight);
                var character = setup.GetSelectedCharacter();

                // Without depth video the head gets a joint limit of headLimit on all three axes
                // instead of the AddConstraint used for the neck.
                Solver.AddJointConstraint(character.Head, headLimit, headLimit, headLimit, viewport.JointLimitsType);
            }
        }
    }

    public virtual void ConfigureSpine()
    {
        var character = Solver.GetCharacter();

        if (options.SmoothTrajectory)
        {
            if (options.SpineOptions != SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                // Only the third axis of each clavicle is limited, by RotationScale; the first two
                // get 0.
                Solver.AddJointConstraint(character.RClavicle, 0.0f, 0.0f, RotationScale, scene.JointLimitsType);
                Solver.AddJointConstraint(character.LClavicle, 0.0f, 0.0f, RotationScale, scene.JointLimitsType);
            }
        }
    }

    public override void OnPoseApplied(Pose3D pose)
    {
        ApplyFootLimits(pose);
        ApplyToeLimits(pose);
        ApplyHandLimits(pose);
    }

    public override void FillSample(double[] resultPars, PoseStore store)
    {
        base.FillSample(resultPars, store);
        // parameters for super flexible spine 
        if (options.SmoothTrajectory)
        {

            if (options.SpineOptions == SpineTrackingOptions.SUPER_FLEXIBLE_SPINE)
            {
                ApplyClavicleRotations(resultPars, store, base.GetFeatureCount());
            }
        }
    }
}
