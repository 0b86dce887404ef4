/*
 * Poses a chain of two bones, a bone and its parent, from four angles: the parent's yaw and pitch
 * and the bone's own yaw and pitch. BoneAxisFrame keeps each bone's rest rotation and world
 * direction, and ApplyPose refreshes both frames from a pose before the next solve. A solve turns
 * the angles into two directions, splits the result into swing, bend and twist, and writes the two
 * rotations into the pose at each bone's depth.
 */
using evveTix.CharacterAnimation;

using SharpDX;

public sealed class BoneRotationSolver
{
    private Character3D character;
    private Bone3D parentBone;
    private Bone3D bone;
    private BoneAxisFrame parentFrame;
    private BoneAxisFrame boneFrame;
    private readonly Vector3 bendAxis;
    public readonly int JointCount = 4;

    public BoneRotationSolver(Bone3D bone)
    {
        this.bone = bone;
        parentBone = bone.Parent;
        character = bone.Character;
        parentFrame = new BoneAxisFrame(parentBone, 1f);
        boneFrame = new BoneAxisFrame(bone, 1f);
        // The bend axis is taken once from the parent's world direction at construction, and
        // ApplyPose does not update it.
        bendAxis = Vector3.Cross(parentFrame.worldDirection, Vector3.UnitZ);
    }

    public void ApplyPose(Pose3D pose)
    {
        parentFrame.ApplyPose(pose);
        boneFrame.ApplyPose(pose);
    }

    /// <summary>
    /// Reads four consecutive values in the order parentYaw, parentPitch, yaw, pitch and advances
    /// index by four, for example from 8 to 12, so several solvers can read one shared parameter
    /// array in turn.
    /// </summary>
    public void ApplyRotation(double[] parameters, ref int index, Pose3D pose)
    {
        float parentYaw = (float)parameters[index++];
        float parentPitch = (float)parameters[index++];
        float yaw = (float)parameters[index++];
        ApplyRotation(pose, parentYaw, parentPitch, yaw, (float)parameters[index++]);
    }

    public void ApplyRotation(Pose3D pose, float parentYaw, float parentPitch, float yaw, float pitch)
    {
        Vector3 parentDirection = parentFrame.ComputeDirection(parentYaw, parentPitch);
        Vector3 localDirection = boneFrame.ComputeDirection(yaw, pitch);
        ApplyDirections(pose, parentDirection, localDirection);
    }

    private void ApplyDirections(Pose3D pose, Vector3 parentDirection, Vector3 localDirection)
    {
        // The bone's direction is carried through the parent's rotation so it can be compared with
        // the parent's direction.
        Vector3 direction = Vector3.Transform(localDirection, parentFrame.Rotation());
        // When the two directions lie within 0.001, the chain is straight and their cross product
        // would be near zero, leaving no plane to bend in. The parent is then swung toward the
        // average direction and the bone keeps its rest rotation.
        if ((direction - parentDirection).Length() < 0.001f)
        {
            Vector3 average = 0.5f * (parentDirection + direction);
            parentDirection = average;
            Quaternion straightParent = VectorAngles.RotationFromVectors(parentFrame.worldDirection, parentDirection) * parentFrame.restRotation;
            Quaternion straightBone = boneFrame.restRotation;
            pose.Rotations[parentBone.GetDepth()] = straightParent;
            pose.Rotations[bone.GetDepth()] = straightBone;
            return;
        }
        // The plane normal spans both directions, and bendAngle is the signed angle from the
        // parent's direction to the bone's direction around it.
        Vector3 normal = Vector3.Cross(parentDirection, direction);
        float bendAngle = VectorAngles.SignedAngleAroundAxis(parentDirection, direction, normal);
        Quaternion swing = VectorAngles.RotationFromVectors(parentFrame.worldDirection, parentDirection);
        // The twist is the angle, measured around the parent's direction, from the swung bend axis
        // to the plane normal. Half goes to each bone, spreading the twist over both joints.
        float twist = VectorAngles.SignedAngleAroundAxis(Vector3.Transform(bendAxis, swing), normal, parentDirection);
        Quaternion parentTwist = Quaternion.RotationAxis(parentDirection, 0.5f * twist);
        parentTwist.Normalize();
        Quaternion boneTwist = Quaternion.RotationAxis(boneFrame.worldDirection, 0.5f * twist);
        boneTwist.Normalize();
        Quaternion bend = Quaternion.RotationAxis(bendAxis, bendAngle);
        bend.Normalize();
        Quaternion parentRotation = parentTwist * swing * parentFrame.restRotation;
        Quaternion boneRotation = boneTwist * bend * boneFrame.restRotation;
        pose.Rotations[parentBone.GetDepth()] = parentRotation;
        pose.Rotations[bone.GetDepth()] = boneRotation;
    }

    public void Reset(Pose3D pose)
    {
    }
}
