/// <summary>
/// Bone lookup contract: whole mapping as a Skeleton, presence test, per-bone SkeletonJoint.
/// </summary>
internal interface IBoneProcessor
{
    Skeleton GetBoneMapping();
    bool HasBone(evveTix.CharacterAnimation.Bone3D bone);
    SkeletonJoint GetBoneTransform(evveTix.CharacterAnimation.Bone3D bone);
}
