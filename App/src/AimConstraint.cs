using System;
using System.Text;
using System.Numerics;

/// <summary>
/// Learns rest axes once in Initialize, then on each Solve removes a weighted share of AimBone's
/// twist about its own axis while leaving the Chain bones' orientations where they were.
/// </summary>
sealed class AimConstraint
{
    // For the very first joint you provide, this is the joint being twisted.
    // For the subsequent joints, exactly one adjacent joint should be chosen
    public Bone AimBone;
    public Bone[] Chain = new Bone[0];

    // This is usually AimBone.Parent, but sometimes we want to use other parents in order to avoid gimbal locks.
    // For example, the arm-twist of spine-arm may rely on the rotation of torso in order to avoid gimbal lock
    public Bone ParentBone;

    // Amount of solver contribution. Valid values are [0,1].
    public float Weight = 1;

    // Blend between the parent's reference direction and the child's reference direction
    public float Smoothing = 0.5f;

    // if not 0, an additional twist given in degrees
    public float TwistAngle = 0;

    // "right" vector in the T-pose of the AimBone
    Vector3 rightAxis = Vector3.UnitX;

    // "up" vector perpendicular to the direction of the bone
    Vector3 upAxis = Vector3.UnitZ;

    // calculated local vector for the child (thus invariant under the twisting of AimBone itself)
    Vector3 parentLocalUp;
    Vector3 childLocalUp;

    Quaternion[] savedRotations;

    bool initialized;

    public void Initialize()
    {
        if (AimBone == null)
            throw new ArgumentException(ResourceStrings4.GetString(-194568046));

        if (ParentBone == null)
            ParentBone = AimBone.Parent;

        // Chain[0] sets the bone direction and the child reference; Initialize throws when it is
        // absent.
        if (Chain.Length == 0 || Chain[0] == null)
            throw new ArgumentException(ResourceStrings4.GetString(-194567998));

        rightAxis = VectorExtensions2.Normalized(AimBone.Transform(Chain[0].Position-AimBone.Position));
        // Cycling the components gives a vector perpendicular to rightAxis only when rightAxis
        // lies along a coordinate axis; (1,0,0) becomes (0,0,1).
        upAxis = new Vector3(rightAxis.Y, rightAxis.Z, rightAxis.X);

        // rotate upAxis to the spaces of the parent and the child
        Vector3 v = VectorExtensions2.Rotate(AimBone.GetRotation(), upAxis);
        // Stored in parent and child space so that twisting AimBone itself leaves these references
        // unchanged.
        parentLocalUp = VectorExtensions2.Rotate(Quaternion.Inverse(ParentBone.GetRotation()), v);
        childLocalUp = VectorExtensions2.Rotate(Quaternion.Inverse(Chain[0].GetRotation()), v);

        // for an efficient calculation in Solve.
        savedRotations = new Quaternion[Chain.Length];
        initialized = true;
    }
    public void Solve()
    {
        if (!initialized)
            return;

        // this tells how much this solver contributes to the final result
        if (Weight <= 0)
            return;

        // Read once before AimBone is written, so the correction is measured against the pose as
        // it stood.
        Quaternion q0 = AimBone.GetRotation();

        // treat AimBone as allocentric (that is, independent of its parent), then find the direction its child (e.g. elbow) is pointing
        // q1 will be solely about allocentric twisting of the bone. This is necessary to calculate the twist of other bones in allocentric manner
        Quaternion q1 = Quaternion.CreateFromAxisAngle(VectorExtensions2.Rotate(q0,rightAxis), VectorExtensions2.ToRadians(TwistAngle));

        // q0 must carry the extra TwistAngle before the basis below is built, or the measured
        // twist would count it as unwanted.
        q0 = q1 * q0;
        Vector3 a = VectorExtensions2.Rotate(q1,VectorExtensions2.Rotate(ParentBone.GetRotation(), parentLocalUp));
        Vector3 b = VectorExtensions2.Rotate(q1, VectorExtensions2.Rotate(Chain[0].GetRotation(), childLocalUp));

        // on the plane defined by the parent's T-pose right at the child joint of AimBone, find the angle between a and b
        // this angle defines the desired rotation of AimBone

        // transform the blended direction into the local space of the bone
        Vector3 z;
        z = VectorExtensions2.BlendDirections(a, b, Smoothing);
        z = VectorExtensions2.Rotate(Quaternion.Inverse(
            VectorExtensions2.QuaternionFromBasis(VectorExtensions2.Rotate(q0, upAxis), VectorExtensions2.Rotate(q0, rightAxis))
            )
            , z
            );

        // rotate around the local axis of q0 to calculate correction
        float undesiredTwist = (float)Math.Atan2(z.X, z.Z);

        // calc motion tweaking
        for (int a0 = 0; a0 < Chain.Length; a0++)
            savedRotations[a0] = Chain[a0].GetRotation();

        // fix child joints; these are relative values, so change first
        AimBone.SetRotation(Quaternion.CreateFromAxisAngle(VectorExtensions2.Rotate(q0,rightAxis), undesiredTwist * Weight) * q0);
        // Setting AimBone moves its children along with it, so the rotations saved above are
        // written back to keep each Chain bone's orientation as it was.
        for (int a0 = 0; a0 < Chain.Length; a0++)
            Chain[a0].SetRotation(savedRotations[a0]);
    }
}
