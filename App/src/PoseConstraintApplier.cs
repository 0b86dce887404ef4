/*
 * Rewrites limb twist on poses where an arm or leg is bent no more than a threshold. The
 * constructor registers one JointState per enabled limb per character. ApplyAll drives SettleJoint
 * pose by pose: it holds the twist of the last bent pose across a run of straight poses, then
 * spreads twist linearly over that run once the limb bends again. ApplyPoseAll instead averages
 * twist from the two neighbouring poses. Both end in CorrectPose, which keeps the limb's direction
 * while changing the upper bone's twist, then restores or limits the end bone.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SharpDX;
using evveTix.CharacterAnimation;
using App.Views;

internal sealed class PoseConstraintApplier
{
    ITrackingSession ct;
    bool applyCorrection;
    /// <summary>
    /// Indexed by character; each dictionary maps a registered limb solver to its running state,
    /// and its keys are the limbs that ApplyAll and ApplyPoseAll visit.
    /// </summary>
    Dictionary<BoneLimitSolver, JointState>[] fixBoneData;

    public PoseConstraintApplier(ITrackingSession ct, int poseCount, bool applyCorrection = true)
    {
        this.ct = ct;
        this.applyCorrection = applyCorrection;
        // Only limbs enabled in the calibration options get state; arms use
        // ArmSolver.MinimumBendAngle as their threshold and legs use ShinTracker.MinAngle.
        TrackingFlags options = ct.TrackingOptions.Calibration;

        this.fixBoneData = new Dictionary<BoneLimitSolver, JointState>[ct.CharacterCount];

        for (int iCharacter = 0; iCharacter < ct.CharacterCount; ++iCharacter)
        {
            Character3D character = ct.ICharacterMocaps[iCharacter].GetCharacter();
            var dict = new Dictionary<BoneLimitSolver, JointState>();
            fixBoneData[iCharacter] = dict;

            if (options.LeftArm)
                AddCorrectionData(dict, iCharacter, poseCount, character.LeftArm, ArmSolver.MinimumBendAngle);

            if (options.RightArm)
                AddCorrectionData(dict, iCharacter, poseCount, character.RightArm, ArmSolver.MinimumBendAngle);

            if (options.LeftLeg)
                AddCorrectionData(dict, iCharacter, poseCount, character.LeftLeg, ShinTracker.MinAngle);

            if (options.RightLeg)
                AddCorrectionData(dict, iCharacter, poseCount, character.RightLeg, ShinTracker.MinAngle);
        }
    }

    private void AddCorrectionData(Dictionary<BoneLimitSolver, JointState> dict, int characterIndex, int poseCount, BoneLimitSolver bone, float rangeThreshold)
    {
        // Dictionary.Add throws if the same solver is registered twice for one character.
        dict.Add(bone, new JointState(characterIndex, poseCount, rangeThreshold));
    }

    public void ApplyAll(int characterIndex, int poseIndex)
    {
        for (int i = 0, n = fixBoneData[characterIndex].Keys.Count(); i < n; ++i)
        {
            var bone = fixBoneData[characterIndex].Keys.ElementAt(i);
            SettleJoint(characterIndex, bone, poseIndex);
        }
    }

    public void ApplyPoseAll(Pose3D pose, int characterIndex, int poseIndex)
    {
        for (int i = 0, n = fixBoneData[characterIndex].Keys.Count(); i < n; ++i)
        {
            BoneLimitSolver bone = fixBoneData[characterIndex].Keys.ElementAt(i);
            InterpolateBone(pose, characterIndex, bone, poseIndex);
        }
    }

    protected void SettleJoint(int characterIndex, BoneLimitSolver bone, int poseIndex)
    {
        Pose3D pose = GetPose(characterIndex, poseIndex);
        Bone3D parentBone = bone.GetRootBone();
        Bone3D childBone = bone.GetHingeBone();
        // Bend measure: the angle between the hinge bone's rest offset and that offset under the
        // hinge's own local rotation in this pose.
        float boneOffsetLen = GetBoneOffsetAngle(pose, childBone);
        JointState data = fixBoneData[characterIndex][bone];

        SwingTwist parentSwingTwist = parentBone.Joint.GetSwingAndTwist(pose.Rotations[parentBone.GetDepth()], JointLimits.JointLimitsType.SWING_TWIST);
        SwingTwist childSwingTwist = childBone.Joint.GetSwingAndTwist(pose.Rotations[childBone.GetDepth()], JointLimits.JointLimitsType.SWING_TWIST);

        // Above the threshold the limb counts as bent, so this pose's twists are kept and become
        // the new anchor.
        if (boneOffsetLen > data.rangeThreshold)
        {
            if (data.isSettled)
            {
                // Signed distance from the anchor to this pose; its sign lets the fill walk toward
                // the current pose from either side.
                int prevPoseIdx = poseIndex - data.lowestPoseIndex;

                // Linear fill: anchor twist 0.2 at pose 10 and twist 0.6 at pose 14 give step 0.1,
                // so poses 11, 12 and 13 get 0.3, 0.4 and 0.5, replacing the anchor twist they
                // held.
                float parentStep = (parentSwingTwist.Twist - data.anchorTwistA) / Math.Abs(prevPoseIdx);
                float childStep = (childSwingTwist.Twist - data.anchorTwistB) / Math.Abs(prevPoseIdx);
                float parentTwist = data.anchorTwistA;
                float childTwist = data.anchorTwistB;

                for (int interpolation = 1; interpolation < Math.Abs(prevPoseIdx); ++interpolation)
                {
                    int interpolationPoseIndex = data.lowestPoseIndex + Math.Sign(prevPoseIdx) * interpolation;
                    parentTwist += parentStep;
                    childTwist += childStep;
                    Pose3D poseInter = GetPose(characterIndex, interpolationPoseIndex);
                    CorrectPose(characterIndex, poseInter, bone, parentTwist, childTwist, interpolationPoseIndex);
                }
            }

            // Clearing isSettled keeps the next bent pose from filling again across an empty run.
            data.lowestPoseIndex = poseIndex;
            data.anchorTwistA = parentSwingTwist.Twist;
            data.anchorTwistB = childSwingTwist.Twist;
            data.isSettled = false;

            return;
        }

        // At or below the threshold the pose takes the anchor twists; before any bent pose these
        // are the constructor's zeros.
        data.isSettled = true;
        CorrectPose(characterIndex, pose, bone, data.anchorTwistA, data.anchorTwistB, poseIndex);
    }

    private void InterpolateBone(Pose3D pose, int characterIndex, BoneLimitSolver bone, int poseIndex)
    {
        Bone3D parentBone = bone.GetRootBone();
        Bone3D childBone = bone.GetHingeBone();
        JointState data = fixBoneData[characterIndex][bone];

        // Only straight poses are changed here, and both poseIndex - 1 and poseIndex + 1 must be
        // valid frames.
        if (GetBoneOffsetAngle(pose, childBone) > data.rangeThreshold)
            return;

        Pose3D prevPose = GetPose(characterIndex, poseIndex - 1);
        SwingTwist prevParentSwingTwist = parentBone.Joint.GetSwingAndTwist(prevPose.Rotations[parentBone.GetDepth()], JointLimits.JointLimitsType.SWING_TWIST);
        SwingTwist prevChildSwingTwist = childBone.Joint.GetSwingAndTwist(prevPose.Rotations[childBone.GetDepth()], JointLimits.JointLimitsType.SWING_TWIST);

        Pose3D nextPose = GetPose(characterIndex, poseIndex + 1);
        SwingTwist nextParentSwingTwist = parentBone.Joint.GetSwingAndTwist(nextPose.Rotations[parentBone.GetDepth()], JointLimits.JointLimitsType.SWING_TWIST);
        SwingTwist nextChildSwingTwist = childBone.Joint.GetSwingAndTwist(nextPose.Rotations[childBone.GetDepth()], JointLimits.JointLimitsType.SWING_TWIST);

        // Plain mean of the neighbours' twists, for example 0.2 and 0.6 give 0.4.
        float parentTwist = (prevParentSwingTwist.Twist + nextParentSwingTwist.Twist) / 2f;
        float childTwist = (prevChildSwingTwist.Twist + nextChildSwingTwist.Twist) / 2f;

        CorrectPose(characterIndex, pose, bone, parentTwist, childTwist, poseIndex);
    }

    private float GetBoneOffsetAngle(Pose3D pose, Bone3D bone)
    {
        Vector3 rotatedOffset = Vector3.Transform(bone.Offset, pose.Rotations[bone.GetDepth()]);
        return VectorAngles.AngleBetween(bone.Offset, rotatedOffset);
    }

    private bool IsSingularChainBone(Character3D character, Pose3D pose, BoneLimitSolver bone)
    {
        // Classified by the end bone's depth: hands by their rotation, feet by the UseDepth
        // option, and any other end bone throws ArgumentException.
        int endIndex = bone.GetEndBone().GetDepth();

        if (endIndex == character.LHand.GetDepth() || endIndex == character.RHand.GetDepth())
        {
            Quaternion endRotation = pose.Rotations[bone.GetEndBone().GetDepth()];
            // An identity rotation, or one with Swing2 and twist both under 0.001, counts as not
            // singular, so the end bone is not restored.
            if (endRotation.IsIdentity)
                return false;

            SwingTwist endSwingTwist = bone.GetEndBone().Joint.GetSwingAndTwist(endRotation, JointLimits.JointLimitsType.SWING_TWIST);
            if (Math.Abs(endSwingTwist.Swing2) < 0.001f && Math.Abs(endSwingTwist.Twist) < 0.001f)
                return false;

            return true;
        }

        if (endIndex == character.LFoot.GetDepth() || endIndex == character.RFoot.GetDepth())
            return ct.TrackingOptions.UseDepth;

        throw new ArgumentException();
    }

    private void CorrectPose(int characterIndex, Pose3D pose, BoneLimitSolver bone, float parentTwist, float childTwist, int poseIndex)
    {
        Character3D character = ct.ICharacterMocaps[characterIndex].GetCharacter();

        Bone3D parentBone = bone.GetRootBone();
        Bone3D childBone = bone.GetHingeBone();
        Bone3D endBone = bone.GetEndBone();

        Vector3 childBoneOffset = childBone.Offset;
        Vector3 endBoneOffset = endBone.Offset;
        Quaternion parentRotation, childRotation, endAbsoluteRotation;

        parentRotation = pose.Rotations[parentBone.GetDepth()];
        SwingTwist parentSwingTwist = parentBone.Joint.GetSwingAndTwist(parentRotation, JointLimits.JointLimitsType.SWING_TWIST);

        // Nothing changes when the twist is already within 0.0001, and the end-bone and specific
        // corrections are skipped as well.
        if (Math.Abs(parentTwist - parentSwingTwist.Twist) < 0.0001)
            return;

        bool endBoneInSingularChain = IsSingularChainBone(character, pose, bone);

        endAbsoluteRotation = Quaternion.Identity;
        // Captured before the parent and child rotations change, so the end bone's absolute
        // orientation can be put back afterwards.
        if (endBoneInSingularChain)
            endAbsoluteRotation = endBone.GetAbsoluteRotation(pose);

        childRotation = pose.Rotations[childBone.GetDepth()];

        // Direction of the end segment (the hinge's first child offset) under the current composed
        // rotations, taken before anything is rewritten.
        Vector3 rotatedEndOffsetVector = ParentOffsetVectorChange(childBone, ref childRotation, ref parentRotation);
        Vector3 rotatedChildOffsetVector = Vector3.Transform(childBoneOffset, parentRotation);

        // The new parent rotation points the child offset in the same direction but carries the
        // requested twist.
        Quaternion newParentRotation = FromTwistFromVector(parentBone, parentTwist, childBoneOffset, rotatedChildOffsetVector);
        pose.Rotations[parentBone.GetDepth()] = newParentRotation;

        // Expressing the end direction in the new parent frame lets the hinge keep its own twist
        // while still pointing there, so the limb's shape is kept and only twist moves.
        Vector3 rotatedEndOffsetVectorParent = Vector3.Transform(rotatedEndOffsetVector, Quaternion.Invert(newParentRotation));
        SwingTwist childSwingTwist = childBone.Joint.GetSwingAndTwist(childRotation, JointLimits.JointLimitsType.SWING_TWIST);

        Quaternion newChildRotation = FromTwistFromVector(childBone, childSwingTwist.Twist, endBoneOffset, rotatedEndOffsetVectorParent);
        pose.Rotations[childBone.GetDepth()] = newChildRotation;

        if (endBoneInSingularChain)
        {
            Quaternion endRotation = endBone.ToLocalRotation(endAbsoluteRotation, pose);
            SwingTwist endSwingTwist = endBone.Joint.GetSwingAndTwist(endRotation, JointLimits.JointLimitsType.SWING_TWIST);

            double limit = Math.PI;
            double lowLimit = -Math.PI;
            // A local twist outside [-π, π] is normalized and rebuilt through the joint's limited
            // orientation; inside that range the local rotation is used unchanged.
            if (endSwingTwist.Twist > limit || endSwingTwist.Twist < lowLimit)
            {
                endSwingTwist.NormalizeTwist();
                endRotation = endBone.Joint.GetExportedLimitedSwingTwistOrientation(endSwingTwist);
            }

            pose.Rotations[endBone.GetDepth()] = endRotation;
        }

        // The limb-specific limit runs only when the end bone was not restored from its saved
        // orientation.
        if (applyCorrection && !endBoneInSingularChain)
            CorrectSpecificPose(characterIndex, pose, bone);
    }

    private void CorrectSpecificPose(int characterIndex, Pose3D pose, BoneLimitSolver bone)
    {
        Character3D character = ct.ICharacterMocaps[characterIndex].GetCharacter();
        // Matched by the root bone's depth: a thigh root gets the toe limit, a shoulder root gets
        // the hand limit, and any other root gets nothing.
        int boneIndex = bone.GetRootBone().GetDepth();

        // CHECK IF BONE IS PART OF SPECIFIC CORRECTION AND APPLY IT IF TRUE
        if (character.LThigh.GetDepth() == boneIndex)
            PoseSolverBase.ApplyLeftToeLimitIfEnabled(character, ct.TrackingOptions, ct.JointLimitsTypeAsEnum, pose);
        else if (character.RThigh.GetDepth() == boneIndex)
            PoseSolverBase.ApplyRightToeLimitIfEnabled(character, ct.TrackingOptions, ct.JointLimitsTypeAsEnum, pose);
        else if (character.LShoulder.GetDepth() == boneIndex)
            PoseSolverBase.LimitLeftHand(character, ct.TrackingOptions, ct.JointLimitsTypeAsEnum, pose);
        else if (character.RShoulder.GetDepth() == boneIndex)
            PoseSolverBase.LimitRightHand(character, ct.TrackingOptions, ct.JointLimitsTypeAsEnum, pose);
    }

    private Quaternion FromTwistFromVector(Bone3D bone, float twistAngle, Vector3 vector, Vector3 target)
    {
        Quaternion twist;

        // find placement with 0 twist
        Quaternion tmp = VectorAngles.RotationBetweenVectors(vector, target);
        // t0 is the twist that the shortest-arc rotation from vector to target happens to carry.
        float t0 = bone.Joint.GetSwingAndTwist(tmp, JointLimits.JointLimitsType.SWING_TWIST).Twist;
        // Twist axis: the X axis carried through the joint's GetCNCG rotation.
        Vector3 v0 = Vector3.Transform(Vector3.UnitX, bone.Joint.GetCNCG());
        // Pre-twisting the vector by the missing twist makes the next shortest arc land closer to
        // the requested twist.
        twist = Quaternion.RotationAxis(v0, twistAngle - t0);

        // find placement with given twist
        Quaternion tmp2 = VectorAngles.RotationBetweenVectors(Vector3.Transform(vector, twist), target);
        var t2 = bone.Joint.GetSwingAndTwist(tmp2, JointLimits.JointLimitsType.SWING_TWIST).Twist;
        // The remaining error twistAngle - t2 is removed by rotating about the twist axis as
        // carried by tmp2, then the result is normalized.
        var a = Quaternion.RotationAxis(Vector3.Transform(v0, tmp2), twistAngle - t2) * tmp2;
        a.Normalize();

        return a;
    }

    private Vector3 ParentOffsetVectorChange(Bone3D parentBone, ref Quaternion parentOffsetRotation, ref Quaternion fixedParentRotation)
    {
        var adjustedParentRotation = QMultiply(ref parentOffsetRotation, ref fixedParentRotation);
        return Vector3.Transform(parentBone.Children[0].Offset, adjustedParentRotation);
    }

    private Quaternion QMultiply(ref Quaternion rotation, ref Quaternion baseRotation)
    {
        // Moves the rotation's axis into baseRotation's frame, keeps its angle, and then composes
        // the result with baseRotation.
        Quaternion result = Quaternion.RotationAxis(Vector3.Transform(rotation.Axis, baseRotation), rotation.Angle);
        result.Normalize();
        return result * baseRotation;
    }

    private Pose3D GetPose(int characterIndex, int poseIndex)
    {
        // KeyPose3 is preferred, then KeyPose2, and otherwise the filtered entry's Pose3D.
        PoseStore p = ct.ICharacterMocaps[characterIndex].GetFrames()[poseIndex];
        if (p.KeyPose3 != null)
            return p.KeyPose3;
        if (p.KeyPose2 != null)
            return p.KeyPose2;
        return p.GetPoseEntries()[PoseStore.DnnPoseKind.Filtered].GetPose3D();
    }

    private sealed class JointState
    {
        public int lowestPoseIndex;
        public bool isSettled;
        public float anchorTwistA;
        public float anchorTwistB;
        public float rangeThreshold;
        public int characterIndex;

        public JointState(int characterIndex, int poseCount, float rangeThreshold)
        {
            // poseCount is one past the last pose index and serves as the initial anchor;
            // isSettled starts false, so the first bent pose fills nothing.
            this.lowestPoseIndex = poseCount;
            this.isSettled = false;
            this.anchorTwistA = 0;
            this.anchorTwistB = 0;
            this.rangeThreshold = rangeThreshold;
            this.characterIndex = characterIndex;
        }
    }
}
