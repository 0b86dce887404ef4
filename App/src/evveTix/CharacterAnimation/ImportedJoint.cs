/*
 * Models one joint in an imported character's hierarchy. Each joint holds its parent, its ordered
 * children, a scalable offset and a limit, while its rotation lives in a pose array at its
 * resolved Index. Transform and rotation queries walk up the parent chain, combining each local
 * value with the parent's result and ending at the character's coordinate-system transform or
 * rotation. Local and absolute rotations convert into each other through the parent's absolute
 * rotation. Helpers clone a joint into another character, enumerate descendants depth-first, and
 * find a mirrored bone by swapping left/right tokens in its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SharpDX;

namespace evveTix.CharacterAnimation
{
    public class ImportedJoint : CharacterNodeBase
    {
        private readonly ImportedCharacter _character;
        private readonly string _name;
        public bool IsEndSite;
        /// <summary>
        /// Factor applied to DefaultOffset to produce Offset; it stays 0 until DefaultOffset or
        /// Scale is first set.
        /// </summary>
        private float _scale;
        /// <summary>
        /// Unscaled offset; _lastOffset caches it times _scale and is what Offset and the local
        /// transform use.
        /// </summary>
        private Vector3 _currentOffset;
        private Vector3 _lastOffset;
        private ImportedJoint _parent;
        /// <summary>
        /// Position of this joint's rotation in Pose3D.Rotations; it is 0 until ResolveIndex or
        /// CloneToCharacter sets it, so pose lookups before that read the first entry.
        /// </summary>
        private int _index;

        private readonly List<ImportedJoint> _children = new List<ImportedJoint>();

        public JointLimit3D Limit = new DefaultJointLimit();

        private Quaternion _rotationInBindPose = Quaternion.Identity;

        public ImportedJoint(ImportedCharacter character, string name)
        {
            _character = character;
            _name = name;
        }

        #region Common left-right bone names

        /// <summary>
        /// Token pairs that FindSymmetricBone swaps in a bone name, each side marker mapped to its
        /// opposite in both long and single-letter forms.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> _leftRightRelationDictionary = new Dictionary<string, string>
        {
            {"Right", "Left"},
            {"Left", "Right"},
            {"R", "L"},
            {"L", "R"}
        };

        #endregion

        public ImportedCharacter Character => _character;

        public override string Name => _name;
        public override float Weight => 0;

        public ImportedJoint Parent
        {
            get { return _parent; }
            private set { _parent = value; }
        }

        public int Index
        {
            get { return _index; }
            private set { _index = value; }
        }

        public Vector3 Offset => _lastOffset;

        public IReadOnlyList<ImportedJoint> Children => _children;

        public override Quaternion RelativeBindRotation => Limit.Orientation;
        public override SwingTwist SwingTwistAngles => Limit.GetSwingTwist(LocalRotation);

        /// <summary>
        /// Depth is found by walking the parents on every call: a root is 0 and its children are 1.
        /// </summary>
        public int Level => Parent != null ? Parent.Level + 1 : 0;

        public Vector3 DefaultOffset
        {
            get { return _currentOffset; }
            // Setting the unscaled offset also resets the scale to 1, so any earlier Scale is
            // discarded and Offset equals the new value.
            set
            {
                _currentOffset = value;
                _lastOffset = value;
                _scale = 1;
            }
        }

        public Quaternion RotationInBindPose
        {
            get { return _rotationInBindPose; }
            set { _rotationInBindPose = value; }
        }

        public float Scale
        {
            get { return _scale; }
            // Recomputes only this joint's Offset; children keep their own scale.
            set
            {
                _scale = value;
                UpdateOffsetScale();
            }
        }

        private void PropagateOffsetScale()
        {
            foreach (var child in Children)
                child.UpdateOffsetScale();
        }

        private void UpdateOffsetScale()
        {
            _lastOffset = DefaultOffset * _scale;
        }

        internal void ResolveIndex()
        {
            // Asks the owning character for this joint's position in its bone list, giving -1
            // without a character; pose-based methods rely on this having run.
            Index = Character == null ? -1 : Character.BoneIndex(this);
        }

        public void AddChild(ImportedJoint child)
        {
            // Children keep the order they were added in, which the descendant enumerators follow.
            child.Parent = this;
            _children.Add(child);
        }

        public bool IsDescendantOf(ImportedJoint ancestor)
        {
            if (ancestor == null)
                throw new ArgumentNullException(nameof(ancestor));

            // Starts at Parent, so a joint is never its own descendant.
            for (var it = Parent; it != null; it = it.Parent)
            {
                if (it == ancestor)
                    return true;
            }

            return false;
        }

        public override string ToString()
        {
            return base.ToString() + " " + Name + " Index: ";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix GetAbsoluteTransform()
        {
            return GetAbsoluteTransform(Character.CurrentPose);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix GetAbsoluteTransform(Pose3D pose)
        {
            // Local comes first, then the parent's absolute transform, so a level-2 joint yields
            // local * parentLocal * rootLocal * CoordinateSystemTransform, recomputed recursively
            // on each call.
            var localTransform = GetLocalTransform(pose);

            if (Parent == null)
                return localTransform * Character.CoordinateSystemTransform;

            return localTransform * Parent.GetAbsoluteTransform(pose);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix GetLocalTransform()
        {
            return GetLocalTransform(Character.CurrentPose);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix GetLocalTransform(Pose3D pose)
        {
            var transform = Matrix.RotationQuaternion(pose.Rotations[Index]);

            // Bone length comes from the scaled Offset, not from the pose.
            transform.TranslationVector = Offset;

            // The joint whose index matches the hips, or the root when there are no hips, takes
            // the pose translation instead of its offset, so moving it moves every descendant;
            // Root must then be set.
            if (Character.Hips == null)
            {
                if (Index == Character.Root.Index)
                {
                    transform.TranslationVector = pose.Translation;
                }
            }
            else
            {
                if (Index == Character.Hips.Index)
                {
                    transform.TranslationVector = pose.Translation;
                }
            }

            return transform;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quaternion GetAbsoluteRotation()
        {
            return GetAbsoluteRotation(Character.CurrentPose);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quaternion GetAbsoluteRotation(Pose3D pose)
        {
            // Combines the parent's absolute rotation with this local one, recursing to the root,
            // which is premultiplied by CoordinateSystemRotation.
            var q = pose.Rotations[Index];

            if (Parent == null)
                return Character.CoordinateSystemRotation * q;

            return Parent.GetAbsoluteRotation(pose) * q;
        }

        public void SetAbsoluteRotation(Quaternion q)
        {
            // Writes into the current pose; descendants' absolute rotations change with it, since
            // they are derived from this one.
            Character.CurrentPose.Rotations[Index] = ToLocalRotation(q);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quaternion ToLocalRotation(Quaternion globalRotation)
        {
            return ToLocalRotation(globalRotation, Character.CurrentPose);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Quaternion ToLocalRotation(Quaternion globalRotation, Pose3D pose)
        {
            var parentAbsoluteRotation = Quaternion.Identity;

            if (Parent == null)
                parentAbsoluteRotation = Character.CoordinateSystemRotation;
            else
                parentAbsoluteRotation = Parent.GetAbsoluteRotation(pose);

            // This is the inverse of GetAbsoluteRotation: with P the parent's absolute rotation, P
            // * (P⁻¹ * g) = g, so feeding the result back with the same pose returns
            // globalRotation.
            return Quaternion.Invert(parentAbsoluteRotation) * globalRotation;
        }

        /// <summary>
        /// Recomputes the whole matrix chain on every read.
        /// </summary>
        public override Vector3 AbsolutePosition => GetAbsoluteTransform().TranslationVector;

        public override Quaternion AbsoluteRotation => GetAbsoluteRotation();

        public override Quaternion LocalRotation
        {
            get { return Character.CurrentPose.Rotations[Index]; }
            set { Character.CurrentPose.Rotations[Index] = value; }
        }

        public ImportedJoint GetRoot()
        {
            // Follows parents until one has none.
            return Parent?.GetRoot() ?? this;
        }

        public ImportedJoint CloneToCharacter(ImportedCharacter character, string newName = null)
        {
            // The clone gets the same index, the unscaled offset (so its scale restarts at 1) and
            // the end-site flag, and copies three limit properties into its own DefaultJointLimit.
            // Parent, children, bind-pose rotation and scale are not carried over.
            var joint = new ImportedJoint(character, newName ?? Name)
            {
                Index = Index, 
                DefaultOffset = DefaultOffset, 
                IsEndSite = IsEndSite,
                Limit =
                {
                    Orientation = Limit.Orientation,
                    BoneDirection = Limit.BoneDirection,
                    DefaultRotation = Limit.DefaultRotation
                }
            };

            return joint;
        }

        public IEnumerable<ImportedJoint> GetDescendantsRightToLeft()
        {
            // Lazy pre-order walk: each child is yielded before its own subtree, with children in
            // stored order.
            return GetChildrenRightToLeft().SelectMany(a => GetBoneAndDescendantsRightToLeft(a));
        }

        public static IEnumerable<ImportedJoint> GetBoneAndDescendantsRightToLeft(ImportedJoint bone)
        {
            yield return bone;

            foreach (var child in bone.GetDescendantsRightToLeft())
                yield return child;
        }

        public IEnumerable<ImportedJoint> GetChildrenRightToLeft()
        {
            // Returns the children in the order they were added.
            return Children;
        }

        public ImportedJoint FindSymmetricBone()
        {
            // Candidates are the other bones at the same depth; if there are none, no search is
            // done.
            var levelMatching = Character.Bones.Where(a => a.Level == Level && a != this).ToArray();

            if (!levelMatching.Any())
                return null; 

            var sb = new System.Text.StringBuilder();

            foreach (var pair in _leftRightRelationDictionary)
            {
                var i = -1;
                // Tries every case-insensitive occurrence of the token, replacing one at a time:
                // for "Arm_L", key "L" at 4 gives "Arm_R". A single-letter key also matches
                // letters inside words, such as the "l" in "Shoulder".
                while ((i = Name.IndexOf(pair.Key, i + 1, StringComparison.InvariantCultureIgnoreCase)) >= 0)
                {
                    sb.Clear();

                    sb.Append(Name, 0, i);
                    sb.Append(pair.Value);
                    sb.Append(Name, i + pair.Key.Length, Name.Length - i - pair.Key.Length);

                    // Names are compared ignoring case; the first match is returned, and null
                    // results when no replacement matches.
                    var result = levelMatching.FirstOrDefault(a => string.Compare(a.Name, sb.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0);

                    if (result != null)
                        return result;
                }
            }

            return null;
        }
    }
}
