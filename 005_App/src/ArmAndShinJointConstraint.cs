using System;

public abstract class ArmAndShinJointConstraint : PoseSolverBase
{
    private ArmChain leftArm;
    private ArmChain rightArm;
    private TwoBoneIkSolver leftLeg;
    private TwoBoneIkSolver rightLeg;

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

    /// <summary>
    /// Feature layout is the solver constraints followed by both arms and both legs, in the order
    /// FillSample reads them.
    /// </summary>
    public override int GetFeatureCount()
    {
        return Solver.GetConstraintCount() + leftArm.absf + rightArm.absf + leftLeg.MaxIterations + rightLeg.MaxIterations;
    }

    protected override void ApplyOptions(CharacterViewport @this)
    {
        @this.CostFunctionOptions.__ne980b626835fd15884f2e759(true);
        var character = setup.slp();
        // Set rotations are copied into the pose before the solver is built on it.
        for (int i = 0; i < character.Bones.Count; i++)
        {
            if (setup.slr().ajky[i].HasValue)
            {
                setup.slq().Rotations[i] = setup.slr().ajky[i].Value;
            }
        }
        Solver = new CharacterPoseApplier(character, setup.slq(), Tolerance, Tolerance, Tolerance);
        Solver.AddJointConstraint(character.Root, Epsilon, Epsilon, Epsilon, @this.JointLimitsType);

        leftArm = new ArmChain(character.LForearm, Epsilon);
        rightArm = new ArmChain(character.RForearm, Epsilon);
        leftLeg = new TwoBoneIkSolver(character.LShin, Epsilon);
        rightLeg = new TwoBoneIkSolver(character.RShin, Epsilon);
        // Foot limits pass 0 for the third axis, unlike the root, which uses Epsilon on all three.
        if (options.wxa)
        {
            Solver.AddJointConstraint(character.LFoot, Epsilon, Epsilon, 0f, @this.JointLimitsType);
            Solver.AddJointConstraint(character.RFoot, Epsilon, Epsilon, 0f, @this.JointLimitsType);
        }

        leftArm.absm(setup.slq());
        rightArm.absm(setup.slq());
        leftLeg.ApplyPose(setup.slq());
        rightLeg.ApplyPose(setup.slq());
    }

    public override void FillSample(double[] values, PoseStore store)
    {
        base.FillSample(values, store);

        // Chain values start right after the solver's constraints; the order of these four calls
        // must match GetFeatureCount.
        int index = Solver.GetConstraintCount();
        leftArm.abso(values, ref index, store.KeyPose1);
        rightArm.abso(values, ref index, store.KeyPose1);
        leftLeg.SolveFromBuffer(values, ref index, store.KeyPose1);
        rightLeg.SolveFromBuffer(values, ref index, store.KeyPose1);
        for (int i = 0; i < setup.slp().Bones.Count; i++)
        {
            // The set rotation is skipped where the index equals the root's depth, not the root's
            // index.
            if (setup.slr().ajky[i].HasValue && (i != setup.slp().Root.GetDepth()))
            {
                store.KeyPose1.Rotations[i] = setup.slr().ajky[i].Value;
                store.KeyPose1.Rotations[i].Normalize();
            }

            if (setup.slr().JointWeights[i].HasValue)
            {
                float angle = setup.slr().JointWeights[i].Value;
                // Bones given a twist must have at least one child; Children[0] throws otherwise.
                var v1 = setup.slp().Bones[i].Children[0].Offset;
                v1.Normalize();
                var v2 = SharpDX.Vector3.Transform(v1, store.KeyPose1.Rotations[i]);
                var quat1 = VectorAngles.RotationFromVectors(v1, v2);
                quat1.Normalize();
                var quat2 = SharpDX.Quaternion.RotationAxis(v2, angle);
                quat2.Normalize();
                // First align the rest direction with the posed direction, then twist by angle
                // about that posed direction.
                store.KeyPose1.Rotations[i] = quat2 * quat1;
                store.KeyPose1.Rotations[i].Normalize();
            }
        }
    }
}
