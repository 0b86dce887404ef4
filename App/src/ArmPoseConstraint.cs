/*
 * Hand-bone joint-limit cost function whose constructor compares the length of the bone's first
 * child offset with the Y translation of the absolute pose at the bone's depth. If the offset is
 * longer, the reference rotation is turned about Z and IsValid returns false; otherwise the
 * current pose's rotation at that depth is reset to the T-pose.
 */
using System;
using SharpDX;
using evveTix.CharacterAnimation;
using App.Views;

internal sealed class ArmPoseConstraint : JointLimitCostFunction
{
    private bool hipsAreDown = true;

    public ArmPoseConstraint(Bone3D bone, Pose3D currentPose, JointLimits.JointLimitsType constraintsType)
        : base(bone, currentPose, constraintsType)
    {
        limitScale = 0.5f;

        float length = bone.Children[0].Offset.Length();

        float tHips = absolutePoses[bone.GetDepth()].TranslationVector.Y;

        hipsAreDown = length > tHips;

        if (hipsAreDown)
        {
            // The left hand gives 30 degrees and the right hand -30; any other bone makes
            // GetBoneWeight throw, but only on this branch.
            var angle = MathUtil.DegreesToRadians(30f * GetBoneWeight(bone));
            var yawReferenceRotation = Quaternion.RotationAxis(Vector3.UnitZ, angle);
            yawReferenceRotation.Normalize();
            referencePose.Rotations[bone.GetDepth()] = yawReferenceRotation * referencePose.Rotations[bone.GetDepth()];
            return;
        }
        currentPose.Rotations[bone.GetDepth()] = character.TPose.Rotations[bone.GetDepth()];
    }
    
    public override bool IsValid()
    {
        return !hipsAreDown;
    }

    protected override double GetPenaltyWeight()
    {
        return 20;
    }
    protected override Quaternion BuildRotation(float yawValue)
    {
        var angle = MathUtil.DegreesToRadians(yawValue);
        return Quaternion.RotationAxis(Vector3.UnitZ, angle);
    }


    protected override float GetBoneWeight(Bone3D bone)
    {
        if (bone == this.character.LHand)
            return 1f;
        else
            if (bone == this.character.RHand)
                return -1f;
        throw new ArgumentException();
    }


}
