/*
 * Moves a chain of bones so its last joint approaches Position. It repeats two passes: one from
 * tip to root that drags each anchor to its segment length from its child, and one from root to
 * tip that pins the first anchor at its bone position. CaptureState copies bone positions, qww
 * rotations, segment lengths (Weight) and local axes into the Joint objects; the passes edit only
 * those, and ApplyResult writes them back to the bones. With UseRotationLimits set, joints are
 * also clamped through their bones' limits; otherwise only positions are solved and the bones are
 * aimed afterwards. OnAttach must run for the current chain first, since it sizes the per-node
 * arrays the passes index.
 */
using System.Numerics;
internal sealed class ChainSolver2 : AnimatedElement
{
    /// <summary>
    /// Distance the tip may move between two iterations before Update stops early; zero or less
    /// disables the early stop.
    /// </summary>
    public double Tolerance;
    /// <summary>
    /// Number of forward/backward iteration pairs Update runs; with zero the captured pose is
    /// written back unchanged.
    /// </summary>
    public int MaxIterations;
    /// <summary>
    /// Chooses between the rotation-limited passes and plain position passes, both when solving and
    /// when writing back.
    /// </summary>
    public bool UseRotationLimits;
    public bool LimitTwist;
    /// <summary>
    /// Index 0 is the root end (pinned on the root-to-tip pass); the last entry is the tip.
    /// </summary>
    private Joint[] nodes;
    /// <summary>
    /// Tip position recorded before each iteration, so GetTipDisplacementSquared measures how far
    /// one iteration moved it.
    /// </summary>
    private Vector3 lastTipPosition;
    /// <summary>
    /// Sum of segment lengths; NeedsBendCorrection uses it to tell whether the chain is almost
    /// fully stretched.
    /// </summary>
    private double chainLength;
    /// <summary>
    /// Per-node flags, cleared at the start of each tip-to-root pass and set by EnforceLimits, so
    /// the re-alignment loop stops at joints already limited in that pass.
    /// </summary>
    private bool[] limitApplied;
    /// <summary>
    /// Each node's position relative to its parent, in the parent's rotation frame; the
    /// rotation-limited root-to-tip pass rebuilds child anchors from these.
    /// </summary>
    private Vector3[] localOffsets;
    /// <summary>
    /// Empty arrays leave GetNodeCount at zero, so Validate reports an empty chain before
    /// InitializeChain is called.
    /// </summary>
    public ChainSolver2()
    {
        this.MaxIterations = 4;
        this.UseRotationLimits = true;
        this.nodes = new Joint[0];
        this.limitApplied = new bool[0];
        this.localOffsets = new Vector3[0];
    }
    public Joint GetNode(int index) => this.nodes[index];
    public int GetNodeCount()
    {
        return this.nodes.Length;
    }
    /// <summary>
    /// Throws IndexOutOfRangeException on an empty chain, since the index becomes -1.
    /// </summary>
    public Joint GetTipNode() => this.GetNode(this.GetNodeCount() - 1);
    /// <summary>
    /// Binds the chain to the bones in order, hands rootBone to pza and returns whether the element
    /// ended up attached.
    /// </summary>
    public bool InitializeChain(Bone[] bones, Bone rootBone)
    {
        // Existing Joint objects are kept when the count matches, so per-node settings survive a
        // re-initialise with the same number of bones; a Joint whose bone has changed is made anew.
        if ((this.nodes == null || (this.nodes.Length != bones.Length)))
        {
            nodes = new Joint[bones.Length];
        }
        for (int i = 0; i < bones.Length; i++)
        {
            // Compares bones by reference through GetNode; new array slots are null, so they
            // always get a Joint.
            if (nodes[i] == null || nodes[i].GetNode() != bones[i])
            {
                nodes[i] = new Joint(bones[i]);
            }
        }
        this.pza(rootBone);
        return this.IsAttached();
    }
    /// <summary>
    /// Checks run in order and the first failure sets failureMessage: empty chain, fewer than two
    /// nodes, a null bone, a bone used twice, bones not forming a chain, then two neighbours at the
    /// same position.
    /// </summary>
    public override bool Validate(ref string failureMessage)
    {
        if ((this.nodes.Length == 0))
        {
            failureMessage = ResourceStrings4.GetString(-194566816);
            return false;
        }
        if ((this.nodes.Length < 2))
        {
            failureMessage = ResourceStrings4.GetString(-194566771);
            return false;
        }
        foreach (var item in this.nodes)
        {
            if (item.GetNode() == null)
            {
                failureMessage = ResourceStrings4.GetString(-194566749);
                return false;
            }
        }
        Bone sharedBone = AnimatedElement.FindSharedNode(this.nodes);
        if (sharedBone != null)
        {
            failureMessage = (sharedBone.GetId().ToString() + ResourceStrings4.GetString(-194566717));
            return false;
        }
        if (!(AnimatedElement.IsChain(this.nodes)))
        {
            failureMessage = ResourceStrings4.GetString(-194566666);
            return false;
        }
        for (int i = 0; (i < (this.nodes.Length - 1)); i++)
        {
            // A zero-length segment gives a Weight of zero and a zero direction for
            // PlaceAtDistance to normalise.
            if (((this.nodes[i].GetNode().Position - this.nodes[(i + 1)].GetNode().Position).Length() == 0))
            {
                failureMessage = (ResourceStrings4.GetString(-194567046) + i + ResourceStrings4.GetString(-194567050));
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Runs only the tip-to-root half of an iteration on freshly captured state, leaving the result
    /// in the Joint anchors and rotations without writing the bones; SolveFromRoot completes it.
    /// </summary>
    public void SolveTowards(Vector3 target)
    {
        if (!this.IsAttached())
        {
            this.Report(ResourceStrings4.GetString(-194567011));
        }
        else
        {
            this.CaptureState();
            this.ForwardReach(target);
        }
    }
    /// <summary>
    /// Runs the root-to-tip half with the first anchor pinned at target, then writes to the bones;
    /// it does not recapture, so it continues from whatever the Joint objects hold.
    /// </summary>
    public void SolveFromRoot(Vector3 target)
    {
        if (!this.IsAttached())
        {
            this.Report(ResourceStrings4.GetString(-194567011));
        }
        else
        {
            this.BackwardReach(target);
            this.ApplyResult();
        }
    }
    public override Vector3 GetPosition() => this.Position;
    /// <summary>
    /// Each non-tip node's Weight is its distance to the next node, and its Axis is that direction
    /// expressed in the node's own qww frame. For nodes at (0,0,0), (0,1,0) and (0,3,0), Weights
    /// are 1 and 2 and chainLength is 3. The tip's Axis is the root-to-tip vector in its own frame.
    /// </summary>
    protected void UpdateSegmentLengths()
    {
        this.chainLength = 0;
        for (int i = 0; i < this.nodes.Length; i++)
        {
            if ((i < (this.nodes.Length - 1)))
            {
                this.nodes[i].Weight = (this.nodes[i].GetNode().Position - this.nodes[i + 1].GetNode().Position).Length();
                this.chainLength += this.nodes[i].Weight;
                this.nodes[i].Axis = VectorExtensions2.Rotate(Quaternion.Inverse(this.nodes[i].GetNode().qww()), this.nodes[i + 1].GetNode().Position - this.nodes[i].GetNode().Position);
            }
            else
            {
                this.nodes[i].Axis = VectorExtensions2.Rotate(Quaternion.Inverse(this.nodes[i].GetNode().qww()), this.nodes[(this.nodes.Length - 1)].GetNode().Position - this.nodes[0].GetNode().Position);
            }
        }
    }
    /// <summary>
    /// Passes the root-to-tip anchor offset to the root bone's qxd; Update compares successive
    /// results to judge convergence.
    /// </summary>
    protected Vector3 GetTipPosition()
    {
        return this.nodes[0].GetNode().qxd(this.nodes[(this.nodes.Length - 1)].Anchor - this.nodes[0].Anchor);
    }
    /// <summary>
    /// Squared, so Update compares it with Tolerance squared and needs no square root.
    /// </summary>
    protected double GetTipDisplacementSquared() => Vector3.Subtract(this.GetTipPosition(), this.lastTipPosition).LengthSquared();
    /// <summary>
    /// For a nearly straight chain pointing at the target, returns a sideways offset of half the
    /// last segment's length, which Update adds to the target on the first iteration only.
    /// </summary>
    protected Vector3 ComputeBendCorrection()
    {
        if (!this.NeedsBendCorrection())
        {
            return Vector3.Zero;
        }
        Vector3 direction = VectorExtensions2.Normalized(this.Position - this.nodes[0].GetNode().Position);
        // Permuting the components gives a vector generally not parallel to direction; for
        // direction (1,0,0) it is (0,0,1), and the cross product is (0,-1,0).
        Vector3 bendAxis = new Vector3(direction.Y, direction.Z, direction.X);
        // With limits on, a second-to-last bone that is a PositionedItem supplies the side axis
        // instead, turned by that node's qww rotation.
        PositionedItem item = this.UseRotationLimits ? (object)this.nodes[(this.nodes.Length - 2)].GetBone() as PositionedItem : null;
        if (item != null)
        {
            bendAxis = VectorExtensions2.Rotate(this.nodes[(this.nodes.Length - 2)].GetNode().qww(), item.GetPosition());
        }
        return Vector3.Cross(direction, bendAxis) * this.nodes[(this.nodes.Length - 2)].Weight * 0.5f;
    }
    /// <summary>
    /// True only when attached, the target is no farther from the root than the tip, both distances
    /// are nonzero, and the two directions are within about 2.6 degrees (dot 0.999). The
    /// root-to-tip span must also be at least chainLength minus a tenth of the last segment. With
    /// segments 1 and 2 the threshold is 3 - 0.2 = 2.8, so a straight span of 3 aimed at a target
    /// 2.5 away qualifies.
    /// </summary>
    private bool NeedsBendCorrection()
    {
        if (!this.IsAttached())
        {
            return false;
        }
        Vector3 chainVector = this.nodes[(this.nodes.Length - 1)].GetNode().Position - this.nodes[0].GetNode().Position;
        Vector3 targetVector = this.Position - this.nodes[0].GetNode().Position;
        float chainDistance = chainVector.Length();
        float targetDistance = targetVector.Length();
        if ((chainDistance < targetDistance))
        {
            return false;
        }
        if ((chainDistance < this.chainLength - this.nodes[(this.nodes.Length - 2)].Weight * 0.1f))
        {
            return false;
        }
        if ((chainDistance == 0f))
        {
            return false;
        }
        if ((targetDistance == 0f))
        {
            return false;
        }
        if ((targetDistance > chainDistance))
        {
            return false;
        }
        if ((Vector3.Dot((chainVector / chainDistance), (targetVector / targetDistance)) < 0.999f))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Position is reset to the tip only on the first attach, so re-attaching keeps a target
    /// already set.
    /// </summary>
    protected override void OnAttach()
    {
        if (this.isFirstAttach)
        {
            this.Position = this.nodes[(this.nodes.Length - 1)].GetNode().Position;
        }
        for (int i = 0; i < this.nodes.Length; i++)
        {
            this.nodes[i].Anchor = this.nodes[i].GetNode().Position;
            this.nodes[i].SetRotation(this.nodes[i].GetNode().qww());
        }
        // The per-node arrays are sized only here and in the constructor, so CaptureState and the
        // passes rely on an attach after the chain changes size.
        this.limitApplied = new bool[this.nodes.Length];
        this.localOffsets = new Vector3[this.nodes.Length];
        this.UpdateSegmentLengths();
        for (int i = 0; i < this.nodes.Length; i++)
        {
            // For the root, the parent frame is the bone's Parent qww and position, or identity
            // and origin when it has no parent.
            this.localOffsets[i] = VectorExtensions2.Rotate(Quaternion.Inverse(this.GetParentRotation(i)), this.nodes[i].GetNode().Position - this.GetParentPosition(i));
        }
    }
    /// <summary>
    /// Scale is clamped to 1 and blends the tip's move toward Position; zero or less skips the
    /// solve entirely.
    /// </summary>
    public override void Update()
    {
        if ((this.Scale <= 0f))
        {
            return;
        }
        this.Scale = VectorExtensions2.Clamp(this.Scale, 0, 1);
        this.CaptureState();
        Vector3 bendCorrection = this.MaxIterations > 1 ? this.ComputeBendCorrection() : Vector3.Zero;
        for (int i = 0; i < this.MaxIterations; i++)
        {
            // The early stop needs at least one finished iteration, because lastTipPosition is
            // only fresh after one. It is also disabled whenever a bend correction is in play.
            // With Tolerance 0.01, the loop ends once the tip moved less than 0.01 in one
            // iteration.
            if (bendCorrection == Vector3.Zero && i >= 1 && this.Tolerance > 0d && this.GetTipDisplacementSquared() < this.Tolerance * this.Tolerance)
            {
                break;
            }
            this.lastTipPosition = this.GetTipPosition();
            this.SolveIteration(this.Position + (i == 0 ? bendCorrection : Vector3.Zero));
        }
        this.ApplyResult();
    }
    /// <summary>
    /// Returns the point at the given distance from anchor toward point; anchor (0,0,0), point
    /// (0,4,0) and distance 2 give (0,2,0).
    /// </summary>
    private Vector3 PlaceAtDistance(Vector3 point, Vector3 anchor, float distance)
    {
        return anchor + VectorExtensions2.Normalized(point - anchor) * distance;
    }
    /// <summary>
    /// Same lengths and axes as UpdateSegmentLengths, plus anchors and rotations, but the tip's
    /// Axis is left as last set.
    /// </summary>
    private void CaptureState()
    {
        this.chainLength = 0;
        for (int i = 0; i < this.nodes.Length; i++)
        {
            this.nodes[i].Anchor = this.nodes[i].GetNode().Position;
            this.nodes[i].SetRotation(this.nodes[i].GetNode().qww());
            if ((i < (this.nodes.Length - 1)))
            {
                this.nodes[i].Weight = (this.nodes[i].GetNode().Position - this.nodes[i + 1].GetNode().Position).Length();
                this.nodes[i].Axis = VectorExtensions2.Rotate(Quaternion.Inverse(this.nodes[i].GetNode().qww()), this.nodes[i + 1].GetNode().Position - this.nodes[i].GetNode().Position);
                this.chainLength += this.nodes[i].Weight;
            }
            if (this.UseRotationLimits)
            {
                // Node i-1's anchor and rotation were refreshed on the previous loop pass, so each
                // offset is measured against current values.
                this.localOffsets[i] = VectorExtensions2.Rotate(Quaternion.Inverse(this.GetParentRotation(i)), this.nodes[i].GetNode().Position - this.GetParentPosition(i));
            }
        }
    }
    private void ApplyResult()
    {
        if (!this.UseRotationLimits)
        {
            this.ApplyPositions();
        }
        else
        {
            this.ApplyRotations();
        }
        this.lastTipPosition = this.GetTipPosition();
    }
    /// <summary>
    /// The root-to-tip pass pins at the root bone's position, which stays fixed until ApplyResult
    /// writes the bones.
    /// </summary>
    private void SolveIteration(Vector3 target)
    {
        this.ForwardReach(target);
        this.BackwardReach(this.nodes[0].GetNode().Position);
    }
    /// <summary>
    /// The tip anchor moves the Scale fraction toward target: Scale 0.5 takes (0,0,0) toward
    /// (2,0,0) to (1,0,0). Each earlier node is then pulled to its segment length from its child,
    /// and the child's limits are enforced as the pass goes.
    /// </summary>
    private void ForwardReach(Vector3 target)
    {
        this.nodes[(this.nodes.Length - 1)].Anchor = Vector3.Lerp(this.nodes[(this.nodes.Length - 1)].Anchor, target, this.Scale);
        // Cleared so every pass limits each joint afresh.
        for (int i = 0; i < this.limitApplied.Length; i++)
        {
            this.limitApplied[i] = false;
        }
        for (int i = this.nodes.Length - 2; i > -1; i--)
        {
            this.nodes[i].Anchor = this.PlaceAtDistance(this.nodes[i].Anchor, this.nodes[(i + 1)].Anchor, this.nodes[i].Weight);
            this.EnforceLimits(i, i + 1);
        }
        // The loop only limits child indices 1 and up, so the root joint is limited here.
        this.EnforceLimits(0, 0);
    }
    private void TranslateFrom(int start, Vector3 offset)
    {
        for (int i = start; i < this.nodes.Length; i++)
        {
            this.nodes[i].Anchor += offset;
        }
    }
    /// <summary>
    /// Pre-multiplies rotation onto the start node and, when includeFollowing is true, onto every
    /// later node as well.
    /// </summary>
    private void RotateNodes(int start, Quaternion rotation, bool includeFollowing)
    {
        for (int i = start; i < this.nodes.Length; i++)
        {
            this.nodes[i].SetRotation(rotation * this.nodes[i].GetRotation());
            if (!includeFollowing)
            {
                return;
            }
        }
    }
    private void RotateChildren(int index, Quaternion rotation)
    {
        for (int i = index + 1; i < this.nodes.Length; i++)
        {
            this.nodes[i].SetRotation(rotation * this.nodes[i].GetRotation());
        }
    }
    /// <summary>
    /// Swings every later anchor about the anchor at index; a 90-degree turn about Z with that
    /// anchor at the origin takes (1,0,0) to (0,1,0).
    /// </summary>
    private void RotateChildAnchors(int index, Quaternion rotation)
    {
        for (int i = index + 1; i < this.nodes.Length; i++)
        {
            Vector3 offset = this.nodes[i].Anchor - this.nodes[index].Anchor;
            this.nodes[i].Anchor = this.nodes[index].Anchor + VectorExtensions2.Rotate(rotation, offset);
        }
    }
    /// <summary>
    /// For non-root nodes this is the previous joint's solver rotation, not its bone's.
    /// </summary>
    private Quaternion GetParentRotation(int index)
    {
        if ((index > 0))
        {
            return this.nodes[(index - 1)].GetRotation();
        }
        if ((this.nodes[0].GetNode().Parent == null))
        {
            return Quaternion.Identity;
        }
        return this.nodes[0].GetNode().Parent.qww();
    }
    private Vector3 GetParentPosition(int index)
    {
        if ((index > 0))
        {
            return this.nodes[(index - 1)].Anchor;
        }
        if ((this.nodes[0].GetNode().Parent == null))
        {
            return Vector3.Zero;
        }
        return this.nodes[0].GetNode().Parent.Position;
    }
    /// <summary>
    /// Works in the parent's frame: it asks the bone's TryApplyRotation for a limited local
    /// rotation and converts it back. Unchanged input is returned as given. Callers check GetBone
    /// for null first.
    /// </summary>
    private Quaternion ApplyLimit(int index, Quaternion rotation, out bool changed)
    {
        Quaternion parentRotation = this.GetParentRotation(index);
        Quaternion localRotation = Quaternion.Inverse(parentRotation) * rotation;
        Quaternion limitedRotation = this.nodes[index].GetBone().TryApplyRotation(localRotation, this.LimitTwist, out changed);
        if (!changed)
        {
            return rotation;
        }
        return parentRotation * limitedRotation;
    }
    /// <summary>
    /// First re-aims nodes from start toward the tip so each Axis points at the next anchor. It
    /// then limits the joint at index; if that changes it, the sub-chain from start is swung and
    /// shifted so the tip anchor returns to where it was before limiting.
    /// </summary>
    private void EnforceLimits(int start, int index)
    {
        if (!this.UseRotationLimits)
        {
            return;
        }
        if (this.nodes[index].GetBone() == null)
        {
            return;
        }
        // Saved before any changes, as the point the sub-chain is brought back to.
        Vector3 tipAnchor = this.nodes[(this.nodes.Length - 1)].Anchor;
        for (int i = start; i < this.nodes.Length - 1; i++)
        {
            // Joints nearer the tip that were already limited in this pass keep their limited
            // rotation.
            if (this.limitApplied[i])
            {
                break;
            }
            Quaternion alignment = VectorExtensions2.FromToRotation(VectorExtensions2.Rotate(this.nodes[i].GetRotation(), this.nodes[i].Axis), this.nodes[(i + 1)].Anchor - this.nodes[i].Anchor);
            // Only the second-to-last node also turns the tip, so the tip's rotation follows the
            // last segment.
            this.RotateNodes(i, alignment, (i == (this.nodes.Length - 2)));
        }
        bool changed;
        Quaternion limitedRotation = this.ApplyLimit(index, this.nodes[index].GetRotation(), out changed);
        if (changed)
        {
            if ((index < (this.nodes.Length - 1)))
            {
                Quaternion delta = VectorExtensions2.GetDelta(this.nodes[index].GetRotation(), limitedRotation);
                this.nodes[index].SetRotation(limitedRotation);
                this.RotateChildren(index, delta);
                this.RotateChildAnchors(index, delta);
                // Limiting can shift the tip off its line from start; this rotation restores the
                // direction, and the translation below restores the exact point.
                Quaternion correction = VectorExtensions2.FromToRotation(this.nodes[(this.nodes.Length - 1)].Anchor - this.nodes[start].Anchor, tipAnchor - this.nodes[start].Anchor);
                this.RotateNodes(start, correction, true);
                this.RotateChildAnchors(start, correction);
                this.TranslateFrom(start, (tipAnchor - this.nodes[(this.nodes.Length - 1)].Anchor));
            }
            else
            {
                this.nodes[index].SetRotation(limitedRotation);
            }
        }
        this.limitApplied[index] = true;
    }
    private void BackwardReach(Vector3 root)
    {
        if (this.UseRotationLimits)
        {
            this.BackwardReachRotations(root);
            return;
        }
        this.BackwardReachPositions(root);
    }
    private void BackwardReachPositions(Vector3 root)
    {
        this.nodes[0].Anchor = root;
        for (int i = 1; (i < this.nodes.Length); i++)
        {
            this.nodes[i].Anchor = this.PlaceAtDistance(this.nodes[i].Anchor, this.nodes[(i - 1)].Anchor, this.nodes[(i - 1)].Weight);
        }
    }
    /// <summary>
    /// For each joint it aims the Axis where the child should sit, limits the rotation and passes
    /// the change on to later rotations. The child anchor is then rebuilt from the joint's anchor
    /// and the child's stored local offset.
    /// </summary>
    private void BackwardReachRotations(Vector3 root)
    {
        this.nodes[0].Anchor = root;
        for (int i = 0; (i < (this.nodes.Length - 1)); i++)
        {
            Vector3 childAnchor = this.PlaceAtDistance(this.nodes[(i + 1)].Anchor, this.nodes[i].Anchor, this.nodes[i].Weight);
            Quaternion rotation = VectorExtensions2.FromToRotation(VectorExtensions2.Rotate(this.nodes[i].GetRotation(), this.nodes[i].Axis), childAnchor - this.nodes[i].Anchor) * this.nodes[i].GetRotation();
            if ((this.nodes[i].GetBone() != null))
            {
                bool changed;
                rotation = this.ApplyLimit(i, rotation, out changed);
            }
            Quaternion delta = VectorExtensions2.GetDelta(this.nodes[i].GetRotation(), rotation);
            this.nodes[i].SetRotation(rotation);
            this.RotateChildren(i, delta);
            // localOffsets[i + 1] was measured in node i's rotation frame, so turning it by node
            // i's new rotation puts the child back at that offset.
            this.nodes[(i + 1)].Anchor = this.nodes[i].Anchor + VectorExtensions2.Rotate(this.nodes[i].GetRotation(), this.localOffsets[(i + 1)]);
        }
        for (int i = 0; i < this.nodes.Length; i++)
        {
            // Re-derives each rotation from the directions it gives the Z and Y axes, after the
            // products built up above.
            this.nodes[i].SetRotation(VectorExtensions2.QuaternionFromBasis(VectorExtensions2.Rotate(this.nodes[i].GetRotation(), Vector3.UnitZ), VectorExtensions2.Rotate(this.nodes[i].GetRotation(), Vector3.UnitY)));
        }
    }
    /// <summary>
    /// Each bone is aimed at the next anchor before that anchor is written. The Joint rotation is
    /// read back from the bone after Aim, and the tip takes the second-to-last rotation times its
    /// bone's qwv.
    /// </summary>
    private void ApplyPositions()
    {
        this.nodes[0].GetNode().Position = this.nodes[0].Anchor;
        for (int i = 0; (i < (this.nodes.Length - 1)); i++)
        {
            this.nodes[i].Aim(this.nodes[(i + 1)].Anchor, 1f);
            this.nodes[i].SetRotation(this.nodes[i].GetNode().qww());
            this.nodes[(i + 1)].GetNode().Position = this.nodes[(i + 1)].Anchor;
        }
        this.nodes[(this.nodes.Length - 1)].SetRotation(this.nodes[(this.nodes.Length - 2)].GetRotation() * this.nodes[(this.nodes.Length - 1)].GetNode().qwv());
    }
    /// <summary>
    /// Rotations are written through qwx for every node but the tip; positions are written for all.
    /// </summary>
    private void ApplyRotations()
    {
        this.nodes[0].GetNode().Position = this.nodes[0].Anchor;
        for (int i = 0; (i < this.nodes.Length); i++)
        {
            if ((i < (this.nodes.Length - 1)))
            {
                this.nodes[i].GetNode().qwx(this.nodes[i].GetRotation());
            }
            this.nodes[i].GetNode().Position = this.nodes[i].Anchor;
        }
    }
}
