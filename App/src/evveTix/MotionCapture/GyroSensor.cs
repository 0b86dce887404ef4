/*
 * Models one orientation sensor that can be pinned to a bone attachment slot on one of several
 * characters and then used to drive that bone's rotation in a pose. Raw readings arrive through
 * RawOrientation. MatchToWorld or SetWorldOrientation sets a yaw-only rawToWorld correction,
 * CaptureCalibration records the offset between the corrected sensor and the attached bone, and
 * ApplyPose uses that offset to write joint-limited local rotations into a Pose3D. Attachment,
 * local offset, world match and calibration live in fields that the Header property exports and
 * restores, and changes are raised through INotifyPropertyChanged. Changing the slot clears
 * calibration, so CaptureCalibration must run again before ApplyPose.
 */
namespace evveTix.MotionCapture
{
    using SharpDX;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using evveTix.CharacterAnimation;
    using evveTix.EulerAngles;
    using evveTix.MotionCapture.Persistence;
    using System.Collections.ObjectModel;
    using System.Linq;

    public sealed class GyroSensor : INotifyPropertyChanged
    {
        /// <summary>
        /// Slot used when the sensor is not attached to any bone.
        /// </summary>
        private static readonly BoneAttachment DummySlot = new BoneAttachment(new Bone3D(null, ResourceStrings4.GetString(-194628354)), Vector3.Zero, SharpDX.Quaternion.Identity);
        /// <summary>
        /// Wraps the dummy slot as the first selectable target, so "not attached" is chosen through
        /// AttachedToSlot like any real slot; IsAttached detects it by reference to DummySlot.
        /// </summary>
        private static readonly AttachmentTarget NoneTarget = new AttachmentTarget(DummySlot, DummySlot.ParentBone.Name);

        /// <summary>
        /// Private copy of the constructor's array, so later edits to the caller's array do not
        /// change it; Header stores attachment as an index into this copy.
        /// </summary>
        private readonly Character3D[] characters;
        private readonly int index;
        private Color displayColor;
        private bool showAxes;
        /// <summary>
        /// Last reading as reported, before any world correction.
        /// </summary>
        private Quaternion rawOrientation;
        private bool forceRawOrientation;
        private bool isMatchedToWorld;
        private readonly ReadOnlyCollection<AttachmentTarget> availableTargets;
        private bool canUpdatePose;
        private bool applyRotationToNeck;
        private float headToNeckRatio;
        /// <summary>
        /// Offset from corrected sensor orientation to bone world rotation, set by
        /// CaptureCalibration or Header; only used while canUpdatePose is true.
        /// </summary>
        private Quaternion sensorToBoneRotation;
        /// <summary>
        /// Offset from the slot position, kept in the attached bone's rotation frame and reset to
        /// zero whenever the slot changes.
        /// </summary>
        private Vector3 localTranslation = Vector3.Zero;
        /// <summary>
        /// Identity until a world match, so WorldOrientation equals RawOrientation before then.
        /// </summary>
        private Quaternion rawToWorld = SharpDX.Quaternion.Identity;
        private BoneAttachment attachedToSlot = DummySlot;

