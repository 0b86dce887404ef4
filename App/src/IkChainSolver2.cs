/*
 * Runs an IK pass in two steps. Solve only builds and initializes an IkChain from the given bones,
 * and ApplyKey must come after it. ApplyKey loads the target's pose into the chain bones, solves,
 * writes the results back onto the bones and sends two joint rotations to the target.
 */
using System.Numerics;

internal sealed class IkChainSolver2 : PoseSolver
{
    private IkChain chain;

    public override void Solve(Bone root, Bone joint, Bone effector, Bone tip = null)
    {
        chain=new IkChain();
        chain.Initialize(root, joint, effector, tip);
    }

    public override void ApplyKey(PoseSolver.Options options, IPoseTarget target)
    {
        // Applying the target's pose first makes the solve start from the target's current pose.
        CapturePose(target);
        chain.SetTargets(new Vector3?(options.Offset), new Vector3?(options.Axis), options.Target, options.Weight.HasValue);
        chain.Solve();
        ApplySolvedJoints();
        PushRotations(target);
    }

    private void CapturePose(IPoseTarget target)
    {
        Bone parent=chain.GetJoints()[0].GetTransform().Parent;
        target.ApplyPose(parent);
        foreach(IkChain.ChainJoint joint in chain.GetJoints())
            target.ApplyPose(joint.GetTransform());
    }

    private void ApplySolvedJoints()
    {
        foreach(IkChain.ChainJoint joint in chain.GetJoints())
        {
            // Only values the solver produced are written; other fields keep the pose set in
            // CapturePose.
            if(joint.GetSolvedRotation().HasValue)
                joint.GetTransform().SetRotation(joint.GetSolvedRotation().Value);
            if(joint.GetSolvedPosition().HasValue)
                joint.GetTransform().Position=joint.GetSolvedPosition().Value;
        }
    }

    private void PushRotations(IPoseTarget target)
    {
        // Only the first two joints are pushed, by bone index, so the chain must hold at least two
        // joints.
        Bone first=chain.GetJoints()[0].GetTransform();
        target.SetRotation(first.GetBoneIndex(), first.GetRotation());
        Bone second=chain.GetJoints()[1].GetTransform();
        target.SetRotation(second.GetBoneIndex(), second.GetRotation());
    }
}
