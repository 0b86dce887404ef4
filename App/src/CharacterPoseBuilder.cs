/*
 * Fits Pose3D rotations and root translation to supplied target points. It keeps one
 * CharacterContext per integer id, so bone transforms, chain solvers and a limb solver are built
 * once and reused across frames. Every public call goes through GetContext, which rebuilds the
 * context when an id is reused for a different character. A context caches one Bone transform per
 * key (a bone depth or a fixed id from 101 to 108), paired with the BoneNode that refreshes it
 * from a pose. Solvers read and write poses through PoseTarget adapters that route back to that
 * cache. A new Bone takes its parent from the cache when it is created, so transforms must be
 * created parent-first; the Collect and Build helpers are ordered for this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;

/// <summary>
/// Entry point that owns the per-id contexts; the only per-builder setting is the simple flag
/// handed to each new context.
/// </summary>
public sealed class CharacterPoseBuilder
{
    /// <summary>
    /// Passed unchanged to every CharacterContext this builder creates, where it selects which
    /// bones get AxisAlignedBoneNode.
    /// </summary>
    private readonly bool simple;
    /// <summary>
    /// Keyed by the caller's id; each entry is tied to one Character3D and is replaced when a
    /// different character arrives under the same id.
    /// </summary>
    private readonly Dictionary<int, CharacterContext> contexts = new Dictionary<int, CharacterContext>();


    /// <summary>
    /// Private, so instances come only from CreateSimple or CreateDetailed.
    /// </summary>
    private CharacterPoseBuilder(bool simple)
    {
        this.simple = simple;
    }


    /// <summary>
    /// In simple mode only the first group of four bone names gets AxisAlignedBoneNode. This flag
    /// is the only difference between the two factories.
    /// </summary>
    public static CharacterPoseBuilder CreateSimple()
    {
        return new CharacterPoseBuilder(true);
    }


    /// <summary>
    /// Detailed mode also gives the second group of four bone names an AxisAlignedBoneNode, so
    /// their positions snap to the dominant axis of their rest offset.
    /// </summary>
    public static CharacterPoseBuilder CreateDetailed()
    {
        return new CharacterPoseBuilder(false);
    }


    /// <summary>
    /// Order matters here. Constructing ConstraintRig builds the frame through CreateFrame and runs
    /// Retarget, which fills the context cache with forearm, hand, shin and foot transforms. On a
    /// fresh context, AdjustLimbTargets would throw KeyNotFoundException if it ran before that,
    /// because it indexes the cache by bone depth. rig.Apply runs last so it sees the shifted
    /// targets. Those targets are changed in place, so passing the same input twice shifts them
    /// twice.
    /// </summary>
    public void ApplyConstraints(int id, Character3D character, SkeletonRetargeter.RetargetInput input,
        bool smoothing, Pose3D pose)
    {
        // If id now refers to a different character, GetContext discards the old context and every
        // cached transform is rebuilt.
        CharacterContext context = GetContext(id, character);
        PoseTarget target = new PoseTarget(pose, context);
        ConstraintRig rig = new ConstraintRig(context, pose, CreateFlags(input, smoothing));
        AdjustLimbTargets(context, input, pose);
        rig.Apply(input, target);
    }

    /// <summary>
    /// Adds offset corrections to the matching targets in input. Each call pairs the depths of one
    /// parent bone and one child bone with one target, and null targets are left alone.
    /// </summary>
    private void AdjustLimbTargets(CharacterContext context, SkeletonRetargeter.RetargetInput input,
        Pose3D pose)
    {
        OffsetShoulderTarget(context.GetCharacter().LForearm.GetDepth(),
            context.GetCharacter().LHand.GetDepth(), context, input.LeftShoulder, pose);
        OffsetShoulderTarget(context.GetCharacter().RForearm.GetDepth(),
            context.GetCharacter().RHand.GetDepth(), context, input.RightShoulder, pose);
        OffsetArmTarget(context.GetCharacter().LShin.GetDepth(),
            context.GetCharacter().LFoot.GetDepth(), context, input.LeftArm, pose);
        OffsetArmTarget(context.GetCharacter().RShin.GetDepth(),
            context.GetCharacter().RFoot.GetDepth(), context, input.RightArm, pose);
    }

    /// <summary>
    /// Shifts the upper point by the parent bone's offset and the lower point by the parent and
    /// child offsets together, so the lower point collects both corrections. Example: a parent
    /// offset of (0, 0.1, 0) and a child offset of (0.02, 0, 0) move UpperPosition by (0, 0.1, 0)
    /// and LowerPosition by (0.02, 0.1, 0). The offset is zero unless the cached node for that
    /// depth is an AxisAlignedBoneNode.
    /// </summary>
    private void OffsetShoulderTarget(int parentIndex, int childIndex, CharacterContext context,
        SkeletonRetargeter.RetargetInput.ShoulderTarget target, Pose3D pose)
    {
        if (target != null)
        {
            // Both lookups index the cache by depth and throw if that transform has not been
            // created yet.
            var childOffset = context.GetBonePosition(childIndex, pose);
            var parentOffset = context.GetBonePosition(parentIndex, pose);
            target.UpperPosition = target.UpperPosition + parentOffset;
            target.LowerPosition = target.LowerPosition + (parentOffset + childOffset);
        }
    }

    /// <summary>
    /// Same accumulation as OffsetShoulderTarget, applied to ArmTarget's Upper and Lower fields.
    /// </summary>
    private void OffsetArmTarget(int parentIndex, int childIndex, CharacterContext context,
        SkeletonRetargeter.RetargetInput.ArmTarget target, Pose3D pose)
    {
        if (target != null)
        {
            var childOffset = context.GetBonePosition(childIndex, pose);
            var parentOffset = context.GetBonePosition(parentIndex, pose);
            target.Upper = target.Upper + parentOffset;
            target.Lower = target.Lower + (parentOffset + childOffset);
        }
    }

    /// <summary>
    /// Each presence flag is true exactly when one part of input is non-null, and UseSmoothing is
    /// copied from the argument. Starting from default leaves any other flag fields false.
    /// </summary>
    public SkeletonRetargeter.RetargetFlags CreateFlags(SkeletonRetargeter.RetargetInput input, bool smoothing)
    {
        SkeletonRetargeter.RetargetFlags flags;
        flags = default(SkeletonRetargeter.RetargetFlags);
        flags.HasSpine = input.Body != null;
        flags.HasArms = input.Head != null;
        flags.HasPrimary = input.LeftShoulder != null;
        flags.HasSecondary = input.RightShoulder != null;
        flags.HasPrimaryLimit = input.LeftArm != null;
        flags.HasSecondaryLimit = input.RightArm != null;
        flags.UseSmoothing = smoothing;
        return flags;
    }


    /// <summary>
    /// source is cloned, so the caller's pose is untouched and the returned pose holds the result.
    /// The limb solver is created on the first call for this context from the character's TPose and
    /// reused after that. LoadInput must come before Solve, because Solve reads only what LoadInput
    /// stored.
    /// </summary>
    public Pose3D SolvePose(int id, Character3D character, Pose3D source,
        in SolverInput input, FrameFlags2 flags)
    {
        var solver = GetContext(id, character).GetLimbSolver();
        var pose = source.Clone();
        solver.LoadInput(input);
        solver.Solve(pose, flags);
        return pose;
    }


    /// <summary>
    /// The chain solver is cached per root-bone depth, so pose is used to build it only on the
    /// first call for that chain. Later calls pass the new pose to the cached solver's node.
    /// </summary>
    public void ApplyChainPose(int id, BoneLimitSolver chain, Pose3D pose)
    {
        GetContext(id, chain.GetCharacter()).GetChainSolver(chain, pose).ApplyPose(pose);
    }

    /// <summary>
    /// The JointPose handed to the chain carries only a position; its velocity and orientation are
    /// null.
    /// </summary>
    public void ApplyTargetPosition(int id, BoneLimitSolver chain, System.Numerics.Vector3 position,
        Pose3D pose)
    {
        GetContext(id, chain.GetCharacter()).GetChainSolver(chain, pose)
            .ApplyTarget(position, pose, null, null);
    }

    /// <summary>
    /// The next call with this id builds a fresh context and recreates every transform.
    /// </summary>
    public void RemoveCharacter(int id)
    {
        RemoveContext(id);
    }


    /// <summary>
    /// A new context starts with empty transform and chain caches and no limb solver; GetLimbSolver
    /// creates the solver lazily.
    /// </summary>
    private CharacterContext GetContext(int id, Character3D character)
    {
        CharacterContext context = null;
        if (this.contexts.ContainsKey(id))
        {
            context = this.contexts[id];
            // When the character differs, the whole context is dropped, including chain solvers
            // and the limb solver.
            if (context.GetCharacter() != character)
            {
                this.contexts.Remove(id);
                context = null;
            }
        }


        if (context == null)
        {
            CharacterState state = new CharacterState();
            state.SetCharacter(character);
            state.SetLinks(
                new Dictionary<int, Tuple<Bone, BoneNode>>());
            state.SetChains(new Dictionary<int, BoneChainSolver>());
            state.SetSolver(null);
            context = new CharacterContext(state, this.simple);
            // Add cannot collide here, because a stale entry for this id was removed above.
            this.contexts.Add(id, context);
        }


        return context;
    }

    /// <summary>
    /// Ids that are not present are ignored.
    /// </summary>
    private void RemoveContext(int id)
    {
        if (this.contexts.ContainsKey(id))
        {
            this.contexts.Remove(id);
        }
    }

    /// <summary>
    /// Runs the retargeter once during construction, over connectors from
    /// ConstraintBuilder.CreateFrame and a PoseTarget on pose, using the flags from CreateFlags.
    /// </summary>
    private sealed class ConstraintRig : SkeletonRetargeter
    {
        private readonly CharacterContext context;


        public ConstraintRig(CharacterContext context, Pose3D pose, RetargetFlags flags) : base(flags)
        {
            this.context = context;
            var connectors = CharacterPoseBuilder.ConstraintBuilder.CreateFrame(context, pose);
            Retarget(ref connectors, new PoseTarget(pose, context));
        }
    }


    /// <summary>
    /// Wraps a LimbChain built from the root, hinge and end transforms of one BoneLimitSolver
    /// chain. The stored node receives later poses and targets.
    /// </summary>
    private sealed class BoneChainSolver
    {
        private readonly CharacterContext context;
        private readonly IParentedNode node;

        public BoneChainSolver(CharacterContext context, Pose3D pose, BoneLimitSolver chain, bool flag,
            ChainMode mode)
        {
            this.context = context;
            Bone parent = null;
            Bone root = null;
            Bone hinge = null;
            Bone end = null;
            // BuildNodes also creates the transform for the root's parent. It is not kept here,
            // but it must be in the cache first so the root's Bone gets a parent link when the
            // root is created.
            BuildNodes(context, chain, pose, ref parent, ref root, ref hinge, ref end);
            this.node = new LimbChain(new PoseTarget(pose, context), root, hinge,
                end, flag, mode);
        }

        public void ApplyPose(Pose3D pose)
        {
            this.node.AttachChild(new PoseTarget(pose, context));
        }

        /// <summary>
        /// Packs the optional values into a JointPose and reparents the chain node toward it on the
        /// given pose.
        /// </summary>
        public void ApplyTarget(System.Numerics.Vector3 position,
            Pose3D pose, System.Numerics.Vector3? velocity,
            System.Numerics.Quaternion? orientation)
        {
            JointPose target;
            target = default(JointPose);
            target.Position = position;
            target.Velocity = velocity;
            target.Orientation = orientation;
            var result = target;
            this.node.Reparent(result, new PoseTarget(pose, context));
        }

        /// <summary>
        /// Creates or refreshes four transforms in parent-first order: root's parent, root, hinge,
        /// end. All four are requested with limits, but a transform that is already cached keeps
        /// whatever filter it was created with.
        /// </summary>
        public static void BuildNodes(CharacterContext context, BoneLimitSolver chain,
            Pose3D pose, ref Bone parent,
            ref Bone root, ref Bone hinge,
            ref Bone end)
        {
            parent = context.GetBoneTransform(chain.GetRootBone().Parent, pose, true);
            root = context.GetBoneTransform(chain.GetRootBone(), pose, true);
            hinge = context.GetBoneTransform(chain.GetHingeBone(), pose, true);
            end = context.GetBoneTransform(chain.GetEndBone(), pose, true);
        }
    }

    /// <summary>
    /// Helper node built on the lower spine bone: its position comes from the bone's first child
    /// and its rotation from the bone's parent.
    /// </summary>
    private sealed class LowerSpineNode : BoneNode
    {
        public LowerSpineNode(Bone3D bone) : base(bone)
        {
        }

        /// <summary>
        /// Children[0] must exist. The position is the child's absolute translation, while the
        /// rotation comes one level up, from the bone's parent.
        /// </summary>
        public override void UpdateTransform(Bone transform,
            Pose3D pose)
        {
            SharpDX.Matrix absolute = GetBone().Children[0].GetAbsoluteTransform(pose);
            transform.Position = VectorConversions.ToNumericsVector3(absolute.TranslationVector);
            transform.SetRotation(
                VectorConversions.ToNumericsQuaternion(GetBone().Parent.GetAbsoluteRotation(pose)));
        }

        /// <summary>
        /// Returns the bone's own depth, so this node's Bone is parented to the lower spine's
        /// regular cached transform, which must be created first.
        /// </summary>
        public override int GetParentIndex()
        {
            return this.GetBone().GetDepth();
        }
    }

    /// <summary>
    /// Adapter that lets solvers read and write one pose through the context's transform cache. It
    /// holds only the pose and the context, so several instances for the same pose behave
    /// identically.
    /// </summary>
    private sealed class PoseTarget : IPoseTarget
    {
        private readonly Pose3D pose;

        private readonly CharacterContext context;
        public PoseTarget(Pose3D pose, CharacterContext context)
        {
            this.pose = pose;
            this.context = context;
        }

        public Pose3D GetPose()
        {
            return this.pose;
        }

        /// <summary>
        /// Recomputes the given transform from the pose, using the node cached under the
        /// transform's bone index.
        /// </summary>
        void IPoseTarget.ApplyPose(Bone bone)
        {
            this.context.RefreshTransform(bone, this.pose);
        }

        /// <summary>
        /// index is a cache key; the cached node converts the rotation to local space and writes it
        /// into the pose.
        /// </summary>
        void IPoseTarget.SetRotation(int index,
            System.Numerics.Quaternion rotation)
        {
            this.context.SetBoneRotation(index, rotation, pose);
        }

        /// <summary>
        /// Writes the pose's root translation directly, converted to a SharpDX vector.
        /// </summary>
        void IPoseTarget.SetPosition(System.Numerics.Vector3 position)
        {
            this.pose.Translation = VectorConversions.ToSharpDXVector3(position);
        }

        bool IPoseTarget.IsValid()
        {
            return this.pose.Rotations.All(rotation => rotation == SharpDX
                .Quaternion.Identity);
        }
    }

    /// <summary>
    /// Helper node built on the chest bone: its position comes from the chest's first child and its
    /// rotation from the chest itself, unlike LowerSpineNode, which uses its parent's rotation.
    /// </summary>
    private sealed class ChestNode : BoneNode
    {
        public ChestNode(Bone3D bone) : base(bone)
        {
        }

        public override void UpdateTransform(Bone transform,
            Pose3D pose)
        {
            SharpDX.Matrix absolute = GetBone().Children[0].GetAbsoluteTransform(pose);
            transform.Position = VectorConversions.ToNumericsVector3(absolute.TranslationVector);
            transform.SetRotation(
                VectorConversions.ToNumericsQuaternion(GetBone().GetAbsoluteRotation(pose)));
        }

        /// <summary>
        /// Returns the chest's own depth, so the chest transform must already be cached;
        /// CollectSpine and CollectCore create it before the chest helpers.
        /// </summary>
        public override int GetParentIndex()
        {
            return this.GetBone().GetDepth();
        }
    }

    /// <summary>
    /// Mutable holder for one CharacterContext. It keeps the character; the transform cache, keyed
    /// by bone depth or fixed id, with each Bone paired to its BoneNode; the chain solvers, keyed
    /// by root-bone depth; and the lazily created limb solver.
    /// </summary>
    private sealed class CharacterState
    {
        private Character3D character;
        private Dictionary<int, Tuple<Bone, BoneNode>> links;
        private Dictionary<int, BoneChainSolver> chains;
        private LimbSolver solver;

        public Character3D GetCharacter()
        {
            return this.character;
        }

        public void SetCharacter(Character3D value)
        {
            this.character = value;
        }

        public Dictionary<int, Tuple<Bone, BoneNode>> GetLinks()
        {
            return this.links;
        }

        public void SetLinks(Dictionary<int, Tuple<Bone, BoneNode>> value)
        {
            this.links = value;
        }

        public Dictionary<int, BoneChainSolver> GetChains()
        {
            return this.chains;
        }

        public void SetChains(Dictionary<int, BoneChainSolver> value)
        {
            this.chains = value;
        }

        public LimbSolver GetSolver()
        {
            return this.solver;
        }

        public void SetSolver(LimbSolver value)
        {
            this.solver = value;
        }
    }

    /// <summary>
    /// Joint-limit filter. It splits a rotation into two swing angles and a twist in the joint's
    /// own frame, clamps each angle to the joint's limits, and rebuilds the quaternion. basis maps
    /// vectors into the joint frame and basisTranspose maps them back.
    /// </summary>
    public sealed class JointLimitController : RotationTransform
    {
        private readonly Bone3D bone;
        /// <summary>
        /// Last twist recorded by the constructor or by ApplyFilter; DoReplaceAxis substitutes it
        /// when asked to keep the twist.
        /// </summary>
        private float twist;
        protected System.Numerics.Matrix4x4 basis;
        protected System.Numerics.Matrix4x4 basisTranspose;

        protected App.Views.JointLimits.LimitData limits;

        /// <summary>
        /// 0.1 degrees in radians, about 0.001745; Clamp keeps values this far inside each limit.
        /// </summary>
        protected readonly float margin = GeometryExtensions.DegreesToRadians(0.1f);
        /// <summary>
        /// The initial twist is read from the character's CurrentPose at this bone's depth, not
        /// from any pose passed in later.
        /// </summary>
        public JointLimitController(Bone3D bone)
        {
            this.bone = bone;
            this.basis = this.ToMatrix(bone.Joint.GetCNCGG());
            this.basisTranspose = System.Numerics.Matrix4x4.Transpose(this.basis);

            this.limits = bone.Joint.GetTwistLimits();
            this.twist = bone.Joint.GetTwistAngle(
                bone.Character.CurrentPose.Rotations[bone.GetDepth()],
                App.Views.JointLimits.JointLimitsType.SWING_TWIST);
        }

        /// <summary>
        /// A parameterless Matrix4x4 starts as all zeros, so M41 to M43 stay zero and
        /// Vector3.Transform with this matrix applies only the 3x3 part, with no translation.
        /// </summary>
        private System.Numerics.Matrix4x4 ToMatrix(SharpDX.Matrix3x3 source)
        {
            var matrix = new System.Numerics.Matrix4x4
            {
                M11 = source.M11,
                M12 = source.M12,
                M13 = source.M13,
                M21 = source.M21,
                M22 = source.M22,
                M23 = source.M23,
                M31 = source.M31,
                M32 = source.M32,
                M33 = source.M33
            };
            return matrix;
        }

        /// <summary>
        /// target must be a PoseTarget, or the cast throws InvalidCastException. When no twist is
        /// given, it is measured from the target pose's rotation at this bone's depth.
        /// </summary>
        public override void ApplyFilter(IPoseTarget target,
            float? twist = null)
        {
            var pose = ((PoseTarget)target).GetPose();
            float twistAngle;
            if (twist == null)
            {
                twistAngle = this.bone.Joint.GetTwistAngle(
                    pose.Rotations[this.bone.GetDepth()],
                    App.Views.JointLimits.JointLimitsType.SWING_TWIST);
            }
            else
            {
                twistAngle = twist.GetValueOrDefault();
            }

            this.twist = twistAngle;
        }

        /// <summary>
        /// Decomposes the rotation, optionally replaces its twist with the stored one, and clamps
        /// all three angles. If no clamped angle moved by 8e-05 or more, the input rotation is
        /// returned unchanged. Otherwise a swing quaternion is rebuilt, a twist about the swung X
        /// axis is applied to it, and the vector part is mapped back through basisTranspose.
        /// </summary>
        protected override System.Numerics.Quaternion DoReplaceAxis(
            System.Numerics.Quaternion rotation, bool keepTwist)
        {
            var angles = this.Decompose(rotation);
            var originalTwist = angles.Z;
            if (keepTwist)
            {
                angles.Z = this.twist;
            }

            var clamped = this.ClampAngles(angles);
            // The twist is compared with the rotation's own twist (originalTwist), so a stored
            // twist that differs from it counts as a change and forces a rebuild.
            if (System.Math.Abs(clamped.X - angles.X) < 8e-05f)
            {
                if (System.Math.Abs(clamped.Y - angles.Y) < 8e-05f &&
                    System.Math.Abs(clamped.Z - originalTwist) < 8e-05f)
                {
                    return rotation;
                }
            }

            // Swing magnitude. scale plays the part of sin(s/2)/s, so the swing quaternion's
            // vector part gets length sin(s/2); below 8e-05 a polynomial replaces the ratio to
            // avoid dividing by nearly zero.
            var swing = System.Math.Sqrt(clamped.X * clamped.X + clamped.Y * clamped.Y);
            var scale =
                (float)(swing < 8e-05f ? 0.5 + swing * swing / 48 : System.Math.Sin(swing / 2) / swing);
            // Swing X goes into the quaternion's Z component and swing Y into its Y component,
            // matching Decompose. X stays zero because twist is applied separately.
            var swingRotation = new System.Numerics.Quaternion(0f, scale * clamped.Y,
                scale * clamped.X, (float)System.Math.Cos(swing / 2));
            var combined = System.Numerics.Quaternion.Normalize(
                           System.Numerics.Quaternion.CreateFromAxisAngle(
                               System.Numerics.Vector3.Normalize(
                                   System.Numerics.Vector3.Transform(
                                       System.Numerics.Vector3.UnitX, swingRotation)),
                               clamped.Z)) * swingRotation;
            var result = combined;
            // Only the vector part is rotated back through basisTranspose; W is kept, so the
            // rotation angle is kept.
            var axis = System.Numerics.Vector3.Transform(
                new System.Numerics.Vector3(combined.X, combined.Y, combined.Z),
                this.basisTranspose);
            result.X = axis.X;
            result.Y = axis.Y;
            result.Z = axis.Z;
            return new System.Numerics.Quaternion(result.X, result.Y, result.Z,
                result.W);
        }

        /// <summary>
        /// Returns the raw decomposed angles (swing X, swing Y, twist) without clamping;
        /// RestoreState rebuilds a rotation from them.
        /// </summary>
        public override Point3 CaptureState(
            System.Numerics.Quaternion rotation)
        {
            var angles = this.Decompose(rotation);
            Point3 state;
            state = default(Point3);
            state.X = angles.X;
            state.Y = angles.Y;
            state.Z = angles.Z;
            return state;
        }

        /// <summary>
        /// Same reconstruction as DoReplaceAxis, but the angles are used exactly as given, with no
        /// clamping and no unchanged check.
        /// </summary>
        public override System.Numerics.Quaternion RestoreState(
            Point3 angles)
        {
            var swing = System.Math.Sqrt(angles.X * angles.X + angles.Y * angles.Y);
            var factor =
                (float)(swing < 8e-05f ? 0.5 + swing * swing / 48 : System.Math.Sin(swing / 2) / swing);
            float scale = factor;
            var swingRotation = new System.Numerics.Quaternion(0f, scale * angles.Y,
                scale * angles.X, (float)System.Math.Cos(swing / 2));
            var combined = System.Numerics.Quaternion.Normalize(
                           System.Numerics.Quaternion.CreateFromAxisAngle(
                               System.Numerics.Vector3.Normalize(
                                   System.Numerics.Vector3.Transform(
                                       System.Numerics.Vector3.UnitX, swingRotation)),
                               angles.Z)) * swingRotation;
            var result = combined;
            var axis = System.Numerics.Vector3.Transform(
                new System.Numerics.Vector3(combined.X, combined.Y, combined.Z),
                this.basisTranspose);
            result.X = axis.X;
            result.Y = axis.Y;
            result.Z = axis.Z;
            var quaternion = new System.Numerics.Quaternion(result.X, result.Y, result.Z,
                result.W);
            return quaternion;
        }

        /// <summary>
        /// Rotates the quaternion's vector part into the joint frame. It reads the twist as
        /// 2·atan2(x, w) and the swing angle from the y/z and x/w magnitudes. Example with an
        /// identity basis: a 90° turn about X, (0.707, 0, 0, 0.707), gives twist 2·atan2(0.707,
        /// 0.707) = π/2 and swing 0. The identity quaternion gives (0, 0, 0).
        /// </summary>
        private Point3 Decompose(System.Numerics.Quaternion rotation)
        {
            var local = rotation;
            var axis = System.Numerics.Vector3.Transform(
                new System.Numerics.Vector3(rotation.X, rotation.Y, rotation.Z),
                this.basis);
            local.X = axis.X;
            local.Y = axis.Y;
            local.Z = axis.Z;
            double twistAngle;
            // When x and w are both near zero the twist angle is ill-defined, so it is taken as 0.
            if (System.Math.Abs(local.X) < 8e-05f && System.Math.Abs(local.W) < 8e-05f)
            {
                twistAngle = 0.0;
            }
            else
            {
                twistAngle = 2.0 * System.Math.Atan2(local.X, local.W);
            }

            var halfTwist = twistAngle / 2.0;
            var swingAngle = System.Math.Atan2(
                System.Math.Sqrt(local.Z * local.Z + local.Y * local.Y),
                System.Math.Sqrt(local.X * local.X + local.W * local.W));
            // Twice the ratio of the swing angle to its sine; at zero swing the limit value 1 is
            // used instead, giving a scale of 2.
            var scale = 2.0 * (System.Math.Abs(swingAngle) < 8e-05f
                          ? 1.0
                          : swingAngle / System.Math.Sin(swingAngle));
            // Rotating the y/z pair by half the twist removes the twist's effect from the two
            // swing components.
            var cos = System.Math.Cos(halfTwist);
            var sin = System.Math.Sin(halfTwist);
            var swingY = scale * (local.Y * cos - local.Z * sin);
            var swingX = scale * (local.Y * sin + local.Z * cos);
            Point3 result;
            result = default(Point3);
            result.X = (float)swingX;
            result.Y = (float)swingY;
            result.Z = (float)twistAngle;
            return result;
        }

        private Point3 ClampAngles(Point3 angles)
        {
            // The twist limits use the third axis, swing X the first and swing Y the second. Each
            // pair is passed as (min, max).
            var twistAngle = this.Clamp(angles.Z, this.limits.Min3Rad, this.limits.Max3Rad);
            var swingX = this.Clamp(angles.X, this.limits.Min1Rad, this.limits.Max1Rad);
            var swingY = this.Clamp(angles.Y, this.limits.Min2Rad, this.limits.Max2Rad);
            Point3 result;
            result = default(Point3);
            result.X = swingX;
            result.Y = swingY;
            result.Z = twistAngle;
            return result;
        }

        /// <summary>
        /// Clamps into [min + margin, max − margin]. Example: min −1, max 1 and value 1.5 give 1 −
        /// 0.001745 = 0.998255. If min and max are closer together than twice the margin, Max is
        /// applied last, so min + margin wins.
        /// </summary>
        private float Clamp(float value, float min, float max)
        {
            return System.Math.Max(System.Math.Min(value, max - this.margin),
                min + this.margin);
        }
    }

    /// <summary>
    /// Per-id cache and factory for one character's Bone transforms, chain solvers and limb solver.
    /// </summary>
    private sealed class CharacterContext
    {
        private readonly CharacterState state;
        private readonly bool simple;

        public CharacterContext(CharacterState state, bool simple)
        {
            this.state = state;
            this.simple = simple;
        }

        /// <summary>
        /// Static map, shared by all contexts, from bone names to BoneId; names not in it map to
        /// BoneId.Unknown.
        /// </summary>
        private static Dictionary<string, BoneId> boneIds =
            new Dictionary<string, BoneId>
            {
                {ResourceStrings4.GetString(-194554467), BoneId.LowerSpine},
                {ResourceStrings4.GetString(-194554485), BoneId.MiddleSpine},
                {ResourceStrings4.GetString(-194554523), BoneId.Chest},
                {ResourceStrings4.GetString(-194554518), BoneId.Neck},
                {ResourceStrings4.GetString(-194554529), BoneId.Head},
                {ResourceStrings4.GetString(-194548184), BoneId.HeadTop},
                {ResourceStrings4.GetString(-194548247), BoneId.ClavicleLeft},
                {ResourceStrings4.GetString(-194548231), BoneId.ShoulderLeft},
                {ResourceStrings4.GetString(-194548727), BoneId.ElbowLeft},
                {ResourceStrings4.GetString(-194548712), BoneId.WristLeft},
                {ResourceStrings4.GetString(-194548306), BoneId.ClavicleRight},
                {ResourceStrings4.GetString(-194548290), BoneId.ShoulderRight},
                {ResourceStrings4.GetString(-194548274), BoneId.ElbowRight},
                {ResourceStrings4.GetString(-194548259), BoneId.WristRight},
                {ResourceStrings4.GetString(-194548165), BoneId.HipLeft},
                {ResourceStrings4.GetString(-194548668), BoneId.ThighLeft},
                {ResourceStrings4.GetString(-194548655), BoneId.ShinLeft},
                {ResourceStrings4.GetString(-194548627), BoneId.FootLeft},
                {ResourceStrings4.GetString(-194548615), BoneId.ToeLeft},
                {ResourceStrings4.GetString(-194548151), BoneId.HipRight},
                {ResourceStrings4.GetString(-194548716), BoneId.ThighRight},
                {ResourceStrings4.GetString(-194548703), BoneId.ShinRight},
                {ResourceStrings4.GetString(-194548675), BoneId.FootRight},
                {ResourceStrings4.GetString(-194548663), BoneId.ToeRight},
                {ResourceStrings4.GetString(-194554511), BoneId.Root}
            };

        public Character3D GetCharacter()
        {
            var character = this.state.GetCharacter();
            return character;
        }

        /// <summary>
        /// Transforms are cached by bone depth. A cache hit for the same bone is refreshed from
        /// pose and returned; an entry holding a different bone is dropped and rebuilt. withLimits
        /// takes effect only when the entry is created, so the first request for a depth decides
        /// whether a JointLimitController is attached.
        /// </summary>
        public Bone GetBoneTransform(Bone3D bone,
            Pose3D pose,
            bool withLimits)
        {
            var links = state.GetLinks();
            if (links.ContainsKey(bone.GetDepth()))
            {
                if (links[bone.GetDepth()].Item2.GetBone() == bone)
                {
                    var transform = links[bone.GetDepth()].Item1;
                    RefreshTransform(transform, pose);
                    return transform;
                }

                // The stale entry must be removed before AddTransform reuses this depth key,
                // because Add throws on an existing key.
                links.Remove(bone.GetDepth());
            }

            // simple decides whether the second group of bone names gets AxisAlignedBoneNode.
            var node = BoneNode.Create(bone, simple);
            return AddTransform(node, bone.GetDepth(),
                LookupBoneId(bone.Name), pose,
                withLimits ? new JointLimitController(bone) : null);
        }

        private static BoneId LookupBoneId(string name)
        {
            return boneIds.ContainsKey(name) ? boneIds[name] : BoneId.Unknown;
        }

        /// <summary>
        /// The parent is looked up in the cache at creation time. If the parent key is not present
        /// yet, the Bone gets a null parent and keeps it, and AxisAlignedBoneNode.UpdateTransform
        /// then throws on Parent.Position. Adding an id that is already present throws
        /// ArgumentException, so callers check or remove first.
        /// </summary>
        private Bone AddTransform(BoneNode node, int id, BoneId boneId,
            Pose3D pose,
            RotationTransform filter)
        {
            var parentIndex = node.GetParentIndex();
            var links = this.state.GetLinks();
            var parent = links.ContainsKey(parentIndex)
                                     ? links[parentIndex].Item1
                                     : null;
            var transform = new Bone(id, boneId, parent, filter);
            links.Add(id, new Tuple<Bone, BoneNode>(transform, node));
            RefreshTransform(transform, pose);
            return transform;
        }

        /// <summary>
        /// Hip helpers use fixed ids 101 (left) and 102 (right) instead of a bone depth, and both
        /// wrap the same lower spine bone. A cache hit is returned without being refreshed from
        /// pose.
        /// </summary>
        public Bone GetLowerSpineTransform(Character3D character,
            bool left, Pose3D pose)
        {
            var id = left ? 101 : 102;
            var links = this.state.GetLinks();
            if (links.ContainsKey(id) &&
                links[id].Item2.GetBone() == character.LowerSpine)
            {
                return links[id].Item1;
            }

            var node = BoneNode.CreateSpineRoot(character.LowerSpine);
            return AddTransform(node, id,
                left ? BoneId.HipEndLeft : BoneId.HipEndRight, pose, null);
        }

        /// <summary>
        /// Maps each of four bone names to a fixed id and the fixed id of its parent helper: 103
        /// under 101, 104 under 102, 107 under 105, and 108 under 106. A bone that matches none of
        /// them gets id −1, parent −1 and BoneId.Unknown. The parent helper must be cached first,
        /// which CollectHip and CollectArm ensure.
        /// </summary>
        public Bone GetEndTransform(Bone3D bone,
            Pose3D pose)
        {
            var id = -1;
            var parentId = -1;
            var boneId = BoneId.Unknown;
            if (bone.Name == ResourceStrings4.GetString(-194548668))
            {
                id = 103;
                parentId = 101;
                boneId = BoneId.HipEndLeft;
            }
            else if (bone.Name == ResourceStrings4.GetString(-194548716))
            {
                id = 104;
                parentId = 102;
                boneId = BoneId.HipEndRight;
            }
            else if (bone.Name == ResourceStrings4.GetString(-194548231))
            {
                id = 107;
                parentId = 105;
                boneId = BoneId.NeckToShoulderEndLeft;
            }
            else if (bone.Name == ResourceStrings4.GetString(-194548290))
            {
                id = 108;
                parentId = 106;
                boneId = BoneId.NeckToShoulderEndRight;
            }


            var links = state.GetLinks();
            if (links.ContainsKey(id) && links[id].Item2.GetBone() == bone)
            {
                return links[id].Item1;
            }

            // IndexedBoneNode uses the default BoneNode update but reports parentId as its parent
            // key.
            var node = BoneNode.CreateIndexed(bone, parentId);
            return AddTransform(node, id, boneId, pose, null);
        }

        /// <summary>
        /// Shoulder helpers use fixed ids 105 (left) and 106 (right), and both wrap the chest bone.
        /// A cache hit is returned without being refreshed.
        /// </summary>
        public Bone GetChestTransform(Character3D character,
            bool left, Pose3D pose)
        {
            var id = left ? 105 : 106;
            var links = state.GetLinks();
            var chest = character.Chest;
            if (links.ContainsKey(id) && links[id].Item2.GetBone() == chest)
            {
                return links[id].Item1;
            }

            var node = BoneNode.CreateChestNode(chest);
            return AddTransform(node, id,
                left ? BoneId.NeckToShoulderEndLeft : BoneId.NeckToShoulderEndRight, pose, null);
        }

        /// <summary>
        /// Any node type can be refreshed this way, because each node decides where its position
        /// and rotation come from.
        /// </summary>
        public void RefreshTransform(Bone transform, Pose3D pose)
        {
            // GetBoneIndex is used as the cache key. The transform must be present in the cache, or the
            // lookup throws.
            this.state.GetLinks()[transform.GetBoneIndex()].Item2.UpdateTransform(
                transform, pose);
        }

        /// <summary>
        /// Refreshes the transform cached under id from pose and returns it; an id that is not
        /// cached throws KeyNotFoundException.
        /// </summary>
        public Bone GetTransformById(int id, Pose3D pose)
        {
            var link = this.state.GetLinks()[id];
            link.Item2.UpdateTransform(link.Item1, pose);
            return link.Item1;
        }

        /// <summary>
        /// Returns the node's offset correction: zero for plain nodes and the rotated correction
        /// vector for AxisAlignedBoneNode.
        /// </summary>
        public System.Numerics.Vector3 GetBonePosition(int id, Pose3D pose)
        {
            return this.state.GetLinks()[id]
                .Item2
                .GetOffset(pose);
        }

        public void RefreshBone(int id, Pose3D pose)
        {
            var link = this.state.GetLinks()[id];
            link.Item2.UpdateTransform(link.Item1, pose);
        }

        /// <summary>
        /// Writes the rotation into pose as a local rotation through the cached node; the cached
        /// Bone itself is not refreshed here.
        /// </summary>
        public void SetBoneRotation(int id, System.Numerics.Quaternion rotation,
            Pose3D pose)
        {
            this.state.GetLinks()[id].Item2.UpdateRotation(rotation,
                pose);
        }

        /// <summary>
        /// One BoneChainSolver per root-bone depth, built with flag false and the default
        /// ChainMode; pose matters only for the first build.
        /// </summary>
        public BoneChainSolver GetChainSolver(BoneLimitSolver chain, Pose3D pose)
        {
            var chains = this.state.GetChains();
            if (!chains.ContainsKey(chain.GetRootBone().GetDepth()))
            {
                chains.Add(chain.GetRootBone().GetDepth(),
                    new BoneChainSolver(this, pose, chain, false,
                        default(ChainMode)));
            }

            return chains[chain.GetRootBone().GetDepth()];
        }

        /// <summary>
        /// Created once per context from the character's TPose with ChainMode.Full, and reused
        /// whatever pose is being solved later.
        /// </summary>
        public LimbSolver GetLimbSolver()
        {
            if (this.state.GetSolver() == null)
            {
                this.state.SetSolver(new LimbSolver(this, this.GetCharacter().TPose, ChainMode.Full));
            }

            return this.state.GetSolver();
        }
    }

    /// <summary>
    /// Node whose position stays on the single dominant axis of the bone's rest offset. The
    /// components it drops are stored as correction and reported through GetOffset.
    /// </summary>
    private sealed class AxisAlignedBoneNode : BoneNode
    {
        private readonly System.Numerics.Vector3 projectedOffset;
        private readonly System.Numerics.Vector3 correction;

        private readonly System.Numerics.Vector3 axis =
            System.Numerics.Vector3.UnitX;
        public AxisAlignedBoneNode(Bone3D bone) : base(bone)
        {
            // Example: an offset of (0.3, −0.1, 0.05) gives axis +X, projectedOffset (0.3, 0, 0)
            // and correction (0, 0.1, −0.05). The UnitX field initializer is overwritten here.
            this.axis = GetDominantAxis(bone);
            this.projectedOffset = System.Numerics.Vector3.Dot(VectorConversions.ToNumericsVector3(bone.Offset),
                           this.axis) * this.axis;
            this.correction = this.projectedOffset - VectorConversions.ToNumericsVector3(bone.Offset);
        }

        /// <summary>
        /// The largest absolute component wins, keeping its sign. Ties fall through to Z, and a
        /// zero Z offset then yields a zero axis, because Math.Sign(0) is 0.
        /// </summary>
        private static System.Numerics.Vector3 GetDominantAxis(Bone3D bone)
        {
            var size = System.Numerics.Vector3.Abs(VectorConversions.ToNumericsVector3(bone.Offset));
            if (size.X > size.Y && size.X > size.Z)
            {
                return System.Numerics.Vector3.UnitX *
                       System.Math.Sign(bone.Offset.X);
            }

            if (size.Y > size.X && size.Y > size.Z)
            {
                return System.Numerics.Vector3.UnitY *
                       System.Math.Sign(bone.Offset.Y);
            }

            return System.Numerics.Vector3.UnitZ *
                   System.Math.Sign(bone.Offset.Z);
        }

        /// <summary>
        /// The position is the parent transform's position plus the projected offset rotated by the
        /// parent's rotation, so the parent link set at creation must not be null. The rotation
        /// still comes from the bone's absolute rotation in pose.
        /// </summary>
        public override void UpdateTransform(Bone transform,
            Pose3D pose)
        {
            var parent = transform.Parent;
            transform.Position =
                parent.Position +
                System.Numerics.Vector3.Transform(this.projectedOffset, parent.GetRotation());
            transform.SetRotation(
                VectorConversions.ToNumericsQuaternion(GetBone().GetAbsoluteRotation(pose)));
        }

        /// <summary>
        /// Returns correction rotated by the absolute rotation of the bone's parent in pose: the
        /// part of the offset that the node's position leaves out.
        /// </summary>
        public override System.Numerics.Vector3 GetOffset(
            Pose3D pose)
        {
            var offset = this.correction;
            var rotation = VectorConversions.ToNumericsQuaternion(this.bone.Parent
                .GetAbsoluteRotation(pose));
            return System.Numerics.Vector3.Transform(offset, rotation);
        }
    }

    /// <summary>
    /// Base node: it reads the bone's absolute transform from a pose into a Bone and writes
    /// rotations back as local rotations. Subclasses change where position and rotation come from,
    /// or which cache key is the parent.
    /// </summary>
    private class BoneNode
    {
        protected readonly Bone3D bone;

        protected BoneNode(Bone3D bone)
        {
            this.bone = bone;
        }

        public Bone3D GetBone()
        {
            return this.bone;
        }

        /// <summary>
        /// The first four names always get AxisAlignedBoneNode; the next four get it only when
        /// simple is false; every other bone gets a plain BoneNode.
        /// </summary>
        public static BoneNode Create(Bone3D bone, bool simple)
        {
            if (bone.Name == ResourceStrings4.GetString(-194548727) ||
                bone.Name == ResourceStrings4.GetString(-194548712) ||
                bone.Name == ResourceStrings4.GetString(-194548274) ||
                bone.Name == ResourceStrings4.GetString(-194548259))
            {
                return new AxisAlignedBoneNode(bone);
            }
            if (!simple &&
                (bone.Name == ResourceStrings4.GetString(-194548655) ||
                 bone.Name == ResourceStrings4.GetString(-194548627) ||
                 bone.Name == ResourceStrings4.GetString(-194548703) ||
                 bone.Name == ResourceStrings4.GetString(-194548675)))
            {
                return new AxisAlignedBoneNode(bone);
            }
            else
            {
                return new BoneNode(bone);
            }
        }

        public static BoneNode CreateSpineRoot(Bone3D bone)
        {
            BoneNode node = new LowerSpineNode(bone);
            return node;
        }

        public static BoneNode CreateChestNode(Bone3D bone)
        {
            BoneNode node = new ChestNode(bone);
            return node;
        }

        public static BoneNode CreateIndexed(Bone3D bone, int parentIndex)
        {
            BoneNode node = new IndexedBoneNode(bone, parentIndex);
            return node;
        }

        public virtual void UpdateTransform(Bone transform,
            Pose3D pose)
        {
            SharpDX.Matrix absolute = this.bone.GetAbsoluteTransform(pose);
            transform.Position = VectorConversions.ToNumericsVector3(absolute.TranslationVector);
            transform.SetRotation(
                VectorConversions.ToNumericsQuaternion(bone.GetAbsoluteRotation(pose)));
        }

        /// <summary>
        /// Converts a world rotation to the bone's local rotation and stores it at the bone's
        /// depth, negating it when W is negative. Because q and −q are the same rotation, this only
        /// keeps W non-negative; for example, (0, 0, 0, −1) is stored as (0, 0, 0, 1).
        /// </summary>
        public virtual void UpdateRotation(
            System.Numerics.Quaternion rotation,
            Pose3D pose)
        {
            var local = this.bone.ToLocalRotation(VectorConversions.ToSharpDXQuaternion(rotation),
                pose);
            pose.Rotations[this.bone.GetDepth()] =
                local.W >= 0.0f ? local : -local;
        }

        /// <summary>
        /// Root bones report −1; unless a transform is cached under that key, their Bone gets a
        /// null parent.
        /// </summary>
        public virtual int GetParentIndex()
        {
            return this.bone.Parent == null ? -1 : this.bone.Parent.GetDepth();
        }

        /// <summary>
        /// Plain nodes contribute no offset correction.
        /// </summary>
        public virtual System.Numerics.Vector3 GetOffset(
            Pose3D pose)
        {
            return System.Numerics.Vector3.Zero;
        }
    }

    /// <summary>
    /// Whole-body solver. It holds one frame's target points and chain poses, resets the pose's
    /// body rotations, aligns the root and chest, and hands the rest to SolveRig.
    /// </summary>
    private sealed class LimbSolver : ConstraintSolver
    {
        private readonly CharacterContext context;

        /// <summary>
        /// Fixed order LeftArm, RightArm, LeftLeg, RightLeg; indices 0 to 3 here match chainPoses
        /// and the four chain fields of the state built in Solve.
        /// </summary>
        private readonly BoneLimitSolver[] chains;

        /// <summary>
        /// For each chain: the end point, a second point (the base from input, or the hinge when
        /// captured), and the end rotation.
        /// </summary>
        private readonly (System.Numerics.Vector3, System.Numerics.Vector3,
            System.Numerics.Quaternion)[] chainPoses;

        /// <summary>
        /// Slots 0 to 9 hold the ten reference points and the last slot, 10, holds the middle spine
        /// point.
        /// </summary>
        private readonly System.Numerics.Vector3[] points;

        private double? upperLength;
        private double? lowerLength;

        private TwoBoneIkSolver2.IkTargetGroup? targets;

        private TwistSettings.ArmJoints? leftTwist;

        private TwistSettings.ArmJoints? rightTwist;
        /// <summary>
        /// BuildConnectors creates every transform the rig needs on the given pose before BuildRig
        /// sees them. BuildRig also receives the character's height, the head offset and the Y
        /// offset of the head's first child.
        /// </summary>
        public LimbSolver(CharacterContext context, Pose3D pose, ChainMode mode) : base(BoneId.Unknown)
        {
            this.context = context;
            var connectors = this.BuildConnectors(pose);
            BuildRig(ref connectors, new PoseTarget(pose, context), mode, context.GetCharacter().Height,
                VectorConversions.ToNumericsVector3(context.GetCharacter().Head.Offset),
                context.GetCharacter().Head.Children[0].Offset.Y);
            this.chains = new BoneLimitSolver[]
            {
                this.GetCharacter().LeftArm,
                this.GetCharacter().RightArm,
                this.GetCharacter().LeftLeg,
                this.GetCharacter().RightLeg
            };
            this.chainPoses = new (System.Numerics.Vector3, System.Numerics.Vector3,
                   System.Numerics.Quaternion)
               [this.chains.Length];
            this.points = new System.Numerics.Vector3[11];
        }

        private Character3D GetCharacter()
        {
            var character = this.context.GetCharacter();
            return character;
        }

        /// <summary>
        /// Copies one frame's input into the solver's fields; Solve reads only these. Each chain
        /// tuple is (tip, base, identity).
        /// </summary>
        public void LoadInput(in SolverInput input)
        {
            this.points[this.points.Length - 1] = input.MiddleSpinePoint;
            this.points[0] = input.RefPoint0;
            this.points[1] = input.RefPoint1;
            this.points[2] = input.RefPoint2;
            this.points[3] = input.RefPoint3;
            this.points[4] = input.RefPoint4;
            this.points[5] = input.RefPoint5;
            this.points[6] = input.RefPoint6;
            this.points[7] = input.RefPoint7;
            this.points[8] = input.RefPoint8;
            this.points[9] = input.RefPoint9;

            this.chainPoses[0] = (input.LeftArmTip, input.LeftArmBase, System.Numerics.Quaternion.Identity);
            this.chainPoses[1] = (input.RightArmTip, input.RightArmBase, System.Numerics.Quaternion.Identity);
            this.chainPoses[2] = (input.LeftLegTip, input.LeftLegBase, System.Numerics.Quaternion.Identity);
            this.chainPoses[3] = (input.RightLegTip, input.RightLegBase, System.Numerics.Quaternion.Identity);
            this.upperLength = input.UpperLength;
            this.lowerLength = input.LowerLength;
            // With MainTargets set, its five points fill the Primary sample and each ExtraTargets
            // entry becomes one more sample. A null ExtraTargets leaves Samples null through the
            // ?. operator, and a null MainTargets clears the whole group even when ExtraTargets is
            // set.
            if (input.MainTargets.HasValue)
            {
                var main = input.MainTargets.Value;
                this.targets = new TwoBoneIkSolver2.IkTargetGroup
                {
                    Primary = new TwoBoneIkSolver2.IkSample
                    {
                        Center = main.Origin,
                        BackLeft = main.Direction,
                        BackRight = main.Tip,
                        FrontLeft = main.Hinge,
                        FrontRight = main.Limit
                    },
                    Samples = input.ExtraTargets?.Select(target => new TwoBoneIkSolver2.IkSample
                    {
                        Center = target.Origin,
                        BackLeft = target.Direction,
                        BackRight = target.Tip,
                        FrontLeft = target.Hinge,
                        FrontRight = target.Limit
                    }).ToArray()
                };
            }
            else
            {
                this.targets = null;
            }

            this.leftTwist = this.ToArmJoints(input.LeftTwist);
            this.rightTwist = this.ToArmJoints(input.RightTwist);
        }

        /// <summary>
        /// A null range gives null; otherwise First to Fourth map to Target, Origin, EndA and EndB.
        /// </summary>
        private TwistSettings.ArmJoints? ToArmJoints(SolverInput.TwistRange? range)
        {
            if (!range.HasValue)
            {
                return null;
            }

            var joints = new TwistSettings.ArmJoints
            {
                Target = range.Value.First, Origin = range.Value.Second,
                EndA = range.Value.Third, EndB = range.Value.Fourth
            };
            return joints;
        }

        /// <summary>
        /// Reads the current pose back into the fields that LoadInput fills: each chain's end
        /// position, hinge position and end rotation; then the last joint of each BodyDefinition
        /// row into points[i]; then the middle spine's absolute translation into the last slot.
        /// Every id read here must already be cached.
        /// </summary>
        public void CaptureState(Pose3D pose)
        {
            for (var i = 0; i < this.chains.Length; i++)
            {
                var chain = this.chains[i];
                // The root is refreshed first, because an AxisAlignedBoneNode hinge computes its
                // position from its parent transform's cached position.
                this.context.RefreshBone(chain.GetRootBone().GetDepth(), pose);
                var hinge = this.context.GetTransformById(chain.GetHingeBone().GetDepth(), pose);
                var end = this.context.GetTransformById(chain.GetEndBone().GetDepth(), pose);
                this.chainPoses[i] = (end.Position, hinge.Position,
                    end.GetRotation());
            }

            for (var i = 0; i < BodyDefinition.Length; i++)
            {
                var joint = BodyDefinition[i][BodyDefinition[i].Length - 1];
                this.points[i] =
                    this.context.GetTransformById(joint.GetBoneIndex(), pose).Position;
            }

            this.points[this.points.Length - 1] = VectorConversions.ToNumericsVector3(this.GetCharacter().MiddleSpine
                                              .GetAbsoluteTransform(pose)
                                              .TranslationVector);
        }

        /// <summary>
        /// Resets to identity every rotation named in BodyDefinition that fits in pose.Rotations.
        /// It then builds a SolverState from the loaded fields, stretches the hips, aligns the root
        /// and runs SolveRig.
        /// </summary>
        public void Solve(Pose3D pose, FrameFlags2 flags)
        {
            var i = 0;
            for (; i < BodyDefinition.Length; i++)
            {
                for (var j = 0; j < BodyDefinition[i].Length;
                     j++)
                {
                    var joint = BodyDefinition[i][j];
                    // Joints whose index lies past the pose's rotation array are skipped rather
                    // than written.
                    if (joint.GetBoneIndex() < pose.Rotations.Length)
                    {
                        pose.Rotations[joint.GetBoneIndex()] =
                            SharpDX.Quaternion.Identity;
                    }
                }
            }

            ConstraintSolver.SolverState state;
            System.Numerics.Vector3 center;
            state = default(ConstraintSolver.SolverState);
            // points[0] to points[9] become the neck, head, left and right shoulder, left and
            // right hip, left and right big toe, and left and right small toe, in that order.
            state.Neck = this.points[0];
            state.Head = this.points[1];
            state.LeftShoulder = this.points[2];
            state.RightShoulder = this.points[3];
            state.LeftHip = this.points[4];
            state.RightHip = this.points[5];
            state.LeftBigToe = this.points[6];
            state.RightBigToe = this.points[7];
            state.LeftSmallToe = this.points[8];
            state.RightSmallToe = this.points[9];
            // Each chain's second point goes into JointPose.Velocity, and ComputeStretch reads it
            // as the chain's middle joint.
            state.LeftArm = new JointPose
            {
                Position = this.chainPoses[0].Item1,
                Velocity = this.chainPoses[0].Item2
            };
            state.RightArm = new JointPose
            {
                Position = this.chainPoses[1].Item1,
                Velocity = this.chainPoses[1].Item2
            };
            state.LeftLeg = new JointPose
            {
                Position = this.chainPoses[2].Item1,
                Velocity = this.chainPoses[2].Item2
            };
            state.RightLeg = new JointPose
            {
                Position = this.chainPoses[3].Item1,
                Velocity = this.chainPoses[3].Item2
            };
            state.UpperLength = this.upperLength;
            state.LowerLength = this.lowerLength;
            state.HeadTargets = this.targets;
            state.LeftHand = this.leftTwist;
            state.RightHand = this.rightTwist;
            center = this.points[this.points.Length - 1];
            // The hips and the center are stretched before AlignSpine, so the root is aligned to
            // the adjusted points and SolveRig receives the adjusted state.
            ApplyStretch(ref state, ref center);
            this.AlignSpine(pose, center,
                state.LeftHip, state.RightHip);
            SolveRig(ref state, new PoseTarget(pose, context), flags);
        }

        /// <summary>
        /// Moves each hip by its own leg's stretch and the center by the mean of the two. Example:
        /// a left stretch of (−0.06, 0, 0) and a right stretch of zero shift the left hip by
        /// (−0.06, 0, 0) and the center by (−0.03, 0, 0).
        /// </summary>
        private static void ApplyStretch(ref ConstraintSolver.SolverState state, ref System.Numerics.Vector3 center)
        {
            var left = ComputeStretch(state.LeftLeg, state.LeftHip, state.LowerLength);
            // Both legs use LowerLength, the lower length. UpperLength, the upper length, is not used here.
            var right = ComputeStretch(state.RightLeg, state.RightHip, state.LowerLength);
            var shift = (left + right) * 0.5f;
            state.LeftHip += left;
            state.RightHip += right;
            center = center + shift;
        }

        /// <summary>
        /// When length exceeds the two segment lengths combined, returns a correction along the
        /// bisector of the segments, one third of the excess long. Example: hip (0, 1, 0), middle
        /// (0.1, 0.5, 0), tip (0, 0, 0) and length 1.2 give segments of about 0.5099 each, an
        /// excess of about 0.1802, a bisector of (−1, 0, 0), and a result of about (−0.0595, 0, 0).
        /// </summary>
        protected static System.Numerics.Vector3 ComputeStretch(JointPose chain,
            System.Numerics.Vector3 root, double? length)
        {
            // A missing length or a missing middle point gives no stretch.
            if (!length.HasValue || !chain.Velocity.HasValue)
            {
                return System.Numerics.Vector3.Zero;
            }
            var toRoot = root - chain.Velocity.Value;
            var toEnd = chain.Position - chain.Velocity.Value;
            var excess = (float)length.Value - toRoot.Length() - toEnd.Length();
            // Written as !(excess > 0) so that a NaN excess also returns zero.
            if (!(excess > 0.0f))
            {
                return System.Numerics.Vector3.Zero;
            }
            return System.Numerics.Vector3.Normalize(toRoot + toEnd) * excess *
                   0.33f;
        }

        /// <summary>
        /// target must be a PoseTarget; the as-cast yields null otherwise, and GetPose then throws
        /// NullReferenceException.
        /// </summary>
        protected override void AlignSpine(IPoseTarget target,
            System.Numerics.Vector3 center, System.Numerics.Vector3 left,
            System.Numerics.Vector3 right)
        {
            var pose = (target as PoseTarget).GetPose();
            this.AlignSpine(pose, center, left, right);
        }

        /// <summary>
        /// Sets the root rotation (index 0) and the root translation from the center and both hip
        /// targets. Rest hip directions run from the summed lower and middle spine offsets to each
        /// thigh offset. Their Z components weight how much of the target's middle direction and
        /// normal form the forward axis. facing maps UnitZ onto forward, and a second rotation then
        /// takes the rotated −Y onto targetMiddle projected onto the plane normal to forward.
        /// </summary>
        protected void AlignSpine(Pose3D pose,
            System.Numerics.Vector3 center, System.Numerics.Vector3 left,
            System.Numerics.Vector3 right)
        {
            var spineOffset = VectorConversions.ToNumericsVector3(this.GetCharacter().LowerSpine.Offset
                        + this.GetCharacter().MiddleSpine.Offset);
            var leftThigh = VectorConversions.ToNumericsVector3(this.GetCharacter().LThigh.Offset);
            var rightThigh = VectorConversions.ToNumericsVector3(this.GetCharacter().RThigh.Offset);
            var leftDirection = System.Numerics.Vector3.Normalize(leftThigh - spineOffset);
            var rightDirection = System.Numerics.Vector3.Normalize(rightThigh - spineOffset);
            var middle =
                System.Numerics.Vector3.Normalize(leftDirection + rightDirection);
            var down = -System.Numerics.Vector3.UnitY;
            var normal =
                System.Numerics.Vector3.Normalize(
                    System.Numerics.Vector3.Cross(leftDirection, rightDirection));
            var middleWeight =
                System.Numerics.Vector3.Dot(middle,
                    System.Numerics.Vector3.UnitZ);
            var normalWeight =
                System.Numerics.Vector3.Dot(normal,
                    System.Numerics.Vector3.UnitZ);
            var up = System.Numerics.Vector3.UnitZ;
            // A hip equal to center normalizes a zero vector and yields NaN, which then spreads
            // into the root rotation.
            var toLeft = System.Numerics.Vector3
                           .Normalize(left - center);
            var toRight =
                System.Numerics.Vector3.Normalize(right - center);
            var targetMiddle =
                System.Numerics.Vector3.Normalize(toLeft + toRight);
            var targetNormal =
                System.Numerics.Vector3.Normalize(
                    System.Numerics.Vector3.Cross(toLeft, toRight));
            var forward =
                System.Numerics.Vector3.Normalize(targetMiddle * middleWeight + targetNormal * normalWeight);
            var plane = new System.Numerics.Plane(forward.X, forward.Y, forward.Z, 0);
            var projected = System.Numerics.Vector3.Normalize(
                           GeometryExtensions.ProjectOntoPlane(plane, targetMiddle) -
                           GeometryExtensions.ProjectOntoPlane(plane, System.Numerics.Vector3.Zero));
            var facing = VectorAngles.RotationFromVectors(VectorConversions.ToSharpDXVector3(up),
                VectorConversions.ToSharpDXVector3(forward));
            var rotation =
                VectorAngles.RotationFromVectors(
                       VectorConversions.ToSharpDXVector3(System.Numerics.Vector3.Transform(down,
                           VectorConversions.ToNumericsQuaternion(facing))),
                       VectorConversions.ToSharpDXVector3(projected)) *
                facing;
            var rotatedOffset =
                System.Numerics.Vector3.Transform(spineOffset, VectorConversions.ToNumericsQuaternion(rotation));
            // The translation puts the rotated spine offset at center. Example: identity rotation,
            // spine offset (0, 1, 0) and center (0, 1.1, 0) give a translation of (0, 0.1, 0).
            var translation = center - rotatedOffset;
            pose.Rotations[0] = rotation;
            pose.Translation = VectorConversions.ToSharpDXVector3(translation);
        }
        /// <summary>
        /// Same PoseTarget requirement as the AlignSpine override.
        /// </summary>
        protected override void
            AlignChest(IPoseTarget target, RotationTransform filter,
                System.Numerics.Vector3 left, System.Numerics.Vector3 right)
        {
            var pose = (target as PoseTarget).GetPose();
            this.AlignChest(pose, filter, left, right);
        }

        /// <summary>
        /// Turns the chest so that its shoulder-and-neck plane moves 70% of the way toward the
        /// target. The result is limited through filter, the chest–neck product is kept, and then
        /// each clavicle is aimed at its shoulder target.
        /// </summary>
        protected void AlignChest(Pose3D pose, RotationTransform filter,
            System.Numerics.Vector3 left, System.Numerics.Vector3 right)
        {
            // Rest normal: the cross product of the left-minus-right shoulder span (clavicle plus
            // shoulder offsets) with the neck offset, rotated by the chest's current local
            // rotation.
            var restNormal = System.Numerics.Vector3.Transform(
                System.Numerics.Vector3.Cross(
                    VectorConversions.ToNumericsVector3(this.GetCharacter()
                     .LClavicle.Offset +
                     this.GetCharacter().LShoulder.Offset - this.GetCharacter()
                                                       .RClavicle
                                                       .Offset -
                     this.GetCharacter().RShoulder.Offset),
                    VectorConversions.ToNumericsVector3(this.GetCharacter().Neck.Offset)),
                VectorConversions.ToNumericsQuaternion(pose.Rotations[this.GetCharacter().Chest.GetDepth()]));
            // The target span is moved into the chest parent's frame so that it is comparable with
            // the local rest normal.
            var across = left - right;
            var inverseParent = System.Numerics.Quaternion.Inverse(
                VectorConversions.ToNumericsQuaternion(this.GetCharacter().Chest.Parent.GetAbsoluteRotation(pose)));
            var localAcross = System.Numerics.Vector3.Transform(across, inverseParent);
            var neck = System.Numerics.Vector3.Transform(
                VectorConversions.ToNumericsVector3(this.GetCharacter().Neck.Offset),
                VectorConversions.ToNumericsQuaternion(pose.Rotations[
                    this.GetCharacter().Chest.GetDepth()]));
            var targetNormal =
                System.Numerics.Vector3.Cross(localAcross, neck);
            var restDirection = System.Numerics.Vector3.Normalize(restNormal);
            var targetDirection = System.Numerics.Vector3.Normalize(targetNormal);
            // Blend of 70% target and 30% rest; delta rotates the rest direction onto the blend.
            var weight = 0.7f;
            var blended = weight * targetDirection + (1 - weight) * restDirection;
            var delta = VectorAngles.RotationFromVectors(VectorConversions.ToSharpDXVector3(restDirection),
                VectorConversions.ToSharpDXVector3(blended));
            var chestRotation = pose.Rotations[this.GetCharacter().Chest.GetDepth()];
            var rotated = delta * pose.Rotations[this.GetCharacter().Chest.GetDepth()];
            // The limited rotation can differ from rotated, and every later step uses the limited
            // one.
            var limited = filter.TryApplyRotation(VectorConversions.ToNumericsQuaternion(rotated), false, out var _);
            pose.Rotations[this.GetCharacter().Chest.GetDepth()] = VectorConversions.ToSharpDXQuaternion(limited);
            // Because limited · (limited⁻¹ · old chest · neck) equals old chest · neck, the
            // product of the chest and neck rotations stays what it was before the chest changed.
            pose.Rotations[this.GetCharacter().Neck.GetDepth()] =
                SharpDX.Quaternion.Invert(VectorConversions.ToSharpDXQuaternion(limited)) * chestRotation *
                pose.Rotations[this.GetCharacter().Neck.GetDepth()];
            // Each AlignShoulder reads the clavicle's absolute transform from pose, which depends
            // on the chest rotation written just above, so the shoulders must come after the chest
            // update.
            this.AlignShoulder(pose, left, this.GetCharacter().LClavicle,
                this.GetCharacter().LShoulder, ref limited, ref inverseParent);
            this.AlignShoulder(pose, right, this.GetCharacter().RClavicle,
                this.GetCharacter().RShoulder, ref limited, ref inverseParent);
        }

        /// <summary>
        /// Sets the clavicle's rotation to the one that takes the shoulder offset, rotated by the
        /// limited chest rotation, onto the direction from the clavicle's current world position to
        /// target, expressed in the chest parent's frame. The ref arguments are only read.
        /// </summary>
        protected void AlignShoulder(Pose3D pose, System.Numerics.Vector3 target,
            Bone3D clavicle, Bone3D shoulder,
            ref System.Numerics.Quaternion chestRotation,
            ref System.Numerics.Quaternion inverseParent)
        {
            var restDirection = System.Numerics.Vector3.Transform(
                VectorConversions.ToNumericsVector3(shoulder.Offset), chestRotation);
            var position = target;
            var clavicleTransform = clavicle.GetAbsoluteTransform(pose);
            var targetDirection = System.Numerics.Vector3.Transform(
                position - VectorConversions.ToNumericsVector3(clavicleTransform.TranslationVector),
                inverseParent);
            var rotation = VectorAngles.RotationBetweenVectors(VectorConversions.ToSharpDXVector3(restDirection),
                VectorConversions.ToSharpDXVector3(targetDirection));
            var result = rotation;
            pose.Rotations[clavicle.GetDepth()] = result;
            // Refreshes the cached clavicle transform so that later readers see the new rotation.
            this.context.GetTransformById(clavicle.GetDepth(), pose);
        }

        /// <summary>
        /// Creates transforms in parent-first order. The spine comes first, because the hip helpers
        /// (101/102) and shoulder helpers (105/106) take the lower spine and chest transforms as
        /// parents. Each helper is then created before its end transform (103/104, 107/108),
        /// followed by the four chains and the toes. Slot01 reuses the middle spine transform.
        /// </summary>
        private ConnectorSet BuildConnectors(Pose3D pose)
        {
            ConnectorSet connectors;
            connectors = default(ConnectorSet);
            this.CollectSpine(pose, ref connectors.Slot02, ref connectors.Slot03, ref connectors.Slot04,
                ref connectors.Slot05, ref connectors.Slot06, ref connectors.Slot07);
            connectors.Slot01 = connectors.Slot03;
            this.CollectLeftHip(pose, ref connectors.Slot12, ref connectors.Slot13);
            this.CollectRightHip(pose, ref connectors.Slot14, ref connectors.Slot15);
            this.CollectLeftArm(pose, ref connectors.Slot08, ref connectors.Slot09);
            this.CollectRightArm(pose, ref connectors.Slot10, ref connectors.Slot11);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().LeftArm, pose, ref connectors.Slot16,
                ref connectors.Slot17, ref connectors.Slot18, ref connectors.Slot19);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().RightArm, pose, ref connectors.Slot20,
                ref connectors.Slot21, ref connectors.Slot22, ref connectors.Slot23);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().LeftLeg, pose, ref connectors.Slot24,
                ref connectors.Slot25, ref connectors.Slot26, ref connectors.Slot27);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().RightLeg, pose, ref connectors.Slot29,
                ref connectors.Slot30, ref connectors.Slot31, ref connectors.Slot32);
            connectors.Slot28 = this.context.GetBoneTransform(this.GetCharacter().LToe, pose,
                false);
            connectors.Slot33 = this.context.GetBoneTransform(this.GetCharacter().RToe, pose,
                false);
            return connectors;
        }
        /// <summary>
        /// The middle spine through the head top are requested with limits; the lower spine is
        /// requested without.
        /// </summary>
        protected void CollectSpine(Pose3D pose, ref Bone lowerSpine, ref Bone middleSpine,
            ref Bone chest,
            ref Bone neck, ref Bone head, ref Bone headTop)
        {
            lowerSpine = this.context.GetBoneTransform(this.GetCharacter().LowerSpine, pose,
                false);
            middleSpine = this.context.GetBoneTransform(this.GetCharacter().MiddleSpine, pose,
                true);
            chest = this.context.GetBoneTransform(this.GetCharacter().Chest, pose,
                true);
            neck = this.context.GetBoneTransform(this.GetCharacter().Neck, pose,
                true);
            head = this.context.GetBoneTransform(this.GetCharacter().Head, pose,
                true);
            headTop = this.context.GetBoneTransform(this.GetCharacter().Head.Children[0],
                pose, true);
        }

        protected void CollectLeftHip(Pose3D pose, ref Bone hip,
            ref Bone end)
        {
            this.CollectHip(pose, true, ref hip, ref end);
        }

        protected void CollectRightHip(Pose3D pose, ref Bone hip,
            ref Bone end)
        {
            this.CollectHip(pose, false, ref hip, ref end);
        }

        /// <summary>
        /// The hip helper is created before the end transform, whose parent key is that helper's
        /// fixed id.
        /// </summary>
        protected void CollectHip(Pose3D pose, bool left, ref Bone hip,
            ref Bone end)
        {
            hip = this.context.GetLowerSpineTransform(this.GetCharacter(), left, pose);
            var owner = this.context;
            var character = this.GetCharacter();
            Bone3D thigh = left ? character.LThigh : character.RThigh;
            end = owner.GetEndTransform(thigh, pose);
        }

        protected void CollectLeftArm(Pose3D pose, ref Bone shoulder,
            ref Bone end)
        {
            this.CollectArm(pose, true, ref shoulder, ref end);
        }

        protected void CollectRightArm(Pose3D pose, ref Bone shoulder,
            ref Bone end)
        {
            this.CollectArm(pose, false, ref shoulder, ref end);
        }

        /// <summary>
        /// Same order as CollectHip: the shoulder helper on the chest comes first, then the end
        /// transform parented to it.
        /// </summary>
        protected void CollectArm(Pose3D pose, bool left, ref Bone shoulder,
            ref Bone end)
        {
            shoulder = this.context.GetChestTransform(this.GetCharacter(), left, pose);
            var owner = this.context;
            var character = this.GetCharacter();
            Bone3D upperArm = left ? character.LShoulder : character.RShoulder;
            end = owner.GetEndTransform(upperArm, pose);
        }
    }

    /// <summary>
    /// Plain node whose parent key is fixed at construction instead of taken from the bone's
    /// parent.
    /// </summary>
    private sealed class IndexedBoneNode : BoneNode
    {
        private readonly int parentIndex;

        public IndexedBoneNode(Bone3D bone, int parentIndex) : base(bone)
        {
            this.parentIndex = parentIndex;
        }


        public override int GetParentIndex()
        {
            return this.parentIndex;
        }
    }

    /// <summary>
    /// Builds ConnectorSets from a context's transforms. ConstraintRig uses CreateFrame; BuildFrame
    /// fills the same slot layout as LimbSolver.BuildConnectors.
    /// </summary>
    private sealed class ConstraintBuilder
    {
        private readonly CharacterContext context;


        public ConstraintBuilder(CharacterContext context)
        {
            this.context = context;
        }

        private Character3D GetCharacter()
        {
            var character = context.GetCharacter();
            return character;
        }

        public static ConnectorSet BuildFrame(CharacterContext context, Pose3D pose)
        {
            var connectors = new ConstraintBuilder(context).BuildFrame(pose);
            return connectors;
        }

        /// <summary>
        /// Same order and slots as LimbSolver.BuildConnectors, including Slot01 reusing the middle
        /// spine transform.
        /// </summary>
        private ConnectorSet BuildFrame(Pose3D pose)
        {
            ConnectorSet connectors;
            connectors = default(ConnectorSet);
            this.CollectUpperBody(ref connectors, pose);
            connectors.Slot01 = connectors.Slot03;
            this.CollectLeftLegTargets(pose, ref connectors.Slot12, ref connectors.Slot13);
            this.CollectRightLegTargets(pose, ref connectors.Slot14, ref connectors.Slot15);
            this.CollectLeftArmTargets(pose, ref connectors.Slot08, ref connectors.Slot09);
            this.CollectRightArmTargets(pose, ref connectors.Slot10, ref connectors.Slot11);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().LeftArm, pose, ref connectors.Slot16,
                ref connectors.Slot17,
                ref connectors.Slot18, ref connectors.Slot19);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().RightArm, pose, ref connectors.Slot20,
                ref connectors.Slot21,
                ref connectors.Slot22, ref connectors.Slot23);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().LeftLeg, pose, ref connectors.Slot24,
                ref connectors.Slot25,
                ref connectors.Slot26, ref connectors.Slot27);
            BoneChainSolver.BuildNodes(this.context, this.GetCharacter().RightLeg, pose, ref connectors.Slot29,
                ref connectors.Slot30,
                ref connectors.Slot31, ref connectors.Slot32);
            connectors.Slot28 = this.context.GetBoneTransform(this.GetCharacter().LToe, pose,
                false);
            connectors.Slot33 = this.context.GetBoneTransform(this.GetCharacter().RToe, pose,
                false);
            return connectors;
        }

        public static ConnectorSet CreateFrame(CharacterContext context, Pose3D pose)
        {
            var connectors = new ConstraintBuilder(context).CreateFrame(pose);
            return connectors;
        }

        /// <summary>
        /// The core and head are collected first, so the root, spine, thighs, clavicles and
        /// shoulders exist before the forearms, hands, shins, feet and toes below them. Slots 8 to
        /// 15, 24 and 29 are left at their default.
        /// </summary>
        private ConnectorSet CreateFrame(Pose3D pose)
        {
            ConnectorSet connectors;
            connectors = default(ConnectorSet);
            this.CollectCore(ref connectors, pose);
            this.CollectHead(ref connectors, pose);
            connectors.Slot18 = this.context.GetBoneTransform(this.GetCharacter().LForearm, pose,
                true);
            connectors.Slot19 = this.context.GetBoneTransform(this.GetCharacter().LHand, pose,
                false);
            connectors.Slot22 = this.context.GetBoneTransform(this.GetCharacter().RForearm, pose,
                true);
            connectors.Slot23 = this.context.GetBoneTransform(this.GetCharacter().RHand, pose,
                false);
            connectors.Slot26 = this.context.GetBoneTransform(this.GetCharacter().LShin, pose,
                true);
            connectors.Slot27 = this.context.GetBoneTransform(this.GetCharacter().LFoot, pose,
                false);
            connectors.Slot28 = this.context.GetBoneTransform(this.GetCharacter().LToe, pose,
                false);
            connectors.Slot31 = this.context.GetBoneTransform(this.GetCharacter().RShin, pose,
                true);
            connectors.Slot32 = this.context.GetBoneTransform(this.GetCharacter().RFoot, pose,
                false);
            connectors.Slot33 = this.context.GetBoneTransform(this.GetCharacter().RToe, pose,
                false);
            return connectors;
        }

        /// <summary>
        /// The root comes first so the lower spine's transform can link to it. Only the thighs and
        /// shoulders are requested with limits here.
        /// </summary>
        private void CollectCore(ref ConnectorSet connectors, Pose3D pose)
        {
            connectors.Slot01 = context.GetBoneTransform(this.GetCharacter().Root, pose, false);
            connectors.Slot02 = context.GetBoneTransform(this.GetCharacter().LowerSpine, pose,
                false);
            connectors.Slot03 = context.GetBoneTransform(this.GetCharacter().MiddleSpine, pose,
                false);
            connectors.Slot04 = context.GetBoneTransform(this.GetCharacter().Chest, pose,
                false);
            connectors.Slot05 = context.GetBoneTransform(this.GetCharacter().Neck, pose, false);
            connectors.Slot25 = context.GetBoneTransform(this.GetCharacter().LThigh, pose,
                true);
            connectors.Slot30 = context.GetBoneTransform(this.GetCharacter().RThigh, pose,
                true);
            connectors.Slot16 = context.GetBoneTransform(this.GetCharacter().LClavicle, pose,
                false);
            connectors.Slot20 = context.GetBoneTransform(this.GetCharacter().RClavicle, pose,
                false);
            connectors.Slot17 = context.GetBoneTransform(this.GetCharacter().LShoulder, pose,
                true);
            connectors.Slot21 = context.GetBoneTransform(this.GetCharacter().RShoulder, pose,
                true);
        }

        /// <summary>
        /// The head and its first child, both without limits; Children[0] must exist.
        /// </summary>
        private void CollectHead(ref ConnectorSet connectors, Pose3D pose)
        {
            connectors.Slot06 = context.GetBoneTransform(this.GetCharacter().Head, pose, false);
            connectors.Slot07 = context.GetBoneTransform(this.GetCharacter().Head.Children[0], pose,
                false);
        }

        /// <summary>
        /// Unlike CollectCore, this requests the middle spine through the head top with limits,
        /// which takes effect only for transforms not yet cached.
        /// </summary>
        protected void CollectUpperBody(ref ConnectorSet connectors, Pose3D pose)
        {
            connectors.Slot02 = context.GetBoneTransform(this.GetCharacter().LowerSpine, pose,
                false);
            connectors.Slot03 = context.GetBoneTransform(this.GetCharacter().MiddleSpine, pose,
                true);
            connectors.Slot04 = context.GetBoneTransform(this.GetCharacter().Chest, pose,
                true);
            connectors.Slot05 = context.GetBoneTransform(this.GetCharacter().Neck, pose,
                true);
            connectors.Slot06 = context.GetBoneTransform(this.GetCharacter().Head, pose,
                true);
            connectors.Slot07 = context.GetBoneTransform(this.GetCharacter().Head.Children[0], pose,
                true);
        }


        protected void CollectLeftLegTargets(Pose3D pose, ref Bone hip,
            ref Bone end)
        {
            this.CollectLegTargets(pose, true,
                ref hip, ref end);
        }

        protected void CollectRightLegTargets(Pose3D pose, ref Bone hip,
            ref Bone end)
        {
            this.CollectLegTargets(pose, false,
                ref hip, ref end);
        }

        /// <summary>
        /// The hip helper is created first, then the end transform parented to it.
        /// </summary>
        protected void CollectLegTargets(Pose3D pose, bool left, ref Bone hip,
            ref Bone end)
        {
            hip = context.GetLowerSpineTransform(GetCharacter(), left, pose);
            var owner = context;
            var character = GetCharacter();
            Bone3D thigh = left ? character.LThigh : character.RThigh;
            end = owner.GetEndTransform(thigh, pose);
        }


        protected void CollectLeftArmTargets(Pose3D pose, ref Bone shoulder,
            ref Bone end)
        {
            this.CollectArmTargets(pose, true, ref shoulder, ref end);
        }

        protected void CollectRightArmTargets(Pose3D pose, ref Bone shoulder,
            ref Bone end)
        {
            this.CollectArmTargets(pose, false, ref shoulder, ref end);
        }

        /// <summary>
        /// The shoulder helper on the chest is created first, then the end transform parented to
        /// it.
        /// </summary>
        protected void CollectArmTargets(Pose3D pose, bool left, ref Bone shoulder,
            ref Bone end)
        {
            shoulder = context.GetChestTransform(this.GetCharacter(), left, pose);
            var owner = context;
            var character = GetCharacter();
            Bone3D upperArm = left ? character.LShoulder : character.RShoulder;
            end = owner.GetEndTransform(upperArm, pose);
        }
    }

    /// <summary>
    /// Per-frame input for LimbSolver.LoadInput. RefPointN feeds points[N], so RefPoint0 to
    /// RefPoint9 become the neck, head, left and right shoulder, left and right hip, left and right
    /// big toe, and left and right small toe. MiddleSpinePoint is the center used by the hip
    /// stretch and AlignSpine.
    /// </summary>
    public struct SolverInput
    {
            public System.Numerics.Vector3 MiddleSpinePoint;
            public System.Numerics.Vector3 RefPoint0;
            public System.Numerics.Vector3 RefPoint1;
            public System.Numerics.Vector3 RefPoint2;
            public System.Numerics.Vector3 RefPoint3;
            public System.Numerics.Vector3 RefPoint4;
            public System.Numerics.Vector3 RefPoint5;

            /// <summary>
            /// Base points end up in JointPose.Velocity in Solve, and tips end up in Position.
            /// </summary>
            public System.Numerics.Vector3 LeftArmBase;

            public System.Numerics.Vector3 LeftArmTip;

            public System.Numerics.Vector3 RightArmBase;

            public System.Numerics.Vector3 RightArmTip;

            public System.Numerics.Vector3 LeftLegBase;

            public System.Numerics.Vector3 LeftLegTip;
            public System.Numerics.Vector3 RefPoint6;

            public System.Numerics.Vector3 RefPoint8;
            public System.Numerics.Vector3 RightLegBase;

            public System.Numerics.Vector3 RightLegTip;
            public System.Numerics.Vector3 RefPoint7;

            public System.Numerics.Vector3 RefPoint9;

            /// <summary>
            /// Both lengths are passed into the solver state, but only LowerLength reaches
            /// ComputeStretch here.
            /// </summary>
            public double? UpperLength;

            public double? LowerLength;

            /// <summary>
            /// When null, the IK target group is cleared and ExtraTargets is ignored.
            /// </summary>
            public ChainTargets? MainTargets;

            public ChainTargets[] ExtraTargets;

            public TwistRange? LeftTwist;

            public TwistRange? RightTwist;

            /// <summary>
            /// First to Fourth map to ArmJoints.Target, Origin, EndA and EndB.
            /// </summary>
            public struct TwistRange
            {
                public System.Numerics.Vector3? First;

                public System.Numerics.Vector3? Second;

                public System.Numerics.Vector3? Third;

                public System.Numerics.Vector3? Fourth;
            }
            /// <summary>
            /// Maps to IkSample as Origin to Center, Direction to BackLeft, Tip to BackRight, Hinge
            /// to FrontLeft and Limit to FrontRight.
            /// </summary>
            public struct ChainTargets
            {
                public System.Numerics.Vector3? Origin;

                public System.Numerics.Vector3? Direction;

                public System.Numerics.Vector3? Tip;

                public System.Numerics.Vector3? Hinge;

                public System.Numerics.Vector3? Limit;
            }
        }
}
