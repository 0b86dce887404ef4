/*
 * Places an object relative to a skeleton bone by combining a stored offset and normalized
 * orientation with the bone's absolute transform. Each query works either for a given pose or for
 * the character's current pose. The offset is scaled by the bone on every call, so the attachment
 * follows later changes to the bone's scale.
 */
using SharpDX;
using evveTix.CharacterAnimation;
using zalleLixSkeletonModels;
using System;

public sealed class BoneAttachment
{
    private readonly Bone3D bone;
    private Vector3 relativeOffset;
    private Quaternion localOrientation;
    private Character3D character;

    public BoneAttachment(Bone3D bone, Vector3 relativeOffset, Quaternion localOrientation)
    {
        this.bone = bone;
        this.character = bone.Character;
        this.relativeOffset = relativeOffset;
        this.localOrientation = localOrientation;
        // Normalizing keeps a non-unit quaternion from scaling the world matrix or the world
        // rotation.
        this.localOrientation.Normalize();
    }

    public Bone3D ParentBone
    {
        get { return bone; }
    }

    public Vector3 Offset
    {
        get { return relativeOffset * ParentBone.Scale; }
    }

    public Quaternion LocalOrientation
    {
        get { return localOrientation; }
    }

    public Vector3 GetTranslation()
    {
        return GetTranslation(character.CurrentPose);
    }

    public Vector3 GetTranslation(Pose3D pose)
    {
        return GetWorldMatrix(pose).TranslationVector;
    }

    public Matrix GetWorldMatrix()
    {
        return GetWorldMatrix(character.CurrentPose);
    }

    public Matrix GetWorldMatrix(Pose3D pose)
    {
        Matrix localTrans = Matrix.RotationQuaternion(localOrientation);
        localTrans.TranslationVector = Offset;
        // With SharpDX row vectors, the local transform is applied first, so the offset and
        // orientation are expressed in the bone's space.
        return localTrans * ParentBone.GetAbsoluteTransform(pose);
    }

    public Quaternion GetWorldRotation()
    {
        return GetWorldRotation(character.CurrentPose);
    }

    public Quaternion GetWorldRotation(Pose3D pose)
    {
        // Only the orientations are combined here, because the offset changes position and not
        // rotation.
        return ParentBone.GetAbsoluteRotation(pose) * localOrientation;
    }
}
