/*
 * Transfers poses from a character's bones onto a separate target skeleton, driven by a profile of
 * source-bone to target-bone pairs with swing and twist weights, and saves or loads that profile
 * as XML. Every profile or setting change ends in Rebuild, which regroups the profile, resolves
 * target joints and their weights, sets the skeleton's coordinate scale and offset, and fits a
 * working pose to the character's T-pose. RetargetPose then measures each character bone's
 * rotation change from the T-pose and applies it to the working rotations of its mapped joints,
 * places the root by IK and optionally runs two leg solvers. The per-bone arrays are indexed by
 * GetDepth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;
using SharpDX;

public class MotionRetargeter : IBoneProcessor
{
    public readonly Character3D Character;
    public readonly Skeleton DefaultSkeleton;
    /// <summary>
    /// Slerp fraction used for the extra chains in ApplyExtraChains. This class never assigns it,
    /// so unless a subclass does it keeps the float default 0, which slerps to identity and adds no
    /// swing correction to those chains.
    /// </summary>
    protected float BaseWeight;
    public string Label;
    private string _profileName;
    /// <summary>
    /// Profile items grouped by the character bone that their SourceBone names (matched ignoring
    /// case). ReloadProfile keeps only items whose source and target bones both resolve.
    /// </summary>
    private ILookup<Bone3D, MotionTransferProfileItem> _boneToBoneTable;
    private evveTix.EulerAngles.EulerAngles123 _correctionEulerAngles;
    /// <summary>
    /// Fresh clone of the target skeleton's RefPose on each rebuild.
    /// LoadCoordinateOriginBoneInformation overwrites its translation with the end effector's local
    /// translation.
    /// </summary>
    protected Pose3D ReferencePose;
    /// <summary>
    /// Clone of the character's T-pose taken at construction. ComputeCoordinateScale measures the
    /// character's floor, shoulder and hip heights from it.
    /// </summary>
    protected Pose3D BindPose;
    /// <summary>
    /// World transforms and rotations of the character's T-pose, indexed by bone depth.
    /// RetargetPose measures every incoming pose against AbsoluteRotations.
    /// </summary>
    protected Matrix[] AbsolutePoses;
    protected Quaternion[] AbsoluteRotations;
    /// <summary>
    /// Target pose fitted to the character's T-pose in UpdateRetargetPose. RetargetPose clones it
    /// as the starting point for each frame, so it must be built before any pose is retargeted.
    /// </summary>
    protected Pose3D WorkingPose;
    /// <summary>
    /// Absolute rotations of WorkingPose's joints, indexed by joint depth. Each retargeted joint
    /// rotation is a pose change multiplied onto its entry here.
    /// </summary>
    protected Quaternion[] WorkingRotations;
    protected Matrix[] WorkingMatrices;
    /// <summary>
    /// Per character bone, the mapped joint's position in that bone's T-pose frame. TargetOffsets
    /// carries those positions through the current pose into world space for the leg solvers.
    /// </summary>
    protected Vector3[] LocalOffsets;
    protected Vector3[] TargetOffsets;
    private EditableBoneMap _editableBoneMap;
    /// <summary>
    /// Leg solvers that are created only when the bone map has entries. RetargetPose skips leg IK
    /// while either one is null.
    /// </summary>
    private AsyncPoseSolver _leftLegRotationLimiter;
    private AsyncPoseSolver _rightLegRotationLimiter;

    private readonly Skeleton _skeleton;
    /// <summary>
    /// Replaced by the version read in LoadFromFile, which is 0 when the file's root element or its
    /// version attribute can't be read.
    /// </summary>
    private int _version = 3;
    public bool enableLegIk = true;
    public bool enableShoulderAdjust = true;
    public EulerOrder retargetMode = EulerOrder.Zyx;
    /// <summary>
    /// Slerp fractions for the leg and arm swing corrections in UpdateRetargetPose. 1 aligns fully
    /// with the character's bone directions and 0 keeps the reference pose. A new value only takes
    /// effect at the next rebuild.
    /// </summary>
    public float LegScale = 1.0f;
    public float ArmScale = 1.0f;
    public string XmlNamespace = ResourceStrings4.GetString(-194548867);
    /// <summary>
    /// Each character bone mapped to the target joints resolved from its profile items.
    /// ReloadBoneToBoneMap orders each list with one pass that moves a joint's parent ahead of it
    /// when the parent appears later.
    /// </summary>
    private readonly Dictionary<Bone3D, IReadOnlyList<SkeletonJoint>> _boneToBoneTable_ = new Dictionary<Bone3D, IReadOnlyList<SkeletonJoint>>();
    /// <summary>
    /// Per target joint, the (swing, twist) share of the character bone's rotation that the joint
    /// receives. ReloadBoneToBoneMap fills it and ComputeBoneRotation and GetFirstChainNode read
    /// it.
    /// </summary>
    protected Dictionary<SkeletonJoint, Tuple<float, float>> BoneWeights = new Dictionary<SkeletonJoint, Tuple<float, float>>();
    /// <summary>
    /// Reference size divided by character size. The skeleton's CoordinateSystemScale is set to its
    /// inverse.
    /// </summary>
    public float scaleFactor = 1.0f;

    internal MotionRetargeter(Character3D character, Skeleton skeleton, MotionTransferProfile profile)
    {
        Character = character;
        _skeleton = skeleton;
        // Character and the skeleton must already be set at this point, because ReloadProfile
        // resolves names against both of them.
        ReloadProfile(profile.GetItems());
        BindPose = Character.TPose.Clone();
        // A skeleton with no end effector uses its root bone. The effector then takes the
        // reference pose's translation before the first rebuild.
        if (GetBoneMapping().EndEffector == null)
        {
            GetBoneMapping().EndEffector = GetBoneMapping().RootBone;
        }
        GetBoneMapping().EndEffector.LocalTranslation = GetBoneMapping().RefPose.Translation;
        // Passes true so the editable bone map is created from the profile just loaded, rather
        // than the profile being read back from a map that doesn't exist yet.
        Rebuild(true);
    }

    public void SaveToFile(string profilePath)
    {
        // false overwrites any existing file. The XML is written as ASCII.
        using (var textWriter = new System.IO.StreamWriter(profilePath, false, Encoding.ASCII))
        {
            WriteXml(textWriter);
            textWriter.Close();
        }
    }

    public string SaveToString()
    {
        using (var writer = new System.IO.StringWriter())
        {
            WriteXml(writer);
            return writer.ToString();
        }
    }

    /// <summary>
    /// Builds the whole document in memory. It holds a declaration, a root element carrying the
    /// format version, the root rotation, the leg and arm scales, and one element per profile item.
    /// </summary>
    public void WriteXml(System.IO.TextWriter writer)
    {
        var doc = new System.Xml.XmlDocument();

        System.Xml.XmlDeclaration xmldecl = doc.CreateXmlDeclaration(PROFILE_FORMAT_VERSION_STR, Encoding.ASCII.EncodingName, null);
        doc.AppendChild(xmldecl);

        var root = doc.CreateElement(PROFILE_ROOT);
        // Writes the constant format version, not _version, so a saved file always declares
        // PROFILE_FORMAT_VERSION whatever version was loaded.
        XmlHelpers.AddAttribute(doc, root, VERSION_ATTRIBUTE, PROFILE_FORMAT_VERSION);
        doc.AppendChild(root);

        var eulerElement = doc.CreateElement(EULER_ANGLES);
        root.AppendChild(eulerElement);
        XmlHelpers.WriteRotation(doc, eulerElement, GetRootRotation());

        var settingsElement = doc.CreateElement(PROFILE_SETTINGS);
        XmlHelpers.AddAttribute(doc, settingsElement, SETTING_LEG_CORRECTION, LegScale);
        XmlHelpers.AddAttribute(doc, settingsElement, SETTING_ARM_CORRECTION, ArmScale);
        root.AppendChild(settingsElement);

        // Flattens the lookup, so items come out grouped by character bone in lookup order.
        foreach (MotionTransferProfileItem boneMapping in _boneToBoneTable.SelectMany(kv => kv))
        {
            var boneMappingElement = doc.CreateElement(BONE_MAPPING);
            // Items whose source bone or target bone no longer resolves are left out of the file.
            var boneExists = Character.FindBoneCaseInsensitive(boneMapping.SourceBone) != null;

            var boneTargetFound = GetBoneMapping().FindBone(boneMapping.TargetBone) != null;
            if (boneExists & boneTargetFound)
            {
                XmlHelpers.AddAttribute(doc, boneMappingElement, BONE_MAPPING_SOURCE, boneMapping.SourceBone);
                XmlHelpers.AddAttribute(doc, boneMappingElement, BONE_MAPPING_TARGET, boneMapping.TargetBone);
                XmlHelpers.AddAttribute(doc, boneMappingElement, BONE_MAPPING_SWING_WEIGHT, boneMapping.SwingWeight);
                XmlHelpers.AddAttribute(doc, boneMappingElement, BONE_MAPPING_TWIST_WEIGHT, boneMapping.TwistWeight);

                root.AppendChild(boneMappingElement);
            }
        }

        // Indented output. The declaration node built above is written as part of the document
        // content.
        using (var xmlWriter = System.Xml.XmlWriter.Create(writer, new System.Xml.XmlWriterSettings
        {
            Encoding = Encoding.ASCII,
            Indent = true
        }))
        {
            doc.WriteContentTo(xmlWriter);
            xmlWriter.Close();
        }
    }

    /// <summary>
    /// Returns 0 when the root element isn't the profile root or its version attribute is missing
    /// or not an integer.
    /// </summary>
    public static int ReadVersion(System.IO.TextReader reader)
    {
        var doc = new ProfileXmlReader(reader);
        return doc.GetVersion();
    }

    public static IReadOnlyCollection<MotionTransferProfileItem> ReadProfileItems(System.IO.TextReader reader)
    {
        // Duplicates that differ only in the case of their names are removed and the first one is
        // kept. The reader has already dropped items with a missing name or a negative weight.
        return new ProfileXmlReader(reader).ReadProfileItems().Distinct(ProfileItemComparer.Instance).ToArray();
    }

    /// <summary>
    /// Each reader is parsed once from its own TextReader, so both readers are consumed. Null
    /// settings count as equal to each other.
    /// </summary>
    public static bool AreEquivalent(System.IO.TextReader a, System.IO.TextReader b)
    {
        var doc1 = new ProfileXmlReader(a);
        var doc2 = new ProfileXmlReader(b);

        if (!Equals(doc1.GetVersion(), doc2.GetVersion()))
        {
            return false;
        }

        evveTix.EulerAngles.EulerAngles123? euler = doc1.ReadRootRotation();
        evveTix.EulerAngles.EulerAngles123? otherEuler = doc2.ReadRootRotation();
        if (!Equals(euler, otherEuler))
        {
            return false;
        }

        doc1.ReadScales(out float? legScale, out float? armScale);
        doc2.ReadScales(out float? otherLegScale, out float? otherArmScale);
        if (!Equals(legScale, otherLegScale) || !Equals(armScale, otherArmScale))
        {
            return false;
        }

        // The comparer matches only source and target names ignoring case, so two profiles whose
        // weights differ still count as equivalent.
        var boneMap = new HashSet<MotionTransferProfileItem>(doc1.ReadProfileItems(), ProfileItemComparer.Instance);
        var otherBoneMap = new HashSet<MotionTransferProfileItem>(doc2.ReadProfileItems(), ProfileItemComparer.Instance);
        if (!boneMap.SetEquals(otherBoneMap))
        {
            return false;
        }
        return true;
    }

    public void LoadFromFile(string path)
    {
        using (var textReader = new System.IO.StreamReader(path, Encoding.ASCII))
        {
            LoadFromFile(textReader);
            textReader.Close();
        }
    }

    /// <summary>
    /// Order matters. SetRootRotation rebuilds from the current editable map, and then the file's
    /// items replace the profile. Rebuild(true) then makes a new editable map from those items.
    /// Values missing from the file keep their current settings.
    /// </summary>
    public void LoadFromFile(System.IO.TextReader reader)
    {
        var doc = new ProfileXmlReader(reader);

        SetFormatVersion(doc.GetVersion());

        evveTix.EulerAngles.EulerAngles123? euler = doc.ReadRootRotation();
        if (euler.HasValue)
        {
            SetRootRotation(euler.Value);
        }

        doc.ReadScales(out float? legScale, out float? armScale);
        if (legScale.HasValue)
        {
            LegScale = legScale.Value;
        }
        if (armScale.HasValue)
        {
            ArmScale = armScale.Value;
        }

        ReloadProfile(doc.ReadProfileItems());
        Rebuild(true);
    }

    public int GetFormatVersion()
    {
        return _version;
    }

    private void SetFormatVersion(int version)
    {
        _version = version;
    }

    public string GetProfileName()
    {
        return _profileName;
    }

    protected void SetProfileName(string name)
    {
        _profileName = name;
    }

    /// <summary>
    /// Counts groups in the lookup, which is one group per distinct mapped character bone.
    /// </summary>
    public bool IsEmpty()
    {
        return _boneToBoneTable.Count == 0;
    }

    public evveTix.EulerAngles.EulerAngles123 GetRootRotation()
    {
        return _correctionEulerAngles;
    }

    public void SetRootRotation(evveTix.EulerAngles.EulerAngles123 yp)
    {
        _correctionEulerAngles = yp;
        // The skeleton's coordinate rotation follows the stored angles. The rebuild that follows
        // rereads the profile from the editable map, so pending edits there are applied as well.
        GetBoneMapping().CoordinateSystemRotation = _correctionEulerAngles.ToQuaternion();
        Rebuild();
    }

    public EditableBoneMap EditableBoneMap
    {
        get
        {
            return _editableBoneMap;
        }
        private set
        {
            _editableBoneMap = value;
        }
    }

    /// <summary>
    /// Dedupes by name ignoring case, drops pairs whose source or target bone doesn't resolve, and
    /// groups the rest by character bone. ToLookup enumerates the items right away, so a lazy
    /// source such as GetReferenceProfile is fully read here.
    /// </summary>
    private void ReloadProfile(IEnumerable<MotionTransferProfileItem> items)
    {
        _boneToBoneTable = items.Distinct(ProfileItemComparer.Instance).Where(c =>
                Character.FindBoneCaseInsensitive(c.SourceBone) != null && GetBoneMapping().FindBone(c.TargetBone) != null
                ).ToLookup(FindCharacterBone);
    }

    private void ReloadRefPose()
    {
        ReferencePose = GetBoneMapping().RefPose.Clone();
    }

    /// <summary>
    /// Gives every mapped joint that has children, and whose character bone and joint both have
    /// parents, an axis toward its chain child. Its orientation comes from WorkingPose, so
    /// WorkingPose must already be cloned when this runs.
    /// </summary>
    private void UpdateJointAxes()
    {
        foreach (var d in _boneToBoneTable_)
        {
            Bone3D target = d.Key;
            foreach (SkeletonJoint bone in d.Value)
            {
                if (bone.Children.Count > 0 && target.Parent != null && bone.Parent != null)
                {
                    // When the character bone has children, the chain child is a joint mapped to
                    // this bone or to its first child that is a direct child of this joint.
                    // Otherwise it is the joint's first child. A null or zero-length child falls
                    // back to UnitX.
                    SkeletonJoint child = target.Children.Count > 0 ? ChooseChainBone(target, bone) : bone.Children[0];
                    if (child != null && child.LocalTranslation.Length() > 0f)
                    {
                        bone.Joint.SetDir(child.LocalTranslation);
                    }
                    else
                    {
                        bone.Joint.SetDir(Vector3.UnitX);
                    }
                    bone.Joint.GetDir().Normalize();
                    bone.Joint.SetOrientation(WorkingPose.Rotations[bone.GetDepth()]);
                }
            }
        }
    }

    /// <summary>
    /// Fits WorkingPose to the character's T-pose. Leg, arm and extra chains swing toward the
    /// character's bone directions, feet and toes keep their reference orientation, the root is
    /// moved to keep the left foot's height, and then offsets and joint axis rotations are
    /// recorded.
    /// </summary>
    protected void UpdateRetargetPose()
    {
        AbsolutePoses = Character.ToAbsolutePose(Character.TPose);
        AbsoluteRotations = Character.ToAbsoluteRotations(Character.TPose);
        WorkingPose = ReferencePose.Clone();
        UpdateJointAxes();

        bool hasLeftFoot = _boneToBoneTable_.ContainsKey(Character.LFoot);
        // The left foot's height in the unswung reference pose, compared after the swings to move
        // the root back down or up.
        float toefloor = 0f;
        if (hasLeftFoot)
        {
            Matrix footTransform = GetBoneTransform(Character.LFoot).GetWorldMatrix(WorkingPose);
            toefloor = footTransform.TranslationVector.Y;
        }

        // ApplyChainSwing and AlignClavicle write rotations into the skeleton's CurrentPose, which
        // is set to WorkingPose here.
        GetBoneMapping().CurrentPose = WorkingPose;

        ApplyChainSwing(Character.LThigh, AbsolutePoses, LegScale);
        ApplyChainSwing(Character.LShin, AbsolutePoses, LegScale);
        ApplyChainSwing(Character.RThigh, AbsolutePoses, LegScale);
        ApplyChainSwing(Character.RShin, AbsolutePoses, LegScale);

        AlignClavicle(Character.LClavicle);
        AlignClavicle(Character.RClavicle);

        ApplyChainSwing(Character.LShoulder, AbsolutePoses, ArmScale);
        ApplyChainSwing(Character.LForearm, AbsolutePoses, ArmScale);
        ApplyChainSwing(Character.RShoulder, AbsolutePoses, ArmScale);
        ApplyChainSwing(Character.RForearm, AbsolutePoses, ArmScale);

        ApplyExtraChains();

        // Captured before the foot and toe copies, because CopyReferenceRotations writes into this
        // array.
        WorkingRotations = GetBoneMapping().CreateBoneRotations(WorkingPose);

        // Feet and toes get their reference-pose absolute rotations back, so that swinging the
        // legs doesn't tilt them.
        Quaternion[] refPoseAbsoluteRotations = GetBoneMapping().CreateBoneRotations(ReferencePose);
        CopyReferenceRotations(Character.LFoot, refPoseAbsoluteRotations);
        CopyReferenceRotations(Character.RFoot, refPoseAbsoluteRotations);
        CopyReferenceRotations(Character.LToe, refPoseAbsoluteRotations);
        CopyReferenceRotations(Character.RToe, refPoseAbsoluteRotations);

        if (hasLeftFoot)
        {
            // Keep the character's feet on the floor
            Matrix currentFoot = GetBoneTransform(Character.LFoot).GetWorldMatrix(WorkingPose);
            float toefloorcurrent = currentFoot.TranslationVector.Y;
            // Example: the foot was at 0.0 and is now at 0.1, so diff is -0.1 and the root target
            // moves down by 0.1. The sign follows this formula as written.
            float diff = toefloor - toefloorcurrent;

            Matrix currentRoot = GetBoneMapping().EndEffector.GetWorldMatrix(WorkingPose);
            Vector3 currentPosition = currentRoot.TranslationVector;
            currentPosition.Y += diff;
            // IK moves the end effector to the corrected position in WorkingPose.
            GetBoneMapping().SolveIk(WorkingPose, currentPosition);
        }

        // Recomputed because the IK above changed WorkingPose.
        WorkingRotations = GetBoneMapping().CreateBoneRotations(WorkingPose);
        WorkingMatrices = GetBoneMapping().CreateBoneMatrices(WorkingPose);
        // Sized by bone counts and indexed by GetDepth. When several joints map to one character
        // bone, the last joint written sets that bone's LocalOffsets entry.
        LocalOffsets = new Vector3[Character.Bones.Count];
        TargetOffsets = new Vector3[GetBoneMapping().Bones.Count];

        foreach (var boneMappingList in _boneToBoneTable_)
        {
            Bone3D target = boneMappingList.Key;
            foreach (SkeletonJoint bone in boneMappingList.Value)
            {
                LocalOffsets[target.GetDepth()] = Vector3.TransformCoordinate(WorkingMatrices[bone.GetDepth()].TranslationVector, Matrix.Invert(AbsolutePoses[target.GetDepth()]));
                if (bone.Children.Count > 0 && target.Parent != null && bone.Parent != null)
                {
                    // The character bone parent's T-pose rotation with its joint axis, expressed
                    // relative to the mapped joint's parent's working rotation, becomes the
                    // joint's axis rotation.
                    var parentAbsRot = AbsoluteRotations[target.Parent.GetDepth()] * target.Joint.GetAxisRotation();
                    var currentRot = Quaternion.Invert(WorkingRotations[bone.Parent.GetDepth()]) * parentAbsRot;
                    bone.Joint.SetAxisRotation(currentRot);
                }
            }
        }

        // An empty map leaves no legs to solve, so both solvers are cleared.
        if (_boneToBoneTable_.Count > 0)
        {
            _leftLegRotationLimiter = new AsyncPoseSolver(Character.LeftLeg, this);
            _rightLegRotationLimiter = new AsyncPoseSolver(Character.RightLeg, this);
        }
        else
        {
            _leftLegRotationLimiter = null;
            _rightLegRotationLimiter = null;
        }
    }

    /// <summary>
    /// Rebuilds the joint lists and weights from the profile lookup. A group with several joints
    /// splits the weights by share, and each joint adds the accumulated share of its parent when
    /// that parent is in the same list. Example: parent A with swing 1 and child B with swing 3
    /// give a sum of 4. A gets 0.25 and B gets 0.25 + 0.75 = 1.0.
    /// </summary>
    protected virtual void ReloadBoneToBoneMap()
    {
        _boneToBoneTable_.Clear();
        BoneWeights.Clear();

        foreach (var target in _boneToBoneTable)
        {
            // Each item's TargetBone is resolved in the target skeleton. ReloadProfile already
            // dropped items that don't resolve.
            var bones = target.Select(FindSceneBone).ToList();

            for (int i = 0; i < bones.Count; i++)
            {
                for (int j = i + 1; j < bones.Count; j++)
                {
                    if (bones[i].Parent != null && bones[i].Parent.Name == bones[j].Name)
                    {
                        SkeletonJoint tmp = bones[i];
                        bones[i] = bones[j];
                        bones[j] = tmp;
                        break;
                    }
                }
            }

            _boneToBoneTable_.Add(target.Key, bones);

            // A target mapped alone gets full swing and twist, whatever its weights in the
            // profile, so ComputeBoneRotation returns the pose change unchanged. A target that
            // several source bones map keeps the weights written last.
            if (bones.Count == 1)
            {
                BoneWeights[bones[0]] = new Tuple<float, float>(1, 1);
            }
            else
            {
                float sumOfSwingWeights = target.Sum(c => c.SwingWeight);
                float sumOfTwistWeights = target.Sum(c => c.TwistWeight);

                foreach (SkeletonJoint bone in bones)
                {
                    // Single requires exactly one item in the group whose TargetBone equals the
                    // joint's name, and throws otherwise.
                    MotionTransferProfileItem item = target.Single(c => c.TargetBone == bone.Name);
                    SkeletonJoint mappedBone = bones.SingleOrDefault(_ => bone.Parent != null && _.Name == bone.Parent.Name);
                    Tuple<float, float> stat;
                    // A joint whose parent isn't in the list, or hasn't been weighted yet, starts
                    // from zero. Parent-first ordering is what lets the child add its parent's
                    // share.
                    if (mappedBone == null || !BoneWeights.TryGetValue(mappedBone, out stat))
                    {
                        stat = new Tuple<float, float>(0, 0);
                    }

                    var newStat = new Tuple<float, float>(
                        stat.Item1 + ((sumOfSwingWeights > 0) ? item.SwingWeight / sumOfSwingWeights : 0),
                        stat.Item2 + ((sumOfTwistWeights > 0) ? item.TwistWeight / sumOfTwistWeights : 0));
                    BoneWeights[bone] = newStat;
                }
            }
        }

        // Runs after the map is rebuilt, because the end effector comes from the joint mapped to
        // the character's root.
        LoadCoordinateOriginBoneInformation();
    }

    /// <summary>
    /// The end effector becomes the joint mapped to the character's root bone, and the skeleton
    /// root becomes that joint's root. With no mapping, the first skeleton bone is both.
    /// ReferencePose must already exist, since its translation is set here too.
    /// </summary>
    private void LoadCoordinateOriginBoneInformation()
    {
        GetBoneMapping().EndEffector = GetBoneTransform(Character.Root);
        if (GetBoneMapping().EndEffector == null)
        {
            GetBoneMapping().RootBone = GetBoneMapping().Bones[0];
            GetBoneMapping().EndEffector = GetBoneMapping().RootBone;
        }
        else
        {
            GetBoneMapping().RootBone = GetBoneMapping().EndEffector.GetRoot();
        }

        GetBoneMapping().RefPose.Translation = GetBoneMapping().EndEffector.LocalTranslation;
        ReferencePose.Translation = GetBoneMapping().EndEffector.LocalTranslation;
    }

    /// <summary>
    /// Gathers the first chain joint mapped to the character's root, head, thighs and shoulders,
    /// with null for any unmapped part. A solver then estimates the skeleton's rotation from them.
    /// On success it applies the rotation, which rebuilds everything, and returns true.
    /// </summary>
    public bool DetectRootRotation()
    {
        // An unmapped bone leaves the list null, and GetFirstChainNode returns null for it.
        IReadOnlyList<SkeletonJoint> root; _boneToBoneTable_.TryGetValue(Character.Root, out root);
        IReadOnlyList<SkeletonJoint> head; _boneToBoneTable_.TryGetValue(Character.Head, out head);
        IReadOnlyList<SkeletonJoint> leftLeg; _boneToBoneTable_.TryGetValue(Character.LThigh, out leftLeg);
        IReadOnlyList<SkeletonJoint> rightLeg; _boneToBoneTable_.TryGetValue(Character.RThigh, out rightLeg);
        IReadOnlyList<SkeletonJoint> leftArm; _boneToBoneTable_.TryGetValue(Character.LShoulder, out leftArm);
        IReadOnlyList<SkeletonJoint> rightArm; _boneToBoneTable_.TryGetValue(Character.RShoulder, out rightArm);

        var pose = new BoneAxisSolver(GetBoneMapping());
        pose.SetRoot(GetFirstChainNode(root));
        pose.Head = GetFirstChainNode(head);
        pose.LeftLeg = GetFirstChainNode(leftLeg);
        pose.RightLeg = GetFirstChainNode(rightLeg);
        pose.LeftArm = GetFirstChainNode(leftArm);
        pose.RightArm = GetFirstChainNode(rightArm);

        evveTix.EulerAngles.EulerAngles123? yp = pose.ComputeRotation();
        if (yp.HasValue)
        {
            SetRootRotation(yp.Value);
            return true;
        }

        return false;
    }

    public void Rebuild()
    {
        Rebuild(false);
    }

    /// <summary>
    /// SetRootRotation first rebuilds with the old map and a default rotation. Rebuild(true) then
    /// creates an empty editable map from the now empty lookup.
    /// </summary>
    public void ClearProfile()
    {
        SetRootRotation(new evveTix.EulerAngles.EulerAngles123());
        ReloadProfile(Enumerable.Empty<MotionTransferProfileItem>());

        Rebuild(true);
    }

    /// <summary>
    /// isNew rebuilds the editable map from the lookup, while false rereads the lookup from the
    /// editable map. The remaining steps depend on this order. The bone map and weights must come
    /// before the scale and the working pose that read them, and UpdateCurrentPose needs
    /// WorkingPose and the offsets.
    /// </summary>
    private void Rebuild(bool isNew)
    {
        if (isNew)
        {
            EditableBoneMap = EditableBoneMap.Create(Character, GetBoneMapping(), _boneToBoneTable);
        }
        else
        {
            ReloadProfile(GetReferenceProfile());
        }

        ReloadRefPose();
        ReloadBoneToBoneMap();
        ComputeCoordinateScale();
        UpdateRetargetPose();
        UpdateCurrentPose();
    }

    /// <summary>
    /// Lazily turns every target of every editable entry into a profile item, with the bone names
    /// trimmed.
    /// </summary>
    private IEnumerable<MotionTransferProfileItem> GetReferenceProfile()
    {
        foreach (BoneMapEntry entry in EditableBoneMap)
        {
            string sourceBone = entry.SourceBone.Trim();
            foreach (BoneMapEntry.BoneMapTarget target in entry.Targets)
            {
                yield return new MotionTransferProfileItem
                {
                    SourceBone = sourceBone,
                    TargetBone = target.BoneName.Trim(),
                    SwingWeight = target.SwingWeight,
                    TwistWeight = target.TwistWeight
                };
            }
        }
    }

    /// <summary>
    /// Writes the absolute rotation into WorkingRotations and the matching local rotation into
    /// WorkingPose for each joint mapped to the bone. An unmapped bone changes nothing.
    /// </summary>
    private void CopyReferenceRotations(Bone3D bone, Quaternion[] rotations)
    {
        IReadOnlyList<SkeletonJoint> targetBones;
        if (_boneToBoneTable_.TryGetValue(bone, out targetBones))
        {
            foreach (SkeletonJoint target in targetBones)
            {
                Quaternion rotation = rotations[target.GetDepth()];
                WorkingRotations[target.GetDepth()] = rotation;
                WorkingPose.Rotations[target.GetDepth()] = target.ToLocalRotation(rotation);
            }
        }
    }

    /// <summary>
    /// rootPositions needs at least as many entries as poses. Each entry goes in as the frame's
    /// root position and is replaced by the value that RetargetPose returns through the ref.
    /// </summary>
    public Pose3D[] RetargetPoses(Pose3D[] poses, ref Vector3[] rootPositions)
    {
        var result = new Pose3D[poses.Length];
        for (int i = 0; i < poses.Length; i++)
        {
            Vector3? rootPosition = rootPositions[i];
            result[i] = RetargetPose(poses[i], ref rootPosition);
            rootPositions[i] = rootPosition.Value;
        }
        return result;
    }

    /// <summary>
    /// Every frame is retargeted with a null root position.
    /// </summary>
    public Pose3D[] RetargetPoses(Pose3D[] poses)
    {
        return poses.Select(p => RetargetPose(p)).ToArray();
    }

    /// <summary>
    /// Shows the character's current pose on the skeleton through a full retarget.
    /// </summary>
    private void UpdateCurrentPose()
    {
        GetBoneMapping().CurrentPose = RetargetPose(Character.CurrentPose);
    }

    public Pose3D RetargetPose(Pose3D pose)
    {
        Vector3? rootPosition = null;
        return RetargetPose(pose, ref rootPosition);
    }

    /// <summary>
    /// Each character bone's change in absolute rotation from the T-pose is weighted per joint and
    /// applied to the joint's working absolute rotation. It is then turned into a local rotation
    /// relative to the parent's rotation already in result. The root is then placed by IK and the
    /// leg solvers run.
    /// </summary>
    public Pose3D RetargetPose(Pose3D pose, ref Vector3? rootPosition)
    {
        Quaternion[] absoluteRotations = Character.ToAbsoluteRotations(pose);
        Matrix[] absoluteTransforms = Character.ToAbsolutePose(pose);
        Quaternion[] poseChanges = Pose3D.Diff(AbsoluteRotations, absoluteRotations);
        Pose3D result = WorkingPose.Clone();
        Quaternion[] targetRotations = GetBoneMapping().CreateBoneRotations(result);

        foreach (Bone3D source in Character.Bones)
        {
            if (_boneToBoneTable_.ContainsKey(source))
            {
                foreach (SkeletonJoint bone in _boneToBoneTable_[source])
                {
                    Quaternion poseChange = ComputeBoneRotation(source, bone, pose.Rotations[source.GetDepth()], absoluteRotations, poseChanges[source.GetDepth()]);
                    targetRotations[bone.GetDepth()] = poseChange * WorkingRotations[bone.GetDepth()];
                    Quaternion parentRotation = Quaternion.Identity;
                    // A joint with no parent is made local to the skeleton's coordinate rotation
                    // instead of a parent rotation.
                    if (bone.Parent == null)
                    {
                        parentRotation = Quaternion.Invert(GetBoneMapping().CoordinateSystemRotation);
                    }
                    else
                    {
                        // The parent's world rotation is read from result, so it reflects this
                        // frame only if the parent was written earlier in the loop.
                        parentRotation = Quaternion.Invert(bone.Parent.GetWorldRotation(result));
                    }
                    result.Rotations[bone.GetDepth()] = parentRotation * targetRotations[bone.GetDepth()];
                    // Moves the bone's recorded offset into world space for the leg solvers.
                    TargetOffsets[bone.GetDepth()] = Vector3.TransformCoordinate(LocalOffsets[source.GetDepth()], absoluteTransforms[source.GetDepth()]);
                }
            }
        }

        // The root joint's target position is the character root's local offset carried through
        // the current pose.
        Vector3 refCoordPosition = Vector3.TransformCoordinate(LocalOffsets[Character.Root.GetDepth()], absoluteTransforms[Character.Root.GetDepth()]);
        GetBoneMapping().SolveIk(result, refCoordPosition, ref rootPosition);
        GetBoneMapping().CreateBoneMatrices(result);

        // Both legs are solved concurrently and both are waited on before the rotations are
        // normalized.
        if (enableLegIk && _leftLegRotationLimiter != null && _rightLegRotationLimiter != null)
        {
            _leftLegRotationLimiter.SolveAsync(TargetOffsets, result);
            _rightLegRotationLimiter.SolveAsync(TargetOffsets, result);
            _leftLegRotationLimiter.WaitForCompletion();
            _rightLegRotationLimiter.WaitForCompletion();
        }

        // Normalizing removes drift from the chained quaternion products.
        for (int i = 0; i < result.Rotations.Length; i++)
        {
            result.Rotations[i].Normalize();
        }
        return result;
    }

    /// <summary>
    /// Returns the world rotation change for one mapped joint. Weights of (1, 1) pass the pose
    /// change through unchanged. Otherwise the bone's local rotation is split into swing and twist,
    /// scaled by the weights, limited, and turned back into a change from the T-pose. Example:
    /// swing weight 0.25 keeps a quarter of each swing angle.
    /// </summary>
    private Quaternion ComputeBoneRotation(Bone3D bone, SkeletonJoint target, Quaternion localRotation, Quaternion[] absoluteRotations, Quaternion poseChange)
    {
        float swingWeight = BoneWeights[target].Item1;
        float twistWeight = BoneWeights[target].Item2;
        if (swingWeight == 1f && twistWeight == 1f)
        {
            return poseChange;
        }
        // A zero swing share is treated as full swing and twist. Unlike the (1, 1) case, it still
        // goes through the limited swing-twist path.
        if (swingWeight == 0f)
        {
            swingWeight = 1f;
            twistWeight = 1f;
        }

        SwingTwist swingTwist = bone.Joint.GetSwingAndTwist(localRotation, App.Views.JointLimits.JointLimitsType.SWING_TWIST);
        var weighted = new SwingTwist(swingTwist.Swing1 * swingWeight, swingTwist.Swing2 * swingWeight, swingTwist.Twist * twistWeight);
        Quaternion rotation = bone.Joint.GetExportedLimitedSwingTwistOrientation(weighted);
        // Parent's current absolute rotation times the weighted local rotation times the inverse
        // of the bone's T-pose absolute rotation gives the change relative to the T-pose.
        return (bone.Parent != null ? absoluteRotations[bone.Parent.GetDepth()] : Quaternion.Identity) * rotation * Quaternion.Invert(AbsoluteRotations[bone.GetDepth()]);
    }

    /// <summary>
    /// Does nothing for an unmapped bone. Otherwise only the mapped joint with the largest swing
    /// share is rotated.
    /// </summary>
    protected void ApplyChainSwing(Bone3D bone, Matrix[] absTPoseTransforms, float scale)
    {
        IReadOnlyList<SkeletonJoint> targetBones;
        if (_boneToBoneTable_.TryGetValue(bone, out targetBones))
        {
            SkeletonJoint targetBone = GetFirstChainNode(targetBones);
            GetBoneMapping().CurrentPose.Rotations[targetBone.GetDepth()] = ComputeChainRotation(bone, absTPoseTransforms, targetBone, scale);
        }
    }

    /// <summary>
    /// Needs both the clavicle and its first child mapped. When the reference arm points less than
    /// 90 degrees from straight down, the clavicle is raised by the character's preferred angle for
    /// that arm angle.
    /// </summary>
    protected void AlignClavicle(Bone3D clavicle)
    {
        Bone3D mainChild = clavicle.Children.FirstOrDefault();
        if (mainChild == null) return;
        if (_boneToBoneTable_.TryGetValue(clavicle, out IReadOnlyList<SkeletonJoint> targetClavicles)
            & _boneToBoneTable_.TryGetValue(mainChild, out IReadOnlyList<SkeletonJoint> targetArms))
        {
            SkeletonJoint targetClavicle = GetFirstChainNode(targetClavicles);
            SkeletonJoint targetArm = GetFirstChainNode(targetArms);

            var refDirection = Vector3.Down;
            Quaternion targetArmToWorld = targetArm.GetWorldRotation(ReferencePose);
            Vector3 refArmDirection = Vector3.Transform(targetArm.Joint.GetDir(), targetArmToWorld);
            float angleSpine = VectorAngles.AngleBetween(refDirection, refArmDirection);

            // Arms already at or above horizontal in the reference pose leave the clavicle as it
            // is.
            if (angleSpine < MathUtil.PiOverTwo)
            {
                float preferedClavicleAngle = Character.GetPreferedClavicleAngleInRadians(clavicle, angleSpine);

                var clavicleRotation = new evveTix.EulerAngles.EulerAngles123(0, 0, -preferedClavicleAngle, false);
                Quaternion rotateAlongY = clavicleRotation.ToQuaternion();

                Quaternion clavicleToWorld = targetClavicle.GetWorldRotation(ReferencePose);
                // The extra rotation is applied in world space, and the result is made local to
                // the clavicle's parent joint, which must exist.
                Quaternion currClavicleInWorldSpace = rotateAlongY * clavicleToWorld;

                Quaternion chestToWorld = targetClavicle.Parent.GetWorldRotation(ReferencePose);
                GetBoneMapping().CurrentPose.Rotations[targetClavicle.GetDepth()] = Quaternion.Invert(chestToWorld) * currClavicleInWorldSpace;
            }
        }
    }

    /// <summary>
    /// Resource ids whose strings are looked up as character bone names by ApplyExtraChains.
    /// </summary>
    private static readonly int[] ExtraChainBoneNameIds =
    {
        -194542080, -194542010, -194541958, -194541924, -194541904, -194541868, -194541834,
        -194543318, -194543282, -194543264, -194543228, -194543176, -194543142, -194543106,
        -194542155, -194542583, -194542548, -194542515, -194542496, -194542461, -194542428,
        -194542393, -194542342, -194541797, -194541762, -194541743, -194541710, -194541675
    };

    /// <summary>
    /// Skipped entirely when ArmScale is zero.
    /// </summary>
    protected virtual void ApplyExtraChains()
    {
        if (ArmScale != 0f)
        {
            foreach (int nameId in ExtraChainBoneNameIds)
            {
                ApplyChainSwing(Character[ResourceStrings4.GetString(nameId)], AbsolutePoses, BaseWeight);
            }
        }
    }

    /// <summary>
    /// Finds the rotation that turns the joint's current direction to its first child onto the
    /// character bone's T-pose direction to its first child. It slerps that rotation by scale and
    /// applies it in world space, then returns the result as a rotation local to the joint's
    /// parent. Without children on both sides the joint keeps its current orientation.
    /// </summary>
    protected Quaternion ComputeChainRotation(Bone3D bone, Matrix[] absTPoseTransforms, SkeletonJoint target, float scale)
    {
        Matrix[] tmp = new Matrix[GetBoneMapping().Bones.Count];
        GetBoneMapping().FillBoneMatrices(tmp);

        Vector3 difference;
        Quaternion q = Quaternion.Identity;
        Vector3 diff;
        if (bone.Children.Count > 0)
        {
            if (target.Children.Count > 0)
            {
                diff = absTPoseTransforms[bone.Children[0].GetDepth()].TranslationVector -
                       absTPoseTransforms[bone.GetDepth()].TranslationVector;
                difference =
                    tmp[target.Children[0].GetDepth()].TranslationVector -
                    tmp[target.GetDepth()].TranslationVector;

                // A first child at the joint's own position has no direction, so the second child
                // is used. Without a second child the first child's first child is used, and that
                // grandchild must exist.
                if (difference.Length() == 0)
                {
                    if (target.Children.Count > 1) difference = tmp[target.Children[1].GetDepth()].TranslationVector -
                            tmp[target.GetDepth()].TranslationVector;
                    else difference = tmp[target.Children[0].Children[0].GetDepth()].TranslationVector -
                            tmp[target.GetDepth()].TranslationVector;
                }

                q = VectorAngles.RotationBetweenVectors(difference, diff);
            }
        }
        q.Normalize();

        // Scale 0 gives identity and 1 gives the full correction. For example, 0.5 applied to a 40
        // degree correction turns the joint 20 degrees.
        Quaternion refPlanForOneDirection = Quaternion.Slerp(Quaternion.Identity, q, scale);
        refPlanForOneDirection.Normalize();

        Quaternion addQuaternion = Quaternion.Identity;

        if (target.Parent != null)
        {
            addQuaternion = target.Parent.GetWorldRotation();
        }

        var sourceQuaternion = refPlanForOneDirection * target.GetWorldRotation();

        return Quaternion.Invert(addQuaternion) * sourceQuaternion;
    }

    /// <summary>
    /// Sets the skeleton's coordinate scale and depth offset so both skeletons match in size. The
    /// size is the sum of the shoulder and thigh heights above the toe or foot floor. Example:
    /// character heights 1.4 and 0.9 give 2.3, and reference heights 140 and 90 give 230. That
    /// makes scaleFactor 100 and the scale 0.01.
    /// </summary>
    protected virtual void ComputeCoordinateScale()
    {
        Matrix transform;
        // Reset to unit scale and no offset before measuring.
        GetBoneMapping().CoordinateSystemScale = 1.0f;
        GetBoneMapping().CoordinateSystemTranslation = Vector3.Zero;

        float characterSize = 0f;
        float referenceSize = 0f;
        float characterFloor = 0f;
        float referenceFloor = 0f;
        float characterHipDepth = 0f;
        float referenceHipDepth = 0f;

        // The floor is the left toe when it is mapped, else the left foot, else 0.
        if (_boneToBoneTable_.ContainsKey(Character.LToe))
        {
            Bone3D toe = Character.LToe;
            SkeletonJoint bone1 = GetFirstChainNode(_boneToBoneTable_[toe]);
            transform = toe.GetAbsoluteTransform(BindPose);
            characterFloor = transform.TranslationVector.Y;
            transform = bone1.GetWorldMatrix(ReferencePose);
            referenceFloor = transform.TranslationVector.Y;
        }
        else if (_boneToBoneTable_.ContainsKey(Character.LFoot))
        {
            Bone3D foot = Character.LFoot;
            SkeletonJoint bone1 = GetFirstChainNode(_boneToBoneTable_[foot]);
            transform = foot.GetAbsoluteTransform(BindPose);
            characterFloor = transform.TranslationVector.Y;
            transform = bone1.GetWorldMatrix(ReferencePose);
            referenceFloor = transform.TranslationVector.Y;
        }

        if (enableShoulderAdjust && _boneToBoneTable_.ContainsKey(Character.LShoulder))
        {
            Bone3D shoulder = Character.LShoulder;
            SkeletonJoint bone1 = GetFirstChainNode(_boneToBoneTable_[shoulder]);
            transform = shoulder.GetAbsoluteTransform(BindPose);
            float characterHeight = transform.TranslationVector.Y - characterFloor;
            transform = bone1.GetWorldMatrix(ReferencePose);
            float referenceHeight = transform.TranslationVector.Y - referenceFloor;
            characterSize += characterHeight;
            referenceSize += referenceHeight;
        }

        if (_boneToBoneTable_.ContainsKey(Character.LThigh))
        {
            Bone3D thigh = Character.LThigh;
            SkeletonJoint bone1 = GetFirstChainNode(_boneToBoneTable_[thigh]);
            transform = thigh.GetAbsoluteTransform(BindPose);
            float characterHeight = transform.TranslationVector.Y - characterFloor;
            transform = bone1.GetWorldMatrix(ReferencePose);
            float referenceHeight = transform.TranslationVector.Y - referenceFloor;
            characterSize += characterHeight;
            referenceSize += referenceHeight;
            transform = thigh.GetAbsoluteTransform(BindPose);
            characterHipDepth = transform.TranslationVector.Z;
            transform = bone1.GetWorldMatrix(ReferencePose);
            referenceHipDepth = transform.TranslationVector.Z;
        }

        // With no usable measurements, the reference skeleton's extent is compared with the
        // character's height from the first child of Head to the first child of LToe. Example:
        // extents 60, 170 and 30 give max(18, 170, 9) = 170, and a height of 1.7 gives 100.
        if (characterSize > 0f && referenceSize > 0f)
        {
            scaleFactor = referenceSize / characterSize;
        }
        else
        {
            Matrix[] absolute = GetBoneMapping().CreateBoneMatrices(ReferencePose);
            Vector3 extentMax = new Vector3(float.MinValue);
            Vector3 extentMin = new Vector3(float.MaxValue);
            for (int i = 0; i < GetBoneMapping().Bones.Count; i++)
            {
                Vector3 position = absolute[i].TranslationVector;
                extentMax.X = Math.Max(position.X, extentMax.X);
                extentMax.Y = Math.Max(position.Y, extentMax.Y);
                extentMax.Z = Math.Max(position.Z, extentMax.Z);
                extentMin.X = Math.Min(position.X, extentMin.X);
                extentMin.Y = Math.Min(position.Y, extentMin.Y);
                extentMin.Z = Math.Min(position.Z, extentMin.Z);
            }

            Vector3 size = extentMax - extentMin;
            float xsize = Math.Max(0.3f * size.X, Math.Max(size.Y, 0.3f * size.Z));
            transform = Character.Head.Children[0].GetAbsoluteTransform(Character.TPose);
            float height_head = transform.TranslationVector.Y;
            transform = Character.LToe.Children[0].GetAbsoluteTransform(Character.TPose);
            float height_toes = transform.TranslationVector.Y;
            float height_charactersize = height_head - height_toes;

            if (xsize > 0)
            {
                scaleFactor = xsize / height_charactersize;
            }
            else
            {
                // With no extent, the first nonzero size of the bounds is used, or failing that
                // the character height itself, which gives a factor of 1.
                Vector3 boundsSize = GetBoneMapping().Bounds.Maximum - GetBoneMapping().Bounds.Minimum;
                float charactersize = boundsSize.Y;
                if (charactersize == 0)
                    charactersize = boundsSize.X;
                if (charactersize == 0)
                    charactersize = boundsSize.Z;
                if (charactersize == 0)
                    charactersize = height_charactersize;

                scaleFactor = charactersize / height_charactersize;
            }
        }

        GetBoneMapping().CoordinateSystemScale = 1.0f / scaleFactor;
        // The reference hip depth is converted into character units, so the Z offset lines the two
        // hips up in depth.
        referenceHipDepth *= GetBoneMapping().CoordinateSystemScale;

        Vector3 nuOffset = Vector3.Zero;
        nuOffset.Z = characterHipDepth - referenceHipDepth;
        GetBoneMapping().CoordinateSystemTranslation = nuOffset;
    }

    /// <summary>
    /// Returns a joint mapped to the character bone that is a direct child of bone2. Failing that,
    /// it tries the joints mapped to the bone's first child, and if none of them is a child it
    /// returns their first chain node. Returns null when the bone is unmapped or nothing matches.
    /// </summary>
    protected SkeletonJoint ChooseChainBone(Bone3D bone, SkeletonJoint bone2)
    {
        if (_boneToBoneTable_.TryGetValue(bone, out IReadOnlyList<SkeletonJoint> targetBones))
        {
            SkeletonJoint zeroBone = FindMatchingChild(bone2, targetBones);
            if (zeroBone == null)
            {
                if (bone.Children.Count > 0 && _boneToBoneTable_.TryGetValue(bone.Children[0], out targetBones))
                {
                    zeroBone = FindMatchingChild(bone2, targetBones);
                    if (zeroBone == null) return GetFirstChainNode(targetBones);
                }
            }
            return zeroBone;
        }
        return null;
    }

    /// <summary>
    /// Matches by name only and skips searchBone itself. The first pool joint, in pool order, that
    /// is a direct child wins.
    /// </summary>
    protected SkeletonJoint FindMatchingChild(SkeletonJoint searchBone, IReadOnlyList<SkeletonJoint> childPool)
    {
        foreach (SkeletonJoint cBone in childPool)
        {
            if (cBone.Name == searchBone.Name) continue;
            foreach (SkeletonJoint child in searchBone.Children)
            {
                if (child.Name == cBone.Name)
                {
                    return cBone;
                }
            }
        }
        return null;
    }

    public bool CanRetargetTo(Skeleton skeleton)
    {
        if (skeleton == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194532188));
        }
        // An empty profile gives true.
        return AllTargetsExist(skeleton, _boneToBoneTable.SelectMany(_ => _));
    }

    public static bool AllTargetsExist(Skeleton skeleton, IEnumerable<MotionTransferProfileItem> boneMap)
    {
        if (skeleton == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194532161));
        }
        return boneMap.All(curve => skeleton.FindBone(curve.TargetBone) != null);
    }

    public bool IsSupported()
    {
        return true;
    }

    /// <summary>
    /// True when the end effector is at a different depth from the skeleton root.
    /// </summary>
    public bool HasRootOffset()
    {
        if (GetBoneMapping() == null)
            return false;

        return GetBoneMapping().EndEffector.GetDepth() != GetBoneMapping().RootBone.GetDepth();
    }

    /// <summary>
    /// Returns the target skeleton from the constructor, through which all mapping reads go.
    /// </summary>
    public Skeleton GetBoneMapping()
    {
        return _skeleton;
    }

    public bool HasBone(Bone3D bone)
    {
        return _boneToBoneTable_.ContainsKey(bone);
    }

    public SkeletonJoint GetBoneTransform(Bone3D bone)
    {
        IReadOnlyList<SkeletonJoint> targetBones;
        if (!_boneToBoneTable_.TryGetValue(bone, out targetBones))
        {
            return null;
        }
        return GetFirstChainNode(targetBones);
    }

    /// <summary>
    /// One joint is returned as is. For several joints, the first with the largest swing share is
    /// returned, so shares of 0.25 and 1.0 pick the second. An empty list makes First throw, and
    /// every joint must have an entry in BoneWeights.
    /// </summary>
    protected SkeletonJoint GetFirstChainNode(IReadOnlyList<SkeletonJoint> nodes)
    {
        if (nodes == null)
        {
            return null;
        }
        if (nodes.Count != 1)
        {
            return nodes.First(n => BoneWeights[n].Item1 == nodes.Max(x => BoneWeights[x].Item1));
        }
        return nodes[0];
    }

    /// <summary>
    /// returns a bone in the character corresponding to the bone name specified in the profile
    /// </summary>
    private Bone3D FindCharacterBone(MotionTransferProfileItem bonePair)
    {
        return Character.FindBoneCaseInsensitive(bonePair.SourceBone);
    }

    /// <summary>
    /// returns a joint in the target skeleton corresponding to the bone name specified in the profile
    /// </summary>
    private SkeletonJoint FindSceneBone(MotionTransferProfileItem bonePair)
    {
        return GetBoneMapping().FindBone(bonePair.TargetBone);
    }

    /// <summary>
    /// Element and attribute names are fetched from resources on each access. WriteXml and
    /// ProfileXmlReader both use them, so a saved file reads back.
    /// </summary>
    private static string PROFILE_ROOT => ResourceStrings4.GetString(-194532273);
    private static string VERSION_ATTRIBUTE => ResourceStrings4.GetString(-194549777);
    private static string EULER_ANGLES => ResourceStrings4.GetString(-194532245);
    private static string PROFILE_SETTINGS => ResourceStrings4.GetString(-194532226);
    private static string SETTING_LEG_CORRECTION => ResourceStrings4.GetString(-194532220);
    private static string SETTING_ARM_CORRECTION => ResourceStrings4.GetString(-194532193);
    private static string BONE_MAPPING => ResourceStrings4.GetString(-194532350);
    private static string BONE_MAPPING_SOURCE => ResourceStrings4.GetString(-194532307);
    private static string BONE_MAPPING_TARGET => ResourceStrings4.GetString(-194532290);
    private static string BONE_MAPPING_SWING_WEIGHT => ResourceStrings4.GetString(-194536272);
    private static string BONE_MAPPING_TWIST_WEIGHT => ResourceStrings4.GetString(-194536227);
    private static string ATTRIBUTE_SELECTOR => ResourceStrings4.GetString(-194532332);
    private static string PROFILE_FORMAT_VERSION_STR => ResourceStrings4.GetString(-194532182);
    const int PROFILE_FORMAT_VERSION = 3;

    #region Nested Types

    /// <summary>
    /// Treats profile items as equal when their source and target names match ignoring case.
    /// Weights are ignored.
    /// </summary>
    private sealed class ProfileItemComparer : IEqualityComparer<MotionTransferProfileItem>
    {
        public static readonly ProfileItemComparer Instance = new ProfileItemComparer();

        public bool Equals(MotionTransferProfileItem a, MotionTransferProfileItem b)
        {
            // Covers the same instance, and also both being null.
            if (a == b)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            return string.Equals(a.SourceBone, b.SourceBone, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(a.TargetBone, b.TargetBone, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(MotionTransferProfileItem item)
        {
            // Hashes lowercased names so that names equal ignoring case hash alike. A null item or
            // name contributes 0.
            int sourceHash = (item?.SourceBone?.ToLowerInvariant()?.GetHashCode()).GetValueOrDefault();
            int targetHash = (item?.TargetBone?.ToLowerInvariant()?.GetHashCode()).GetValueOrDefault();
            return sourceHash ^ targetHash;
        }
    }

    /// <summary>
    /// Reads a profile document through an XPath navigator that sits on the root element. Every
    /// query below selects children of that element within the root's namespace.
    /// </summary>
    private sealed class ProfileXmlReader
    {
        private readonly System.Xml.XPath.XPathNavigator _doc;
        private readonly string _ns;
        private readonly int _version;

        public ProfileXmlReader(System.IO.TextReader reader)
        {
            System.Xml.XPath.XPathDocument document = new System.Xml.XPath.XPathDocument(reader);
            _doc = document.CreateNavigator();
            _doc.MoveToChild(System.Xml.XPath.XPathNodeType.Element);
            _ns = string.Empty;
            _version = 0;

            // Without attributes on the root, the namespace stays empty and the version stays 0.
            if (_doc.HasAttributes)
            {
                _ns = _doc.NamespaceURI;
                int tmp;
                // The version counts only when the root element is the profile root and its
                // version attribute parses as an integer.
                if (_doc.LocalName == PROFILE_ROOT && int.TryParse(_doc.GetAttribute(VERSION_ATTRIBUTE, _ns), out tmp))
                {
                    _version = tmp;
                }
            }
        }

        public int GetVersion()
        {
            return _version;
        }

        /// <summary>
        /// Reads only the first rotation element and returns null when there isn't one.
        /// </summary>
        public evveTix.EulerAngles.EulerAngles123? ReadRootRotation()
        {
            System.Xml.XPath.XPathNodeIterator euler = _doc.SelectChildren(EULER_ANGLES, _ns);
            if (euler.MoveNext())
            {
                return XmlHelpers.ReadEulerAngles(euler.Current, _ns);
            }
            return null;
        }

        /// <summary>
        /// Reads only the first settings element. Each selected node is matched by name, and a
        /// repeated name keeps its last value. A missing setting stays null.
        /// </summary>
        public void ReadScales(out float? legScale, out float? armScale)
        {
            legScale = null;
            armScale = null;

            System.Xml.XPath.XPathNodeIterator settings = _doc.SelectChildren(PROFILE_SETTINGS, _ns);
            if (settings.MoveNext())
            {
                System.Xml.XPath.XPathNodeIterator nodeIterator = settings.Current.Select(ATTRIBUTE_SELECTOR);
                while (nodeIterator.MoveNext())
                {
                    string name = nodeIterator.Current.Name;
                    if (name == SETTING_LEG_CORRECTION)
                    {
                        legScale = XmlHelpers.ParseFloat(nodeIterator.Current.Value);
                    }
                    else if (name == SETTING_ARM_CORRECTION)
                    {
                        armScale = XmlHelpers.ParseFloat(nodeIterator.Current.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy, so each enumeration walks the document again. Weights default to 1, and an empty
        /// weight value keeps that default. Names are trimmed, and a blank name becomes null.
        /// </summary>
        public IEnumerable<MotionTransferProfileItem> ReadProfileItems()
        {
            System.Xml.XPath.XPathNodeIterator mappings = _doc.SelectChildren(BONE_MAPPING, _ns);
            while (mappings.MoveNext())
            {
                System.Xml.XPath.XPathNodeIterator nodeIterator = mappings.Current.Select(ATTRIBUTE_SELECTOR);
                string sourceBone = null;
                string targetBone = null;
                float swingWeight = 1;
                float twistWeight = 1;
                while (nodeIterator.MoveNext())
                {
                    string name = nodeIterator.Current.Name;
                    if (name == BONE_MAPPING_SOURCE)
                    {
                        sourceBone = nodeIterator.Current.Value?.Trim();
                        // After trimming, a whitespace-only name is empty, and it becomes null
                        // here.
                        switch (sourceBone)
                        {
                            case "":
                                sourceBone = null;
                                break;
                        }
                    }
                    else if (name == BONE_MAPPING_TARGET)
                    {
                        targetBone = nodeIterator.Current.Value?.Trim();
                        switch (targetBone)
                        {
                            case "":
                                targetBone = null;
                                break;
                        }
                    }
                    else if (name == BONE_MAPPING_SWING_WEIGHT)
                    {
                        if (!string.IsNullOrEmpty(nodeIterator.Current.Value))
                        {
                            swingWeight = XmlHelpers.ParseFloat(nodeIterator.Current.Value);
                        }
                    }
                    else if (name == BONE_MAPPING_TWIST_WEIGHT)
                    {
                        if (!string.IsNullOrEmpty(nodeIterator.Current.Value))
                        {
                            twistWeight = XmlHelpers.ParseFloat(nodeIterator.Current.Value);
                        }
                    }
                }

                // Mappings with a missing name or a negative weight, such as a swing of -0.5, are
                // skipped without an error.
                if (sourceBone != null && targetBone != null && swingWeight >= 0 && twistWeight >= 0)
                {
                    yield return new MotionTransferProfileItem
                    {
                        SourceBone = sourceBone,
                        TargetBone = targetBone,
                        SwingWeight = swingWeight,
                        TwistWeight = twistWeight
                    };
                }
            }
        }
    }

    #endregion
}
