using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SharpDX;
using evveTix.CharacterAnimation;
using App.Views;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Skeleton bone model.
/// </summary>
public sealed class SkeletonJoint : JointNode
{
    /// <summary>
    /// Every joint keeps a back reference to its skeleton; the pose arrays are indexed through the
    /// depth assigned by AttachToCharacter, so a joint must be attached before any pose getter is
    /// called.
    /// </summary>
    readonly Skeleton character;
    readonly string name;
    string originalName;
    SkeletonJoint parent;
    readonly List<SkeletonJoint> children = new List<SkeletonJoint>();
    Quaternion rotationInBindPose = Quaternion.Identity;
    public Vector3 LocalTranslation;

    public SkeletonJoint(Skeleton character, string name)
    {
        this.character = character;
        this.name = name;
        this.OriginalName = name;
    }

    /// <summary>
    /// Gets character skeleton model character.
    /// </summary>
    public Skeleton Character => character;

    /// <summary>
    /// Gets name of the bone.
    /// </summary>
    public override string Name => name;

    /// <summary>
    /// Gets or sets original name of the bone. By default it is the same as Name.
    /// </summary>
    public string OriginalName
    {
        get => originalName;
        set => originalName = value;
    }

    public override float Influence => 0f;

    /// <summary>
    /// Gets next bone in the hierarchy chain.
    /// </summary>
    public SkeletonJoint Parent
    {
        get => parent;
        private set => parent = value;
    }

    protected override JointNode GetParent()
    {
        return this.Parent;
    }

    /// <summary>
    /// Gets collection of child bones.
    /// </summary>
    public IReadOnlyList<SkeletonJoint> Children => children;

    public override Quaternion ReferenceRotation => this.Joint.GetAxisRotation();

    public override SwingTwist GetSwingTwist(JointLimits.JointLimitsType limitsType)
    {
        return this.Joint.GetSwingAndTwist(this.PoseRotation, limitsType);
    }

    public override double GetJointLimitsCost(JointLimits.JointLimitsType limitsType)
    {
        return this.Joint.ComputeAxisCost(this.PoseRotation, limitsType);
    }

    /// <summary>
    /// Gets or sets rotation of the bone in the bind pose.
    /// </summary>
    public Quaternion RotationInBindPose
    {
        get => rotationInBindPose;
        set => rotationInBindPose = value;
    }

    /// <summary>
    /// Assigns the bone's index in the <see cref="Character"/> skeleton, or -1 when there is no character.
    /// </summary>
    internal void AttachToCharacter()
    {
        // The depth stored here is the joint's index in the skeleton's list, and it indexes every
        // pose rotation array read below.
        this.SetDepth(this.Character == null ? -1 : this.Character.IndexOf(this));
    }

    /// <summary>
    /// Adds child bone to the bone.
    /// </summary>
    public void AddChild(SkeletonJoint bone)
    {
        // Parent is set here and nowhere else, so joints linked by other means keep a null parent
        // and are treated as roots. Adding the same child twice puts it in the list twice.
        bone.Parent = this;
        this.children.Add(bone);
    }

