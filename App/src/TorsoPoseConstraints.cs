/*
 * A ragdoll pose modifier for the torso. ApplyOptions configures the cost function, builds a
 * CharacterPoseApplier with joint constraints on the chest and, depending on options, the
 * clavicles and head, adds both arms as segments, and then defers to the base class. After each
 * applied pose, foot, toe and hand limits are enforced in that order.
 */
using evveTix.CharacterAnimation;

public sealed class TorsoPoseConstraints : RagdollPoseModifier
{
    #region Overrides of RagdollPoseModifier

    protected float AngleDeltaWeight = 1f;

    protected double rotationDamping = 0.01;

    protected float AngleLimit = 1f;



    /// <summary>
    /// A fixed 128 outputs and a 100-iteration cap, independent of the settings.
    /// </summary>
    public override int GetOutputCount()
    {
        return 128;
    }

    public override int GetMaxIterations()
    {
        return 100;
    }


    protected override void ApplyOptions(CharacterViewport settings)
    {
        // The cost function uses the default kind with the first two terms on and the third term
        // off.
        settings.CostFunctionOptions.SetKind(default(CostFunctionKind));
        settings.CostFunctionOptions.SetUseFirstTerm(true);
        settings.CostFunctionOptions.SetUseSecondTerm(true);

        settings.CostFunctionOptions.SetUseThirdTerm(false);

        // Constraints.

        RotationScale = 0.3f;

       Character3D character = setup.GetCharacter();
        // The same damping value is passed for all three rotation parameters.
        Solver = new CharacterPoseApplier(character, setup.GetReferencePose(), rotationDamping, rotationDamping, rotationDamping);

        Solver.AddJointConstraint(character.Chest, AngleLimit, AngleLimit, AngleLimit, settings.JointLimitsType);

        if(options.EnableShoulderConstraint)
        {
            // The clavicles are constrained only on the third axis, by RotationScale (0.3).
            Solver.AddJointConstraint(character.RClavicle, 0f, 0f, RotationScale, settings.JointLimitsType);
            Solver.AddJointConstraint(character.LClavicle, 0f, 0f, RotationScale, settings.JointLimitsType);
        }

        Segments.Add(character.LeftArm);
        Segments.Add(character.RightArm);

        ComputeBoneTargets(settings.JointLimitsType);

        if (options.EnableHeadConstraint)
        {
            // With depth video the head is handled like the neck, through AddConstraint; otherwise
            // it gets a joint constraint of 1, 3, 1.
            if (settings.IsDepthVideo)
            {
                AddConstraint(setup.GetCharacter().Neck, AngleDeltaWeight);
                AddConstraint(setup.GetCharacter().Head, AngleDeltaWeight);
            }
            else
            {
                AddConstraint(setup.GetCharacter().Neck, AngleDeltaWeight);
                Solver.AddJointConstraint(character.Head, 1f, 3f, 1f, settings.JointLimitsType);
            }
        }
        // The base call comes last, after the solver, segments and constraints are in place.
        base.ApplyOptions(settings);
    }

    public override void OnPoseApplied(Pose3D pose)
    {
        ApplyFootLimits(pose);
        ApplyToeLimits(pose);
        ApplyHandLimits(pose);
    }

    #endregion

}
