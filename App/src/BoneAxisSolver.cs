/*
 * Estimates how a skeleton's reference pose is oriented by finding which coordinate axis points up
 * and which points sideways, then turns that pair into Euler angles. The caller assigns root,
 * head, arm and leg joints, then calls ComputeRotation. That method first tries the assigned
 * joints, then falls back to the summed positions of left and right bones for the side axis and to
 * the bone bounding box for the up axis. All positions come from the reference pose mapped through
 * the inverse of the skeleton's coordinate system transform, which ComputeRotation stores before
 * any position is read.
 */
using System;
using System.Linq;
using evveTix.EulerAngles;
using SharpDX;

internal sealed class BoneAxisSolver
{
    private Matrix _inverseTransform;
    private readonly Skeleton _skeleton;
    private SkeletonJoint _root;
    private SkeletonJoint _head;
    private SkeletonJoint _leftArm;
    private SkeletonJoint _rightArm;
    private SkeletonJoint _leftLeg;
    private SkeletonJoint _rightLeg;

    public BoneAxisSolver(Skeleton skeleton)
    {
        _skeleton = skeleton;
    }

    public Skeleton GetSkeleton() => _skeleton;

    public SkeletonJoint GetRoot() => _root;

    public void SetRoot(SkeletonJoint root)
    {
        _root = root;
    }

    public SkeletonJoint Head
    {
        get => _head;
        set => _head = value;
    }
    public SkeletonJoint LeftArm
    {
        get => _leftArm;
        set => _leftArm = value;
    }
    public SkeletonJoint RightArm
    {
        get => _rightArm;
        set => _rightArm = value;
    }
    public SkeletonJoint LeftLeg
    {
        get => _leftLeg;
        set => _leftLeg = value;
    }
    public SkeletonJoint RightLeg
    {
        get => _rightLeg;
        set => _rightLeg = value;
    }

    public EulerAngles123? ComputeRotation()
    {
        // This must come first, because every GetPosition call below multiplies by this inverse.
        _inverseTransform = Matrix.Invert(GetSkeleton().CoordinateSystemTransform);

        Vector3? up, side;
        FindAxesFromJoints(out up, out side);

        if (!side.HasValue)
            side = FindSideAxisFromBones();
        if (!up.HasValue && side.HasValue)
            up = FindUpAxisFromBounds(side.Value);

        // Both axes are unit vectors along one coordinate axis, so the dot is ±1 when both fall on
        // the same axis. For example, up (0,1,0) and side (0,-1,0) give -1, and that case returns
        // null.
        if (!up.HasValue || !side.HasValue || Vector3.Dot(up.Value, side.Value) != 0f)
            return null;

        return ToEulerAngles(up.Value, side.Value);
    }

    private void FindAxesFromJoints(out Vector3? up, out Vector3? side)
    {
        up = null;
        side = null;

        // Up is taken from root to head if both are set, otherwise from leg to arm on the left
        // side, then on the right side.
        if (GetRoot() != null && Head != null)
        {
            up = DominantAxis(GetRoot(), Head);
        }
        else if (LeftArm != null && LeftLeg != null)
        {
            up = DominantAxis(LeftLeg, LeftArm);
        }
        else if (RightArm != null && RightLeg != null)
        {
            up = DominantAxis(RightLeg, RightArm);
        }

        // Side points from the right limb to the left one, and arms take precedence over legs.
        if (LeftArm != null && RightArm != null)
        {
            side = DominantAxis(RightArm, LeftArm);
            return;
        }

        if (LeftLeg != null && RightLeg != null)
            side = DominantAxis(RightLeg, LeftLeg);
    }

    private Vector3? FindSideAxisFromBones()
    {
        Vector3 left = Vector3.Zero;
        Vector3 right = Vector3.Zero;

        foreach (SkeletonJoint bone in GetSkeleton().Bones)
        {
            if (BoneHierarchyExtensions.IsLeftBone(bone))
                left += GetPosition(bone);
            else if (BoneHierarchyExtensions.IsRightBone(bone))
                right += GetPosition(bone);
        }

        // When no bone is classed as left or right, both sums stay zero and no side axis is found.
        if (left == right)
            return null;

        return DominantAxis(left - right);
    }

    private Vector3? FindUpAxisFromBounds(Vector3 side)
    {
        BoundingBox bounds = BoundingBox.FromPoints(GetSkeleton().Bones.Select(GetPosition).ToArray());

        Vector3 extent = bounds.Maximum - bounds.Minimum;
        // Removes the extent along side, so up cannot land on the side axis. For example, extent
        // (2,5,1) with side (1,0,0) becomes (0,5,1), giving up (0,1,0).
        extent -= side * Vector3.Dot(side, extent);

        Vector3 axis = DominantAxis(extent);
        if (axis != Vector3.Zero)
            return axis;

        return null;
    }

    private Vector3 DominantAxis(SkeletonJoint from, SkeletonJoint to)
    {
        Vector3 start = GetPosition(from);
        return DominantAxis(GetPosition(to) - start);
    }

    private static Vector3 DominantAxis(Vector3 v)
    {
        // Keeps only the component with the largest magnitude and its sign. Ties fall to the later
        // axis, and an all-equal vector yields Z. For example, (0.2,-3,1) becomes (0,-3,0), which
        // then normalizes to (0,-1,0).
        Vector3 axis = Math.Abs(v.X) > Math.Abs(v.Y)
            ? (Math.Abs(v.X) > Math.Abs(v.Z) ? new Vector3(v.X, 0f, 0f) : new Vector3(0f, 0f, v.Z))
            : (Math.Abs(v.Y) > Math.Abs(v.Z) ? new Vector3(0f, v.Y, 0f) : new Vector3(0f, 0f, v.Z));

        // A zero input returns zero, which FindUpAxisFromBounds treats as no axis found.
        if (axis != Vector3.Zero)
            axis.Normalize();

        return axis;
    }

    private Vector3 GetPosition(SkeletonJoint joint)
    {
        return (joint.GetWorldMatrix(GetSkeleton().RefPose) * _inverseTransform).TranslationVector;
    }

    private static EulerAngles123 ToEulerAngles(Vector3 up, Vector3 side)
    {
        // Up is turned onto +Y first, and side is carried through that rotation before being
        // turned onto +X; the two quaternions are then combined.
        Quaternion upRotation = VectorAngles.RotationBetweenVectors(up, Vector3.UnitY);
        side = Vector3.Transform(side, upRotation);
        Quaternion sideRotation = VectorAngles.RotationBetweenVectors(side, Vector3.UnitX);
        return EulerAngles123.CreateFrom(sideRotation * upRotation);
    }
}
