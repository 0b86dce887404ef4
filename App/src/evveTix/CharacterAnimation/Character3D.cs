/*
 * Holds a posable human skeleton and converts its poses between per-bone local rotations and
 * absolute matrices or rotations, walking bones in list order and reusing each parent's result for
 * its children. AddBone builds the bone list and the name and bone maps that the indexer and
 * BoneIndex read, while the transform code indexes per-bone arrays by GetDepth(), so that value
 * must equal a bone's position in Bones. InitDefaultCharacter runs once bones, hierarchy and TPose
 * exist: it sets joint limits and collision capsules, creates limb solvers, attachment slots and
 * collision pairs, then calls ResetExtraFields to derive foot heights and the support radius from
 * the T-pose. The Scale, height and mass setters keep derived values in step and raise
 * PropertyChanged. Balance helpers combine the centre of mass, the foot positions and that radius
 * into a stability margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using SharpDX;
using evveTix.CharacterAnimation.Collision;

using evveTix.EulerAngles;



namespace evveTix.CharacterAnimation
{
    /// <summary>
    /// PropertyChanged is raised by the setters of DefaultHeight, Height, ShapedHeight, Scale,
    /// Mass, CurrentPose and PoseToShow, and by the two On…Changed methods. The public bone fields
    /// and the translation properties change without any notification.
    /// </summary>
    public class Character3D : INotifyPropertyChanged
    {
        public const string DefaultModelPath = "Content/DefaultMan";
        public const string DefaultMorphsPath = "Content/DefaultManMorphs";

        public string Name = ResourceStrings4.GetString(-194548620);

        /// <summary>
        /// Bones in insertion order. A bone's position here is its index in every per-bone array
        /// (pose rotations, absolute matrices, absolute rotations), and the transform walks expect
        /// a parent to come before its children.
        /// </summary>
        private readonly List<Bone3D> mBones = new List<Bone3D>();

        /// <summary>
        /// Maps a name to its position in mBones and is filled only by AddBone. Names must be
        /// unique, because Dictionary.Add throws on a repeated key.
        /// </summary>
        private readonly Dictionary<string, int> mBoneNameIndex = new Dictionary<string, int>();
        /// <summary>
        /// Reverse lookup from a bone object to its position, also filled by AddBone.
        /// BoneIndex(Bone3D) throws KeyNotFoundException for a bone that was never added here.
        /// </summary>
        private readonly Dictionary<Bone3D, int> mBoneIndex = new Dictionary<Bone3D, int>();

        public IReadOnlyList<Bone3D> Bones
        {
            get
            {
                return this.mBones;
            }
        }

        /// <summary>
        /// Top of the hierarchy. BonesHierarchy, Clone and InitDefaultCharacter all dereference it,
        /// so it must be assigned before any of them runs.
        /// </summary>
        public Bone3D Root;

        /// <summary>
        /// InitDefaultCharacter fills the named bone fields from BoneNames keys. Clone finds every
        /// public Bone3D field by reflection and remaps it to the clone's bone at the same index,
        /// so a new field of this kind is copied without extra code.
        /// </summary>
        public Bone3D Chest;
        public Bone3D MiddleSpine;
        public Bone3D LowerSpine;
        public Bone3D Neck;
        public Bone3D Head;

        public Bone3D LClavicle;
        public Bone3D RClavicle;

        public Bone3D LShoulder;
        public Bone3D RShoulder;

        public Bone3D LForearm;
        public Bone3D RForearm;

        public Bone3D LHand;
        public Bone3D RHand;

        public Bone3D LThigh;
        public Bone3D RThigh;

        public Bone3D LShin;
        public Bone3D RShin;

        public Bone3D LFoot;
        public Bone3D RFoot;

        public Bone3D LToe;
        public Bone3D RToe;

        /// <summary>
        /// The pose read by the Matrix[] and Quaternion[] overloads of
        /// CopyAbsoluteBoneTransformsTo. CopyAbsoluteBoneTransformsFrom(Matrix[]) and ZCorrect
        /// change its rotations in place.
        /// </summary>
        private Pose3D mCurrentPose;
        private Pose3D mTPose;
        /// <summary>
        /// The setter raises no notification; code that replaces the T-pose calls OnTPoseChanged
        /// itself. Scale rewrites TPose.Translation, and ResetExtraFields reads this pose.
        /// </summary>
        public Pose3D TPose
        {
            get
            {
                return this.mTPose;
            }
            set
            {
                this.mTPose = value;
            }
        }

        /// <summary>
        /// The limb solvers stay null until InitDefaultCharacter creates them. ResetExtraFields
        /// tests RightArm for null to decide whether the derived fields can be computed yet.
        /// </summary>
        private BoneLimitSolver mRightArm;
        public BoneLimitSolver RightArm
        {
            get
            {
                return this.mRightArm;
            }
            private set
            {
                this.mRightArm = value;
            }
        }

        private BoneLimitSolver mLeftArm;
        public BoneLimitSolver LeftArm
        {
            get
            {
                return this.mLeftArm;
            }
            private set
            {
                this.mLeftArm = value;
            }
        }

        private BoneLimitSolver mRightLeg;
        public BoneLimitSolver RightLeg
        {
            get
            {
                return this.mRightLeg;
            }
            private set
            {
                this.mRightLeg = value;
            }
        }

        private BoneLimitSolver mLeftLeg;
        public BoneLimitSolver LeftLeg
        {
            get
            {
                return this.mLeftLeg;
            }
            private set
            {
                this.mLeftLeg = value;
            }
        }

        /// <summary>
        /// InitDefaultCharacter fills this list in the order right arm, left arm, right leg, left
        /// leg.
        /// </summary>
        private readonly List<BoneLimitSolver> mLimbs = new List<BoneLimitSolver>();
        public IReadOnlyList<BoneLimitSolver> Limbs
        {
            get
            {
                return this.mLimbs;
            }
        }

        /// <summary>
        /// An iterator that yields only the slots that are set, in the order right hand, left hand,
        /// head. It yields nothing before InitDefaultCharacter has created them.
        /// </summary>
        public IEnumerable<BoneAttachment> PropAttachmentSlots
        {
            get
            {
                if (this.RHandSlot != null)
                    yield return this.RHandSlot;
                if (this.LHandSlot != null)
                    yield return this.LHandSlot;
                if (this.HeadSlot != null)
                    yield return this.HeadSlot;
            }
        }

        /// <summary>
        /// A null bone throws ArgumentNullException, and a bone whose Character is another instance
        /// throws ArgumentOutOfRangeException. Otherwise the result is the first slot whose
        /// ParentBone is that bone, or null when the bone carries no slot.
        /// </summary>
        public BoneAttachment GetPropAttachmentSlot(Bone3D bone)
        {
            if (bone == null)
                throw new ArgumentNullException(ResourceStrings4.GetString(-194548578));
            if (bone.Character != this)
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194548567));

            return this.PropAttachmentSlots.Where(slot => slot.ParentBone == bone).FirstOrDefault();
        }

        private BoneAttachment mRightHandSlot;
        public BoneAttachment RHandSlot
        {
            get
            {
                return this.mRightHandSlot;
            }
        }

        private BoneAttachment mLeftHandSlot;
        public BoneAttachment LHandSlot
        {
            get
            {
                return this.mLeftHandSlot;
            }
        }

        private BoneAttachment mHeadSlot;
        public BoneAttachment HeadSlot
        {
            get
            {
                return this.mHeadSlot;
            }
        }

        /// <summary>
        /// Starting value for DefaultHeight, Height and ShapedHeight.
        /// </summary>
        public const float DEFAULT_HEIGHT = 1.6804585f;

        private float mDefaultHeight = DEFAULT_HEIGHT;
        /// <summary>
        /// InitDefaultCharacter copies this value straight into mHeight, and Clone copies it
        /// across.
        /// </summary>
        public float DefaultHeight
        {
            get
            {
                return this.mDefaultHeight;
            }
            set
            {
                this.mDefaultHeight = value;
                this.OnPropertyChanged(ResourceStrings4.GetString(-194548546));
            }
        }

        Vector3 mDefaultBindPoseTranslation;
        public Vector3 DefaultBindPoseTranslation
        {
            get
            {
                return this.mDefaultBindPoseTranslation;
            }
            set
            {
                this.mDefaultBindPoseTranslation = value;
            }
        }

        /// <summary>
        /// Shaped values describe the character after reshaping. Clone and both CopyProportions
        /// methods copy them before Scale, so the Scale setter works from the copied values.
        /// </summary>
        Vector3 mShapedBindPoseTranslation;
        public Vector3 ShapedBindPoseTranslation
        {
            get
            {
                return this.mShapedBindPoseTranslation;
            }
            set
            {
                this.mShapedBindPoseTranslation = value;
            }
        }

        Vector3 mBindPoseTranslation;
        public Vector3 BindPoseTranslation
        {
            get
            {
                return this.mBindPoseTranslation;
            }
            set
            {
                this.mBindPoseTranslation = value;
            }
        }

        private Vector3 mDefaultTPoseOffset;
        public Vector3 DefaultTPoseOffset
        {
            get
            {
                return this.mDefaultTPoseOffset;
            }
            set
            {
                this.mDefaultTPoseOffset = value;
            }
        }

        /// <summary>
        /// The Scale setter multiplies this offset by the scale and writes the result into
        /// TPose.Translation.
        /// </summary>
        private Vector3 mShapedTPoseOffset;
        public Vector3 ShapedTPoseOffset
        {
            get
            {
                return this.mShapedTPoseOffset;
            }
            set
            {
                this.mShapedTPoseOffset = value;
            }
        }

        private float mHeight = DEFAULT_HEIGHT;
        /// <summary>
        /// A value set here lasts only until ShapedHeight or Scale changes, because both of those
        /// setters overwrite mHeight with ShapedHeight × Scale.
        /// </summary>
        public float Height
        {
            get
            {
                return this.mHeight;
            }
            set
            {
                this.mHeight = value;
                this.OnPropertyChanged(ResourceStrings4.GetString(-194548542));
            }
        }

        private float mShapedHeight = DEFAULT_HEIGHT;
        public float ShapedHeight
        {
            get
            {
                return this.mShapedHeight;
            }
            // Also recomputes mHeight, for example 1.7 × 1.2 = 2.04. It does this without going
            // through the Height setter, so only this property's own notification is raised.
            set
            {
                this.mShapedHeight = value;
                this.mHeight = this.mShapedHeight * this.mScale;
                this.OnPropertyChanged(ResourceStrings4.GetString(-194548513));
            }
        }

        private float mScale = 1f;
        public float Scale
        {
            get
            {
                return this.mScale;
            }
            // Keeps the scale-dependent state in step. Height is set first, then each bone's scale
            // and the mass, then the T-pose translation, and last the derived foot and limb
            // values, which are read from the rescaled T-pose.
            set
            {
                this.mScale = value;
                this.mHeight = this.mShapedHeight * this.mScale;
                float mass = 0f;
                // Each bone's Scale is set before its Influence is read and added to the running
                // mass total.
                for (int i = 0; i < Bones.Count; i++)
                {
                    this.Bones[i].Scale = this.mScale;
                    mass += this.Bones[i].Influence;
                }
                // Mass becomes the sum of every bone's Influence, which replaces the MassObject
                // total set by InitDefaultCharacter. GetCenterOfMass divides by this value.
                this.Mass = mass;

                // TPose can still be null, for example while Clone assigns Scale before TPose is
                // copied. With scale 2 and offset (0, 0.9, 0), the translation becomes (0, 1.8,
                // 0).
                if (this.mTPose != null)
                    this.mTPose.Translation = this.mScale * this.ShapedTPoseOffset;

                // Recomputes ankle height, toe height, support radius and limb lengths for the new
                // size. It does nothing until InitDefaultCharacter has created the limb solvers.
                this.ResetExtraFields();
                // Raises the same notification as the Height setter, then the one the Mass setter
                // uses, then one more.
                this.OnPropertyChanged(ResourceStrings4.GetString(-194548542));
                this.OnPropertyChanged(ResourceStrings4.GetString(-194554687));
                this.OnPropertyChanged(ResourceStrings4.GetString(-194548510));
            }
        }

        /// <summary>
        /// SkinBoundingBox is passed by reference, so the field itself grows to include v.
        /// </summary>
        public void UpdateBoundingBox(ref Vector3 v)
        {
            ExpandBoundingBox(ref this.SkinBoundingBox, ref v);
        }

        /// <summary>
        /// Grows the box one component at a time. Box min (0,0,0) and max (1,1,1) with point
        /// (2,−1,0.5) becomes min (0,−1,0) and max (2,1,1).
        /// </summary>
        private static void ExpandBoundingBox(ref BoundingBox box, ref Vector3 point)
        {
            box.Maximum.X = Math.Max(box.Maximum.X, point.X);
            box.Maximum.Y = Math.Max(box.Maximum.Y, point.Y);
            box.Maximum.Z = Math.Max(box.Maximum.Z, point.Z);
            box.Minimum.X = Math.Min(box.Minimum.X, point.X);
            box.Minimum.Y = Math.Min(box.Minimum.Y, point.Y);
            box.Minimum.Z = Math.Min(box.Minimum.Z, point.Z);
        }

        /// <summary>
        /// A public field so that it can be passed by ref. Every point sent through
        /// UpdateBoundingBox widens it; the code here never shrinks or resets it.
        /// </summary>
        public BoundingBox SkinBoundingBox;

        /// <summary>
        /// InitDefaultCharacter sets this to the sum of the bones' MassObject masses.
        /// </summary>
        protected float defaultMass;
        private float mMass;
        public float Mass
        {
            get
            {
                return this.mMass;
            }
            // Values that are nearly equal under MathUtil.NearEqual change nothing and raise no
            // event, which avoids repeat notifications when Scale recomputes the same mass.
            set
            {
                if (!MathUtil.NearEqual(this.mMass, value))
                {
                    this.mMass = value;
                    this.OnPropertyChanged(ResourceStrings4.GetString(-194554687));
                }
            }
        }

        /// <summary>
        /// Largest clavicle lift used by GetPreferedClavicleAngleInRadians when the arm is raised.
        /// It is converted to radians in clavicleMaxUpAngle.
        /// </summary>
        public const float CLAVICLE_UP_ANGLE_IN_DEGREES = 38f;

        /// <summary>
        /// The setter raises a notification. Code that changes CurrentPose.Rotations in place
        /// bypasses it and must call OnCurrentPoseChanged itself.
        /// </summary>
        public Pose3D CurrentPose
        {
            get
            {
                return this.mCurrentPose;
            }
            set
            {
                this.mCurrentPose = value;
                this.OnCurrentPoseChanged();
            }
        }

        private Pose3D mPoseToShow;
        public Pose3D PoseToShow
        {
            get
            {
                return this.mPoseToShow;
            }
            set
            {
                this.mPoseToShow = value;
                this.OnPropertyChanged(ResourceStrings4.GetString(-194548482));
            }
        }

        /// <summary>
        /// Public so that code which edits the current pose's arrays in place, as ZCorrect does,
        /// can still notify listeners.
        /// </summary>
        public void OnCurrentPoseChanged()
        {
            this.OnPropertyChanged(ResourceStrings4.GetString(-194547953));
        }

        /// <summary>
        /// The TPose setter raises nothing, so callers use this after swapping or editing the
        /// T-pose.
        /// </summary>
        public void OnTPoseChanged()
        {
            this.OnPropertyChanged(ResourceStrings4.GetString(-194547951));
        }

        /// <summary>
        /// Bone pairs whose overlap GetCostOfCollision adds up. InitDefaultCharacter clears and
        /// refills the list.
        /// </summary>
        private readonly List<BonePair> mCollisions = new List<BonePair>();

        public IReadOnlyList<BonePair> Collisions
        {
            get
            {
                return this.mCollisions;
            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing. A null name still throws, from the
        /// dictionary lookup inside BoneIndex.
        /// </summary>
        public Bone3D this[string boneName]
        {
            get
            {
                var indx = this.BoneIndex(boneName);
                if (indx < 0)
                    return null;
                return this.Bones[indx];
            }
        }

        /// <summary>
        /// A linear scan that returns the first bone whose name matches while ignoring case, or
        /// null when none does. Unlike the indexer, it does not use the name map.
        /// </summary>
        public Bone3D FindBoneCaseInsensitive(string boneName)
        {
            return this.mBones.Find(a => (string.Compare(a.Name, boneName, true) == 0));
        }

        /// <summary>
        /// A null bone gives −1. A bone that was never added here throws KeyNotFoundException from
        /// the dictionary.
        /// </summary>
        public int BoneIndex(Bone3D bone)
        {
            if (bone == null)
                return -1;
            return this.mBoneIndex[bone];
        }

        /// <summary>
        /// Returns −1 for a missing name so that callers can test instead of catching an exception.
        /// </summary>
        public int BoneIndex(string boneName)
        {
            if (!this.mBoneNameIndex.ContainsKey(boneName))
                return -1;
            return this.mBoneNameIndex[boneName];
        }
        public bool Contains(string boneName)
        {
            return this.BoneIndex(boneName) >= 0;
        }

        /// <summary>
        /// Yields Root first, then Root.Descendants in that property's order, which need not match
        /// the Bones list order. Root must be set before this is enumerated.
        /// </summary>
        public IEnumerable<Bone3D> BonesHierarchy
        {
            get
            {
                return new[] { Root }.Concat(Root.Descendants);
            }
        }

        /// <summary>
        /// The new bone's index is the list count minus one, so the first bone gets index 0.
        /// Parents must be added before their children for the forward transform walks. A repeated
        /// name or bone makes Dictionary.Add throw ArgumentException after the bone is already in
        /// mBones.
        /// </summary>
        public void AddBone(Bone3D bone)
        {
            this.mBones.Add(bone);
            int indx = this.mBones.Count - 1;
            this.mBoneNameIndex.Add(bone.Name, indx);
            this.mBoneIndex.Add(bone, indx);

            // Runs after both maps hold the new entry, so the bone can already be looked up by
            // name or by object.
            bone.UpdateBoneIndex();
        }

        /// <summary>
        /// Allocates one matrix per bone and fills it with that pose's absolute transforms.
        /// </summary>
        public Matrix[] ToAbsolutePose(Pose3D pose)
        {
            var mat = new Matrix[this.Bones.Count];
            this.CopyAbsoluteBoneTransformsTo(pose, mat);
            return mat;
        }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            this.CopyAbsoluteBoneTransformsTo(this.mCurrentPose, destinationBoneTransforms);
        }

        /// <summary>
        /// Walks Bones in list order. Each bone reads its parent's entry from the same array, so
        /// the parent must already have been written during this pass; otherwise an older value
        /// would be used.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Pose3D sourcePose, Matrix[] destinationBoneTransforms)
        {
            for (int b = 0; b < this.Bones.Count; b++)
            {
                var bone = this.Bones[b];
                CopyAbsoluteBoneTransform(sourcePose, destinationBoneTransforms, bone);
            }
        }

        /// <summary>
        /// The local matrix is the pose rotation with the bone's Offset as translation. For a child
        /// it is then multiplied by the parent's absolute matrix (local × parent, in SharpDX
        /// row-vector order). For the root, the pose translation is added instead. Example: root
        /// offset (0,1,0) with translation (2,0,0) gives (2,1,0), and a child with offset (0,0.5,0)
        /// and identity rotations lands at (2,1.5,0).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CopyAbsoluteBoneTransform(Pose3D sourcePose, Matrix[] destinationBoneTransforms, Bone3D bone)
        {
            Matrix.RotationQuaternion(ref sourcePose.Rotations[bone.GetDepth()], out destinationBoneTransforms[bone.GetDepth()]);
            destinationBoneTransforms[bone.GetDepth()].TranslationVector = bone.Offset;
            if (bone.Parent != null)
            {
                Matrix.Multiply(ref destinationBoneTransforms[bone.GetDepth()],
                    ref destinationBoneTransforms[bone.Parent.GetDepth()], out destinationBoneTransforms[bone.GetDepth()]);
            }
            else
                destinationBoneTransforms[bone.GetDepth()].TranslationVector += sourcePose.Translation;
        }

        /// <summary>
        /// Inverts the forward build: each relative matrix is the absolute one times the inverse of
        /// the parent's absolute one, then decomposed. Scale and non-root translations are
        /// discarded, and only the rotations and the root translation are written into
        /// mCurrentPose, in place and without a notification.
        /// </summary>
        public void CopyAbsoluteBoneTransformsFrom(Matrix[] absTransforms)
        {
            Matrix[] relTransforms = new Matrix[this.Bones.Count];
            for (int b = 0; b < this.Bones.Count; b++)
            {
                Matrix parentTransform = Matrix.Identity;
                int pindx;
                if (this.Bones[b].Parent != null)
                {
                    pindx = this.Bones[b].Parent.GetDepth();
                    parentTransform = absTransforms[pindx];
                }
                // A root keeps parentTransform as the identity, so its relative matrix equals its
                // absolute one.
                relTransforms[b] = absTransforms[b] * Matrix.Invert(parentTransform);

                Vector3 scale = new Vector3(1, 1, 1);
                Vector3 translation = Vector3.Zero;
                Quaternion rotation = Quaternion.Identity;
                relTransforms[b].Decompose(out scale, out rotation, out translation);
                this.mCurrentPose.Rotations[b] = rotation;
                if (this.Bones[b].Parent == null)
                    this.mCurrentPose.Translation = translation;
            }
        }

        /// <summary>
        /// Same as CopyAbsoluteRotations applied to the current pose. The array must hold at least
        /// Bones.Count entries.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Quaternion[] absRotations)
        {
            this.CopyAbsoluteRotations(this.mCurrentPose, absRotations);
        }

        /// <summary>
        /// Each absolute rotation is the parent's absolute rotation times the bone's local one, and
        /// a root keeps its local rotation. Because the parent's value is read from the output
        /// array, parents must come earlier in Bones.
        /// </summary>
        public void CopyAbsoluteRotations(Pose3D poseFrom, Quaternion[] absRotations)
        {
            for (int b = 0; b < this.Bones.Count; b++)
            {
                absRotations[b] = poseFrom.Rotations[b];
                if (this.Bones[b].Parent != null)
                {
                    int pindx = this.Bones[b].Parent.GetDepth();
                    absRotations[b] = absRotations[pindx] * poseFrom.Rotations[b];
                }
            }
        }

        /// <summary>
        /// The array is sized from the pose's own rotation count, which should equal Bones.Count.
        /// </summary>
        public Quaternion[] ToAbsoluteRotations(Pose3D pose)
        {
            var absRotations = new Quaternion[pose.Rotations.Length];
            this.CopyAbsoluteRotations(pose, absRotations);
            return absRotations;
        }

        /// <summary>
        /// Builds a new pose instead of changing the current one; cloning carries the translation
        /// over. Bone 0 is treated as the root by index, so every other bone must have a Parent.
        /// Each local rotation is the inverse of the parent's absolute rotation times the bone's
        /// absolute one, which undoes CopyAbsoluteRotations. Only the input array is read, so loop
        /// order does not matter.
        /// </summary>
        public Pose3D CopyAbsoluteBoneTransformsFrom(Quaternion[] absRotations)
        {
            var poseTo = this.mCurrentPose.Clone();
            for (int b = 0; b < this.Bones.Count; b++)
            {
                poseTo.Rotations[b] = absRotations[b];
                if (b > 0)
                {
                    int pindx = this.Bones[b].Parent.GetDepth();
                    Quaternion parentTransform = Quaternion.Invert(absRotations[pindx]);
                    poseTo.Rotations[b] = parentTransform * absRotations[b];
                }
            }

            return poseTo;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Converts WPF double-precision values to SharpDX floats, narrowing each component.
        /// </summary>
        private Vector2 Size2Vector2(System.Windows.Size src)
        {
            return new Vector2((float)src.Width, (float)src.Height);
        }

        private Vector2 Vector2Vector2(System.Windows.Vector src)
        {
            return new Vector2((float)src.X, (float)src.Y);
        }

        /// <summary>
        /// Mirrors a bone in depth. Vector3.Reflect(v, n) = v − 2(v·n)n flips only the part of the
        /// bone's direction that lies along the view ray through its midpoint. With viewDir
        /// (0,0,−1), direction (1,0,1) becomes (1,0,−1). The bone needs at least one child to
        /// define its direction.
        /// </summary>
        public void ZReflect(Vector3 cameraPosition, Bone3D bone)
        {
            var boneTransform = bone.GetAbsoluteTransform();
            var childTransform = bone.Children[0].GetAbsoluteTransform();
            var boneDir = childTransform.TranslationVector - boneTransform.TranslationVector;
            var viewDir = (childTransform.TranslationVector + boneTransform.TranslationVector) / 2f - cameraPosition;
            viewDir.Normalize();
            var reflectedDir = Vector3.Reflect(boneDir, viewDir);
            var absRotation = VectorAngles.RotationBetweenVectors(boneDir, reflectedDir) * bone.GetAbsoluteRotation();
            // Every other bone keeps its absolute rotation, so descendants keep their world
            // orientation while the changed bone's local rotation and its children's local
            // rotations are rebuilt.
            var absRotations = new Quaternion[this.Bones.Count];
            this.CopyAbsoluteBoneTransformsTo(absRotations);
            absRotations[bone.GetDepth()] = absRotation;
            // Assigning through the setter raises the current-pose notification.
            this.CurrentPose = this.CopyAbsoluteBoneTransformsFrom(absRotations);
        }

        /// <summary>
        /// Moves the bone's end toward its child's position plus absDelta, but only within the
        /// plane spanned by the bone and the view ray. The result is then clamped by the joint's
        /// limits and written into the current pose in place.
        /// </summary>
        public void ZCorrect(Vector3 cameraPosition, Vector3 absDelta, Bone3D bone, App.Views.JointLimits.JointLimitsType limitsType)
        {
            var boneTransform = bone.GetAbsoluteTransform();
            var childTransform = bone.Children[0].GetAbsoluteTransform();
            var boneDir = childTransform.TranslationVector - boneTransform.TranslationVector;
            boneDir.Normalize();
            var viewDir = (childTransform.TranslationVector + boneTransform.TranslationVector) / 2f - cameraPosition;
            viewDir.Normalize();
            // Normal of the plane that holds both the bone and the view ray. For boneDir (1,0,0)
            // and viewDir (0,0,1), the normal is (0,−1,0).
            var planeNormal = Vector3.Cross(boneDir, viewDir);
            planeNormal.Normalize();
            var targetDir = childTransform.TranslationVector + absDelta - boneTransform.TranslationVector;
            // For a unit normal n, n × (t × n) = t − (t·n)n, which removes the target's component
            // along n. With the numbers above, target (1,0.5,0.2) becomes (1,0,0.2).
            var projectedDir = Vector3.Cross(planeNormal, Vector3.Cross(targetDir, planeNormal));
            var deltaRotation = VectorAngles.RotationBetweenVectors(boneDir, projectedDir);
            deltaRotation.Normalize();
            var absRotation = deltaRotation * bone.GetAbsoluteRotation();
            var localRotation = bone.ToLocalRotation(absRotation);
            localRotation = bone.Joint.ConstrainRotation(localRotation, limitsType);
            // Only this bone's local rotation changes, so descendants move with it. Writing into
            // the array skips the setter, hence the explicit notification on the next line.
            this.CurrentPose.Rotations[bone.GetDepth()] = localRotation;
            this.OnCurrentPoseChanged();
        }

        /// <summary>
        /// Adds up Intersect for every registered bone pair, evaluated against the given absolute
        /// matrices, which are indexed like Bones. An empty pair list gives 0.
        /// </summary>
        public float GetCostOfCollision(Matrix[] absolutePose)
        {
            float cost = 0f;
            for (int c = 0; c < this.Collisions.Count; c++)
            {
                var collision = this.Collisions[c];
                cost += collision.GetFirstBone().Intersect(collision.GetSecondBone(), absolutePose);
            }
            return cost;
        }

        /// <summary>
        /// Each bone that has a MassObject contributes its mass point, placed by the bone's
        /// absolute matrix and weighted by Influence, and the sum is divided by Mass. Example:
        /// influences 2 and 1 at x = 0 and x = 3 with Mass 3 give x = 1. When Mass is not positive,
        /// the zero vector is returned.
        /// </summary>
        public Vector3 GetCenterOfMass(Matrix[] absolutePose)
        {
            if (this.Mass > 0f)
            {
                var center = Vector3.Zero;
                for (int b = 0; b < this.Bones.Count; b++)
                {
                    var bone = this.Bones[b];
                    if (bone.MassObject != null)
                    {
                        var massPosition = (bone.MassObject.Transform * absolutePose[b]).TranslationVector;
                        center += massPosition * bone.Influence;
                    }
                }
                center /= this.Mass;
                return center;
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// True only for skeletons with the same bone count and, index by index, the same GetDepth,
        /// offsets equal after uniform scaling, the same parent index and the same child count. A
        /// uniformly larger or smaller copy still matches.
        /// </summary>
        public bool IsCompatible(Character3D character)
        {
            if (character.Bones.Count != this.Bones.Count)
                return false;

            float ownLength = 0f;
            float otherLength = 0f;
            for (int b = 0; b < character.Bones.Count; b++)
            {
                otherLength += character.Bones[b].Offset.Length();
                ownLength += this.Bones[b].Offset.Length();
            }
            // The ratio of total bone lengths. If the other skeleton sums to 0.8 and this one to
            // 1.6, the ratio is 2, so the other's offsets are doubled before comparison.
            float ratio = ownLength / otherLength;

            for (int b = 0; b < character.Bones.Count; b++)
            {
                var other = character.Bones[b];
                var own = this.Bones[b];
                if (other.GetDepth() != own.GetDepth())
                    return false;
                if (this.OffsetsDiffer(other.Offset * ratio, own.Offset))
                    return false;
                if (other.Parent != null && (own.Parent == null || other.Parent.GetDepth() != own.Parent.GetDepth()))
                    return false;
                if (other.Children.Count != own.Children.Count)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses an absolute tolerance of 1e-5 per component in model units. Any single axis beyond
        /// it counts as a difference.
        /// </summary>
        private bool OffsetsDiffer(Vector3 v1, Vector3 v2)
        {
            double tolerance = 1e-05;
            if (Math.Abs(v1.X - v2.X) > tolerance)
                return true;
            if (Math.Abs(v1.Y - v2.Y) > tolerance)
                return true;
            if (Math.Abs(v1.Z - v2.Z) > tolerance)
                return true;
            return false;
        }

        /// <summary>
        /// Copies the bones, their hierarchy, the public bone fields, the height, offset and scale
        /// values, and the T-pose. Limb solvers, attachment slots and collision pairs are not set
        /// on the copy.
        /// </summary>
        public Character3D Clone()
        {
            var cc = new Character3D();

            // The first pass clones bones in list order so that each clone's index equals its
            // source's index.
            for (int b = 0; b < this.Bones.Count; b++)
            {
                var bone = this.Bones[b].CloneToCharacter(cc);
                cc.AddBone(bone);
            }
            // Children are linked in a second pass because a child may come later in the list than
            // its parent, so its clone would not exist yet in the first pass.
            for (int b = 0; b < this.Bones.Count; b++)
            {
                var bone = this.Bones[b];
                for (int c = 0; c < bone.Children.Count; c++)
                {
                    var bc = bone.Children[c];
                    var cbone = cc.Bones[bc.GetDepth()];
                    cc.Bones[b].AddChild(cbone);
                }
            }
            // Copies every public instance Bone3D field (Root, Chest, the limbs and so on) by
            // mapping the source bone's index to the clone's bone. Fields that are null stay null.
            foreach (var f in typeof(Character3D).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(Bone3D))
                {
                    var o = f.GetValue(this);
                    if (o != null)
                    {
                        var bo = (Bone3D)o;
                        f.SetValue(cc, cc.Bones[bo.GetDepth()]);
                    }
                }
            }
            cc.DefaultHeight = this.DefaultHeight;
            cc.DefaultBindPoseTranslation = this.DefaultBindPoseTranslation;
            cc.DefaultTPoseOffset = this.DefaultTPoseOffset;
            // ShapedHeight and ShapedTPoseOffset are set before Scale, so the Scale setter
            // computes Height = ShapedHeight × Scale. At that point TPose is still null and
            // RightArm is unset, so the setter skips the T-pose translation and the derived
            // fields.
            cc.ShapedHeight = this.ShapedHeight;
            cc.ShapedBindPoseTranslation = this.ShapedBindPoseTranslation;
            cc.ShapedTPoseOffset = this.ShapedTPoseOffset;
            cc.Scale = this.Scale;
            cc.Root = cc.Bones[Root.GetDepth()];

            cc.BindPoseTranslation = this.BindPoseTranslation;

            cc.TPose = TPose.Clone();

            // The clone starts in a copy of its T-pose, not in the source's current pose.
            cc.CurrentPose = cc.TPose.Clone();

            return cc;
        }

        /// <summary>
        /// Matches bones by index, so the two skeletons must share the same layout (see
        /// IsCompatible). The Scale setter rewrites TPose.Translation from the offset, and the last
        /// line then replaces it with the source's value.
        /// </summary>
        public void CopyProportionsFrom(Character3D c)
        {
            for (int b = 0; b < this.Bones.Count; b++)
                this.Bones[b].LocalScale = c.Bones[b].LocalScale;
            this.ShapedHeight = c.ShapedHeight;
            this.ShapedBindPoseTranslation = c.ShapedBindPoseTranslation;
            this.ShapedTPoseOffset = c.ShapedTPoseOffset;
            this.Scale = c.Scale;
            this.BindPoseTranslation = c.BindPoseTranslation;
            this.TPose.Translation = c.TPose.Translation;
        }

        /// <summary>
        /// Matches bones by name instead. The source may have extra bones, but it must contain
        /// every bone name of this character, or the indexer returns null and reading LocalScale
        /// throws.
        /// </summary>
        public void CopyProportionsFromPartiallyCompatibleCharacter(Character3D c)
        {
            for (int b = 0; b < this.Bones.Count; b++)
                this.Bones[b].LocalScale = c[Bones[b].Name].LocalScale;
            this.ShapedHeight = c.ShapedHeight;
            this.ShapedBindPoseTranslation = c.ShapedBindPoseTranslation;
            this.ShapedTPoseOffset = c.ShapedTPoseOffset;
            this.Scale = c.Scale;
            this.BindPoseTranslation = c.BindPoseTranslation;
            this.TPose.Translation = c.TPose.Translation;
        }

        /// <summary>
        /// Returns a clone whose rest frame is rotated by q. The absolute T-pose matrices are
        /// conjugated by the rotation, then each non-root bone's DefaultOffset is recomputed as its
        /// translation relative to its parent. The T-pose itself is transformed with the Pose3D
        /// overload.
        /// </summary>
        public Character3D Transform(Quaternion q)
        {
            Character3D res = this.Clone();

            var relTransform = Matrix.RotationQuaternion(q);

            var relTransformInv = Matrix.Invert(relTransform);
            var absTPose = this.ToAbsolutePose(this.TPose);
            for (int b = 0; b < this.Bones.Count; b++)
            {
                // Conjugation with the inverse rotation first and the rotation last applies q as a
                // change of frame, not as a movement within the old frame.
                absTPose[b] = relTransformInv * absTPose[b] * relTransform;
            }
            var relTPose = new Matrix[this.Bones.Count];

            for (int b = 0; b < this.Bones.Count; b++)
            {
                Bone3D parent = res.Bones[b].Parent;
                if (parent != null)
                {
                    var tptr = Matrix.Invert(absTPose[parent.GetDepth()]);
                    // Relative matrix = absolute × inverse of the parent's absolute matrix; its
                    // translation becomes the new offset from the parent.
                    relTPose[b] = absTPose[b] * tptr;
                    var offs = relTPose[b].TranslationVector;
                    res.Bones[b].DefaultOffset = offs;
                }
                else
                {
                    relTPose[b] = absTPose[b];
                    var offs = relTPose[b].TranslationVector;
                }
            }

            res.TPose = this.Transform(this.TPose, q);

            return res;
        }
        
        /// <summary>
        /// Rotates a whole pose by q. The root translation is rotated, every absolute rotation is
        /// conjugated as q × r × q⁻¹, and each local rotation is then rebuilt as the inverse of the
        /// parent's absolute rotation times the bone's absolute one.
        /// </summary>
        public Pose3D Transform(Pose3D pose, Quaternion q)
        {
            var res = pose.Clone();

            res.Translation = Vector3.Transform(pose.Translation, q);

            var absRotations = this.ToAbsoluteRotations(pose);
            for (int b = 0; b < this.Bones.Count; b++)
            {
                absRotations[b] = q * absRotations[b] * Quaternion.Invert(q);
                // Normalization after each product limits floating-point drift, so the rebuilt
                // rotations stay unit quaternions.
                absRotations[b].Normalize();
            }

            for (int b = 0; b < this.Bones.Count; b++)
            {
                var parent = this.Bones[b].Parent;
                if (parent != null)
                {
                    var br = Quaternion.Invert(absRotations[parent.GetDepth()]);
                    res.Rotations[b] = br * absRotations[b];
                }
                else
                    res.Rotations[b] = absRotations[b];
                res.Rotations[b].Normalize();
            }
            
            return res;
        }

        /// <summary>
        /// Applies the single-pose overload to each pose in order and returns a new array of the
        /// same length.
        /// </summary>
        public Pose3D[] Transform(Pose3D[] poses, Quaternion q)
        {
            var res = new Pose3D[poses.Length];
            for (int p = 0; p < poses.Length; p++)
            {
                res[p] = this.Transform(poses[p], q);
            }
            return res;
        }

        private readonly float clavicleMaxUpAngle = MathUtil.DegreesToRadians(CLAVICLE_UP_ANGLE_IN_DEGREES);
        private readonly float clavicleMaxForwardMovement = MathUtil.DegreesToRadians(18);
        /// <summary>
        /// Measures the angle between the direction opposite the neck offset and the upper arm
        /// direction. That direction is the clavicle's first grandchild's DefaultOffset, rotated
        /// only by the clavicle's and its first child's local rotations, so parent rotations are
        /// ignored. The bone needs a chain of at least two children.
        /// </summary>
        public float GetPreferedClavicleAngleInRadians(Bone3D clavicle, Pose3D pose)
        {
            var clavicleOffset = clavicle.Children[0];
            var armOffset = clavicleOffset.Children[0];
            var backDir = -Neck.Offset;
            var clavicleQ = pose.Rotations[clavicle.GetDepth()] * pose.Rotations[clavicleOffset.GetDepth()];
            var clavicleDir = Vector3.Transform(armOffset.DefaultOffset, clavicleQ);
            clavicleDir.Normalize();
            float clavicleAngle = VectorAngles.AngleBetween(backDir, clavicleDir);
            var res = this.GetPreferedClavicleAngleInRadians(clavicle, clavicleAngle);

            return res;
        }

        /// <summary>
        /// A piecewise linear curve with 0 at 90°. Below 90° it rises to ±18° of forward movement
        /// at 0°, and above 90° it goes to ∓38° of lift at 180°. Example: an arm at 135° gives
        /// (135−90)/90 = 0.5, so −19° for the right clavicle and +19° for the left. Any bone other
        /// than the two clavicles throws ArgumentException.
        /// </summary>
        public float GetPreferedClavicleAngleInRadians(Bone3D clavicle, float upperArmAngleInRadians)
        {
            float clavicleSign;
            if (clavicle == this.RClavicle)
                clavicleSign = 1f;
            else if (clavicle == this.LClavicle)
                clavicleSign = -1f;
            else
                throw new ArgumentException();
            float angle;
            if (upperArmAngleInRadians < MathUtil.PiOverTwo)
            {
                angle = clavicleSign * this.clavicleMaxForwardMovement * ((MathUtil.PiOverTwo - upperArmAngleInRadians) / MathUtil.PiOverTwo);
            }
            else
            {
                angle = clavicleSign * -this.clavicleMaxUpAngle * ((upperArmAngleInRadians - MathUtil.PiOverTwo) / MathUtil.PiOverTwo);
            }
            return angle;
        }

        /// <summary>
        /// Same result converted to degrees.
        /// </summary>
        public float GetPreferedClavicleAngleInDegrees(Bone3D clavicle, Pose3D pose)
        {
            return MathUtil.RadiansToDegrees(this.GetPreferedClavicleAngleInRadians(clavicle, pose));
        }

        /// <summary>
        /// ResetExtraFields sets this to twice the T-pose ankle height.
        /// </summary>
        private float supportAreaRadius;

        /// <summary>
        /// The radius of the area on the ground around the support points.
        /// </summary>
        public float SupportAreaRadius
        {
            get
            {
                return this.supportAreaRadius;
            }
        }

        /// <summary>
        /// Position of the right shin's first child in the current absolute transform; SupportP1 is
        /// the left one.
        /// </summary>
        public Vector3 SupportP0
        {
            get
            {
                return this.RShin.Children[0].GetAbsoluteTransform().TranslationVector;
            }
        }

        public Vector3 SupportP1
        {
            get
            {
                return this.LShin.Children[0].GetAbsoluteTransform().TranslationVector;
            }
        }

        /// <summary>
        /// These stay 0 until ResetExtraFields runs with the limb solvers present.
        /// </summary>
        private float ankleHeight;
        public float AnkleHeight
        {
            get
            {
                return this.ankleHeight;
            }
        }

        /// <summary>
        /// Three times the ankle height. IsStandingOnGround rejects a pose only when both support
        /// points are above it.
        /// </summary>
        private float maxAnkleHeight;
        public float MaxAnkleHeight
        {
            get
            {
                return this.maxAnkleHeight;
            }
        }

        private float toeHeight;
        public float ToeHeight
        {
            get
            {
                return this.toeHeight;
            }
        }

        /// <summary>
        /// The difference between the right and left support points in the T-pose.
        /// </summary>
        private Vector3 supportBaseline;

        /// <summary>
        /// Reads the absolute position of the given shin's first child from a precomputed pose
        /// array indexed like Bones.
        /// </summary>
        public Vector3 GetSupportPoint(Bone3D bone, Matrix[] pose)
        {
            var anklePose = pose[bone.Children[0].GetDepth()];
            return anklePose.TranslationVector;
        }
        
        public bool IsStandingOnGround()
        {
            var absPose = this.ToAbsolutePose(this.CurrentPose);
            var sp0 = this.GetSupportPoint(this.RShin, absPose);
            var sp1 = this.GetSupportPoint(this.LShin, absPose);
            return this.IsStandingOnGround(absPose, sp0, sp1);
        }

        /// <summary>
        /// A pose fails only if both points are above MaxAnkleHeight or both are below 0. With
        /// ankle height 0.08 the limit is 0.24, so feet at Y 0.1 and 0.5 still count as standing.
        /// </summary>
        private bool IsStandingOnGround(Matrix[] absPose, Vector3 sp0, Vector3 sp1)
        {
            var maxHeight = this.MaxAnkleHeight;
            var minHeight = 0f;
            if (sp0.Y > maxHeight && sp1.Y > maxHeight)
                return false;
            if (sp0.Y < minHeight && sp1.Y < minHeight)
                return false;
            return true;
        }

        /// <summary>
        /// Returns 0 when the body is off the ground or when its centre of mass, projected onto the
        /// X-Z ground plane, lies within supportAreaRadius of the segment between the feet.
        /// Otherwise it returns that excess distance plus 1, so any positive result is at least 1.
        /// Example: radius 0.16 and distance 0.3 give 1.14.
        /// </summary>
        internal double GetStabilityMargin(Matrix[] absPose, Matrix[] absTransform, Vector3 floorP)
        {
            var sp0 = this.GetSupportPoint(this.RShin, absPose);
            var sp1 = this.GetSupportPoint(this.LShin, absPose);

            if (!this.IsStandingOnGround(absPose, sp0, sp1))
                return 0;

            var dmass = this.GetCenterOfMass(absPose);
            var mass = new Vector2(dmass.X, dmass.Z);
            var a = new Vector2(sp0.X, sp0.Z);
            var b = new Vector2(sp1.X, sp1.Z);

            float d = this.DistancePtToSegment(mass, a, b) - this.supportAreaRadius;
            if (d < 0f)
                d = 0f;
            else
                d += 1;

            return (double)d;
        }

        /// <summary>
        /// Uses the unnormalized projection t = (p−a)·ab and compares it with |ab|² instead of
        /// dividing first. When a equals b, t is 0 and the distance to a is returned. Example: a
        /// (0,0), b (2,0), p (1,1) give t = 2 and |ab|² = 4, so the closest point is (1,0) and the
        /// distance is 1.
        /// </summary>
        private float DistancePtToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;

            // Project p onto ab
            float t = Vector2.Dot(p - a, ab);

            if (t <= 0.0f)
            {
                // p projects outside the [a,b] interval, on the a side
                return (p - a).Length();
            }
            else
            {
                // always nonnegative since denom = ||ab||^2
                float denom = Vector2.Dot(ab, ab);
                if (denom <= t)
                {
                    // p projects outside the [a,b] interval, on the b side
                    return (p - b).Length();
                }
                else
                {
                    var div = t / denom;
                    var pointOnAB = a + div * ab;

                    // p projects on the interior of (a,b)
                    return (p - pointOnAB).Length();
                }
            }
        }

        /// <summary>
        /// Requires the bones, hierarchy and TPose to exist. It sets every joint, capsule, limb
        /// solver, attachment slot and collision pair, then stores the default masses and capsules
        /// and calls ResetExtraFields.
        /// </summary>
        public void InitDefaultCharacter()
        {
            this.DefaultBindPoseTranslation = this.TPose.Translation;
            this.BindPoseTranslation = this.DefaultBindPoseTranslation;

            foreach (var b in this.Bones)
            {
                // Starts each joint's axis and orientation from its T-pose rotation.
                b.Joint.SetAxisRotation(this.TPose.Rotations[b.GetDepth()]);
                b.Joint.SetOrientation(this.TPose.Rotations[b.GetDepth()]);
                if (b.Children.Count > 0)
                {
                    b.Joint.SetDir(b.Children[0].Offset);

                    // For a bone with children, the axis becomes the orientation times the
                    // rotation that turns +X onto the first child's offset, so the joint's X axis
                    // points along the bone.
                    var bindQ = b.Joint.GetOrientation() * VectorAngles.RotationBetweenVectors(Vector3.UnitX, b.Joint.GetDir());
                    b.Joint.SetAxisRotation(bindQ);
                }
                else
                {
                    b.Joint = new JointLimits(b.Joint);
                }
                b.CreateDefaultCollisionObject();
                b.MassObject = BoneMassMapping.CreateMassObject(b);
                // Leaf bones are marked visible.
                if (b.Children.Count == 0)
                    b.IsVisible = true;
            }

            this.Root.Joint.SetAxisRotation(Quaternion.Identity);
            var rootcap = this.Root.CollisionObjects[0];
            // The root capsule's new radius is 1.5 times half its original height, and its height
            // is halved. With height 0.2, rad is 0.1, radius 0.15, height 0.1, and the capsule is
            // raised by 0.1 and moved back 0.045 in Z.
            var rad = rootcap.Height * 0.5f;
            rootcap.Radius = rad * 1.5f;
            rootcap.Height *= 0.5f;
            rootcap.P1 = rootcap.P0 + new Vector3(0, rad, 0);

            rootcap.Origin += new Vector3(0, rad, -rad * 0.45f);
            this.Root.CollisionObjects[0] = rootcap;
            // The same local is shifted +1.1·rad and then −2.2·rad in X before each Add. The root
            // therefore gains side capsules at +1.1·rad and −1.1·rad from the reshaped one, ±0.11
            // in the example.
            rootcap.Origin += new Vector3(rad * 1.1f, 0, 0);
            this.Root.CollisionObjects.Add(rootcap);
            rootcap.Origin += new Vector3(-2 * (rad * 1.1f), 0, 0);
            this.Root.CollisionObjects.Add(rootcap);

            this.Chest = this.Bones[this.BoneIndex(BoneNames.LookupKey04)];
            this.Chest.Joint.TwistLimits(45f, 45f, 45f, -90, -45f, -45f, 1f);

            // r0 is twice the chest capsule's original radius. The main capsule becomes 3.5 times
            // wider, 1.1·r0 shorter, 0.25·r0 lower and r0 forward in Z. Two copies at 0.8 of that
            // radius are then placed 1.3·r0 to each side.
            var r0 = this.Chest.CollisionObjects[0].Radius * 2f;
            var origCollO = this.Chest.CollisionObjects[0];
            origCollO.Radius *= 3.5f;
            origCollO.Height -= r0 * 1.1f;
            origCollO.Origin += new Vector3(0, -0.5f * r0 * 0.5f, 1 * r0);
            this.Chest.CollisionObjects[0] = origCollO;
            var rightClavicleO = this.Chest.CollisionObjects[0];
            rightClavicleO.Radius *= 0.8f;
            rightClavicleO.Origin += new Vector3(1.3f * r0, 0, 0);
            this.Chest.CollisionObjects.Add(rightClavicleO);
            var leftClavicleO = this.Chest.CollisionObjects[0];
            leftClavicleO.Radius *= 0.8f;
            leftClavicleO.Origin += new Vector3(-1.3f * r0, 0, 0);
            this.Chest.CollisionObjects.Add(leftClavicleO);

            this.MiddleSpine = this.Bones[this.BoneIndex(BoneNames.LookupKey03)];
            this.MiddleSpine.Joint.TwistLimits(45f, 45f, 40f, -45, -45f, -45f, 1f);
            // The middle spine takes copies of all three chest capsules, so the chest must be set
            // up first. Each copy gets 0.75 of the spine bone's length as height, and its Z origin
            // is halved.
            this.MiddleSpine.CollisionObjects.Clear();
            for (int c = 0; c < this.Chest.CollisionObjects.Count; c++)
            {
                var colc = this.Chest.CollisionObjects[c];
                colc.Height = this.MiddleSpine.Offset.Length() * 0.75f;
                colc.Origin = new Vector3(colc.Origin.X, colc.Origin.Y, colc.Origin.Z * 0.5f);
                this.MiddleSpine.CollisionObjects.Add(colc);
            }

            this.LowerSpine = this.Bones[this.BoneIndex(BoneNames.LookupKey02)];
            this.LowerSpine.Joint.TwistLimits(85f, 45f, 45f, -50, -45f, -45f, 1f);
            // The lower spine in turn copies the middle spine's capsules, at half of its own bone
            // length, so this order must be kept.
            this.LowerSpine.CollisionObjects.Clear();
            for (int c = 0; c < this.MiddleSpine.CollisionObjects.Count; c++)
            {
                var colc = this.MiddleSpine.CollisionObjects[c];
                colc.Height = this.LowerSpine.Offset.Length() * 0.5f;
                this.LowerSpine.CollisionObjects.Add(colc);
            }

            this.Neck = this.Bones[this.BoneIndex(BoneNames.LookupKey05)];
            var nc = this.Neck;

            nc.Joint.TwistLimits(45f, 25f, 40f, -30, -25f, -40f, 1f);
            nc.Joint.SetLimits(40, 25, 180);
            nc.Joint.SetAxisRotation(new EulerAngles123 { RZDegrees = 90f }.ToQuaternion());

            // The neck capsule's radius is widened 2.5 times, and the capsule is pushed forward by
            // 0.8 of the new radius.
            var cc0 = nc.CollisionObjects[0];
            cc0.Radius *= 2.5f;
            cc0.Origin += new Vector3(0, 0, cc0.Radius * 0.8f);
            nc.CollisionObjects[0] = cc0;

            this.Head = this.Bones[this.BoneIndex(BoneNames.LookupKey06)];
            var hc = this.Head;
            hc.Joint.TwistLimits(45f, 45f, 40f, -45f, -45f, -40f, 1f);
            hc.Joint.SetLimits(45, 45, 95);
            var cc = hc.CollisionObjects[0];
            // tmpx holds four times the head capsule's original radius before the radius is
            // replaced by 0.35 of its height. The height then becomes 0.6·tmpx. The head's first
            // child loses its capsules.
            var tmpx = cc.Radius * 4f;
            cc.Radius = cc.Height * 0.35f;
            cc.Origin += new Vector3(0, cc.Radius * 0.6f, tmpx* 0.6f);
            cc.Height = tmpx * 0.6f;
            hc.CollisionObjects[0] = cc;
            var hc1 = hc.Children[0];
            hc1.CollisionObjects.Clear();
            hc.Joint.SetAxisRotation(new EulerAngles123 { RZDegrees = 90f }.ToQuaternion());
            this.LClavicle = this[BoneNames.LookupKey07];
            var lc = this.LClavicle;
            lc.Joint.TwistLimits(40f, 40f, 180f, -40f, -40f, -180f, 1f);
            lc.Joint.SetLimits(40, 40, 180);
            var lclavicle = lc.CollisionObjects[0];
            lclavicle.Radius *= 2f;
            lc.CollisionObjects[0] = lclavicle;

            this.RClavicle = this[BoneNames.LookupKey11];
            var rc = this.RClavicle;
            rc.Joint.TwistLimits(40f, 40f, 180f, -40f, -40f, -180f, 1f);
            rc.Joint.SetLimits(40, 40, 180);
            var rclavicle = rc.CollisionObjects[0];
            // The right clavicle copies the already doubled left radius, so both sides match.
            rclavicle.Radius = this.LClavicle.CollisionObjects[0].Radius;
            rc.CollisionObjects[0] = rclavicle;

            this.LShoulder = this.Bones[this.BoneIndex(BoneNames.LookupKey08)];
            var left = this.LShoulder;
            // Left and right use mirrored twist limits, and their axis rotations about Y (−45° and
            // −135°) sit symmetrically around −90°, as do the forearm values −83° and −97°. Each
            // shoulder capsule is halved in height and moved along its own direction.
            left.Joint.TwistLimits(100f, 60f, 100f, -145, -145f, -100f, 0.33f);
            left.Joint.SetAxisRotation(new EulerAngles123 { RYDegrees = -45 }.ToQuaternion());
            left.CreateDefaultCollisionObject();
            var ss = left.CollisionObjects[0];
            ss.Height *= 0.5f;
            ss.Origin += ss.Direction;
            left.CollisionObjects[0] = ss;

            this.RShoulder = this.Bones[this.BoneIndex(BoneNames.LookupKey12)];
            var right = this.RShoulder;
            right.Joint.TwistLimits(100f, 145f, 100f, -145, -60f, -100f, 0.33f);
            right.Joint.SetAxisRotation(new EulerAngles123 { RYDegrees = -135 }.ToQuaternion());
            right.CreateDefaultCollisionObject();
            var rs = right.CollisionObjects[0];
            rs.Height *= 0.5f;
            rs.Origin += rs.Direction;
            right.CollisionObjects[0] = rs;

            this.LForearm = this.Bones[this.BoneIndex(BoneNames.LookupKey09)];
            var lfore = this.LForearm;
            lfore.Joint.TwistLimits(145f, 40f, 100f, -145f, -175, -179f, 0.33f);
            lfore.Joint.SetAxisRotation(new EulerAngles123 { RYDegrees = -83 }.ToQuaternion());
            lfore.CreateDefaultCollisionObject();
            this.RForearm = this.Bones[this.BoneIndex(BoneNames.LookupKey13)];
            var rfore = this.RForearm;
            rfore.Joint.TwistLimits(145f, 175, 179f, -145f, -40f, -100f, 0.33f);
            rfore.Joint.SetAxisRotation(new EulerAngles123 { RYDegrees = -97 }.ToQuaternion());
            rfore.CreateDefaultCollisionObject();

            this.LHand = this.Bones[this.BoneIndex(BoneNames.LookupKey10)];
            var lhand = this.LHand;
            // HandSetup clears the capsules of the hand and all of its descendants. The hand then
            // gets one new capsule with the forearm's radius, pointing along +X on the left and −X
            // on the right by its own height.
            this.HandSetup(lhand);
            lhand.CreateDefaultCollisionObject();
            var lhc = lhand.CollisionObjects[0];
            lhc.Radius = this.LForearm.CollisionObjects[0].Radius;
            lhc.P1 = lhc.P0 + new Vector3(lhc.Height, 0, 0);
            lhand.CollisionObjects[0] = lhc;
            lhand.Joint.SetAxisRotation(Quaternion.Identity);
            this.RHand = this.Bones[this.BoneIndex(BoneNames.LookupKey14)];
            var rhand = this.RHand;
            this.HandSetup(rhand);
            rhand.CreateDefaultCollisionObject();
            var rhc = rhand.CollisionObjects[0];
            rhc.Radius = this.RForearm.CollisionObjects[0].Radius;
            rhc.P1 = rhc.P0 + new Vector3(-rhc.Height, 0, 0);
            rhand.CollisionObjects[0] = rhc;
            rhand.Joint.SetAxisRotation(Quaternion.Identity);

            this.LThigh = this.Bones[this.BoneIndex(BoneNames.LookupKey15)];
            var lthigh = this.LThigh;
            lthigh.Joint.TwistLimits(160, 90f, 60f, -60f, -90, -60f, 0.33f);
            // For the thighs the extra −90° X rotation is applied after the existing axis
            // rotation, while for the shins the 83° X rotation below is applied before it.
            lthigh.Joint.SetAxisRotation(lthigh.Joint.GetAxisRotation() * new EulerAngles.EulerAngles123 { RXDegrees = -90 }.ToQuaternion());
            lthigh.CreateDefaultCollisionObject();
            var ltc = lthigh.CollisionObjects[0];
            ltc.Radius *= 1.3f;
            lthigh.CollisionObjects[0] = ltc;

            this.RThigh = this.Bones[this.BoneIndex(BoneNames.LookupKey19)];
            var rthigh = this.RThigh;
            rthigh.Joint.TwistLimits(160, 90f, 60f, -60f, -90, -60f, 0.33f);
            rthigh.Joint.SetAxisRotation(rthigh.Joint.GetAxisRotation() * new EulerAngles.EulerAngles123 { RXDegrees = -90 }.ToQuaternion());
            rthigh.CreateDefaultCollisionObject();
            var rtc = rthigh.CollisionObjects[0];
            rtc.Radius *= 1.3f;
            rthigh.CollisionObjects[0] = rtc;

            this.LShin = this.Bones[this.BoneIndex(BoneNames.LookupKey16)];
            var lshin = this.LShin;
            lshin.Joint.TwistLimits(40f, 100f, 75f, -160, -100f, -75f, 0.33f);
            lshin.Joint.SetAxisRotation(new EulerAngles.EulerAngles123 { RXDegrees = 83 }.ToQuaternion() * lshin.Joint.GetAxisRotation());
            lshin.CreateDefaultCollisionObject();
            var lshinc = lshin.CollisionObjects[0];
            var ltvartoe = lshin.Children[0].GetAbsoluteTransform();
            // The shin capsule's radius becomes the Y coordinate of the shin's first child in
            // absolute space.
            lshinc.Radius = ltvartoe.TranslationVector.Y;
            lshin.CollisionObjects[0] = lshinc;

            this.RShin = this.Bones[this.BoneIndex(BoneNames.LookupKey20)];
            var rshin = this.RShin;
            rshin.Joint.TwistLimits(40f, 100f, 75f, -160, -100f, -75f, 0.33f);
            rshin.Joint.SetAxisRotation(new EulerAngles.EulerAngles123 { RXDegrees = 83 }.ToQuaternion() * rshin.Joint.GetAxisRotation());
            rshin.CreateDefaultCollisionObject();
            var rshinc = rshin.CollisionObjects[0];
            var rtvartoe = rshin.Children[0].GetAbsoluteTransform();
            rshinc.Radius = rtvartoe.TranslationVector.Y;
            rshin.CollisionObjects[0] = rshinc;

            this.RFoot = this.Bones[this.BoneIndex(BoneNames.LookupKey21)];
            var rfoot = this.RFoot;
            rfoot.Joint.TwistLimits(45f, 90f, 50f, -110f, -90f, -50f, 0.33f);
            rfoot.Joint.SetAxisRotation(Quaternion.Identity);
            rfoot.CreateDefaultCollisionObject();
            var rfootc0 = rfoot.CollisionObjects[0];
            var rfootc0var = rfoot.Children[0].GetAbsoluteTransform();
            // The foot capsule's radius is the Y of the foot's first child. P0 and P1 share X
            // (half the radius) and Y, and a copy with negated X is added, giving two parallel
            // capsules. A radius of 0.06 puts them at ±0.03.
            rfootc0.Radius = rfootc0var.TranslationVector.Y;
            rfootc0.P0.X = rfootc0.Radius * 0.5f;
            rfootc0.P1.X = rfootc0.P0.X;
            rfootc0.P0.Y = rfootc0.P1.Y;
            rfoot.CollisionObjects[0] = rfootc0;

            var rfootc0cpy = rfootc0;
            rfootc0cpy.P0.X = -rfootc0.P0.X;
            rfootc0cpy.P1.X = -rfootc0.P1.X;
            rfoot.CollisionObjects.Add(rfootc0cpy);

            this.LFoot = this.Bones[this.BoneIndex(BoneNames.LookupKey17)];
            var lfoot = this.LFoot;
            lfoot.Joint.TwistLimits(45f, 90f, 50f, -110f, -90f, -50f, 0.33f);
            lfoot.Joint.SetAxisRotation(Quaternion.Identity);
            lfoot.CreateDefaultCollisionObject();
            var lfootc0 = lfoot.CollisionObjects[0];
            var lfootc0var = lfoot.Children[0].GetAbsoluteTransform();
            lfootc0.Radius = lfootc0var.TranslationVector.Y;
            lfootc0.P0.X = lfootc0.Radius * 0.5f;
            lfootc0.P1.X = lfootc0.P0.X;
            lfootc0.P0.Y = lfootc0.P1.Y;
            lfoot.CollisionObjects[0] = lfootc0;

            var lfootc0cpy = lfootc0;
            lfootc0cpy.P0.X = -lfootc0.P0.X;
            lfootc0cpy.P1.X = -lfootc0.P1.X;
            lfoot.CollisionObjects.Add(lfootc0cpy);

            this.RToe = this.Bones[this.BoneIndex(BoneNames.LookupKey22)];
            var drt = this.RToe;
            drt.Joint.TwistLimits(45f, 45f, 180f, -45f, -45f, -180f, 0.33f);
            drt.CreateDefaultCollisionObject();
            var drtc = drt.CollisionObjects[0];
            float rtwidthFactor = 0.5f;
            var drtvar = drt.Children[0].GetAbsoluteTransform();
            // The toe capsule's radius is half its child's height, and both endpoints are lowered
            // to Y = −radius.
            drtc.Radius = rtwidthFactor * drtvar.TranslationVector.Y;
            drtc.P0.Y = -drtc.Radius;
            drtc.P1.Y = -drtc.Radius;
            drt.CollisionObjects[0] = drtc;

            this.LToe = this.Bones[this.BoneIndex(BoneNames.LookupKey18)];
            var dlt = this.LToe;
            dlt.Joint.TwistLimits(45f, 45f, 180f, -45f, -45f, -180f, 0.33f);
            dlt.CreateDefaultCollisionObject();
            var dltc = dlt.CollisionObjects[0];
            float ltwidthFactor = 0.5f;
            var dltvar = dlt.Children[0].GetAbsoluteTransform();
            dltc.Radius = ltwidthFactor * dltvar.TranslationVector.Y;
            dltc.P0.Y = -dltc.Radius;
            dltc.P1.Y = -dltc.Radius;
            dlt.CollisionObjects[0] = dltc;

            // Each limb solver starts at the shoulder or thigh. Once these exist, ResetExtraFields
            // stops being a no-op.
            this.RightArm = new BoneLimitSolver(this.RShoulder);
            this.LeftArm = new BoneLimitSolver(this.LShoulder);
            this.RightLeg = new BoneLimitSolver(this.RThigh);
            this.LeftLeg = new BoneLimitSolver(this.LThigh);

            this.mLimbs.Add(this.RightArm);
            this.mLimbs.Add(this.LeftArm);
            this.mLimbs.Add(this.RightLeg);
            this.mLimbs.Add(this.LeftLeg);

            var MirrorQ = new EulerAngles.EulerAngles123 { RXDegrees = 90f, RZDegrees = -90f }.ToQuaternion();
            this.mRightHandSlot = new BoneAttachment(this.RHand,
                new Vector3(-0.07f, -0.03f, 0f), MirrorQ);

            MirrorQ = new EulerAngles.EulerAngles123 { RXDegrees = 90f, RZDegrees = 90f }.ToQuaternion();
            this.mLeftHandSlot = new BoneAttachment(this.LHand,
                new Vector3(0.07f, -0.03f, 0f), MirrorQ);

            MirrorQ = new EulerAngles.EulerAngles123 { RXDegrees = 90f }.ToQuaternion();
            this.mHeadSlot = new BoneAttachment(this.Head,
                new Vector3(0.0f, 0.210f, 0.050f), MirrorQ);

            // Sums the MassObject masses and keeps copies of each bone's mass object and capsule
            // list as defaults.
            this.defaultMass = 0f;

            for (int b = 0; b < this.Bones.Count; b++)
            {
                if (this.Bones[b].MassObject != null)
                {
                    this.defaultMass += this.Bones[b].MassObject.Mass;
                    this.Bones[b].DefaultMassObject = this.Bones[b].MassObject.Clone();
                }
                if (this.Bones[b].CollisionObjects != null)
                {
                    this.Bones[b].DefaultCollisionObjects = new List<Capsule>();
                    this.Bones[b].DefaultCollisionObjects.AddRange(this.Bones[b].CollisionObjects);
                }
            }

            this.Mass = this.defaultMass;

            // Sets mHeight directly, with no notification and without combining ShapedHeight and
            // Scale.
            this.mHeight = this.DefaultHeight;

            this.ResetExtraFields();

            // Clearing first means re-running the setup does not stack duplicate pairs. Eighteen
            // pairs follow: arms against the torso and head, and legs against each other and the
            // chest.
            mCollisions.Clear();

            AddCollidableObjects(LShoulder, Chest);
            AddCollidableObjects(RShoulder, Chest);

            AddCollidableObjects(LForearm, Head);
            AddCollidableObjects(RForearm, Head);

            AddCollidableObjects(LForearm, Chest);
            AddCollidableObjects(RForearm, Chest);

            AddCollidableObjects(LForearm, MiddleSpine);
            AddCollidableObjects(RForearm, MiddleSpine);

            AddCollidableObjects(LForearm, LowerSpine);
            AddCollidableObjects(RForearm, LowerSpine);

            AddCollidableObjects(LForearm, Root);
            AddCollidableObjects(RForearm, Root);

            AddCollidableObjects(RShin, LShin);
            AddCollidableObjects(RThigh, LThigh);

            AddCollidableObjects(RShin, LThigh);
            AddCollidableObjects(LShin, RThigh);

            AddCollidableObjects(LThigh, Chest);
            AddCollidableObjects(RThigh, Chest);
        }

        /// <summary>
        /// Replaces the joint with a new JointLimits built from the current one, the same step
        /// InitDefaultCharacter applies to leaf bones.
        /// </summary>
        private void ResetJointLimits(Bone3D bone)
        {
            bone.Joint = new JointLimits(bone.Joint);
        }

        /// <summary>
        /// Reads only the T-pose. The ankle height is the right foot's Y, with the maximum at three
        /// times it and the support radius at twice it; for ankle 0.08 that gives 0.24 and 0.16.
        /// The limb solvers then recompute their lengths.
        /// </summary>
        public void ResetExtraFields()
        {
            if (this.RightArm != null)
            {
                this.ankleHeight = this.RFoot.GetAbsoluteTransform(this.TPose).TranslationVector.Y;

                this.maxAnkleHeight = this.ankleHeight * 3f;
                this.toeHeight = this.RToe.GetAbsoluteTransform(this.TPose).TranslationVector.Y;

                this.supportAreaRadius = this.ankleHeight * 2f;

                var p0 = this.RShin.Children[0].GetAbsoluteTransform(this.TPose).TranslationVector;
                var p1 = this.LShin.Children[0].GetAbsoluteTransform(this.TPose).TranslationVector;
                this.supportBaseline = p0 - p1;

                this.RightArm.ComputeLengths();
                this.RightLeg.ComputeLengths();
                this.LeftArm.ComputeLengths();
                this.LeftLeg.ComputeLengths();
            }
        }
        
        /// <summary>
        /// Adds a BonePair for GetCostOfCollision; the same pair can be added twice.
        /// </summary>
        private void AddCollidableObjects(Bone3D b1, Bone3D b2)
        {
            this.mCollisions.Add(new BonePair(b1, b2));
        }

        /// <summary>
        /// Clears the capsules of the bone first, then recurses into each child, so the whole
        /// subtree ends up with empty capsule lists.
        /// </summary>
        private void HandSetup(Bone3D bone)
        {
            bone.CollisionObjects.Clear();
            foreach (var c in bone.Children)
            {
                this.HandSetup(c);
            }
        }
    }
}
