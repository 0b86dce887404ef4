/*
 * Holds an imported skeleton: an ordered list of joints with lookups by name and by joint object,
 * a reference pose, a current pose, and a coordinate-system transform (rotation, uniform scale,
 * translation) applied at root joints. AddBone registers each joint and records its list position
 * in both lookup maps. The transform and rotation methods walk Bones in list order and read each
 * parent's already-filled entry, so they expect parents to come before children and each joint's
 * Index to match its list position. Size and pose setters raise PropertyChanged through a
 * lock-free event accessor, and Clone rebuilds joints, links and poses on a new instance.
 */
using zalleLixSkeletonModels;
using SharpDX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace evveTix.CharacterAnimation
{
    public class ImportedCharacter : INotifyPropertyChanged
    {
        public string Name = "character";
        /// <summary>
        /// Starting value for both defaultHeight and height.
        /// </summary>
        public const float DEFAULT_HEIGHT = 1.8f;

        /// <summary>
        /// Loaders for different file formats store their data here. OBSOLETE.
        /// </summary>
        public object OpaqueImporterData;

        /// <summary>
        /// Is applied when any skeleton models in 3DMax style (Y-up) are used to drive this imported character.
        /// </summary>
        public Quaternion coordinateSystemRotation = Quaternion.Identity;
        /// <summary>
        /// Applied last in CoordinateSystemTransform, after rotation and scaling.
        /// </summary>
        public Vector3 CoordinateSystemTranslation = Vector3.Zero;

        public Quaternion CoordinateSystemRotation
        {
            get
            {
                return coordinateSystemRotation;
            }
            set
            {
                coordinateSystemRotation = value;
            }
        }

        public Matrix CoordinateSystemTransform
        {
            get
            {
                // With SharpDX row vectors a point is rotated, then scaled by Scale, then
                // translated; e.g. identity rotation, scale 2 and translation (0,1,0) map (1,0,0)
                // to (2,1,0).
                return Matrix.RotationQuaternion(CoordinateSystemRotation) * Matrix.Scaling(scale)
                    * Matrix.Translation(CoordinateSystemTranslation);
            }
        }

        /// <summary>
        /// The list and both maps are filled only by AddBone and are never pruned, so all three
        /// stay aligned on the same index.
        /// </summary>
        private readonly List<ImportedJoint> bones = new List<ImportedJoint>();
        private readonly Dictionary<string, int> boneNameToIndexMap = new Dictionary<string, int>();
        private readonly Dictionary<ImportedJoint, int> boneToIndexMap = new Dictionary<ImportedJoint, int>();

        public IReadOnlyList<ImportedJoint> Bones
        {
            get
            {
                return bones;
            }
        }

        /// <summary>
        /// Clone and GetBonesHierarchyRightToLeft start from this joint.
        /// </summary>
        public ImportedJoint Root;

        /// <summary>
        /// SetAbsoluteTranslation needs Hips to be set; Clone copies both fields by reflection and
        /// falls back to Root when Hips is null.
        /// </summary>
        public ImportedJoint Hips, Footsteps;

        private Pose3D currentPose;

        private Pose3D refPose;

        /// <summary>
        /// Gets/sets an averaged bind pose of this character.
        /// </summary>
        public Pose3D RefPose
        {
            get
            {
                return refPose;
            }
            set
            {
                refPose = value;
            }
        }

        private float defaultHeight = DEFAULT_HEIGHT, height = DEFAULT_HEIGHT;
        private float scale = 1.0f;

        public float DefaultHeight
        {
            get
            {
                return defaultHeight;
            }
            set
            {
                defaultHeight = value;
                OnPropertyChanged("DefaultHeight");
            }
        }

        public float Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                OnPropertyChanged("Height");
            }
        }

        public float Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
                OnPropertyChanged("Scale");
            }
        }

        /// <summary>
        /// (Optional) The bounding box of the character's skin, if it has a skin. This is used with models
        /// which have no actual skin to estimate Height and other fields expected in a Character object.
        /// </summary>
        public BoundingBox SkinBoundingBox;

        public void UpdateBoundingBox(ref Vector3 v)
        {
            UpdateBoundingBox(ref SkinBoundingBox, ref v);
        }

        /// <summary>
        /// Grows the box just enough to include v; e.g. a zeroed box with v = (1,-2,3) becomes min
        /// (0,-2,0) and max (1,0,3), so a box that starts at its default also keeps the origin
        /// inside.
        /// </summary>
        private static void UpdateBoundingBox(ref BoundingBox bb, ref Vector3 v)
        {
            bb.Maximum.X = Math.Max(bb.Maximum.X, v.X);
            bb.Maximum.Y = Math.Max(bb.Maximum.Y, v.Y);
            bb.Maximum.Z = Math.Max(bb.Maximum.Z, v.Z);
            bb.Minimum.X = Math.Min(bb.Minimum.X, v.X);
            bb.Minimum.Y = Math.Min(bb.Minimum.Y, v.Y);
            bb.Minimum.Z = Math.Min(bb.Minimum.Z, v.Z);
        }

        /// <summary>
        /// Gets/sets the current pose of this character.
        /// </summary>
        public Pose3D CurrentPose
        {
            get
            {
                return currentPose;
            }
            set
            {
                currentPose = value;
                OnCurrentPoseChanged();
            }
        }

        /// <summary>
        /// Should be called by whoever modified CurrentPose directly instead of using assignment operation. 
        /// E.g., when the pose was copied data from another pose.
        /// </summary>
        public void OnCurrentPoseChanged()
        {
            OnPropertyChanged("CurrentPose");
        }

        public ImportedJoint this[string boneName]
        {
            get
            {
                // A null name makes the dictionary lookup throw instead of returning -1.
                var i = BoneIndex(boneName);
                if (i < 0)
                    return null;
                return Bones[i];
            }
        }

        public ImportedJoint FindBoneCaseInsensitive(string boneName)
        {
            // Returns the first match in list order, comparing with the current culture and
            // ignoring case.
            return bones.Find(b3 => string.Compare(b3.Name, boneName, true) == 0);
        }

        public int BoneIndex(ImportedJoint bone)
        {
            if (bone == null)
                return -1;
            // A joint that was never added through AddBone throws KeyNotFoundException here.
            return boneToIndexMap[bone];
        }

        public int BoneIndex(string boneName)
        {
            if (!boneNameToIndexMap.ContainsKey(boneName))
                return -1;
            return boneNameToIndexMap[boneName];
        }

        public bool Contains(string boneName)
        {
            return BoneIndex(boneName) >= 0;
        }

        public void AddBone(ImportedJoint bone)
        {
            // The check runs before any collection changes, so a duplicate name leaves the
            // character untouched.
            if (Contains(bone.Name))
            {
                var msg = string.Format("The character contains a bone by name '{0}' already", bone.Name);
                throw new ApplicationException(msg);
            }
            bones.Add(bone);
            // The new joint's index is its position in the list.
            var realIndex = bones.Count - 1;
            boneNameToIndexMap.Add(bone.Name, realIndex);
            boneToIndexMap.Add(bone, realIndex);

            // Called after both maps are updated, so the joint can already be looked up by name
            // during the notification.
            bone.NotifyOnAddedToCharacter();
        }

        public void CopyAbsoluteBindTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (var i = 0; i < Bones.Count; i++)
            {
                CopyAbsoluteBindTransform(destinationBoneTransforms, Bones[i]);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyAbsoluteBindTransform(Matrix[] destinationBoneTransforms, ImportedJoint bone)
        {
            { destinationBoneTransforms[bone.Index] = (Matrix.RotationQuaternion(RefPose.Rotations[bone.Index])); }
            // The bind transform takes its rotation from RefPose and its translation from the
            // joint's Offset, not from any pose translation.
            destinationBoneTransforms[bone.Index].TranslationVector = bone.Offset;
            // Unlike CopyAbsoluteBoneTransform, root joints here get no coordinate-system
            // transform.
            if (bone.Parent != null)
            {
                // Local times parent absolute; the parent's entry must already be filled, which
                // holds when parents precede children in Bones.
                Matrix.Multiply(ref destinationBoneTransforms[bone.Index],
                                ref destinationBoneTransforms[bone.Parent.Index],
                                out destinationBoneTransforms[bone.Index]);
            }
        }

        public Matrix[] ToAbsolutePose(Pose3D pose)
        {
            Matrix[] ret = new Matrix[Bones.Count];
            CopyAbsoluteBoneTransformsTo(pose, ret);
            return ret;
        }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            CopyAbsoluteBoneTransformsTo(currentPose, destinationBoneTransforms);
        }

        public void CopyAbsoluteBoneTransformsTo(Pose3D sourcePose, Matrix[] destinationBoneTransforms)
        {
            for (var i = 0; i < Bones.Count; i++)
            {
                CopyAbsoluteBoneTransform(sourcePose, destinationBoneTransforms, Bones[i]);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CopyAbsoluteBoneTransform(Pose3D sourcePose, Matrix[] destinationBoneTransforms,
            ImportedJoint bone)
        {
            // The local transform comes from the joint itself for the given pose.
            destinationBoneTransforms[bone.Index] = bone.GetLocalTransform(sourcePose); 
            // Roots are carried into the character's coordinate system, here read through the
            // joint's own Character since the method is static.
            if (bone.Parent == null)
            {
                destinationBoneTransforms[bone.Index]
                    = destinationBoneTransforms[bone.Index] * bone.Character.CoordinateSystemTransform;
                return;
            }
            // Combines the local transform with the parent's absolute transform in the same array
            // slot.
            Matrix.Multiply(ref destinationBoneTransforms[bone.Index],
                ref destinationBoneTransforms[bone.Parent.Index],
                                out destinationBoneTransforms[bone.Index]);
        }

        public void CopyAbsoluteBoneTransformsTo(Quaternion[] absRotations)
        {
            // Fills absolute rotations from the current pose.
            CopyAbsoluteRotations(currentPose, absRotations);
        }

        public void CopyAbsoluteRotations(Pose3D poseFrom, Quaternion[] absRotations)
        {
            for (var i = 0; i < Bones.Count; i++)
            {
                // Roots get only the coordinate-system rotation; scale and translation do not
                // affect rotations.
                if (Bones[i].Parent == null)
                    absRotations[i] = CoordinateSystemRotation * poseFrom.Rotations[i];
                else
                {
                    var pi = Bones[i].Parent.Index;
                    // Reads absRotations at the parent's index, which must already be filled by an
                    // earlier iteration.
                    absRotations[i] = absRotations[pi] * poseFrom.Rotations[i];
                }
            }
        }

        public Quaternion[] ToAbsoluteRotations(Pose3D pose)
        {
            // Sized by the pose's rotation count, which must be at least Bones.Count for the loop
            // to stay in range.
            var ret = new Quaternion[pose.Rotations.Length];
            CopyAbsoluteRotations(pose, ret);
            return ret;
        }

        /// <summary>
        /// Converts a translation t given in the character's outer space into the space of the
        /// hips' parent (using RefPose) and stores it as the pose's root translation; e.g. identity
        /// rotation, scale 2, translation (0,1,0) and t = (2,3,0) give (1,1,0).
        /// </summary>
        public void SetAbsoluteTranslation(Pose3D pose, Vector3 t)
        {
            Matrix m;
            if (Hips.Parent == null)
            {
                m = CoordinateSystemTransform;
            }
            else
            {
                m = Hips.Parent.GetAbsoluteTransform(RefPose);
            }

            // Inverting turns the parent-to-outer transform into outer-to-parent.
            m.Invert();
            pose.Translation = Vector3.TransformCoordinate(t, m);
        }

        private PropertyChangedEventHandler _propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler comparand;
                // Retries whenever another thread changed the handler between the read and the
                // exchange, so concurrent subscriptions are not lost.
                do
                {
                    comparand = _propertyChanged;
                    newHandler = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                } while (System.Threading.Interlocked.CompareExchange(
                    ref _propertyChanged, newHandler, comparand) != comparand);
            }
            remove
            {
                PropertyChangedEventHandler newHandler;
                PropertyChangedEventHandler comparand;
                // The same retry loop as add, using Delegate.Remove.
                do
                {
                    comparand = _propertyChanged;
                    newHandler = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                } while (System.Threading.Interlocked.CompareExchange(
                    ref _propertyChanged, newHandler, comparand) != comparand);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Treats characters as compatible when they have the same joint count and, joint by joint,
        /// the same index, the same parent index, the same child count and the same offset after
        /// scaling to a common overall size.
        /// </summary>
        public bool IsCompatible(Character3D character)
        {
            if (character.Bones.Count != Bones.Count)
                return false;
            float myLength = 0.0F;
            float cLength = 0.0F;
            for (int b = 0; b < character.Bones.Count; ++b)
            {
                cLength += character.Bones[b].Offset.Length();
                myLength += Bones[b].Offset.Length();
            }
            // The ratio of total offset lengths rescales the other character's offsets to this
            // one's size; e.g. totals of 3.6 here and 1.8 there give a factor of 2.
            cLength = myLength / cLength; //This is for scaling each others' dimensions before comparing them
            for (int i = 0; i < character.Bones.Count; ++i)
            {
                Bone3D a = character.Bones[i];
                ImportedJoint m = Bones[i];
                if (a.Index != m.Index)
                    return false;
                // The helper returns true when the vectors differ, which rejects the character.
                if (CompareVectorsWithTolarance(a.Offset * cLength, m.Offset))
                    return false;
                if ((a.Parent == null) != (m.Parent == null) || (a.Parent != null && a.Parent.Index != m.Parent.Index))
                    return false;
                if (a.Children.Count != m.Children.Count)
                    return false;
            }
            return true; //If just happens to pass everything without returning false like it's expected to, this character is valid
        }

        /// <summary>
        /// Returns true when any component differs by more than an absolute 0.00001, so the
        /// tolerance does not grow with the size of the values.
        /// </summary>
        private bool CompareVectorsWithTolarance(Vector3 a, Vector3 b)
        {
            double epsilon = 0.00001;
            if (Math.Abs(a.X - b.X) > epsilon)
                return true;
            if (Math.Abs(a.Y - b.Y) > epsilon)
                return true;
            if (Math.Abs(a.Z - b.Z) > epsilon)
                return true;
            return false;
        }

        /// <summary>
        /// Builds a copy in three passes: clone each joint (optionally renamed through boneNameMap)
        /// and add it, relink children by index, then point the public joint fields at the clone's
        /// joints with the same indices.
        /// </summary>
        public ImportedCharacter Clone(IReadOnlyDictionary<string, string> boneNameMap = null)
        {
            var clone = new ImportedCharacter();
            for (var i = 0; i < Bones.Count; i++)
            {
                var b = Bones[i];
                string mappedCloneName = null;
                if (boneNameMap != null)
                {
                    // Joints with empty names, or names missing from the map, pass a null name to
                    // CloneToCharacter.
                    if (!string.IsNullOrEmpty(b.Name))
                        boneNameMap.TryGetValue(b.Name, out mappedCloneName);
                }
                var cloneBone = b.CloneToCharacter(clone, mappedCloneName);
                clone.AddBone(cloneBone);
            }

            for (var i = 0; i < Bones.Count; i++)
            {
                var b = Bones[i];
                for (var j = 0; j < b.Children.Count; j++)
                {
                    var ch = b.Children[j];
                    // Children are matched by Index, which relies on the clone's joints sitting at
                    // the same positions as the originals.
                    var eb = clone.Bones[ch.Index];
                    clone.Bones[i].AddChild(eb);
                }
            }

            // Reflection covers every public joint field on this class (Root, Hips and Footsteps),
            // so a new one is copied without further changes here.
            var fields = typeof(ImportedCharacter).GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var fieldInfo in fields)
            {
                if (fieldInfo.FieldType == typeof(ImportedJoint))
                {
                    var b = fieldInfo.GetValue(this);
                    if (b != null)
                    {
                        var cb = (ImportedJoint)b;
                        fieldInfo.SetValue(clone, clone.Bones[cb.Index]);
                    }
                }
            }

            // These setters raise PropertyChanged on the clone, which has no subscribers yet.
            clone.DefaultHeight = DefaultHeight;
            clone.Scale = Scale;
            clone.CoordinateSystemRotation = CoordinateSystemRotation;
            clone.CoordinateSystemTranslation = CoordinateSystemTranslation;
            // Root must be set on the source, otherwise this throws.
            clone.Root = clone.Bones[Root.Index];
            if (Hips != null)
                clone.Hips = clone.Bones[Hips.Index];
            else
                clone.Hips = clone.Root;

            // RefPose must be non-null; the clone's current pose starts as a copy of the reference
            // pose, not of the source's current pose.
            clone.RefPose = RefPose.Clone();
            clone.CurrentPose = clone.RefPose.Clone();
            return clone;
        }

        public IEnumerable<ImportedJoint> GetBonesHierarchyRightToLeft()
        {
            var root = Root;
            // A character without a root yields an empty sequence instead of null.
            if (root != null)
                return root.GetBoneAndDescendantsRightToLeft();
            return new ImportedJoint[0];
        }
    }
}
