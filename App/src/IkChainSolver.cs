/*
 * Steers a two-bone chain's bend heading, the Shift vector, toward a direction chosen by Mode, and
 * can pull the end joint's rotation toward a captured rotation. OnBeforeReset records reference
 * rotations and the initial bend normal. On each update, OnBeforeUpdate swaps Shift for a freshly
 * computed heading and takes a snapshot of a target rotation. OnAfterUpdate then restores the
 * saved Shift and slerps joint 2 toward that snapshot. CaptureTargetRotation and
 * CaptureTargetPosition store one-shot values that a later update uses and then clears. In
 * FarNodeDirection mode the heading is blended from the Guides table, weighted by how close the
 * target direction lies to each guide's position.
 */
using System.Numerics;

/// <summary>   A rotation guide.  </summary>
internal sealed partial class IkChainSolver : TwoBoneSolver
{
    /// <summary>   Constructor.  </summary>
    public IkChainSolver()
    {
        OrientPower = 1F;
        // Guides[0] only supplies the starting direction of the blend; its position is never read,
        // because the blend loops below start at index 1.
        Guides = new BlendNode[]
        {
            new BlendNode(System.Numerics.Vector3.Zero, System.Numerics.Vector3.UnitX),
            new BlendNode(new System.Numerics.Vector3(-0.5f, 0f, -0.2f), new System.Numerics.Vector3(-0.5f, 1f, -1f)),
            new BlendNode(new System.Numerics.Vector3(+0.5f, -1f, -0.2f), new System.Numerics.Vector3(0f, -0.5f, 1f)),
            new BlendNode(new System.Numerics.Vector3(+0.5f, -0.5f, 1f), new System.Numerics.Vector3(-1f, 1f, 1f))
        };
    }

    /// <summary>   Capture original bone rotation.  </summary>
    public void CaptureTargetRotation()
    {
        if (!IsAttached())
        {
            return;
        }
        // The next OnBeforeUpdate with ParallelPower * Scale > 0 uses this value and clears the
        // flag, so each capture serves one update.
        origTargetRotation = GetJoint(2).GetNode().GetRotation();
        hasOriginalRotation = true;
    }

    /// <summary>   Capture original node direction.  </summary>
    public void CaptureTargetPosition()
    {
        if (!IsAttached())
        {
            return;
        }
        // CapturedDirection mode reads this value once and then clears the flag.
        nodeDir = GetJoint(0).GetLocalDirection();
        hasNodeDir = true;
    }

    /// <summary>   Captures the reference rotations and the initial heading.  </summary>
    protected override void OnBeforeReset()
    {
        origRelativeRotation = attachedNode.GetRotation();
        if (GetJoint(0).GetNode().Parent != null)
        {
            // Stores the parent's rotation relative to the attached node, so that parentRot *
            // Inverse(this) gives back origRelativeRotation while the parent has not moved.
            origParentRelativeRotation = Quaternion.Inverse(origRelativeRotation) * GetJoint(0).GetNode().Parent.GetRotation();
        }
        origConRotation = GetJoint(2).GetNode().GetRotation();

        // This is the normal of the plane through the three joints. For a straight chain it is
        // near zero, and the old Shift is kept.
        var right = System.Numerics.Vector3.Cross(GetJoint(1).GetNode().Position - GetJoint(0).GetNode().Position, GetJoint(2).GetNode().Position - GetJoint(1).GetNode().Position);
        if (right.LengthSquared() > 8e-5f)
        {
            Shift = System.Numerics.Vector3.Normalize(right);
        }

        nodeDir = Shift;
    }

    protected override void OnBeforeUpdate()
    {
        if (Scale > 0)
        {
            OrientPower = VectorExtensions2.Clamp(OrientPower, 0f, 1f);
            ParallelPower = VectorExtensions2.Clamp(ParallelPower, 0f, 1f);
            // Saved so OnAfterUpdate can restore it. Each frame's blend then starts from the same
            // heading instead of building on the last frame's result.
            guideHeading = Shift;
            Shift = VectorExtensions2.Normalized(CalcGuideHeading());
        }
        if (ParallelPower * Scale > 0)
        {
            // A captured rotation is used for one update only; after that the joint's current
            // rotation is used.
            targetRotationPreview = hasOriginalRotation ? origTargetRotation : GetJoint(2).GetNode().GetRotation();
            hasOriginalRotation = false;
        }
    }

    protected override void OnAfterUpdate()
    {
        if (Scale > 0)
        {
            Shift = guideHeading;
        }
        if (ParallelPower * Scale > 0)
        {
            GetJoint(2).SetRotation(Quaternion.Slerp(
                GetJoint(2).GetNode().GetRotation(),
                targetRotationPreview,
                ParallelPower * Scale));
        }
    }

