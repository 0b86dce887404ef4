/*
 * Sets a wrist bone's rotation from arm joint positions. SolveRotation pulls the parent and wrist
 * poses from the target, composes the parent rotation with the alignment ComputeAlignment derives,
 * and writes the result back to the target by the wrist's bone index. The wrist's optional
 * RotationTransform filters the computed rotation.
 */
using System;
using System.Numerics;

sealed class TwistSettings
{
    private readonly Bone m_wrist;
    private readonly Bone m_parent;
    private readonly bool m_isLeft;

    public TwistSettings(Bone wrist, bool isLeft)
    {
        m_isLeft = isLeft;
        m_wrist = wrist;
        // The parent is read once here; later changes to the wrist's Parent are not picked up.
        m_parent = GetWrist().Parent;
    }

    private Bone GetWrist()
    {
        return m_wrist;
    }

    public Bone GetParent()
    {
        return m_parent;
    }

    public void ApplyTransform(IPoseTarget target)
    {
        // Without a transform there is nothing to apply.
        RotationTransform transform = GetWrist().GetTransform();
        if (transform == null)
            return;
        transform.ApplyFilter(target, null);
    }

    public void SolveRotation(ArmJoints arms, IPoseTarget t)
    {
        t.ApplyPose(GetParent());
        t.ApplyPose(GetWrist());

        GetWrist().SetRotation(Quaternion.Normalize(GetParent().GetRotation() * ComputeAlignment(GetParent().GetRotation(), m_isLeft, arms, FilterRotation)));

        t.SetRotation(GetWrist().GetBoneIndex(), GetWrist().GetRotation());
    }

    #region Static methods

    /// <summary>
    /// Returns identity unless all four joints are set. First aligns Origin-Target with the owner's
    /// side axis, then expresses the normal of the EndA/EndB plane and the direction to their
    /// midpoint in the owner's frame. fwd turns the side axis onto that midpoint direction, and
    /// roll twists about it by the signed angle, passed to CreateFromAxisAngle as radians, from the
    /// turned shoulder axis to the normal. Left uses +X/+Y, right the negated axes.
    /// </summary>
    public static Quaternion ComputeAlignment(Quaternion ownerRotation, bool isLeftSide, ArmJoints arms, Func<Quaternion, Quaternion> getRot)
    {
        if (!arms.Origin.HasValue || !arms.Target.HasValue || !arms.EndA.HasValue || !arms.EndB.HasValue)
            return Quaternion.Identity;

        Vector3 shoulder = isLeftSide ? Vector3.UnitY : -Vector3.UnitY;
        Vector3 axis = isLeftSide ? Vector3.UnitX : -Vector3.UnitX;

        Quaternion q = VectorExtensions2.FromToRotation(arms.Origin.Value - arms.Target.Value, Vector3.Transform(axis, ownerRotation));

        Vector3 forwardLocal = VectorExtensions2.Normalized(Vector3.Transform(Vector3.Cross(arms.EndA.Value - arms.Origin.Value, arms.EndB.Value - arms.Origin.Value), q));
        Vector3 shoulderLocal = VectorExtensions2.Normalized(Vector3.Transform(0.5f * (arms.EndA.Value + arms.EndB.Value) - arms.Origin.Value, q));

        Quaternion boneRotInv = Quaternion.Inverse(ownerRotation);

        Vector3 fwdBoneHandle = Vector3.Transform(forwardLocal, boneRotInv);
        Vector3 shoulderBoneLocal = Vector3.Transform(shoulderLocal, boneRotInv);

        Quaternion fwd = Quaternion.Normalize(VectorExtensions2.FromToRotation(axis, shoulderBoneLocal));
        float angle = VectorExtensions2.SignedAngle(Vector3.Transform(shoulder, fwd), fwdBoneHandle, shoulderBoneLocal);

        Quaternion roll = Quaternion.Normalize(Quaternion.CreateFromAxisAngle(shoulderBoneLocal, angle));
        return getRot(roll * fwd);
    }

    #endregion

    /// <summary>
    /// Passes the rotation through when the wrist has no transform; otherwise returns
    /// TryApplyRotation's result and ignores its changed flag.
    /// </summary>
    private Quaternion FilterRotation(Quaternion q)
    {
        RotationTransform transform = GetWrist().GetTransform();
        if (transform == null)
            return q;
        bool changed;
        return transform.TryApplyRotation(q, false, out changed);
    }

    public struct ArmJoints
    {
        public Vector3? Target;
        public Vector3? Origin;
        public Vector3? EndA;
        public Vector3? EndB;
    }
}
