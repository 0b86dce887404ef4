/*
 * Prepares and fills a pose solve that pairs joint constraints with solvers for both forearms and
 * both shins. ApplyOptions must run first, since it builds the applier and the limb solvers from
 * the selected pose. FillSample then reads a flat value array into the store's first key pose,
 * constraints first and limbs after. Last, it lays the frame's fixed rotations and twist weights
 * on top.
 */
using System;

public abstract class ArmAndShinJointConstraint : PoseSolverBase
{
    /// <summary>
    /// Assigned only in ApplyOptions, so GetFeatureCount and FillSample depend on it having run.
    /// </summary>
    private ArmSolver leftArm;
    private ArmSolver rightArm;
    private ShinTracker leftLeg;
    private ShinTracker rightLeg;

    protected double Tolerance = 0.0001;
    protected float Epsilon = 0.01f;

    protected ArmAndShinJointConstraint()
        : base()
    {
        extraJointsEnabled = false;
    }

    public override int GetOutputCount()
    {
        return 32;
    }

    public override int GetMaxIterations()
    {
        return 200;
    }

    public override int GetFeatureCount()
    {
        // The constraint count is also the offset at which FillSample starts reading limb values.
        return Solver.GetConstraintCount() + leftArm.ShoulderIndex + rightArm.ShoulderIndex + leftLeg.ValueCount + rightLeg.ValueCount;
    }

    protected override void ApplyOptions(CharacterViewport @this)
    {
        @this.CostFunctionOptions.SetLocked(true);
        var character = setup.GetSelectedCharacter();
        // Copies just the rotations the frame has into the selected pose, before the applier and
        // limb solvers are built from it.
        for (int i = 0; i < character.Bones.Count; i++)
        {
            if (setup.GetSelectedCharacterFrame().JointRotations[i].HasValue)
            {
                setup.GetSelectedPose().Rotations[i] = setup.GetSelectedCharacterFrame().JointRotations[i].Value;
            }
        }
        Solver = new CharacterPoseApplier(character, setup.GetSelectedPose(), Tolerance, Tolerance, Tolerance);
        Solver.AddJointConstraint(character.Root, Epsilon, Epsilon, Epsilon, @this.JointLimitsType);

        leftArm = new ArmSolver(character.LForearm, Epsilon);
        rightArm = new ArmSolver(character.RForearm, Epsilon);
        leftLeg = new ShinTracker(character.LShin, Epsilon);
        rightLeg = new ShinTracker(character.RShin, Epsilon);
        if (options.UseDepth)
        {
            Solver.AddJointConstraint(character.LFoot, Epsilon, Epsilon, 0f, @this.JointLimitsType);
            Solver.AddJointConstraint(character.RFoot, Epsilon, Epsilon, 0f, @this.JointLimitsType);
        }

        leftArm.SolveClavicle(setup.GetSelectedPose());
        rightArm.SolveClavicle(setup.GetSelectedPose());
        leftLeg.UpdateAngle(setup.GetSelectedPose());
        rightLeg.UpdateAngle(setup.GetSelectedPose());
    }

    public override void FillSample(double[] values, PoseStore store)
    {
        base.FillSample(values, store);

        // Each reader advances index past what it consumes, so this order (left arm, right arm,
        // left leg, right leg) fixes the layout of values.
        int index = Solver.GetConstraintCount();
        leftArm.ReadArmTarget(values, ref index, store.KeyPose1);
        rightArm.ReadArmTarget(values, ref index, store.KeyPose1);
        leftLeg.ApplyValues(values, ref index, store.KeyPose1);
        rightLeg.ApplyValues(values, ref index, store.KeyPose1);
        for (int i = 0; i < setup.GetSelectedCharacter().Bones.Count; i++)
        {
            // Fixed frame rotations overwrite whatever the limb readers wrote for that bone.
            if (setup.GetSelectedCharacterFrame().JointRotations[i].HasValue && (i != setup.GetSelectedCharacter().Root.GetDepth()))
            {
                store.KeyPose1.Rotations[i] = setup.GetSelectedCharacterFrame().JointRotations[i].Value;
                store.KeyPose1.Rotations[i].Normalize();
            }

            if (setup.GetSelectedCharacterFrame().JointWeights[i].HasValue)
            {
                // Only the direction survives. v2 is where the current rotation sends the first
                // child's unit offset, quat1 depends only on v1 and v2, and quat2 spins about v2.
                // Any earlier twist is therefore replaced by the weight's angle. This needs the
                // bone to have a child.
                float angle = setup.GetSelectedCharacterFrame().JointWeights[i].Value;
                var v1 = setup.GetSelectedCharacter().Bones[i].Children[0].Offset;
                v1.Normalize();
                var v2 = SharpDX.Vector3.Transform(v1, store.KeyPose1.Rotations[i]);
                var quat1 = VectorAngles.RotationFromVectors(v1, v2);
                quat1.Normalize();
                var quat2 = SharpDX.Quaternion.RotationAxis(v2, angle);
                quat2.Normalize();
                store.KeyPose1.Rotations[i] = quat2 * quat1;
                store.KeyPose1.Rotations[i].Normalize();
            }
        }
    }
}