    private System.Numerics.Vector3 CalcGuideHeading()
    {
        var power = OrientPower;
        // A power of zero leaves the heading untouched in every mode.
        if (power <= 0)
        {
            return Shift;
        }

        switch (Mode)
        {
            case IkSolveMode.CapturedDirection:
                if (!hasNodeDir)
                {
                    CaptureTargetPosition();
                }
                // Cleared so the next update captures the joint's current direction again, unless
                // CaptureTargetPosition is called first.
                hasNodeDir = false;
                return System.Numerics.Vector3.Lerp(Shift, nodeDir, power);
            case IkSolveMode.ParentRelative:
                if (GetJoint(0).GetNode().Parent == null)
                {
                    return Shift;
                }
                // Right after reset this equals origRelativeRotation, so the product below is
                // identity and Shift comes back unchanged. Only later parent motion turns the
                // heading.
                var parentDelta = GetJoint(0).GetNode().Parent.GetRotation() * Quaternion.Inverse(origParentRelativeRotation);
                return VectorExtensions2.Rotate(
                    Quaternion.Slerp(Quaternion.Identity, parentDelta * Quaternion.Inverse(origRelativeRotation), power),
                    Shift);
            case IkSolveMode.CoreRelative:
                // This is identity when TargetRotation matches joint 2's rotation at reset.
                var coreRelativeDelta = TargetRotation * Quaternion.Inverse(origConRotation);
                return VectorExtensions2.Rotate(
                    Quaternion.Slerp(Quaternion.Identity, coreRelativeDelta, power),
                    Shift);
            case IkSolveMode.FarNodeDirection:
                if (GetJoint(0).GetNode().Parent == null)
                {
                    return Shift;
                }

                // Leg axes are rejected here: a message is reported and the heading is left
                // unchanged.
                if (Axis == MirrorAxis.RightLeg || Axis == MirrorAxis.LeftLeg)
                {
                    Report(ResourceStrings4.GetString(-194566480));
                    return Shift;
                }

                var dir = VectorExtensions2.Normalized(Position - GetJoint(0).GetNode().Position);
                // Undoes the parent's motion since reset, so that dir is compared with the guides
                // in the reset frame.
                dir = VectorExtensions2.Rotate(Quaternion.Inverse(GetJoint(0).GetNode().Parent.GetRotation() * Quaternion.Inverse(origParentRelativeRotation)), dir);
                switch (Axis)
                {
                    default:
                        break;
                    case MirrorAxis.LeftArm:
                        // Mirroring X lets one guide table serve both arms; the mirror is applied
                        // again to the result below.
                        dir.X = -dir.X;
                        break;
                }
                for (int i = 1; i < Guides.Length; ++i)
                {
                    // A guide whose dot product with dir is 0 or less gets weight 0. SmoothStep
                    // then reshapes the weight: a dot of 0.5 stays 0.5, while 0.2 becomes about
                    // 0.058.
                    Guides[i].Proximity = VectorExtensions2.Clamp(System.Numerics.Vector3.Dot(Guides[i].Pos, dir), 0f, 1f);
                    Guides[i].Proximity = SmoothStep(Guides[i].Proximity, 0, 1);
                }
                var point = Guides[0].Direction;
                for (int i = 1; i < Guides.Length; ++i)
                {
                    // Guides are applied in array order, each blending from the running result, so
                    // reordering Guides changes the heading.
                    point = VectorExtensions2.BlendDirections(point, Guides[i].Direction, Guides[i].Proximity);
                }
                switch (Axis)
                {
                    default:
                        break;
                    case MirrorAxis.LeftArm:
                        point.X = -point.X;
                        point = -point;
                        break;
                }

                // Turns the blended direction back into the parent's current frame.
                dir = VectorExtensions2.Rotate(GetJoint(0).GetNode().Parent.GetRotation() * Quaternion.Inverse(origParentRelativeRotation), point);

                // The Lerp result below is not unit length; OnBeforeUpdate normalizes whatever
                // this method returns.
                if (power >= 1)
                {
                    return dir;
                }
                return System.Numerics.Vector3.Lerp(Shift, dir, power);
            case IkSolveMode.PeripheryBearingFromFarNode:
                if (AuxiliaryPoint == null)
                {
                    Report(ResourceStrings4.GetString(-194566426));
                    return Shift;
                }
                // This is the normal of the plane through joint 0, the auxiliary point and the
                // target. It is near zero when the three are collinear, and then Shift is kept.
                var heading = System.Numerics.Vector3.Cross(AuxiliaryPoint.Value - GetJoint(0).GetNode().Position, Position - GetJoint(0).GetNode().Position);
                if (heading.LengthSquared() <= 8e-5f)
                {
                    return Shift;
                }
                if (power >= 1f)
                {
                    return heading;
                }
                return System.Numerics.Vector3.Lerp(Shift, heading, power);
        }
        // Any other mode keeps the current heading.
        return Shift;
    }

    private static float SmoothStep(float x, float lo, float hi)
    {
        var x2 = x * x;
        var x3 = x2 * x;
        // Computes the quintic 6x^5 − 15x^4 + 10x^3, scaled by hi and offset by lo. With lo 0 and
        // hi 1 it maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
        return lo + hi * (6 * x3 * x2 + -15 * x2 * x2 + 10 * x3);
    }

    /// <summary>   A guide node used to blend the heading.  </summary>
    public partial struct BlendNode
    {
        /// <summary>   Constructor.  </summary>
        /// <param name="pos">          The position.   </param>
        /// <param name="direction">    The direction.   </param>
        public BlendNode(System.Numerics.Vector3 pos, System.Numerics.Vector3 direction)
        {
            // Both vectors are normalized so that the dot products in FarNodeDirection mode
            // measure only the angle between directions.
            this.Pos = VectorExtensions2.Normalized(pos);
            this.Direction = VectorExtensions2.Normalized(direction);
            this.Proximity = 0;
        }
    }
}
