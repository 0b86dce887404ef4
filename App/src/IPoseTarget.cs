public interface IPoseTarget
{
    void ApplyPose(Bone bone);
    void SetRotation(int index, System.Numerics.Quaternion rotation);
    void SetPosition(System.Numerics.Vector3 position);
    bool IsValid();
}
