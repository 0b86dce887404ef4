using System.Collections.Generic;
using SharpDX;
using zalleLixMath;
using evveTix.CharacterAnimation;
using App.Views;

/// <summary>
/// Abstract pose solver that adds four sample values per segment (end-position offsets and an angle
/// offset) on top of the base solver's values, then drives each segment's limb solve from them.
/// </summary>
public abstract class RagdollPoseModifier : PoseSolverBase
{
    protected List<BoneLimitSolver> Segments = new List<BoneLimitSolver>();
    protected float AngleTolerance = 1.0f.DegToRad();
    protected float PositionStep = 1e-2f;
    protected float LegPositionStep = 1e-2f;
    protected float RotationStep = 5.0f.DegToRad();
    protected float BlendWeight = 1f;
    protected float RotationScale = 0.3f;

    /// <summary>
    /// Filled by ComputeBoneTargets and read by index in SolveSegments, so ComputeBoneTargets must
    /// run before FillSample, and Segments must not change in between.
    /// </summary>
    SharpDX.Vector3[] segmentEndPositions;
    float[] segmentAngles;


    protected RagdollPoseModifier()
    {
    }


    public override int GetFeatureCount()
    {
        // Each segment takes four sample values (X, Y, Z offset plus one angle offset, consumed in
        // SolveSegment), and each constraint takes two.
        int iConstraintsNum = base.GetFeatureCount() + this.Segments.Count * 4;

        if (this.Constraints != null)
            iConstraintsNum += this.Constraints.Count * 2;

        return iConstraintsNum;
    }

    protected override void ApplyOptions(CharacterViewport viewport)
    {
        base.ApplyOptions(viewport);
    }

    /// <summary>
    /// Records each segment's baseline end position and asymmetry factor from the selected pose;
    /// SolveSegment later adds sample-scaled offsets to these.
    /// </summary>
    protected virtual void ComputeBoneTargets(JointLimits.JointLimitsType jointLimits)
    {
        Pose3D target = this.setup.GetSelectedPose().Clone();
        Matrix[] absBoneTransforms = this.setup.GetSelectedCharacter().ToAbsolutePose(target);

        segmentEndPositions = new Vector3[Segments.Count];
        segmentAngles = new float[Segments.Count];
        for (int i = 0; i < segmentAngles.Length; i++)
        {
            segmentEndPositions[i] = Segments[i].GetEndPositionFrom(absBoneTransforms);
            segmentAngles[i] = Segments[i].ComputeAsymmetryFactor(target, absBoneTransforms, jointLimits);
        }
    }

    public override void FillSample(double[] sample, PoseStore store)
    {
        base.FillSample(sample, store);

        /// joint level constraint begin..

        SmoothSpine(store);

        // Segments read the torso transforms from store.BoneMatrices during the solve; the
        // property is reset to null right after.
        store.BoneMatrices = ComputeTorsoTransforms(store.KeyPose1);
        SolveSegments(sample, store);
        store.BoneMatrices = null;
        /// joint level constraint end

        if (!this.options.SmoothTrajectory)
        {
            AlignClavicles(store);
        }

        if (!this.options.TrackHands)
            return;

        // Skips past the solver's constraint values and the four values per segment;
        // ReadConstraintRotations advances this index as it reads.
        int iConstraintsNum = this.Solver.GetConstraintCount() + this.Segments.Count * 4;
        ReadConstraintRotations(ref iConstraintsNum, sample, store);
    }

    Matrix[] ComputeTorsoTransforms(Pose3D pose)
    {
        Matrix[] absBoneTransforms = new Matrix[Solver.GetCharacter().Bones.Count];
        System.Collections.Generic.IReadOnlyList<Bone3D> bones = Solver.GetCharacter().Bones;

        // Copies bones at indices 0 through the chest's depth inclusive (a chest depth of 3 copies
        // bones 0 to 3), then both shoulders' parents; all other entries are left as default
        // matrices.
        for (int i = 0; i <= Solver.GetCharacter().Chest.GetDepth(); i++)
        {
            Character3D.CopyAbsoluteBoneTransform(pose, absBoneTransforms, bones[i]);
        }

        Character3D.CopyAbsoluteBoneTransform(pose, absBoneTransforms, Solver.GetCharacter().RShoulder.Parent);
        Character3D.CopyAbsoluteBoneTransform(pose, absBoneTransforms, Solver.GetCharacter().LShoulder.Parent);

        return absBoneTransforms;
    }

    void SolveSegments(double[] sample, PoseStore store)
    {
        int iIdx = this.Solver.GetConstraintCount();

        for (int i = 0; i < Segments.Count; i++)
        {
            // iIdx is shared by reference, so each call consumes the next four sample values.
            SolveSegment(Segments[i], sample, store, segmentEndPositions[i], segmentAngles[i], ref iIdx);
        }
    }
    void SolveSegment(BoneLimitSolver segment, double[] sample, PoseStore store, Vector3 endPosition, float angle, ref int index)
    {
        float posWeights = PositionStep;

        // Leg segments use their own position scale, LegPositionStep.
        if (segment == setup.GetSelectedCharacter().LeftLeg || segment == setup.GetSelectedCharacter().RightLeg)
            posWeights = LegPositionStep;

        Vector3 nT = endPosition;
        // Worked example: with X = 0.5, a sample of 2 and step 0.01, the target X becomes 0.52.
        nT.X += posWeights * (float)sample[index++];
        nT.Y += posWeights * (float)sample[index++];
        nT.Z += posWeights * (float)sample[index++];

        float angleWeights = angle;
        // The fourth value offsets the baseline angle by RotationStep per unit of sample.
        angleWeights += RotationStep * (float)sample[index++];

        segment.SolvePose(nT, angleWeights, store.KeyPose1, store.BoneMatrices);
    }

    protected void ApplyClavicleRotations(double[] sample, PoseStore store, int offset)
    {
        // Reads three values from offset onward: right and left Z rotations plus a shared Y
        // rotation, which is negated for the left clavicle to mirror it.
        float w_rcl_x = this.RotationScale * (float)sample[offset + 0];
        float w_lcl_x = this.RotationScale * (float)sample[offset + 1];
        float w_clavicle = this.RotationScale * (float)sample[offset + 2]; float w_clavicle2 = -w_clavicle;

        EulerRotation4 vwa = default(EulerRotation4);
        vwa.RZDegrees = w_rcl_x;
        vwa.RYDegrees = w_clavicle;
        int ibone;

        ibone = setup.GetSelectedCharacter().RClavicle.GetDepth();
        // The offset rotation is multiplied in front of the solver pose's rotation, and the bone's
        // depth is used as its index in Rotations.
        store.KeyPose1.Rotations[ibone] = vwa.ToQuaternion() * Solver.GetPose().Rotations[ibone];

        EulerRotation4 vwb = default(EulerRotation4);
        vwb.RZDegrees = w_lcl_x;
        vwb.RYDegrees = w_clavicle2;

        ibone = setup.GetSelectedCharacter().LClavicle.GetDepth();
        store.KeyPose1.Rotations[ibone] = vwb.ToQuaternion() * Solver.GetPose().Rotations[ibone];
        this.RemoveClavicleTwists(store.KeyPose1);
    }
}
