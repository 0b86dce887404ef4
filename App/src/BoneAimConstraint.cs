/// <summary>
/// Turns a parent bone and its root bone so the chain aims at a pose. Reparent first has
/// DetachChild pass the grandparent, parent, root and child bones to target.ApplyPose. It then
/// rotates the parent so the root lies along the direction from the parent to pose.Velocity.Value,
/// and rotates the root so the child points at pose.Position. Both rotations are written to the
/// target by bone index.
/// </summary>
sealed class BoneAimConstraint : IParentedNode {
    readonly Bone parent;
    readonly Bone rootNode;
    readonly Bone childNode;
    readonly Bone grandParent;

    public BoneAimConstraint(IPoseTarget target, Bone parent, Bone rootNode, Bone childNode, bool enabled, ChainMode mode) {
        grandParent = parent.Parent;
        this.parent = parent;
        this.rootNode = rootNode;
        this.childNode = childNode;
        AttachChild(target);
    }

    public Bone Parent {
        get {
            return parent;
        }
    }

    public Bone GetRootNode() {
        return rootNode;
    }

    public Bone GetChildNode() {
        return childNode;
    }

    Bone GetGrandParent() {
        return grandParent;
    }

    public void AttachChild(IPoseTarget target) {
    }

    public void Reparent(JointPose pose, IPoseTarget target) {
        DetachChild(target);
        var boneOffset = GetRootNode().Position - Parent.Position;
        var aimDirection = System.Numerics.Vector3.Normalize(pose.Velocity.Value - Parent.Position);
        var parentDelta = VectorExtensions2.FromToRotation(System.Numerics.Vector3.Normalize(boneOffset), aimDirection);
        var parentRotation = parentDelta * Parent.GetRotation();
        // This is where the root ends up after the parent turns: the parent-to-root length stays
        // the same and only its direction changes. For example, length 2 with aimDirection (0,1,0)
        // from a parent at the origin gives (0,2,0).
        var jointPosition = Parent.Position + aimDirection * boneOffset.Length();
        // This direction is rotated by parentDelta, so the second aim starts from the bone as the
        // first rotation left it.
        var childDirection = System.Numerics.Vector3.Transform(System.Numerics.Vector3.Normalize(GetChildNode().Position - GetRootNode().Position), parentDelta);
        var targetDirection = System.Numerics.Vector3.Normalize(pose.Position - jointPosition);
        var rootRotation = VectorExtensions2.FromToRotation(childDirection, targetDirection) * GetRootNode().GetPoseAbsoluteRotation() * parentRotation;
        target.SetRotation(Parent.GetBoneIndex(), parentRotation);
        target.SetRotation(GetRootNode().GetBoneIndex(), rootRotation);
    }

    public void DetachChild(IPoseTarget target) {
        target.ApplyPose(GetGrandParent());
        target.ApplyPose(Parent);
        target.ApplyPose(GetRootNode());
        target.ApplyPose(GetChildNode());
    }
}
