/*
 * Moves a bone chain toward a target by repeated passes. Each pass first walks the working
 * positions back from the tip, which is pulled toward the target, keeping every segment length,
 * then walks forward again from the root, which stays at its bone's position. Each ChainNode holds
 * working state: xds position, xdt rotation, xdu length to the next node and xdw offset to the
 * next node taken through the inverse of the node's rotation. ReadCurrentPose or CaptureRestState
 * fills this state from the bones, and only ApplyPose writes it back. When acxx is set, rotation
 * limits apply during both walks, and acyd holds each node's offset from its parent.
 */
using evveTix.CharacterAnimation;
using zalleLixMath;
using System.Numerics;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Quaternion = System.Numerics.Quaternion;

internal sealed partial class IkChain : ChainBase
{
    public IkChain()
    {
        // acxw is the maximum number of solve passes; acxx turns on the limit-aware paths. Empty
        // arrays let Length checks work before Build runs.
        acxw = 4;
        acxx = true;
        acxz = new ChainBase.ChainNode[0];
        acyc = new bool[0];
        acyd = new Vector3[0];
    }

    public ChainBase.ChainNode GetNode(int index)
    {
        return this.acxz[index];
    }

    public int GetNodeCount()
    {
        return this.acxz.Length;
    }

    public ChainBase.ChainNode GetLastNode()
    {
        // On an empty chain the index is -1 and the array access throws.
        return GetNode(GetNodeCount() - 1);
    }

    public bool Build(Bone[] bones, Bone reference)
    {
        // Existing nodes are reused when the bone count is unchanged, so any per-node state they
        // hold survives a rebuild; a node whose bone has changed is made anew for the new bone.
        if ((this.acxz == null) || (this.acxz.Length != bones.Length))
        {
            this.acxz = new ChainBase.ChainNode[bones.Length];
        }
        for (int i = 0; i < bones.Length; i++)
        {
            if ((this.acxz[i] == null) || (this.acxz[i].xdx() != bones[i]))
            {
                this.acxz[i] = new ChainBase.ChainNode(bones[i]);
            }
        }
        // The result of xdm() is returned, so the caller learns whether the rebuilt chain can be
        // solved.
        this.xdh(reference);
        return this.xdm();
    }