        public GyroSensor(int index, Character3D[] characters)
        {
            // The index is one-based and feeds the name suffix, the palette choice and the
            // vertical stacking of unattached sensors.
            if (index < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194628480));
            }
            if (characters == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194628453));
            }
            if (characters.Length < 1)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194628458));
            }
            // Null elements are rejected here because building the target list below reads each
            // character's slots.
            if (characters.Any(character => character == null))
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194628428));
            }

            this.index = index;
            this.characters = characters.ToArray();
            // Colors cycle by index modulo palette length; with a four-color palette, sensors 1
            // and 5 would get the same entry.
            displayColor = ColorPalettes.WarmPalette[index % ColorPalettes.WarmPalette.Length];

            bool multipleCharacters = characters.Length > 1;
            // Both formats receive the one-based character number and the bone name; the chosen
            // format decides which of them appear in a target's name.
            string targetNameFormat = multipleCharacters ? ResourceStrings4.GetString(-194628376) : ResourceStrings4.GetString(-194628386);

            // Targets are the none entry followed by every character's slots in order, and a
            // character with a null slot collection adds none; characters with 3 and 2 slots give
            // 6 targets.
            availableTargets = new[] { NoneTarget }
                .Concat(characters.SelectMany((character, characterIndex) =>
                    (character.PropAttachmentSlots ?? new BoneAttachment[0]).Select(slot =>
                        new AttachmentTarget(slot, string.Format(targetNameFormat, characterIndex + 1, slot.ParentBone.Name)))))
                .ToList()
                .AsReadOnly();

            // Set through the property so the default 0.7 split raises its change notification
            // like any later edit.
            HeadToNeckRatio = 0.7f;
        }

        public string Name
        {
            get
            {
                return ResourceStrings4.GetString(-194627829) + index.ToString();
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
        }

        public Color DisplayColor
        {
            get
            {
                return displayColor;
            }
            set
            {
                displayColor = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627819));
            }
        }

        public bool ShowAxes
        {
            get
            {
                return showAxes;
            }
            set
            {
                showAxes = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627784));
            }
        }

        /// <summary>
        /// Gets an enumeration of PropVisualizerModel entries.
        /// </summary>
        public IEnumerable<PropVisualizerModel> PropModels => Enum.GetValues(typeof(PropVisualizerModel)).Cast<PropVisualizerModel>();

        private PropVisualizerModel propDisplayModel = PropVisualizerModel.Default;

        /// <summary>
        /// Gets or sets the prop model to display.  Defaults to PropVisualizerModel.Default.
        /// </summary>
        public PropVisualizerModel PropDisplayModel
        {
            get
            {
                return this.propDisplayModel;
            }
            set
            {
                propDisplayModel = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627785));
            }
        }

        public Quaternion RawOrientation
        {
            get
            {
                return rawOrientation;
            }
            set
            {
                rawOrientation = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627746));
                // The extra notification fires only while matched, the same condition under which
                // GetEffectiveOrientation can return the world-corrected value.
                if (IsMatchedToWorld)
                {
                    NotifyPropertyChange(ResourceStrings4.GetString(-194627741));
                }
                NotifyPropertyChange(ResourceStrings4.GetString(-194627702));
            }
        }

        public Quaternion WorldOrientation
        {
            get
            {
                // Combines the stored yaw correction with the raw reading; the result is used by
                // calibration and pose updates even when ForceRawOrientation is set.
                return rawToWorld * RawOrientation;
            }
        }

        private Quaternion GetEffectiveOrientation()
        {
            // World-corrected only when a match exists and raw display is not forced; otherwise
            // the raw reading is shown and used for Transform.
            if (IsMatchedToWorld && !ForceRawOrientation)
            {
                return WorldOrientation;
            }
            return RawOrientation;
        }

        public string OrientationString
        {
            get
            {
                return new EulerAngles123(GetEffectiveOrientation()).ToString();
            }
        }

        public bool ForceRawOrientation
        {
            get
            {
                return forceRawOrientation;
            }
            set
            {
                forceRawOrientation = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627694));
                NotifyPropertyChange(ResourceStrings4.GetString(-194627652));
                NotifyPropertyChange(ResourceStrings4.GetString(-194627702));
            }
        }

        public Matrix Transform
        {
            get
            {
                Matrix rotation = Matrix.RotationQuaternion(GetEffectiveOrientation());
                Vector3 position;
                // An attached sensor sits at the slot plus its local offset turned by the bone's
                // current world rotation, so the offset follows the bone as it moves.
                if (IsAttached)
                {
                    position = AttachedToSlot.GetTranslation();
                    position = position + Vector3.Transform(localTranslation, GetAttachedBone().WorldRotation);
                }
                else
                {
                    position = characters.First().Root.WorldPosition;
                    // Unattached sensors keep the first character's root X and Z but are stacked
                    // by index on Y; index 3 gives Y = -0.9.
                    position.Y = -0.3f * Index;
                }
                // Rotation is applied first, then translation.
                return rotation * Matrix.Translation(position);
            }
        }

        public void AddTranslation(Vector3 translation)
        {
            // A world-space nudge is turned into the bone's frame with the inverse rotation, so
            // Transform's forward rotation maps it back; when unattached, the offset is stored as
            // given but Transform does not use it.
            if (IsAttached)
            {
                translation = Vector3.Transform(translation, Quaternion.Invert(GetAttachedBone().WorldRotation));
            }
            localTranslation += translation;
        }

        public Quaternion RawToWorld
        {
            get
            {
                return rawToWorld;
            }
        }

        public bool IsMatchedToWorld
        {
            get
            {
                return isMatchedToWorld;
            }
            private set
            {
                isMatchedToWorld = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627643));
                if (value)
                {
                    NotifyPropertyChange(ResourceStrings4.GetString(-194627741));
                }
                NotifyPropertyChange(ResourceStrings4.GetString(-194627702));
            }
        }

        public bool MatchToWorldInverted(Vector3 direction)
        {
            // Matches against the opposite direction by negating it.
            return MatchToWorld(-direction);
        }

        public bool MatchToWorldAtSlot(Vector3 target)
        {
            if (!IsAttached)
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194627604));
            }
            Pose3D currentPose = GetAttachedCharacter().CurrentPose;
            // Throws when the attached character's current pose equals its T-pose apart from
            // translation.
            if (Pose3D.IsSamePoseExcludingTranslation(currentPose, GetAttachedCharacter().TPose))
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194627586));
            }
            // The target direction is measured from the slot's position to the given point.
            return MatchToWorld(target - AttachedToSlot.GetTranslation());
        }

        private bool MatchToWorld(Vector3 direction)
        {
            // The sensor's forward direction is the unit Z axis turned by the raw reading.
            Vector3 sensorForward = Vector3.Transform(Vector3.UnitZ, RawOrientation);
            // Both vectors must lie within 30 degrees of horizontal, meaning 60 to 120 degrees
            // from the up axis; a sensor pitched 45 degrees up is 45 degrees from up, off by 45,
            // so false is returned and nothing changes.
            if (Math.Abs(VectorAngles.AngleBetweenDegrees(sensorForward, Vector3.UnitY) - 90f) > 30f
                || Math.Abs(VectorAngles.AngleBetweenDegrees(direction, Vector3.UnitY) - 90f) > 30f)
            {
                return false;
            }
            // Flattening both vectors onto the XZ plane makes the correction a pure turn about Y,
            // the same form SetWorldOrientation demands.
            sensorForward.Y = 0f;
            direction.Y = 0f;
            rawToWorld = VectorAngles.RotationBetweenVectors(sensorForward, direction);
            IsMatchedToWorld = true;
            return true;
        }

        public void SetWorldOrientation(Quaternion rotation)
        {
            // Only rotations purely about Y are accepted, tested with exact zero comparisons on X
            // and Z.
            if (rotation.X != 0f || rotation.Z != 0f)
            {
                throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194628035));
            }
            rawToWorld = rotation;
            IsMatchedToWorld = true;
        }

        public IEnumerable<AttachmentTarget> AvailableTargets
        {
            get
            {
                return availableTargets;
            }
        }

        public bool IsAttached
        {
            get
            {
                return !ReferenceEquals(AttachedToSlot, DummySlot);
            }
        }

        public BoneAttachment AttachedToSlot
        {
            get
            {
                return attachedToSlot;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(ResourceStrings4.GetString(-194628024));
                }
                // The slot must be one of this sensor's targets by reference, so a slot from a
                // character not given to the constructor is rejected while DummySlot is allowed
                // through NoneTarget.
                if (!AvailableTargets.Any(target => ReferenceEquals(target.Slot, value)))
                {
                    throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194628029));
                }
                // Assigning the current slot again does nothing, keeping calibration and the local
                // offset.
                if (!ReferenceEquals(value, attachedToSlot))
                {
                    attachedToSlot = value;
                    NotifyPropertyChange(ResourceStrings4.GetString(-194628002));
                    NotifyPropertyChange(ResourceStrings4.GetString(-194627997));
                    NotifyPropertyChange(ResourceStrings4.GetString(-194627960));
                    NotifyPropertyChange(ResourceStrings4.GetString(-194627943));
                    // A new slot invalidates calibration and the offset, both measured against the
                    // previous bone.
                    CanUpdatePose = false;
                    localTranslation = Vector3.Zero;
                }
            }
        }

        private Bone3D GetAttachedBone()
        {
            if (AttachedToSlot == null)
            {
                return null;
            }
            return AttachedToSlot.ParentBone;
        }

        private Character3D GetAttachedCharacter()
        {
            if (GetAttachedBone() == null)
            {
                return null;
            }
            return GetAttachedBone().Character;
        }

        public bool CanUpdatePose
        {
            get
            {
                return canUpdatePose;
            }
            private set
            {
                canUpdatePose = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627922));
            }
        }

        public bool AttachedToHead
        {
            get
            {
                // Exact, case-sensitive comparison of the bone name with a resource string.
                return GetAttachedBone().Name == ResourceStrings4.GetString(-194554529);
            }
        }

        public bool ApplyRotationToNeck
        {
            get
            {
                return applyRotationToNeck;
            }
            set
            {
                applyRotationToNeck = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627918));
            }
        }

        public float HeadToNeckRatio
        {
            get
            {
                return headToNeckRatio;
            }
            set
            {
                headToNeckRatio = value;
                NotifyPropertyChange(ResourceStrings4.GetString(-194627876));
            }
        }

        public void CaptureCalibration()
        {
            if (!IsAttached)
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194627604));
            }
            Quaternion boneRotation = GetAttachedBone().WorldRotation;
            Quaternion worldOrientation = WorldOrientation;
            // For unit quaternions the conjugate is the inverse, so WorldOrientation times this
            // offset reproduces the bone's rotation at capture; if the sensor reads identity then,
            // the offset equals that rotation.
            sensorToBoneRotation = Quaternion.Conjugate(worldOrientation) * boneRotation;
            CanUpdatePose = true;
        }

        public void ApplyPose()
        {
            if (!CanUpdatePose)
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194627870));
            }
            // Writes straight into the attached character's live pose.
            ApplyPose(GetAttachedCharacter().CurrentPose);
        }

        public void ApplyPose(Pose3D pose)
        {
            if (pose == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194627849));
            }
            if (!CanUpdatePose)
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194627870));
            }
            // Reapplies the calibration offset to the current reading; while the sensor has not
            // moved since capture this equals the captured bone rotation.
            Quaternion boneWorldRotation = WorldOrientation * sensorToBoneRotation;
            // Converted to a rotation relative to the bone's parent within the given pose.
            Quaternion localRotation = GetAttachedBone().ToLocalRotation(boneWorldRotation, pose);
            // The head case is found by comparing depth with the character's head; when neck
            // sharing is on, the neck gets a (1 - ratio) fraction of the local rotation and the
            // head the rest, so with 0.7 and 50 degrees the neck turns 15 and the head 35 about
            // the same axis.
            if (GetAttachedBone().GetDepth() == GetAttachedCharacter().Head.GetDepth() && ApplyRotationToNeck)
            {
                Quaternion neckRotation = Quaternion.Slerp(Quaternion.Identity, localRotation, 1f - HeadToNeckRatio);
                SetBoneRotation(pose, GetAttachedCharacter().Neck, neckRotation);
                Quaternion headRotation = Quaternion.Slerp(Quaternion.Identity, localRotation, HeadToNeckRatio);
                SetBoneRotation(pose, GetAttachedCharacter().Head, headRotation);
                return;
            }
            SetBoneRotation(pose, GetAttachedBone(), localRotation);
        }

        private void SetBoneRotation(Pose3D pose, Bone3D bone, Quaternion rotation)
        {
            // Joint limits are applied in swing-twist form before storing, and the bone's depth is
            // the slot index into the pose's rotation array.
            Quaternion constrained = bone.Joint.ConstrainRotation(rotation, App.Views.JointLimits.JointLimitsType.SWING_TWIST);
            pose.Rotations[bone.GetDepth()] = constrained;
        }

        public GyroSensorHeader Header
        {
            get
            {
                GyroSensorHeader header = new GyroSensorHeader();
                // The character is stored as its index in the private copy, and 0 when unattached.
                header.CharacterIndex = IsAttached ? Array.IndexOf(characters, GetAttachedCharacter()) : 0;
                header.AttachedToBone = IsAttached ? GetAttachedBone().Name : null;
                // Nullable fields stay null when matching or calibration has not happened, which
                // the setter reads back through HasValue.
                header.RawToWorldRotation = IsMatchedToWorld ? rawToWorld : null;
                header.LocalTranslation = IsAttached ? localTranslation : Vector3.Zero;
                header.SensorToBoneRotation = CanUpdatePose ? sensorToBoneRotation : null;
                header.PropModel = PropDisplayModel;
                header.DisplayColor = DisplayColor;
                header.ShowAxes = ShowAxes;
                header.ApplyRotationToNeck = ApplyRotationToNeck;
                header.HeadToNeckRatio = HeadToNeckRatio;
                return header;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(ResourceStrings4.GetString(-194629374));
                }
                BoneAttachment slot = DummySlot;
                // An out-of-range index yields no character, which leaves the sensor on the dummy
                // slot; bone names are matched ignoring case.
                Character3D character = characters.ElementAtOrDefault(value.CharacterIndex);
                if (!string.IsNullOrEmpty(value.AttachedToBone) && character != null)
                {
                    slot = character.PropAttachmentSlots.FirstOrDefault(s => string.Compare(s.ParentBone.Name, value.AttachedToBone, true) == 0);
                }
                // The slot is assigned first because a slot change clears calibration and the
                // offset; the lines after it then restore both from the header.
                AttachedToSlot = slot;

                if (value.RawToWorldRotation.HasValue)
                {
                    rawToWorld = value.RawToWorldRotation.Value;
                    IsMatchedToWorld = true;
                }
                else
                {
                    IsMatchedToWorld = false;
                }

                localTranslation = value.LocalTranslation;

                if (value.SensorToBoneRotation.HasValue)
                {
                    sensorToBoneRotation = value.SensorToBoneRotation.Value;
                    CanUpdatePose = true;
                }
                else
                {
                    CanUpdatePose = false;
                }

                // Values that are not defined members of the enum fall back to Default.
                PropDisplayModel = PropModels.Contains(value.PropModel) ? value.PropModel : PropVisualizerModel.Default;
                DisplayColor = value.DisplayColor;
                ShowAxes = value.ShowAxes;
                ApplyRotationToNeck = value.ApplyRotationToNeck;
                HeadToNeckRatio = value.HeadToNeckRatio;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChange(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Pairs a slot with the display name built for it in the constructor.
        /// </summary>
        public sealed class AttachmentTarget
        {
            private readonly BoneAttachment slot;
            private readonly string name;

            public AttachmentTarget(BoneAttachment slot, string name)
            {
                this.slot = slot;
                this.name = name;
            }

            public BoneAttachment Slot
            {
                get
                {
                    return slot;
                }
            }

            public string Name
            {
                get
                {
                    return name;
                }
            }
        }

        [Serializable]
        public enum PropVisualizerModel
        {
            [Description("(none)")]
            None = 0,

            [Description("Default (\"Brick\")")]
            Default = 1,

            [Description("PlayStation Move")]
            PsMove = 11,

            Sword = 21,
            Pistol = 22,

            [Description("Pistol (accessory)")]
            PistolAccessory = 23,
        }
    }
}