    /// <summary>
    /// Gets a value indicating whether the given bone is an ancestor of this bone.
    /// </summary>
    /// <param name="parent">Parent bone.</param>
    public bool HasAncestor(SkeletonJoint parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194538225));
        }

        // This walks parents up to the root, so a cycle in the parent chain would never end; the
        // joint itself does not count as its own ancestor.
        for (var p = this.Parent; p != null; p = p.Parent)
        {
            if (ReferenceEquals(p, parent))
            {
                return true;
            }
        }
        return false;
    }

    public override string ToString()
    {
        return base.ToString() + ResourceStrings4.GetString(-194571964) + this.Name + ResourceStrings4.GetString(-194571940);
    }

    [MethodImpl(AggressiveInlining)]
    public Matrix GetWorldMatrix()
    {
        return this.GetWorldMatrix(this.Character.CurrentPose);
    }

    /// <summary>
    /// Gets transformation matrix in the absolute coordinates.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public Matrix GetWorldMatrix(Pose3D pose)
    {
        var m = this.GetLocalMatrix(pose);

        if (this.Parent == null)
        {
            // A root joint ends in the character's coordinate system transform, so world matrices
            // for every chain carry that conversion exactly once.
            return m * this.Character.CoordinateSystemTransform;
        }
        // Row-vector order: local times the parent's world, so the parent is applied after the
        // child. The recursion repeats once for each level of ancestors.
        return m * this.Parent.GetWorldMatrix(pose);
    }

    [MethodImpl(AggressiveInlining)]
    public Matrix GetLocalMatrix()
    {
        return this.GetLocalMatrix(this.Character.CurrentPose);
    }

    [MethodImpl(AggressiveInlining)]
    public Matrix GetLocalMatrix(Pose3D pose)
    {
        Matrix m = Matrix.RotationQuaternion(pose.Rotations[this.GetDepth()]);
        // Local translation is the bind offset from the parent; only one joint has it replaced by
        // the pose's translation.
        m.TranslationVector = LocalTranslation;

        // Without an end effector the root bone carries the pose translation; with one, only the
        // end effector does and the root keeps its bind offset.
        if (this.Character.EndEffector == null)
        {
            if (this.GetDepth() == this.Character.RootBone.GetDepth())
            {
                m.TranslationVector = pose.Translation;
            }
        }
        else if (this.GetDepth() == this.Character.EndEffector.GetDepth())
        {
            m.TranslationVector = pose.Translation;
        }
        return m;
    }

    [MethodImpl(AggressiveInlining)]
    public Quaternion GetWorldRotation()
    {
        return this.GetWorldRotation(this.Character.CurrentPose);
    }

    /// <summary>
    /// Gets rotation quaternion relative to model space.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public Quaternion GetWorldRotation(Pose3D pose)
    {
        Quaternion q = pose.Rotations[this.GetDepth()];

        if (this.Parent == null)
        {
            // Rotation multiplies in the opposite order to the matrix chain (parent on the left),
            // which matches SharpDX quaternion composition for the same row-vector convention.
            return this.Character.CoordinateSystemRotation * q;
        }
        return this.Parent.GetWorldRotation(pose) * q;
    }

    public void SetPoseRotation(Quaternion q)
    {
        this.Character.CurrentPose.Rotations[this.GetDepth()] = this.ToLocalRotation(q);
    }

    [MethodImpl(AggressiveInlining)]
    public Quaternion ToLocalRotation(Quaternion q)
    {
        return this.ToLocalRotation(q, Character.CurrentPose);
    }

    [MethodImpl(AggressiveInlining)]
    public Quaternion ToLocalRotation(Quaternion q, Pose3D pose)
    {
        Quaternion cq = Quaternion.Identity;
        if (this.Parent == null)
        {
            cq = this.Character.CoordinateSystemRotation;
        }
        else
        {
            cq = this.Parent.GetWorldRotation(pose);
        }

        // This undoes the parent's world rotation, so passing the result to SetPoseRotation gives
        // back world rotation q from GetWorldRotation.
        return Quaternion.Invert(cq) * q;
    }

    public override Vector3 WorldPosition
        => this.GetWorldMatrix().TranslationVector;

    public override Quaternion WorldRotation 
        => this.GetWorldRotation();

    /// <summary>
    /// Gets a rotation applied to the bone relative to it's parent.
    /// </summary>
    public override Quaternion PoseRotation
    {
        get => this.Character.CurrentPose.Rotations[this.GetDepth()];
        set => this.Character.CurrentPose.Rotations[this.GetDepth()] = value;
    }

    /// <summary>
    /// Gets the root bone of the hierarchy.
    /// </summary>
    public SkeletonJoint GetRoot()
    {
        return this.Parent == null ? this : this.Parent.GetRoot();
    }

    /// <summary>
    /// Creates a copy of the bone for the given character.
    /// </summary>
    public SkeletonJoint CloneForCharacter(Skeleton character, string newName)
    {
        var b = new SkeletonJoint(character, newName ?? this.Name);
        b.OriginalName = this.OriginalName;
        // The clone takes the source's depth as it is; it is not recomputed against the new
        // character, so both skeletons must share bone order.
        b.SetDepth(this.GetDepth());
        b.IsVisible = this.IsVisible;
        b.LocalTranslation = this.LocalTranslation;
        b.Joint.SetAxisRotation(this.Joint.GetAxisRotation());
        b.Joint.SetDir(this.Joint.GetDir());
        b.Joint.SetOrientation(this.Joint.GetOrientation());
        return b;
    }

    public IEnumerable<SkeletonJoint> GetDescendants()
    {
        // This is a depth-first pre-order over the subtree without this joint, built lazily;
        // nested iterators make the cost grow with depth.
        return this.GetChildren().SelectMany(child => SkeletonJoint.WalkSubtree(child));
    }

    public static IEnumerable<SkeletonJoint> WalkSubtree(SkeletonJoint bone)
    {
        yield return bone;
        foreach (SkeletonJoint descendant in bone.GetDescendants()) {
            yield return descendant;
        }
    }

    public IEnumerable<SkeletonJoint> GetChildren()
    {
        return this.Children;
    }
}