    public override bool Validate(ref string error)
    {
        // Checks run in order and the first failure sets the message and returns false; a chain
        // needs at least two nodes.
        if (this.acxz.Length == 0)
        {
            error = StringTable.dmm(-271443700);
            return false;
        }
        if (this.acxz.Length < 2)
        {
            error = StringTable.dmm(-271443485);
            return false;
        }
        foreach (ChainBase.ChainNode node in this.acxz)
        {
            if (node.xdx() == null)
            {
                error = StringTable.dmm(-271443511);
                return false;
            }
        }
        Bone acInvalidBone = ChainBase.xdp(this.acxz);
        if (acInvalidBone != null)
        {
            // The bone reported by xdp leads the message, via its sol() value.
            error = acInvalidBone.sol() + StringTable.dmm(-271443543);
            return false;
        }
        if (!ChainBase.xdq(this.acxz))
        {
            error = StringTable.dmm(-271443558);
            return false;
        }
        for (int i = 0; i < (this.acxz.Length - 1); i++)
        {
            // Consecutive bones at the same position would give a zero-length segment; the message
            // carries the index of the first bone in the pair.
            if ((this.acxz[i].xdx().Position - this.acxz[i + 1].xdx().Position).Length() == 0f)
            {
                error = StringTable.dmm(-271443946) + i + StringTable.dmm(-271443942);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reads the current pose and runs only the backward walk, so working positions change but no
    /// bone is written.
    /// </summary>
    public void MoveTo(Vector3 target)
    {
        if (!this.xdm())
        {
            this.xdo(StringTable.dmm(-271443725));
        }
        else
        {
            this.ReadCurrentPose();
            this.BackwardPass(target);
        }
    }

    /// <summary>
    /// The given position is pinned as node 0's working position; the forward walk runs from it and
    /// the result is written to the bones.
    /// </summary>
    public void SetTipPosition(Vector3 rootPosition)
    {
        if (!this.xdm())
        {
            this.xdo(StringTable.dmm(-271443725));
        }
        else
        {
            this.PlaceFromRoot(rootPosition);
            this.ApplyPose();
        }
    }

    public override Vector3 GetPosition()
    {
        return this.xdb;
    }

    /// <summary>
    /// Recomputes xdu and the total length acyb: nodes at (0,0,0), (0,2,0) and (0,5,0) give xdu
    /// values 2 and 3, so acyb is 5.
    /// </summary>
    protected void ComputeSegments()
    {
        this.acyb = 0.0;
        for (int i = 0; i < this.acxz.Length; i++)
        {
            if (i < (this.acxz.Length - 1))
            {
                ChainBase.ChainNode node = this.acxz[i];
                Vector3 segment = this.acxz[i].xdx().Position - this.acxz[i + 1].xdx().Position;
                node.xdu = segment.Length();
                this.acyb += this.acxz[i].xdu;
                Vector3 nextPosition = this.acxz[i + 1].xdx().Position;
                this.acxz[i].xdw = MathUtil.vuq(Quaternion.Inverse(this.acxz[i].xdx().soo()), nextPosition - this.acxz[i].xdx().Position);
            }
            else
            {
                // The last node has no next node, so its xdw is built from the root-to-tip offset
                // instead.
                this.acxz[i].xdw = MathUtil.vuq(Quaternion.Inverse(this.acxz[i].xdx().soo()), this.acxz[this.acxz.Length - 1].xdx().Position - this.acxz[0].xdx().Position);
            }
        }
    }

    /// <summary>
    /// acya stores this value after each pass or write, and GetTipDistanceSquared compares the
    /// current value against it to measure how far the tip moved.
    /// </summary>
    protected Vector3 GetTipOffset()
    {
        Bone root = this.acxz[0].xdx();
        return root.sov(this.acxz[this.acxz.Length - 1].xdx().Position - this.acxz[0].xdx().Position);
    }

    protected double GetTipDistanceSquared() => 
        (this.GetTipOffset() - this.acya).LengthSquared();

    protected Vector3 ComputeTwist()
    {
        // A nonzero offset is produced only when the chain is straight and aimed at the target,
        // where a plain walk would not bend it.
        if (!this.IsChainStretched())
        {
            return Vector3.Zero;
        }
        Vector3 direction = MathUtil.vuo(this.xdb - this.acxz[0].xdx().Position);
        // Cycling the components gives a second vector, which a rotation limit on the
        // second-to-last node replaces with a limit-derived axis when acxx is set.
        Vector3 axis = new Vector3(direction.Y, direction.Z, direction.X);
        RotationLimit limit = this.acxx ? (this.acxz[this.acxz.Length - 2].xdz() as RotationLimit) : null;
        if (limit != null)
        {
            axis = MathUtil.vuq(this.acxz[this.acxz.Length - 2].xdx().soo(), limit.oqi());
        }
        // The cross product is perpendicular to the direction, so the offset pushes the first
        // pass's target sideways by half of the last segment's length.
        return (Vector3.Cross(direction, axis) * this.acxz[this.acxz.Length - 2].xdu) * 0.5f;
    }

    /// <summary>
    /// True only when the target lies no farther than the tip, the tip is within a tenth of the
    /// last segment of full reach, and both directions agree to a dot product of 0.999. With acyb 5
    /// and a last segment of 3, the tip must be at least 4.7 from the root.
    /// </summary>
    private bool IsChainStretched()
    {
        if (!this.xdm())
        {
            return false;
        }
        Vector3 tipOffset = this.acxz[this.acxz.Length - 1].xdx().Position - this.acxz[0].xdx().Position;
        Vector3 targetOffset = this.xdb - this.acxz[0].xdx().Position;
        float tipDistance = tipOffset.Length();
        float targetDistance = targetOffset.Length();
        if (tipDistance < targetDistance)
        {
            return false;
        }
        if (tipDistance < (this.acyb - (this.acxz[this.acxz.Length - 2].xdu * 0.1f)))
        {
            return false;
        }
        if (tipDistance == 0f)
        {
            return false;
        }
        if (targetDistance == 0f)
        {
            return false;
        }
        if (targetDistance > tipDistance)
        {
            return false;
        }
        if (Vector3.Dot(tipOffset / tipDistance, targetOffset / targetDistance) < 0.999f)
        {
            return false;
        }
        return true;
    }

    protected override void CaptureRestState()
    {
        // When xde is set, the target is reset to the current tip, so the chain starts at rest.
        if (this.xde)
        {
            this.xdb = this.acxz[this.acxz.Length - 1].xdx().Position;
        }
        for (int i = 0; i < this.acxz.Length; i++)
        {
            this.acxz[i].xds = this.acxz[i].xdx().Position;
            this.acxz[i].xdt = this.acxz[i].xdx().soo();
        }
        // acyc and acyd are sized to the node count here; BackwardPass and ReadCurrentPose index
        // them per node, so this must run after any change in node count.
        this.acyc = new bool[this.acxz.Length];
        this.acyd = new Vector3[this.acxz.Length];
        this.ComputeSegments();
        for (int i = 0; i < this.acxz.Length; i++)
        {
            this.acyd[i] = MathUtil.vuq(Quaternion.Inverse(this.GetParentRotation(i)), this.acxz[i].xdx().Position - this.GetParentPosition(i));
        }
    }

    public override void Solve()
    {
        // A weight of zero or less skips solving and leaves the bones untouched.
        if (this.xdc <= 0f)
        {
            return;
        }
        this.xdc = MathUtil.vum(this.xdc, 0f, 1f);
        this.ReadCurrentPose();
        // The twist offset is used only on the first pass and needs acxw above 1.
        Vector3 twist = (this.acxw > 1) ? this.ComputeTwist() : Vector3.Zero;
        for (int i = 0; i < this.acxw; i++)
        {
            // The first pass always runs. Later passes continue while a twist is in use, while
            // acxv is 0 or below, or while the tip moved at least acxv since the last pass. With
            // acxv 0.01, solving stops once the squared move drops under 0.0001.
            if (((twist != Vector3.Zero) || (i < 1)) || ((this.acxv <= 0.0) || (this.GetTipDistanceSquared() >= (this.acxv * this.acxv))))
            {
                this.acya = this.GetTipOffset();
                this.SolvePass(this.xdb + ((i == 0) ? twist : Vector3.Zero));
                continue;
            }
            break;
        }
        this.ApplyPose();
    }

    private Vector3 PlaceAtDistance(Vector3 point, Vector3 anchor, float distance)
    {
        // Moves the point along its line from the anchor to the given distance, which is how each
        // walk keeps segment lengths.
        return anchor + (MathUtil.vuo(point - anchor) * distance);
    }

    /// <summary>
    /// Solving starts from the bones' current pose, so lengths and the total are refreshed each
    /// time in case bones moved; the last node's xdw is not touched here.
    /// </summary>
    private void ReadCurrentPose()
    {
        this.acyb = 0.0;
        for (int i = 0; i < this.acxz.Length; i++)
        {
            this.acxz[i].xds = this.acxz[i].xdx().Position;
            this.acxz[i].xdt = this.acxz[i].xdx().soo();
            if (i < (this.acxz.Length - 1))
            {
                this.acxz[i].xdu = (this.acxz[i].xdx().Position - this.acxz[i + 1].xdx().Position).Length();
                this.acxz[i].xdw = MathUtil.vuq(Quaternion.Inverse(this.acxz[i].xdx().soo()), this.acxz[i + 1].xdx().Position - this.acxz[i].xdx().Position);
                this.acyb += this.acxz[i].xdu;
            }
            if (this.acxx)
            {
                this.acyd[i] = MathUtil.vuq(Quaternion.Inverse(this.GetParentRotation(i)), this.acxz[i].xdx().Position - this.GetParentPosition(i));
            }
        }
    }

    private void ApplyPose()
    {
        if (!this.acxx)
        {
            this.WriteBonesUnconstrained();
        }
        else
        {
            this.WriteBonesConstrained();
        }
        // Caching the tip offset after writing makes the next tolerance check measure from the
        // written pose.
        this.acya = this.GetTipOffset();
    }

    private void SolvePass(Vector3 target)
    {
        this.BackwardPass(target);
        // The forward walk starts from the root bone's actual position, so the root stays pinned.
        this.PlaceFromRoot(this.acxz[0].xdx().Position);
    }

    private void BackwardPass(Vector3 target)
    {
        // The tip moves only part of the way: with xdc 0.5, a tip at (0,0,0) and target at (2,0,0)
        // lands at (1,0,0).
        this.acxz[this.acxz.Length - 1].xds = Vector3.Lerp(this.acxz[this.acxz.Length - 1].xds, target, this.xdc);
        // The flags mark nodes already limited in this walk; clearing them lets each pass apply
        // limits afresh.
        for (int i = 0; i < this.acyc.Length; i++)
        {
            this.acyc[i] = false;
        }
        for (int i = this.acxz.Length - 2; i > -1; i--)
        {
            this.acxz[i].xds = this.PlaceAtDistance(this.acxz[i].xds, this.acxz[i + 1].xds, this.acxz[i].xdu);
            this.ApplyLimits(i, i + 1);
        }
        // The loop never limits node 0, so it is handled last on its own.
        this.ApplyLimits(0, 0);
    }

    private void OffsetPositionsFrom(int start, Vector3 offset)
    {
        for (int i = start; i < this.acxz.Length; i++)
        {
            this.acxz[i].xds += offset;
        }
    }

    /// <summary>
    /// With propagate false only the start node turns; with true every later node turns too.
    /// </summary>
    private void RotateFrom(int start, Quaternion rotation, bool propagate)
    {
        for (int i = start; i < this.acxz.Length; i++)
        {
            this.acxz[i].xdt = rotation * this.acxz[i].xdt;
            if (!propagate)
            {
                return;
            }
        }
    }

    private void RotateChildren(int index, Quaternion rotation)
    {
        for (int i = index + 1; i < this.acxz.Length; i++)
        {
            this.acxz[i].xdt = rotation * this.acxz[i].xdt;
        }
    }

    /// <summary>
    /// Later nodes swing around this node's position, keeping their distances from it.
    /// </summary>
    private void RotateChildPositions(int index, Quaternion rotation)
    {
        for (int i = index + 1; i < this.acxz.Length; i++)
        {
            Vector3 offset = this.acxz[i].xds - this.acxz[index].xds;
            this.acxz[i].xds = this.acxz[index].xds + MathUtil.vuq(rotation, offset);
        }
    }

    /// <summary>
    /// Node 0 takes its parent bone's rotation, or identity without a parent; others take the
    /// previous node's working rotation.
    /// </summary>
    private Quaternion GetParentRotation(int index)
    {
        if (index > 0)
        {
            return this.acxz[index - 1].xdt;
        }
        if (this.acxz[0].xdx().Parent == null)
        {
            return Quaternion.Identity;
        }
        return this.acxz[0].xdx().Parent.soo();
    }

    private Vector3 GetParentPosition(int index)
    {
        if (index > 0)
        {
            return this.acxz[index - 1].xds;
        }
        if (this.acxz[0].xdx().Parent == null)
        {
            return Vector3.Zero;
        }
        return this.acxz[0].xdx().Parent.Position;
    }

    /// <summary>
    /// The rotation is made parent-relative for the limit and converted back only if the limit
    /// changed it; otherwise the input comes back unchanged.
    /// </summary>
    private Quaternion ApplyLimit(int index, Quaternion rotation, out bool changed)
    {
        Quaternion parentRotation = this.GetParentRotation(index);
        Quaternion localRotation = Quaternion.Inverse(parentRotation) * rotation;
        Quaternion limitedRotation = this.acxz[index].xdz().voz(localRotation, this.acxy, out changed);
        if (!changed)
        {
            return rotation;
        }
        return parentRotation * limitedRotation;
    }

    /// <summary>
    /// Does nothing without constraints or when the node has no limit.
    /// </summary>
    private void ApplyLimits(int start, int index)
    {
        if (!this.acxx)
        {
            return;
        }
        if (this.acxz[index].xdz() == null)
        {
            return;
        }
        // The tip is recorded first so it can be restored after limits turn part of the chain.
        Vector3 tipPosition = this.acxz[this.acxz.Length - 1].xds;
        // Nodes are realigned toward their next positions from start onward, stopping at the first
        // node already limited in this walk.
        for (int i = start; i < (this.acxz.Length - 1); i++)
        {
            if (this.acyc[i])
            {
                break;
            }
            Quaternion alignment = MathUtil.vut(MathUtil.vuq(this.acxz[i].xdt, this.acxz[i].xdw), this.acxz[i + 1].xds - this.acxz[i].xds);
            this.RotateFrom(i, alignment, i == (this.acxz.Length - 2));
        }
        bool limited = false;
        Quaternion limitedRotation = this.ApplyLimit(index, this.acxz[index].xdt, out limited);
        if (limited)
        {
            if (index >= (this.acxz.Length - 1))
            {
                this.acxz[index].xdt = limitedRotation;
            }
            else
            {
                Quaternion correction = MathUtil.vut(this.acxz[index].xdt, limitedRotation);
                this.acxz[index].xdt = limitedRotation;
                this.RotateChildren(index, correction);
                this.RotateChildPositions(index, correction);
                // After the limit turns the node and its descendants, the run from start is swung
                // back toward the recorded tip and then shifted so the tip lands there exactly.
                Quaternion tipCorrection = MathUtil.vut(this.acxz[this.acxz.Length - 1].xds - this.acxz[start].xds, tipPosition - this.acxz[start].xds);
                this.RotateFrom(start, tipCorrection, true);
                this.RotateChildPositions(start, tipCorrection);
                this.OffsetPositionsFrom(start, tipPosition - this.acxz[this.acxz.Length - 1].xds);
            }
        }
        this.acyc[index] = true;
    }

    private void PlaceFromRoot(Vector3 rootPosition)
    {
        if (this.acxx)
        {
            this.ForwardPassConstrained(rootPosition);
        }
        else
        {
            this.ForwardPassUnconstrained(rootPosition);
        }
    }

    private void ForwardPassUnconstrained(Vector3 rootPosition)
    {
        this.acxz[0].xds = rootPosition;
        for (int i = 1; i < this.acxz.Length; i++)
        {
            this.acxz[i].xds = this.PlaceAtDistance(this.acxz[i].xds, this.acxz[i - 1].xds, this.acxz[i - 1].xdu);
        }
    }

    private void ForwardPassConstrained(Vector3 rootPosition)
    {
        this.acxz[0].xds = rootPosition;
        for (int i = 0; i < (this.acxz.Length - 1); i++)
        {
            Vector3 nextPosition = this.PlaceAtDistance(this.acxz[i + 1].xds, this.acxz[i].xds, this.acxz[i].xdu);
            // Each node is turned to face the next placed position, limited, and its descendants
            // follow by the same correction.
            Quaternion rotation = MathUtil.vut(MathUtil.vuq(this.acxz[i].xdt, this.acxz[i].xdw), nextPosition - this.acxz[i].xds) * this.acxz[i].xdt;
            if (this.acxz[i].xdz() != null)
            {
                bool limited;
                rotation = this.ApplyLimit(i, rotation, out limited);
            }
            Quaternion correction = MathUtil.vut(this.acxz[i].xdt, rotation);
            this.acxz[i].xdt = rotation;
            this.RotateChildren(i, correction);
            // The next position comes from the stored parent offset in acyd, not from xdu.
            this.acxz[i + 1].xds = this.acxz[i].xds + MathUtil.vuq(this.acxz[i].xdt, this.acyd[i + 1]);
        }
        for (int j = 0; j < this.acxz.Length; j++)
        {
            // Each working rotation is rebuilt by MathUtil.vur from its images of UnitZ and UnitY.
            this.acxz[j].xdt = MathUtil.vur(MathUtil.vuq(this.acxz[j].xdt, Vector3.UnitZ), MathUtil.vuq(this.acxz[j].xdt, Vector3.UnitY));
        }
    }

    private void WriteBonesUnconstrained()
    {
        this.acxz[0].xdx().Position = this.acxz[0].xds;
        for (int i = 0; i < (this.acxz.Length - 1); i++)
        {
            // Node i is aimed with weight 1 before node i+1 is moved, and its rotation is read
            // back as the parent rotation for later use.
            this.acxz[i].xea(this.acxz[i + 1].xds, 1f);
            this.acxz[i].xdt = this.acxz[i].xdx().soo();
            this.acxz[i + 1].xdx().Position = this.acxz[i + 1].xds;
        }
        // The tip has no next node to aim at, so its rotation comes from the previous node's
        // rotation times the tip bone's son().
        this.acxz[this.acxz.Length - 1].xdt = this.acxz[this.acxz.Length - 2].xdt * this.acxz[this.acxz.Length - 1].xdx().son();
    }

    private void WriteBonesConstrained()
    {
        this.acxz[0].xdx().Position = this.acxz[0].xds;
        for (int i = 0; i < this.acxz.Length; i++)
        {
            if (i < (this.acxz.Length - 1))
            {
                // Only the last node's rotation is not written; every node's position is written.
                this.acxz[i].xdx().sop(this.acxz[i].xdt);
            }
            this.acxz[i].xdx().Position = this.acxz[i].xds;
        }
    }
}
