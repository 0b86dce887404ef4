/// <summary>
/// Parented Bone node that attaches, reparents and detaches IPoseTarget children.
/// </summary>
internal interface IParentedNode
{
    Bone Parent { get; }
    Bone GetRootNode();
    Bone GetChildNode();
    void AttachChild(IPoseTarget target);
    void Reparent(JointPose pose, IPoseTarget target);
    void DetachChild(IPoseTarget target);
}
