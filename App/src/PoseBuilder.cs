using System.Collections.Generic;
using System.Threading.Tasks;
using App.Views;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using zalleLixSkeletonModels.Kinect2;

/// <summary>
/// Builds a character pose from a depth-sensor skeleton.
/// </summary>
public static class PoseBuilder
{
    /// <summary>
    /// Starts from a clone of the T-pose so the character's own T-pose stays unchanged, then sets
    /// the spine and head bones, the root and the four limbs.
    /// </summary>
    public static Pose3D BuildPose(K2SkeletonBody skeleton, bool isMirrored, Character3D character, Camera camera, JointLimits.JointLimitsType limitsType, bool useLimits)
    {
        Pose3D pose = character.TPose.Clone();
        Dictionary<int, int> boneJoints = new Dictionary<int, int>
        {
            { character.BoneIndex(character.Root), 0 },
            { character.BoneIndex(character.Chest), 1 },
            { character.BoneIndex(character.Neck), 2 },
            { character.BoneIndex(character.Head), 3 }
        };
        // Maps each sensor joint to its parent sensor joint; -1 marks the root. The neck takes
        // joint 20 as its parent, not the chest joint 1.
        Dictionary<int, int> parentJoints = new Dictionary<int, int>
        {
            { 0, -1 },
            { 1, 0 },
            { 2, 20 },
            { 3, 2 }
        };
        foreach (int boneIndex in boneJoints.Keys)
        {
            int jointIndex = boneJoints[boneIndex];
            int parentJointIndex = parentJoints[jointIndex];
            SetRelativeRotation(pose, skeleton, boneIndex, jointIndex, parentJointIndex);
        }

        int rootIndex = character.BoneIndex(character.Root);
        // The root uses the global sensor rotation turned into camera space, then multiplied by a
        // 180° turn about Y.
        zalleLixMath.Quaternion rootRotation = skeleton.JointGlobalRotations[0];
        pose.Rotations[rootIndex] = camera.Rotation * MathConversionExtensions.ToSharpDxQuaternion(rootRotation) * new SharpDX.Quaternion(0f, 1f, 0f, 0f);
        pose.Translation = SharpDX.Vector3.TransformCoordinate(MathConversionExtensions.ToSharpDxVector3(skeleton.JointGlobalPositions[0]), camera.Transform);

        // The four limbs are solved at the same time on one shared pose. The legs always pass true
        // for the mirror flag; only the arms follow isMirrored.
        Parallel.Invoke(
            () => SolveLimbRollFree(character.LeftLeg, true, 13, 14, 15, skeleton, camera, pose, limitsType, useLimits),
            () => SolveLimbRollFree(character.RightLeg, true, 17, 18, 19, skeleton, camera, pose, limitsType, useLimits),
            () => SolveLimb(character.LeftArm, isMirrored, 5, 6, 21, skeleton, camera, pose, limitsType, useLimits),
            () => SolveLimb(character.RightArm, isMirrored, 9, 10, 23, skeleton, camera, pose, limitsType, useLimits));
        return pose;
    }

    private static void SolveLimb(BoneLimitSolver limb, bool mirrored, int startJoint, int middleJoint, int endJoint, K2SkeletonBody skeleton, Camera camera, Pose3D pose, JointLimits.JointLimitsType limitsType, bool useLimits)
    {
        SharpDX.Vector3 startPosition = SharpDX.Vector3.TransformCoordinate(MathConversionExtensions.ToSharpDxVector3(skeleton.JointGlobalPositions[startJoint]), camera.Transform);
        SharpDX.Vector3 middlePosition = SharpDX.Vector3.TransformCoordinate(MathConversionExtensions.ToSharpDxVector3(skeleton.JointGlobalPositions[middleJoint]), camera.Transform);
        SharpDX.Vector3 endPosition = SharpDX.Vector3.TransformCoordinate(MathConversionExtensions.ToSharpDxVector3(skeleton.JointGlobalPositions[endJoint]), camera.Transform);
        LimbPoseOptimizer.OptimizeLimbs(limb, startPosition, middlePosition, endPosition, mirrored, pose, limitsType, useLimits);
    }

    private static void SolveLimbRollFree(BoneLimitSolver limb, bool mirrored, int startJoint, int middleJoint, int endJoint, K2SkeletonBody skeleton, Camera camera, Pose3D pose, JointLimits.JointLimitsType limitsType, bool useLimits)
    {
        SharpDX.Vector3 startPosition = SharpDX.Vector3.TransformCoordinate(MathConversionExtensions.ToSharpDxVector3(skeleton.JointGlobalPositions[startJoint]), camera.Transform);
        SharpDX.Vector3 middlePosition = SharpDX.Vector3.TransformCoordinate(MathConversionExtensions.ToSharpDxVector3(skeleton.JointGlobalPositions[middleJoint]), camera.Transform);
        SharpDX.Vector3 endPosition = SharpDX.Vector3.TransformCoordinate(MathConversionExtensions.ToSharpDxVector3(skeleton.JointGlobalPositions[endJoint]), camera.Transform);
        LimbPoseOptimizer.OptimizeLimbsRollFree(limb, startPosition, middlePosition, endPosition, mirrored, pose, limitsType, useLimits);
    }

    /// <summary>
    /// Makes each joint rotation relative to the sensor root, then removes the parent's rotation,
    /// which is also relative to the root, to get a local bone rotation.
    /// </summary>
    private static void SetRelativeRotation(Pose3D pose, K2SkeletonBody skeleton, int boneIndex, int jointIndex, int parentJointIndex)
    {
        zalleLixMath.Quaternion rootInverse = skeleton.JointGlobalRotations[0].Conjugate();
        zalleLixMath.Quaternion parentRotation;
        // The root joint has no parent, so its rotation stays relative to the root only.
        if (parentJointIndex != -1)
        {
            parentRotation = skeleton.JointGlobalRotations[parentJointIndex] * rootInverse;
        }
        else
        {
            parentRotation = zalleLixMath.Quaternion.Identity;
        }

        zalleLixMath.Quaternion localRotation = skeleton.JointGlobalRotations[jointIndex] * rootInverse * parentRotation.Conjugate();
        pose.Rotations[boneIndex] = MathConversionExtensions.ToSharpDxQuaternion(localRotation);
    }
}
