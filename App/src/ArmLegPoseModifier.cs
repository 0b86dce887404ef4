/*
 * Adds a twist penalty for the shoulders and thighs to each candidate's total cost. For each
 * batch, PrepareBatch clears and refills a per-bone factor from the session's selected pose. The
 * factor depends on how far each limb's child bone has bent away from its rest direction. Evaluate
 * then scores each candidate's KeyPose1 by the twist at those bones, scaled by that factor.
 * PrepareBatch must run before Evaluate in a batch, and the shoulder terms count only while
 * shoulder correction is enabled.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;
using System;

public sealed class ArmLegPoseModifier : DeformerBase
{
    private bool useShoulders;

    /// <summary>
    /// Indexed by bone depth and sized to the character's bone count; only the four limb-root
    /// depths ever receive non-zero values.
    /// </summary>
    private readonly float[] jointFactor;

    public ArmLegPoseModifier(SessionSnapshot jointShiftedCostSettings)
        : base(jointShiftedCostSettings)
    {
        jointFactor = new float[GetSession().GetSelectedCharacter().Bones.Count];
        SetShoulderCorrection(true);
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    public bool IsShoulderCorrectionEnabled()
    {
        return useShoulders;
    }

    public void SetShoulderCorrection(bool useShoulders)
    {
        this.useShoulders = useShoulders;
    }

    public override void PrepareBatch(int frame)
    {
        base.PrepareBatch(frame);
        ComputeJointFactor();
    }

    private void ComputeJointFactor()
    {
        // Cleared first so that, with no selected pose, every factor stays 0 and GetSideCost adds
        // nothing.
        Array.Clear(jointFactor, 0, jointFactor.Length);
        if (GetSession().GetSelectedPose() != null)
        {
            ComputeFactorPair(GetSession().GetSelectedCharacter().LShoulder);
            ComputeFactorPair(GetSession().GetSelectedCharacter().RShoulder);
            ComputeFactorPair(GetSession().GetSelectedCharacter().LThigh);
            ComputeFactorPair(GetSession().GetSelectedCharacter().RThigh);
        }
    }

    private void ComputeFactorPair(Bone3D bone)
    {
        Vector3 vector;
        Vector3 vector2 = bone.Joint.GetDir();
        // Needs at least one child; the child's rest direction is rotated by the pose rotation
        // stored at the child's depth.
        Vector3 v = Vector3.Transform(bone.Children[0].Joint.GetDir(), GetSession().GetSelectedPose().Rotations[bone.Children[0].GetDepth()]);
        vector = v;
        float num = Math.Abs(VectorAngles.AngleBetweenDegrees(vector2, vector));
        float num2 = 10f;
        float num3 = 30f;
        if (num < num2)
        {
            jointFactor[bone.GetDepth()] = 1f;
        }
        else if (num > num2 && num < num3)
        {
            // Linear ramp between the two thresholds, e.g. an angle of 20 gives (30 − 20) / (30 −
            // 10) = 0.5.
            jointFactor[bone.GetDepth()] = (num3 - num) / (num3 - num2);
        }
        else
        {
            jointFactor[bone.GetDepth()] = 0f;
        }
    }

    public override void Evaluate(PoseStore[] costs, double[] jointShiftedTotalCost)
    {
        for (int i = 0; i < costs.Length; i++)
        {
            jointShiftedTotalCost[i] += GetIntraHeadCost(costs[i].KeyPose1);
        }
    }

    private double GetIntraHeadCost(Pose3D pose)
    {
        double num = 0.0;
        if (IsShoulderCorrectionEnabled())
        {
            num += 0.3 * GetSideCost(pose, GetSession().GetSelectedCharacter().LShoulder);
            num += 0.3 * GetSideCost(pose, GetSession().GetSelectedCharacter().RShoulder);
        }
        num += 2.0 * GetSideCost(pose, GetSession().GetSelectedCharacter().LThigh);
        num += 2.0 * GetSideCost(pose, GetSession().GetSelectedCharacter().RThigh);
        // E.g. thigh side costs of 1 and 0.5 with shoulders off give 2.0·1 + 2.0·0.5 = 3, which is
        // then multiplied by Weight.
        return num * Weight;
    }

    private double GetSideCost(Pose3D pose, Bone3D thighBone)
    {
        double result = 0.0;
        if (jointFactor[thighBone.GetDepth()] > 0f)
        {
            float num = thighBone.Joint.GetTwistAngle(pose.Rotations[thighBone.GetDepth()], GetSession().GetTrackingOptions().JointLimitsMode);
            float num2 = 1f;
            // A right thigh twisting below zero or a left thigh twisting above zero costs ten
            // times as much.
            if (IsDoubleCostBone(thighBone, num))
            {
                num2 = 10f;
            }
            // Divides by π/4 (as a float), so a twist magnitude of π/4 at full factor gives 1
            // before the multiplier.
            result = Math.Abs(num) * jointFactor[thighBone.GetDepth()] / 0.7853981852531433;
            result *= num2;
        }
        return result;
    }

    private bool IsDoubleCostBone(Bone3D bone, float flexion)
    {
        if ((GetSession().GetSelectedCharacter().RThigh == bone && flexion < 0f) || (GetSession().GetSelectedCharacter().LThigh == bone && flexion > 0f))
        {
            return true;
        }
        return false;
    }
}
