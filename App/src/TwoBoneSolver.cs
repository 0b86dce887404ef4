/*
 * Poses a three-bone limb (root, middle and tip, each the parent of the next) so the tip reaches
 * Position and takes TargetRotation. SetJoints checks the parent links and attaches; OnAttach
 * records, for root and middle, a frame built from the direction to the child and the bend-plane
 * normal. Update finds the elbow from the squared segment lengths, rebuilds both rotations from
 * the stored frames and lays out anchors from stored child offsets. Scale blends the position goal
 * and RotationWeight the tip rotation. SplineInterpolator supplies five-point smoothing weights to
 * SplineBase.
 */
using System.Numerics;
internal class TwoBoneSolver : AnimatedElement
{
    /// <summary>
    /// Blend from the tip bone's rotation to TargetRotation; Update clamps it to [0, 1].
    /// </summary>
    public float RotationWeight;
    public Quaternion TargetRotation;
    /// <summary>
    /// Zero until attach or a pole target sets it; Update reports when it is nearly zero.
    /// </summary>
    private Vector3 planeNormal;
    private TwoBoneSolver.Joint root;
    private TwoBoneSolver.Joint middle;
    private TwoBoneSolver.Joint tip;
    private Vector3? poleTarget;
    /// <summary>
    /// Goal for the tip in the current update: the tip bone's position blended toward Position by
    /// Scale.
    /// </summary>
    private Vector3 effectorPosition;
    public TwoBoneSolver()
    {
        this.RotationWeight = 1;
        this.TargetRotation = Quaternion.Identity;
        this.planeNormal = Vector3.Zero;
    }
    /// <summary>
    /// 0 is the root, 1 the middle and 2 the tip; any other index throws.
    /// </summary>
    public TwoBoneSolver.Joint GetJoint(int index)
    {
        if ((index == 0))
        {
            return this.root;
        }
        if ((index == 1))
        {
            return this.middle;
        }
        if ((index == 2))
        {
            return this.tip;
        }
        throw new System.ArgumentException(ResourceStrings4.GetString(-194567883));
    }
    public int GetJointCount() => 3;
    /// <summary>
    /// Does nothing unless attached with weight above zero. The normal is cross(pole - root, target
    /// - root), perpendicular to the plane through root, pole and target. A weight below 1 lerps
    /// without renormalising: halfway between (1,0,0) and (0,1,0) is (0.5,0.5,0).
    /// </summary>
    public void SetPoleTarget(Vector3 target, float weight)
    {
        if (this.IsAttached())
        {
            if ((weight > 0f))
            {
                this.poleTarget = new System.Nullable<Vector3>(target);
                Vector3 value = Vector3.Cross(this.poleTarget.Value - this.root.GetNode().Position, this.Position - this.root.GetNode().Position);
                // A squared length at or below 8E-05 (about 0.009) means the pole lies nearly on
                // the root-to-target line, so the normal is left as it was.
                if ((value.LengthSquared() > 8E-05f))
                {
                    if ((weight >= 1f))
                    {
                        this.planeNormal = VectorExtensions2.Normalized(value);
                        return;
                    }
                    this.planeNormal = Vector3.Lerp(this.planeNormal, VectorExtensions2.Normalized(value), weight);
                }
            }
        }
    }
    /// <summary>
    /// A straight or nearly straight limb gives a near-zero cross product and keeps the previous
    /// normal.
    /// </summary>
    public void UpdatePlaneNormal()
    {
        Vector3 a = Vector3.Cross(this.middle.GetNode().Position - this.root.GetNode().Position, this.tip.GetNode().Position - this.middle.GetNode().Position);
        if ((a.LengthSquared() >= 8E-05f))
        {
            this.planeNormal = VectorExtensions2.Normalized(a);
        }
    }
    /// <summary>
    /// Fails on a null bone, a bone used twice, or either segment of zero length; the first failure
    /// sets failureMessage.
    /// </summary>
    public override bool Validate(ref string failureMessage)
    {
        if ((((this.root.GetNode() == null) || (this.middle.GetNode() == null)) || (this.tip.GetNode() == null)))
        {
            failureMessage = ResourceStrings4.GetString(-194567842);
            return false;
        }
        Bone duplicate = this.FindDuplicateBone();
        if ((duplicate != null))
        {
            failureMessage = (duplicate.GetId().ToString() + ResourceStrings4.GetString(-194566717));
            return false;
        }
        if ((this.root.GetNode().Position == this.middle.GetNode().Position))
        {
            failureMessage = ResourceStrings4.GetString(-194567794);
            return false;
        }
        if ((this.middle.GetNode().Position == this.tip.GetNode().Position))
        {
            failureMessage = ResourceStrings4.GetString(-194567731);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Compares by reference and returns the first repeated bone, or null.
    /// </summary>
    private Bone FindDuplicateBone()
    {
        if (((this.root.GetNode() == this.middle.GetNode()) || (this.root.GetNode() == this.tip.GetNode())))
        {
            return this.root.GetNode();
        }
        if ((this.middle.GetNode() == this.tip.GetNode()))
        {
            return this.middle.GetNode();
        }
        return null;
    }
    /// <summary>
    /// Joints are rebuilt on every call; the parent checks throw ArgumentException before Attach is
    /// reached.
    /// </summary>
    public bool SetJoints(Bone rootBone, Bone middleBone, Bone tipBone, Bone referenceBone)
    {
        this.root = new TwoBoneSolver.Joint(rootBone);
        this.middle = new TwoBoneSolver.Joint(middleBone);
        this.tip = new TwoBoneSolver.Joint(tipBone);
        if ((this.tip.GetNode().Parent != this.middle.GetNode()))
        {
            throw new System.ArgumentException(ResourceStrings4.GetString(-194568180));
        }
        if ((this.middle.GetNode().Parent != this.root.GetNode()))
        {
            throw new System.ArgumentException(ResourceStrings4.GetString(-194568153));
        }
        this.Attach(referenceBone);
        return this.IsAttached();
    }
    protected override void OnAttach()
    {
        this.OnBeforeReset();
        // Taking the tip's current pose as the goal means the first Update holds the limb still.
        this.Position = this.tip.GetNode().Position;
        this.TargetRotation = this.tip.GetNode().GetRotation();
        // The frames are captured with the limb's plane normal, the same normal that Update builds
        // the root's frame with, so UpdatePlaneNormal runs before them.
        this.UpdatePlaneNormal();
        this.root.CaptureFrame(this.middle.GetNode().Position, this.planeNormal);
        this.middle.CaptureFrame(this.tip.GetNode().Position, this.planeNormal);
    }
    public override void Update()
    {
        this.Scale = VectorExtensions2.Clamp(this.Scale, 0, 1);
        this.RotationWeight = VectorExtensions2.Clamp(this.RotationWeight, 0, 1);
        this.OnBeforeUpdate();
        if ((0 < this.Scale))
        {
            // Stiffness holds squared segment lengths for ComputeElbowPosition; segments of 3 and
            // 4 give 9 and 16.
            this.root.Stiffness = Vector3.Subtract(this.middle.GetNode().Position, this.root.GetNode().Position).LengthSquared();
            this.middle.Stiffness = Vector3.Subtract(this.tip.GetNode().Position, this.middle.GetNode().Position).LengthSquared();
            if ((this.planeNormal.LengthSquared() <= 8E-05f))
            {
                // Only reports; the solve still runs with the current normal.
                this.Report(ResourceStrings4.GetString(-194568088));
            }
            // With Scale 0.25 the goal is a quarter of the way from the tip bone to Position.
            this.effectorPosition = Vector3.Lerp(this.tip.GetNode().Position, this.Position, this.Scale);
            Vector3 bendNormal = Vector3.Lerp(this.root.GetLocalDirection(), this.planeNormal, this.Scale);
            // ComputeElbowPosition returns an offset from the root, so it is blended with the
            // current upper segment vector.
            Vector3 upperDirection = Vector3.Lerp(Vector3.Subtract(this.middle.GetNode().Position, this.root.GetNode().Position), this.ComputeElbowPosition(this.effectorPosition, bendNormal), this.Scale);
            if ((upperDirection.LengthSquared() <= 8E-05f))
            {
                // A degenerate blend, such as a zero offset when the goal sits on the root, falls
                // back to the current upper segment.
                upperDirection = Vector3.Subtract(this.middle.GetNode().Position, this.root.GetNode().Position);
            }
            this.root.Anchor = this.root.GetNode().Position;
            this.root.SetRotation(this.root.ComputeRotation(upperDirection, bendNormal));
            // The child offset turns with the new rotation, so the upper segment keeps its
            // captured length.
            this.middle.Anchor = Vector3.Add(this.root.Anchor, this.root.GetChildOffset(this.root.GetRotation()));
            this.middle.SetRotation(this.middle.ComputeRotation(Vector3.Subtract(this.effectorPosition, this.middle.Anchor), this.middle.GetLocalDirection()));
            this.tip.Anchor = Vector3.Add(this.middle.Anchor, this.middle.GetChildOffset(this.middle.GetRotation()));
        }
        if ((0 < this.RotationWeight))
        {
            this.tip.SetRotation(Quaternion.Slerp(this.tip.GetNode().GetRotation(), this.TargetRotation, this.RotationWeight));
        }
        this.OnAfterUpdate();
    }
    protected virtual void OnBeforeReset() { }
    protected virtual void OnBeforeUpdate() { }
    protected virtual void OnAfterUpdate() { }
    /// <summary>
    /// Applies the law of cosines with upper length a, lower length b and target distance d. along
    /// = (d² + a² - b²) / 2d and across = sqrt(a² - along²). For a = 3, b = 4 and d = 5, along is
    /// 1.8 and across is 2.4. An out-of-reach target clamps across to 0, so the elbow lies on the
    /// line. The result is in the frame QuaternionFromBasis builds from toTarget and side.
    /// </summary>
    protected Vector3 ComputeElbowPosition(Vector3 target, Vector3 bendNormal)
    {
        Vector3 toTarget = Vector3.Subtract(target, this.root.GetNode().Position);
        if ((toTarget.LengthSquared() <= 8E-05f))
        {
            // A goal on top of the root has no direction, so a zero offset is returned and Update
            // falls back.
            return Vector3.Zero;
        }
        float distanceSquared = toTarget.LengthSquared();
        float distance = (float)System.Math.Sqrt((double)distanceSquared);
        float along = (distanceSquared + this.root.Stiffness - this.middle.Stiffness) / 2f / distance;
        float across = (float)System.Math.Sqrt((double)VectorExtensions2.Clamp(this.root.Stiffness - (along * along), 0, float.MaxValue));
        Vector3 side = Vector3.Cross(Vector3.Divide(toTarget, distance), bendNormal);
        return VectorExtensions2.Rotate(VectorExtensions2.QuaternionFromBasis(toTarget, side), new Vector3(0f, across, along));
    }
    /// <summary>
    /// Holds, per joint, the frame captured at attach so later rotations can be rebuilt relative to
    /// it.
    /// </summary>
    public sealed class Joint : AnimatedElement.Joint
    {
        private Quaternion rotationOffset;
        private Vector3 localPlaneNormal;
        private Vector3 childOffset;
        private Quaternion inverseInitialRotation;
        public Joint(Bone bone) : base(bone)
        {
        }
        /// <summary>
        /// Stores the child offset, the bone's initial rotation inverted, the normal in the bone's
        /// local frame, and the rotation relating the bone to the frame built from the child
        /// direction and normal.
        /// </summary>
        public void CaptureFrame(Vector3 childPosition, Vector3 normal)
        {
            Quaternion item = VectorExtensions2.QuaternionFromBasis(Vector3.Subtract(childPosition, this.GetNode().Position), normal);
            this.childOffset = Vector3.Subtract(childPosition, this.GetNode().Position);
            this.rotationOffset = VectorExtensions2.RelativeRotation(this.GetNode().GetRotation(), item);
            this.inverseInitialRotation = Quaternion.Inverse(this.GetNode().GetRotation());
            this.localPlaneNormal = VectorExtensions2.Rotate(this.inverseInitialRotation, normal);
        }
        /// <summary>
        /// Applies the captured offset to a frame from the new direction and normal, so the result
        /// relates to that frame as the bone did at capture.
        /// </summary>
        public Quaternion ComputeRotation(Vector3 direction, Vector3 normal) => VectorExtensions2.QuaternionFromBasis(direction, normal) * this.rotationOffset;
        public Vector3 GetLocalDirection() => VectorExtensions2.Rotate(this.GetNode().GetRotation(), this.localPlaneNormal);
        /// <summary>
        /// rotation times the inverse initial rotation is the change since capture; at the captured
        /// rotation the offset comes back unchanged.
        /// </summary>
        public Vector3 GetChildOffset(Quaternion rotation) => VectorExtensions2.Rotate(rotation * this.inverseInitialRotation, this.childOffset);
    }
    /// <summary>The bend-plane normal (planeNormal), as the limb chains and IkChainSolver set it.</summary>
    public Vector3 Shift { get => this.planeNormal; set => this.planeNormal = value; }
}
public sealed class SplineInterpolator : SplineBase
{
    /// <summary>
    /// Scales the values by -1, -5, 5 and 1 over index-2 to index+1, divides by 16 and
    /// exponentiates; equal values give a zero argument. Needs index ≥ 2 and index + 1 within the
    /// array.
    /// </summary>
    protected override Quaternion ComputeSquadPoint(int index, Quaternion rotation, Vector3[] values) => rotation * SplineBase.Exponential(0.0625f * (((-values[(index - 2)] - (5f * values[(index - 1)])) + (5f * values[index])) + values[(index + 1)]));
    /// <summary>
    /// Weights 1/16, 1/4, 3/8, 1/4 and 1/16 sum to 1, so constant input is returned unchanged.
    /// Values 0, 0, 16, 0, 0 around index give 6. Needs two neighbours on each side.
    /// </summary>
    protected override Vector4 ComputeTangent(int index, Vector4[] values) => (((0.0625f * values[(index - 2)]) + (0.25f * values[(index - 1)]) + (0.375f * values[index]) + (0.25f * values[(index + 1)])) + (0.0625f * values[(index + 2)]));
    protected override Vector3 ComputeTangent(int index, Vector3[] values) => (((0.0625f * values[(index - 2)]) + (0.25f * values[(index - 1)]) + (0.375f * values[index]) + (0.25f * values[(index + 1)])) + (0.0625f * values[(index + 2)]));
    protected override Vector2 ComputeTangent(int index, Vector2[] values) => (((0.0625f * values[(index - 2)]) + (0.25f * values[(index - 1)]) + (0.375f * values[index]) + (0.25f * values[(index + 1)])) + (0.0625f * values[(index + 2)]));
}
