/*
 * Fits four ShinTracker parameters so that a bone chain in a trial pose keeps the joint positions
 * of a reference pose. The constructor clones the input pose twice: one fixed copy serves as the
 * reference, and the other is the trial pose that ComputeError rewrites. Optimize runs a simplex
 * search from all-zero parameters, only for a nearly straight joint, and then writes the best
 * parameters back into the caller's pose.
 */
using System;
using SharpDX;
using evveTix.CharacterAnimation;
using evveTix.Optimization;
using App.Views;

internal sealed class PoseOptimizer : ObjectiveFunction
{
    private ShinTracker mBone;
    private Character3D mCharacter;
    private Pose3D mActualPose;
    private Matrix[] mActualAbsoluteTransformations;
    private Pose3D mCurrentPose;
    private Matrix[] mCurrentAbsoluteTransformations;
    private float DegreeWeight;
    JointLimits.JointLimitsType mJointLimitsType;

    public PoseOptimizer(Bone3D root, Pose3D currentEstimation, float defaultLimitDegree, JointLimits.JointLimitsType jointLimitsType)
    {
        // Four parameters, read by ShinTracker.ApplyValues from index 0.
        this.SetParameters(new double[GetParameterCount()]);
        mBone = new ShinTracker(root, 1f);
        mCharacter = root.Character;
        DegreeWeight = defaultLimitDegree;
        // Cloned so that the reference transforms stay fixed while the trial pose changes.
        mActualPose = currentEstimation.Clone();
        mActualAbsoluteTransformations = mCharacter.ToAbsolutePose(currentEstimation);
        mCurrentPose = currentEstimation.Clone();
        mCurrentAbsoluteTransformations = mCharacter.ToAbsolutePose(mCurrentPose);
        mBone.UpdateAngle(currentEstimation);
        mJointLimitsType = jointLimitsType;
    }

    public override int GetParameterCount()
    {
        return 4;
    }

    /// <summary>
    ///   Always returns <c>false</c>.
    /// </summary>
    public override bool IsValid()
    {
        return false;
    }

    /// <summary>
    /// Each call overwrites mCurrentPose with the candidate parameters before scoring it.
    /// </summary>
    public override double ComputeError(double[] x)
    {
        ApplyParameters(x, mCurrentPose);
        return Evaluate(mCurrentPose);
    }

    public void ApplyParameters(double[] p, Pose3D pose)
    {
        int index = 0;
        mBone.ApplyValues(p, ref index, pose);
    }

    public void ApplyResult(Pose3D pose)
    {
        ApplyParameters(this.GetParameters(), pose);
    }

    /// <summary>
    /// Recomputes absolute transforms only for the depths from the tracker's parent bone through
    /// the child's first child.
    /// </summary>
    private double Evaluate(Pose3D pose)
    {
        for (int i = this.mBone.ParentBone.GetDepth(); i <= this.mBone.ChildBone.Children[0].GetDepth(); i++)
        {
            Character3D.CopyAbsoluteBoneTransform(mCurrentPose, mCurrentAbsoluteTransformations, mCharacter.Bones[i]);
        }

        // Point error
        double error = 0.0;
        error += DistanceToParent(this.mBone.ChildBone);
        // Distances are squared, and the end bone counts four times as much as the middle bone, so
        // moving the end by 0.1 adds 4 × 0.01 = 0.04.
        error += 4.0 * DistanceToParent(this.mBone.ChildBone.Children[0]);
        if (this.mBone.ParentBone.Joint != null)
        {
            // Penalises the parent joint's axis cost for straying from DegreeWeight, squared and
            // scaled by about 0.1. A parent with no Joint skips this term.
            double ae = Math.Abs(this.mBone.ParentBone.Joint.ComputeAxisCost(mCurrentPose.Rotations[this.mBone.ParentBone.GetDepth()], mJointLimitsType) - DegreeWeight);
            error += 0.10000000149011612 * ae * ae;
        }

        return error;
    }

    private double DistanceToParent(Bone3D bone)
    {
        // Compares the absolute positions at the same depth in the trial and reference poses.
        Vector3 currentPose_pos = this.mCurrentAbsoluteTransformations[bone.GetDepth()].TranslationVector;
        Vector3 actualPose_pos = this.mActualAbsoluteTransformations[bone.GetDepth()].TranslationVector;
        Vector3 d = currentPose_pos - actualPose_pos;
        return d.LengthSquared();
    }

    public static void Optimize(Bone3D bone, Pose3D pose, float oriLimitThreshold, JointLimits.JointLimitsType lJointLimitsType)
    {
        // Only a joint bent less than 15 degrees is optimised, and any other pose is left as it
        // was.
        if (GetArmAngle(bone, pose) < 15.0f)
        {
            PoseOptimizer cost = new PoseOptimizer(bone, pose, oriLimitThreshold, lJointLimitsType);

            SimplexOptimizer2 solver = new SimplexOptimizer2(cost, 20);

            //initial estimation
            DoubleVector initialPoint = new DoubleVector(cost.GetParameterCount(), 0);

            solver.SetMinimumStep(1.0);
            solver.Minimize(initialPoint);
            // The pose passed in is changed in place.
            cost.ApplyResult(pose);
        }
    }

    /// <summary>
    /// Turns the bone's offset by its parent's rotation and the first child's offset by the parent
    /// rotation times the bone rotation, then returns the absolute angle between them in degrees. A
    /// straight chain gives 0.
    /// </summary>
    private static float GetArmAngle(Bone3D bone, Pose3D pose)
    {
        Bone3D parent = bone.Parent;
        Vector3 offset = bone.Offset;
        offset.Normalize();
        offset = Vector3.Transform(offset, pose.Rotations[parent.GetDepth()]);

        Vector3 childOffset = bone.Children[0].Offset;
        childOffset.Normalize();
        Quaternion q = pose.Rotations[parent.GetDepth()] * pose.Rotations[bone.GetDepth()];
        childOffset = Vector3.Transform(childOffset, q);
        return Math.Abs(VectorAngles.AngleBetweenDegrees(offset, childOffset));
    }
}
