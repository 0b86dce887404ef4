/*
 * Aims a two-joint chain, made of a base bone and a head bone, toward a group of samples. Each
 * sample has four corner points and a center. SetTarget stores a head offset and scale. Solve
 * loads the root, base and head from the pose, gets local rotations from ComputeRotations,
 * composes them down the chain and writes the results back to the pose. The static core takes the
 * joint constraint as a delegate; the instance passes ConstrainRotation, which clamps through each
 * bone's transform. The sample facings are averaged, and both rotations stay identity when there
 * is no center, no usable facing, or the facing points away from +X in the parent frame.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

internal sealed class TwoBoneIkSolver2
{
    private readonly Bone baseBone;
    private readonly Bone head;
    private readonly Bone rootBone;
    private float scale;
    private Vector3 headOffset = Vector3.Zero;
    /// <summary>
    /// Lets ConstrainRotation find the bone that belongs to each joint.
    /// </summary>
    private Dictionary<IkJoint, Bone> jointBones = new Dictionary<IkJoint, Bone>();

    public TwoBoneIkSolver2(Bone baseBone, Bone head) {
        this.baseBone = baseBone;
        this.head = head;
        // The root is the base bone's parent; ComputeRotations reads this parent's rotation.
        rootBone = baseBone.Parent;
        jointBones.Add(IkJoint.Base, GetBaseBone());
        jointBones.Add(IkJoint.Head, Head);
    }

    /// <summary>
    /// 2.3333333 × √(0.7² + 0.3²) = 2.3333333 × √0.58 ≈ 1.777. This is that multiple of the length
    /// of the (0, 0.3, 0.7) head vector used later.
    /// </summary>
    public static readonly float SegmentLength = (float)(2.3333333f * Math.Sqrt(Math.Pow(0.7f, 2d) + Math.Pow(0.3f, 2d)));

    private Bone GetBaseBone() {
        return baseBone;
    }

    public Bone Head {
        get {
            return head;
        }
    }

    public Bone GetRootBone() {
        return rootBone;
    }

    public void SetTarget(IPoseTarget pose, Vector3 offset, float targetScale) {
        // A bone without a transform is skipped by the null-conditional call.
        GetBaseBone().GetTransform()?.ApplyFilter(pose, null);
        Head.GetTransform()?.ApplyFilter(pose, null);
        headOffset = offset;
        scale = targetScale;
    }

    public void Solve(IkTargetGroup group, IPoseTarget pose) {
        pose.ApplyPose(GetRootBone());
        pose.ApplyPose(GetBaseBone());
        pose.ApplyPose(Head);
        Quaternion baseRotation, headRotation;
        ComputeRotations(group, headOffset, scale, out baseRotation, out headRotation);
        // The base rotation is the root rotation times the base local rotation, and the head
        // rotation is the base result times the head local rotation. Each result is written into
        // the pose right after it is set.
        GetBaseBone().SetRotation(GetRootBone().GetRotation() * baseRotation);
        pose.SetRotation(GetBaseBone().GetBoneIndex(), GetBaseBone().GetRotation());
        Head.SetRotation(GetBaseBone().GetRotation() * headRotation);
        pose.SetRotation(Head.GetBoneIndex(), Head.GetRotation());
    }

    public void ComputeRotations(IkTargetGroup group, Vector3 offset, float targetScale, out Quaternion baseRotation, out Quaternion headRotation) {
        Vector3 basePosition = GetBaseBone().Position;
        Quaternion parentRotation = GetBaseBone().Parent.GetRotation();
        ComputeRotationsCore(basePosition, parentRotation, group, offset, targetScale, ConstrainRotation, out baseRotation, out headRotation);
    }

    public static void ComputeRotationsCore(Vector3 basePosition, Quaternion parentRotation, IkTargetGroup group, Vector3 offset, float targetScale, Func<IkJoint, Quaternion, Quaternion> constrain, out Quaternion baseRotation, out Quaternion headRotation) {
        headRotation = Quaternion.Identity;
        baseRotation = Quaternion.Identity;
        if (!group.Primary.Center.HasValue) {
            return;
        }
        Vector3 center = group.Primary.Center.Value;
        Quaternion inverseParent = Quaternion.Inverse(parentRotation);
        Vector3 toCenter = center - basePosition;
        IkSample[] samples;
        // Without a sample array, the primary sample alone supplies the facing.
        if (group.Samples != null) {
            samples = group.Samples;
        } else {
            samples = new IkSample[1];
            samples[0] = group.Primary;
        }
        Vector3 facing;
        if (!TryGetFacing(samples, basePosition, out facing)) {
            return;
        }
        Vector3 direction = VectorExtensions2.Normalized(toCenter);
        facing = VectorExtensions2.Normalized(facing);
        Vector3 localFacing = Vector3.Transform(facing, inverseParent);
        // The facing is flattened onto the parent's XZ plane, and the solver continues only if it
        // still has a positive X component.
        localFacing.Y = 0f;
        localFacing = VectorExtensions2.Normalized(localFacing);
        if (Vector3.Dot(localFacing, Vector3.UnitX) > 0f) {
            // Applies 30% of the signed angle about Y; for example, a facing 60° from +X gives an
            // 18° yaw.
            float yaw = VectorExtensions2.SignedAngle(Vector3.UnitX, localFacing, Vector3.UnitY) * 0.3f;
            Quaternion yawRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, yaw);
            // The offset is perpendicular to both the center direction and the facing, with length
            // SegmentLength × scale. It shifts the point that the base and head aim at.
            Vector3 sideOffset = VectorExtensions2.Normalized(Vector3.Cross(direction, facing)) * SegmentLength * targetScale;
            Vector3 localTarget = Vector3.Transform(VectorExtensions2.Normalized(toCenter + sideOffset), inverseParent);
            Quaternion tilt = VectorExtensions2.FromToRotation(Vector3.UnitY, localTarget);
            // The base takes only 30% of the tilt from +Y toward the shifted target.
            Quaternion partialTilt = Quaternion.Slerp(Quaternion.Identity, tilt, 0.3f);
            Quaternion baseLocal = constrain(IkJoint.Base, yawRotation * partialTilt);
            Quaternion baseWorld = parentRotation * baseLocal;
            Quaternion inverseBaseWorld = Quaternion.Inverse(baseWorld);
            Vector3 headPosition = basePosition + Vector3.Transform(offset, baseWorld);
            Vector3 localHeadTarget = Vector3.Transform(VectorExtensions2.Normalized(center + sideOffset - headPosition), inverseBaseWorld);
            Quaternion headTilt = VectorExtensions2.FromToRotation(Vector3.UnitY, localHeadTarget);
            Quaternion headWorld = baseWorld * headTilt;
            Vector3 headUp = Vector3.Transform(Vector3.UnitY, headWorld);
            // The facing is projected onto the plane through the origin normal to the head's up
            // vector. The twist is the signed angle from the head's X axis to that projection
            // about the up vector.
            zalleLixMath.Plane headPlane = new zalleLixMath.Plane(VectorExtensions2.ToVector3d(headUp), zalleLixMath.Vector3d.Zero);
            zalleLixMath.Vector3d projectedFacing = headPlane.Project(VectorExtensions2.ToVector3d(facing));
            projectedFacing = projectedFacing.Normalize();
            float twist = VectorExtensions2.SignedAngle(Vector3.Transform(Vector3.UnitX, headWorld), VectorExtensions2.ToNumericsVector3(projectedFacing), headUp);
            Quaternion twistRotation = Quaternion.CreateFromAxisAngle(Vector3.Transform(Vector3.UnitY, headTilt), twist);
            Quaternion headLocal = constrain(IkJoint.Head, twistRotation * headTilt);
            // The correction turns the scaled (0, 0.3, 0.7) head vector onto the real
            // head-to-center direction in head space, and the constraint is applied again
            // afterward.
            Vector3 headDirection = targetScale * new Vector3(0f, 0.3f, 0.7f);
            Vector3 localToCenter = Vector3.Transform(center - headPosition, Quaternion.Inverse(baseWorld * headLocal));
            Quaternion correction = VectorExtensions2.FromToRotation(headDirection, localToCenter);
            Quaternion headFinal = constrain(IkJoint.Head, headLocal * correction);
            baseRotation = baseLocal;
            headRotation = headFinal;
        }
    }

    /// <summary>
    /// Averages only the samples that yield a facing; with 3 valid samples out of 5 the result is
    /// sum / 3. With none valid it returns false and leaves the facing as NaN.
    /// </summary>
    private static bool TryGetFacing(IkSample[] samples, Vector3 origin, out Vector3 facing) {
        facing = VectorExtensions2.NaNVector;
        int count = 0;
        Vector3 sum = Vector3.Zero;
        for (int i = 0; i < samples.Length; i++) {
            Vector3 sampleFacing;
            if (TryGetFacing(samples[i], origin, out sampleFacing)) {
                sum += sampleFacing;
                count++;
            }
        }
        if (count > 0) {
            facing = sum / count;
        } else {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Front is the normalized midpoint of the front corners minus the center, and back is built
    /// the same way. Both are averaged if both exist. The facing is the normalized cross product of
    /// that direction with the origin-to-center vector.
    /// </summary>
    private static bool TryGetFacing(IkSample sample, Vector3 origin, out Vector3 facing) {
        facing = VectorExtensions2.NaNVector;
        if (!sample.Center.HasValue) {
            return false;
        }
        Vector3? front = null;
        if (sample.FrontLeft.HasValue && sample.FrontRight.HasValue) {
            front = VectorExtensions2.Normalized(0.5f * (sample.FrontLeft.Value + sample.FrontRight.Value) - sample.Center.Value);
        }
        Vector3? back = null;
        if (sample.BackLeft.HasValue && sample.BackRight.HasValue) {
            back = VectorExtensions2.Normalized(0.5f * (sample.BackLeft.Value + sample.BackRight.Value) - sample.Center.Value);
        }
        Vector3? combined;
        if (front.HasValue && back.HasValue) {
            combined = 0.5f * (front.Value + back.Value);
        } else if (front.HasValue) {
            combined = front.Value;
        } else if (back.HasValue) {
            combined = back.Value;
        } else {
            return false;
        }
        Vector3 toCenter = sample.Center.Value - origin;
        facing = Vector3.Cross(combined.Value, toCenter);
        facing = VectorExtensions2.Normalized(facing);
        return true;
    }

    private Quaternion ConstrainRotation(IkJoint joint, Quaternion rotation) {
        bool clamped;
        // The clamped flag is discarded; only the adjusted rotation is returned.
        return jointBones[joint].GetTransform().TryApplyRotation(rotation, false, out clamped);
    }

    public enum IkJoint
    {
        Base = 0,
        Head = 1
    }

    public struct IkTargetGroup
    {
        public IkSample Primary;
        public IkSample[] Samples;
    }

    public struct IkSample
    {
        public Vector3? FrontLeft;
        public Vector3? FrontRight;
        public Vector3? BackLeft;
        public Vector3? BackRight;
        public Vector3? Center;
    }
}
