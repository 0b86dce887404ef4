/*
 * Defines four MotionRetargeter subclasses. Each one pairs a source Character3D with a fixed
 * target skeleton and with a MotionTransferProfile of source-bone to target-name entries, and
 * passes both to the base constructor. The target skeletons come from an embedded stream, from a
 * file next to the assembly, or are built from the source character itself with all rotations
 * reset to identity. Each constructor then adjusts the base retargeter, for example the root
 * rotation, the namespace string, the leg IK flag, the coordinate scale or the reference-pose
 * rotations. One class also overrides ReloadBoneToBoneMap to change the second weight of eight
 * extra limb targets after the base rebuild runs.
 */
using System;
using System.Collections.Generic;

namespace evveTix.CharacterAnimation.MotionTransfer
{
    /// <summary>
    /// The Description attribute carries the display label for this retargeter. The base receives a
    /// skeleton loaded from an embedded resource and a hand-written bone map.
    /// </summary>
    [System.ComponentModel.Description("UE4 Mannequin")]
    public class UnrealEngine4Profile : MotionRetargeter
    {
        /// <summary>
        /// Both helpers run inside the base-constructor call, before this instance exists, so they
        /// can use only the sourceCharacter argument and no instance state.
        /// </summary>
        public UnrealEngine4Profile(Character3D sourceCharacter)
            : base(sourceCharacter, LoadStandardRefPose(), BuildUnrealBoneMap(sourceCharacter))
        {
            // The first Euler angle is Math.PI / -2, about -1.5708 radians (-90 degrees), and the
            // other two are zero. It is applied after the base constructor has already taken the
            // skeleton and the map.
            SetRootRotation(new EulerAngles.EulerAngles123((float)Math.PI / -2, 0, 0, false));
            // The MetaHuman profile below reads the same resource id, so both retargeters get the
            // same XmlNamespace value.
            XmlNamespace = ResourceStrings4.GetString(-194547177);
        }

        /// <summary>
        /// Each call creates a new builder and loads the embedded stream again, so every retargeter
        /// gets the result of a separate load.
        /// </summary>
        private static Skeleton LoadStandardRefPose()
        {
            var stream = EmbeddedResourceLoader.OpenStream(ResourceStrings4.GetString(-194532904));
            var store = new EndorphinCharacterBuilder();
            // The second Load argument is passed as null. The rig is read only after Load returns.
            store.Load(stream, null);

            return store.GetRig();
        }

        /// <summary>
        /// Entries follow a fixed order: root and spine chain, then the left and right legs, then
        /// the left arm with its hand entries, then the right arm with its hand entries. Each call
        /// passes a source bone, a target name and two numbers. Most entries pass 1, 1, while every
        /// thigh, shin, shoulder and forearm is added a second time with 0 as the third number.
        /// </summary>
        internal static MotionTransferProfile BuildUnrealBoneMap(Character3D a)
        {
            MotionTransferProfile map = new MotionTransferProfile();
            // Every target name here is a ResourceStrings4 lookup. Changing an id changes which
            // target bone the entry is mapped to.
            map.AddItem(a.Root, ResourceStrings4.GetString(-194538123), 1, 1);
            map.AddItem(a.LowerSpine, ResourceStrings4.GetString(-194538110), 1, 1);
            map.AddItem(a.Chest, ResourceStrings4.GetString(-194538095), 1, 1);
            map.AddItem(a.Neck, ResourceStrings4.GetString(-194538019), 1, 1);
            map.AddItem(a.Head, ResourceStrings4.GetString(-194560257), 1, 1);
            map.AddItem(a.LThigh, ResourceStrings4.GetString(-194538005), 1, 1);
            // This is the second entry for the same source bone LThigh. It differs from the one
            // above only in its target name and its third argument of 0.
            map.AddItem(a.LThigh, ResourceStrings4.GetString(-194537991), 0, 1);
            map.AddItem(a.LShin, ResourceStrings4.GetString(-194538473), 1, 1);
            map.AddItem(a.LShin, ResourceStrings4.GetString(-194538460), 0, 1);
            map.AddItem(a.LFoot, ResourceStrings4.GetString(-194538416), 1, 1);
            map.AddItem(a.LToe, ResourceStrings4.GetString(-194538387), 1, 1);
            map.AddItem(a.RThigh, ResourceStrings4.GetString(-194538374), 1, 1);
            map.AddItem(a.RThigh, ResourceStrings4.GetString(-194538360), 0, 1);
            map.AddItem(a.RShin, ResourceStrings4.GetString(-194538330), 1, 1);
            map.AddItem(a.RShin, ResourceStrings4.GetString(-194538317), 0, 1);
            map.AddItem(a.RFoot, ResourceStrings4.GetString(-194538257), 1, 1);
            map.AddItem(a.RToe, ResourceStrings4.GetString(-194538244), 1, 1);
            map.AddItem(a.LClavicle, ResourceStrings4.GetString(-194537719), 1, 1);
            map.AddItem(a.LShoulder, ResourceStrings4.GetString(-194537702), 1, 1);
            map.AddItem(a.LShoulder, ResourceStrings4.GetString(-194537685), 0, 1);
            map.AddItem(a.LForearm, ResourceStrings4.GetString(-194537633), 1, 1);
            map.AddItem(a.LForearm, ResourceStrings4.GetString(-194537632), 0, 1);
            map.AddItem(a.LHand, ResourceStrings4.GetString(-194537580), 1, 1);
            // From here to the right clavicle, source bones are looked up through the character's
            // string indexer rather than a named property. That gives 15 left-side entries, and
            // the same key ids are used in GetBoneNameMap and in the MetaHuman map.
            map.AddItem(a[ResourceStrings4.GetString(-194542548)], ResourceStrings4.GetString(-194537526), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542515)], ResourceStrings4.GetString(-194537509), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542496)], ResourceStrings4.GetString(-194532889), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542461)], ResourceStrings4.GetString(-194537482), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542428)], ResourceStrings4.GetString(-194537960), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542393)], ResourceStrings4.GetString(-194533368), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542342)], ResourceStrings4.GetString(-194537934), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541797)], ResourceStrings4.GetString(-194537918), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541762)], ResourceStrings4.GetString(-194533350), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541743)], ResourceStrings4.GetString(-194537861), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541710)], ResourceStrings4.GetString(-194537844), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541675)], ResourceStrings4.GetString(-194533334), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542155)], ResourceStrings4.GetString(-194537827), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542122)], ResourceStrings4.GetString(-194537810), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542583)], ResourceStrings4.GetString(-194533317), 1, 1);
            // The right side repeats the left-side pattern: clavicle, shoulder twice, forearm
            // twice and hand, then 15 indexer entries.
            map.AddItem(a.RClavicle, ResourceStrings4.GetString(-194537793), 1, 1);
            map.AddItem(a.RShoulder, ResourceStrings4.GetString(-194537792), 1, 1);
            map.AddItem(a.RShoulder, ResourceStrings4.GetString(-194537775), 0, 1);
            map.AddItem(a.RForearm, ResourceStrings4.GetString(-194539259), 1, 1);
            map.AddItem(a.RForearm, ResourceStrings4.GetString(-194539242), 0, 1);
            map.AddItem(a.RHand, ResourceStrings4.GetString(-194539174), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541958)], ResourceStrings4.GetString(-194539152), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541924)], ResourceStrings4.GetString(-194539135), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541904)], ResourceStrings4.GetString(-194533300), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541868)], ResourceStrings4.GetString(-194539076), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541834)], ResourceStrings4.GetString(-194539058), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543318)], ResourceStrings4.GetString(-194533283), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543282)], ResourceStrings4.GetString(-194539016), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543264)], ResourceStrings4.GetString(-194539512), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543228)], ResourceStrings4.GetString(-194533265), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543176)], ResourceStrings4.GetString(-194539487), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543142)], ResourceStrings4.GetString(-194539470), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543106)], ResourceStrings4.GetString(-194533249), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542080)], ResourceStrings4.GetString(-194539453), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542046)], ResourceStrings4.GetString(-194539436), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542010)], ResourceStrings4.GetString(-194533248), 1, 1);
            return map;
        }
    }

    /// <summary>
    /// The label for a retargeter whose target skeleton is built from the source character itself
    /// rather than loaded from a resource.
    /// </summary>
    [System.ComponentModel.Description("Motion Builder")]
    public class MotionBuilderExportProfile : MotionRetargeter
    {
        /// <summary>
        /// The base-constructor call builds the renamed skeleton once directly. LoadProfileItems
        /// then builds it a second time for itself, so the profile entries name bones of that
        /// second build.
        /// </summary>
        public MotionBuilderExportProfile(Character3D sourceCharacter)
            : base(sourceCharacter, LoadBoneNameMapping(sourceCharacter), LoadProfileItems(sourceCharacter))
        {
            // Clears the base enableLegIk flag for this profile. Nothing else in this class reads
            // it.
            enableLegIk = false;
            SetProfileName(ResourceStrings4.GetString(-194539419));
        }

        /// <summary>
        /// Builds a copy of the source skeleton with renamed bones. It then flattens the reference
        /// pose so that every rotation is identity while every bone keeps its bind-pose world
        /// position. This works because each bone's offset becomes its world position minus its
        /// parent's.
        /// </summary>
        private static Skeleton LoadBoneNameMapping(Character3D a)
        {
            // GetBoneNameMap supplies the renaming. Source bones are matched by their Name, or by
            // the literal string keys for the hand entries.
            Skeleton output = SkeletonHelper.BuildSkeleton(a, GetBoneNameMap(a));
            // World matrices must be captured from the reference pose before rotations are cleared
            // below. Taken afterwards, they would reflect identity rotations and the original bone
            // positions would be lost.
            var worldBindPose = output.CreateBoneMatrices(output.RefPose);
            // A scale of 1 means the copied translations are used as-is, with no unit conversion.
            output.CoordinateSystemScale = 1f;
            output.RefPose.SetRotationsToIdentity();
            for (int i = 0; i < output.Bones.Count; i++)
            {
                var bone = output.Bones[i];
                if (bone.Parent == null)
                {
                    // A root bone has no parent, so its local offset is simply its world position.
                    bone.LocalTranslation = worldBindPose[i].TranslationVector;
                }
                else
                {
                    // The parent's GetDepth() result is used as its index into worldBindPose.
                    var pi = bone.Parent.GetDepth();
                    // With identity rotations, the local offset is the world difference. For
                    // example, a parent at (0,100,0) and a child at (0,150,10) give the child a
                    // LocalTranslation of (0,50,10).
                    bone.LocalTranslation = worldBindPose[i].TranslationVector - worldBindPose[pi].TranslationVector;
                }

                // The joint orientation is reset as well, so the offsets alone place each bone and
                // no leftover rotation skews the chain.
                bone.Joint.SetOrientation(SharpDX.Quaternion.Identity);
            }

            // The pose translation takes the world position of bone 0 from the matrices captured
            // before the reset.
            output.RefPose.Translation = worldBindPose[0].TranslationVector;
            // The current pose starts as a clone of the flattened reference pose.
            output.CurrentPose = output.RefPose.Clone();
            return output;
        }

        /// <summary>
        /// Maps source bone names to target names, with 52 entries. Dictionary.Add throws
        /// ArgumentException on a duplicate key, so two source bones sharing a Name, or a literal
        /// key equal to one of those names, makes this throw. Unlike the hand-written profiles,
        /// this map includes MiddleSpine.
        /// </summary>
        public static IReadOnlyDictionary<string, string> GetBoneNameMap(Character3D sourceCharacter)
        {
            var a = new Dictionary<string, string>();
            a.Add(sourceCharacter.Root.Name, ResourceStrings4.GetString(-194540846));
            a.Add(sourceCharacter.LowerSpine.Name, ResourceStrings4.GetString(-194539404));
            a.Add(sourceCharacter.MiddleSpine.Name, ResourceStrings4.GetString(-194539392));
            a.Add(sourceCharacter.Chest.Name, ResourceStrings4.GetString(-194539363));
            a.Add(sourceCharacter.Neck.Name, ResourceStrings4.GetString(-194554518));
            a.Add(sourceCharacter.Head.Name, ResourceStrings4.GetString(-194554529));
            a.Add(sourceCharacter.LThigh.Name, ResourceStrings4.GetString(-194539350));
            a.Add(sourceCharacter.LShin.Name, ResourceStrings4.GetString(-194539334));
            a.Add(sourceCharacter.LFoot.Name, ResourceStrings4.GetString(-194539320));
            a.Add(sourceCharacter.LToe.Name, ResourceStrings4.GetString(-194539321));
            a.Add(sourceCharacter.RThigh.Name, ResourceStrings4.GetString(-194539287));
            a.Add(sourceCharacter.RShin.Name, ResourceStrings4.GetString(-194539270));
            a.Add(sourceCharacter.RFoot.Name, ResourceStrings4.GetString(-194538743));
            a.Add(sourceCharacter.RToe.Name, ResourceStrings4.GetString(-194538727));

            a.Add(sourceCharacter.LClavicle.Name, ResourceStrings4.GetString(-194542206));
            a.Add(sourceCharacter.LShoulder.Name, ResourceStrings4.GetString(-194538708));
            a.Add(sourceCharacter.LForearm.Name, ResourceStrings4.GetString(-194538694));
            a.Add(sourceCharacter.LHand.Name, ResourceStrings4.GetString(-194538676));
            // Hand entries are keyed by the same resource ids that the other profiles pass to the
            // character indexer, rather than by a bone's Name.
            a.Add(ResourceStrings4.GetString(-194542155), ResourceStrings4.GetString(-194538661));
            a.Add(ResourceStrings4.GetString(-194542122), ResourceStrings4.GetString(-194538656));
            a.Add(ResourceStrings4.GetString(-194542583), ResourceStrings4.GetString(-194538635));
            a.Add(ResourceStrings4.GetString(-194542548), ResourceStrings4.GetString(-194538598));
            a.Add(ResourceStrings4.GetString(-194542515), ResourceStrings4.GetString(-194538577));
            a.Add(ResourceStrings4.GetString(-194542496), ResourceStrings4.GetString(-194538572));
            a.Add(ResourceStrings4.GetString(-194542461), ResourceStrings4.GetString(-194538535));
            a.Add(ResourceStrings4.GetString(-194542428), ResourceStrings4.GetString(-194538513));
            a.Add(ResourceStrings4.GetString(-194542393), ResourceStrings4.GetString(-194538507));
            a.Add(ResourceStrings4.GetString(-194542342), ResourceStrings4.GetString(-194538981));
            a.Add(ResourceStrings4.GetString(-194541797), ResourceStrings4.GetString(-194538961));
            a.Add(ResourceStrings4.GetString(-194541762), ResourceStrings4.GetString(-194538957));
            a.Add(ResourceStrings4.GetString(-194541743), ResourceStrings4.GetString(-194538937));
            a.Add(ResourceStrings4.GetString(-194541710), ResourceStrings4.GetString(-194538900));
            a.Add(ResourceStrings4.GetString(-194541675), ResourceStrings4.GetString(-194538895));


            // The right arm mirrors the left: four named bones, then 15 literal keys.
            a.Add(sourceCharacter.RClavicle.Name, ResourceStrings4.GetString(-194541606));
            a.Add(sourceCharacter.RShoulder.Name, ResourceStrings4.GetString(-194538874));
            a.Add(sourceCharacter.RForearm.Name, ResourceStrings4.GetString(-194538859));
            a.Add(sourceCharacter.RHand.Name, ResourceStrings4.GetString(-194538824));
            a.Add(ResourceStrings4.GetString(-194542080), ResourceStrings4.GetString(-194538808));
            a.Add(ResourceStrings4.GetString(-194542046), ResourceStrings4.GetString(-194538786));
            a.Add(ResourceStrings4.GetString(-194542010), ResourceStrings4.GetString(-194538780));
            a.Add(ResourceStrings4.GetString(-194541958), ResourceStrings4.GetString(-194532086));
            a.Add(ResourceStrings4.GetString(-194541924), ResourceStrings4.GetString(-194532080));
            a.Add(ResourceStrings4.GetString(-194541904), ResourceStrings4.GetString(-194532058));
            a.Add(ResourceStrings4.GetString(-194541868), ResourceStrings4.GetString(-194532020));
            a.Add(ResourceStrings4.GetString(-194541834), ResourceStrings4.GetString(-194532013));
            a.Add(ResourceStrings4.GetString(-194543318), ResourceStrings4.GetString(-194531974));
            a.Add(ResourceStrings4.GetString(-194543282), ResourceStrings4.GetString(-194531967));
            a.Add(ResourceStrings4.GetString(-194543264), ResourceStrings4.GetString(-194531946));
            a.Add(ResourceStrings4.GetString(-194543228), ResourceStrings4.GetString(-194531909));
            a.Add(ResourceStrings4.GetString(-194543176), ResourceStrings4.GetString(-194531904));
            a.Add(ResourceStrings4.GetString(-194543142), ResourceStrings4.GetString(-194531882));
            a.Add(ResourceStrings4.GetString(-194543106), ResourceStrings4.GetString(-194531844));

            return a;
        }

        /// <summary>
        /// Pairs source bone i with bone i of a freshly built, renamed skeleton. This relies on the
        /// built skeleton listing its bones in the same order as sourceCharacter.Bones, and on
        /// having at least as many bones.
        /// </summary>
        private static MotionTransferProfile LoadProfileItems(Character3D sourceCharacter)
        {
            var a = LoadBoneNameMapping(sourceCharacter);
            MotionTransferProfile map = new MotionTransferProfile();
            for (int i = 0; i < sourceCharacter.Bones.Count; i++)
            {
                // Every source bone gets exactly one entry, weighted 1, 1. There are none of the
                // duplicate 0-weighted entries used by the hand-written maps.
                map.AddItem(sourceCharacter.Bones[i], a.Bones[i].Name, 1, 1);
            }
            return map;
        }
    }

    /// <summary>
    /// The label for a retargeter with an embedded target skeleton and a short 18-entry map.
    /// </summary>
    [System.ComponentModel.Description("iClone 3")]
    public class iCloneProfile : MotionRetargeter
    {
        /// <summary>
        /// The constructor body refines the target reference pose after the base has stored it, and
        /// the steps run in a fixed order.
        /// </summary>
        public iCloneProfile(Character3D sourceCharacter)
            : base(sourceCharacter, LoadStandardRefPose(), LoadProfileItems(sourceCharacter))
        {
            // The coordinate scale is computed before the pose edits and before
            // UpdateRetargetPose, which follows.
            ComputeCoordinateScale();
            // GetBoneTransform finds the target bone for the source foot, and its GetDepth value
            // indexes the target reference rotations. Both feet are reset to identity.
            GetBoneMapping().RefPose.Rotations[GetBoneTransform(Character.LFoot).GetDepth()] = SharpDX.Quaternion.Identity;
            GetBoneMapping().RefPose.Rotations[GetBoneTransform(Character.RFoot).GetDepth()] = SharpDX.Quaternion.Identity;
            // Runs after the foot reset, so the working pose it produces starts from identity foot
            // rotations.
            this.UpdateRetargetPose();
            // Copies the working-pose rotations back over the reference rotations, so the updated
            // pose becomes the new reference. The copy length is the reference array's length.
            Array.Copy(WorkingPose.Rotations, GetBoneMapping().RefPose.Rotations, GetBoneMapping().RefPose.Rotations.Length);
        }

        /// <summary>
        /// Same loading steps as the first profile's loader, but with a different embedded resource
        /// id.
        /// </summary>
        private static Skeleton LoadStandardRefPose()
        {
            var store = new EndorphinCharacterBuilder();
            store.Load(EmbeddedResourceLoader.OpenStream(ResourceStrings4.GetString(-194533584)), null);

            return store.GetRig();
        }

        /// <summary>
        /// Holds 18 entries, all weighted 1, 1. There are no lower or middle spine, toe or
        /// hand-indexer entries, and no duplicated limb bones.
        /// </summary>
        private static MotionTransferProfile LoadProfileItems(Character3D a)
        {
            MotionTransferProfile map = new MotionTransferProfile();
            map.AddItem(a.Root, ResourceStrings4.GetString(-194540846), 1, 1);
            map.AddItem(a.Chest, ResourceStrings4.GetString(-194554523), 1, 1);
            map.AddItem(a.Neck, ResourceStrings4.GetString(-194554518), 1, 1);
            map.AddItem(a.Head, ResourceStrings4.GetString(-194554529), 1, 1);
            map.AddItem(a.LThigh, ResourceStrings4.GetString(-194540809), 1, 1);
            map.AddItem(a.LShin, ResourceStrings4.GetString(-194542331), 1, 1);
            map.AddItem(a.LFoot, ResourceStrings4.GetString(-194542316), 1, 1);
            map.AddItem(a.RThigh, ResourceStrings4.GetString(-194542286), 1, 1);
            map.AddItem(a.RShin, ResourceStrings4.GetString(-194542271), 1, 1);
            map.AddItem(a.RFoot, ResourceStrings4.GetString(-194542255), 1, 1);
            map.AddItem(a.LClavicle, ResourceStrings4.GetString(-194542223), 1, 1);
            map.AddItem(a.LShoulder, ResourceStrings4.GetString(-194542206), 1, 1);
            map.AddItem(a.LForearm, ResourceStrings4.GetString(-194542187), 1, 1);
            map.AddItem(a.LHand, ResourceStrings4.GetString(-194542171), 1, 1);
            map.AddItem(a.RClavicle, ResourceStrings4.GetString(-194541624), 1, 1);
            map.AddItem(a.RShoulder, ResourceStrings4.GetString(-194541606), 1, 1);
            map.AddItem(a.RForearm, ResourceStrings4.GetString(-194541586), 1, 1);
            map.AddItem(a.RHand, ResourceStrings4.GetString(-194541569), 1, 1);
            return map;
        }
    }


    /// <summary>
    /// The label for a retargeter whose target skeleton is read from a file next to the assembly
    /// and needs a graphics device to load.
    /// </summary>
    [System.ComponentModel.Description("MetaHuman")]
    public class MetaHumanProfile : MotionRetargeter
    {
        /// <summary>
        /// The graphics device is needed only by the skeleton loader. The rest of construction
        /// matches the first profile, plus a base weight.
        /// </summary>
        public MetaHumanProfile(Character3D sourceCharacter, SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice)
            : base(sourceCharacter, LoadStandardRefPose(graphicsDevice), LoadProfileItems(sourceCharacter))
        {
            // The same -π/2 first-angle root rotation and namespace id as the first profile.
            SetRootRotation(new EulerAngles.EulerAngles123((float)Math.PI / -2, 0, 0, false));
            XmlNamespace = ResourceStrings4.GetString(-194547177);
            // Sets the base weight to 1 for this profile.
            BaseWeight = 1f;
        }

        /// <summary>
        /// Resolves a file under the assembly's directory, loads it with the given device, and
        /// returns the rig after clearing its textures.
        /// </summary>
        private static Skeleton LoadStandardRefPose(SharpDX.Toolkit.Graphics.GraphicsDevice a)
        {
            // Assembly.CodeBase is a file URI. Wrapping it in Uri and taking LocalPath turns it
            // into a local file-system path, from which the directory is taken next.
            var path = new Uri(typeof(MetaHumanProfile).Assembly.CodeBase).LocalPath;
            path = System.IO.Path.GetDirectoryName(path);
            // The directory is joined with two resource strings combined as a subfolder, and then
            // a third resource string. The three-argument Path.Combine inserts separators where
            // needed.
            path = System.IO.Path.Combine(path, System.IO.Path.Combine(ResourceStrings4.GetString(-194538173), ResourceStrings4.GetString(-194538157)), ResourceStrings4.GetString(-194538143));
            var store = new SkinnedClipImporter();
            // Unlike the embedded-stream loaders, this importer loads from a path and takes the
            // graphics device.
            store.Load(path, a);
            // Textures loaded with the file are cleared from the rig before it is returned.
            store.GetRig().ClearTextures();
            return store.GetRig();
        }

        /// <summary>
        /// Holds 67 entries. Chest is mapped twice, both times with 1, 1. Each thigh, shin,
        /// shoulder and forearm is mapped three times: once with 1 and twice with 0 as the third
        /// argument. There are 14 hand-indexer entries per side.
        /// </summary>
        private static MotionTransferProfile LoadProfileItems(Character3D a)
        {
            MotionTransferProfile map = new MotionTransferProfile();
            map.AddItem(a.Root, ResourceStrings4.GetString(-194538123), 1, 1);
            map.AddItem(a.LowerSpine, ResourceStrings4.GetString(-194538110), 1, 1);
            map.AddItem(a.MiddleSpine, ResourceStrings4.GetString(-194538095), 1, 1);
            map.AddItem(a.Chest, ResourceStrings4.GetString(-194538080), 1, 1);
            // A second target for Chest. Unlike the limb duplicates, it keeps a third argument of
            // 1.
            map.AddItem(a.Chest, ResourceStrings4.GetString(-194538049), 1, 1);
            map.AddItem(a.Neck, ResourceStrings4.GetString(-194538034), 1, 1);
            map.AddItem(a.Head, ResourceStrings4.GetString(-194538019), 1, 1);
            map.AddItem(a.LThigh, ResourceStrings4.GetString(-194538005), 1, 1);
            map.AddItem(a.LThigh, ResourceStrings4.GetString(-194537991), 0, 1);
            // A third LThigh entry. Its target name is one of the eight that ReloadBoneToBoneMap
            // later adjusts, and the same holds for the third LShin, RThigh, RShin, LShoulder,
            // LForearm, RShoulder and RForearm entries.
            map.AddItem(a.LThigh, ResourceStrings4.GetString(-194538496), 0, 1);
            map.AddItem(a.LShin, ResourceStrings4.GetString(-194538473), 1, 1);
            map.AddItem(a.LShin, ResourceStrings4.GetString(-194538460), 0, 1);
            map.AddItem(a.LShin, ResourceStrings4.GetString(-194538422), 0, 1);
            map.AddItem(a.LFoot, ResourceStrings4.GetString(-194538416), 1, 1);
            map.AddItem(a.LToe, ResourceStrings4.GetString(-194538387), 1, 1);
            map.AddItem(a.RThigh, ResourceStrings4.GetString(-194538374), 1, 1);
            map.AddItem(a.RThigh, ResourceStrings4.GetString(-194538360), 0, 1);
            map.AddItem(a.RThigh, ResourceStrings4.GetString(-194538337), 0, 1);
            map.AddItem(a.RShin, ResourceStrings4.GetString(-194538330), 1, 1);
            map.AddItem(a.RShin, ResourceStrings4.GetString(-194538317), 0, 1);
            map.AddItem(a.RShin, ResourceStrings4.GetString(-194538279), 0, 1);
            map.AddItem(a.RFoot, ResourceStrings4.GetString(-194538257), 1, 1);
            map.AddItem(a.RToe, ResourceStrings4.GetString(-194538244), 1, 1);
            map.AddItem(a.LClavicle, ResourceStrings4.GetString(-194537719), 1, 1);
            map.AddItem(a.LShoulder, ResourceStrings4.GetString(-194537702), 1, 1);
            map.AddItem(a.LShoulder, ResourceStrings4.GetString(-194537685), 0, 1);
            map.AddItem(a.LShoulder, ResourceStrings4.GetString(-194537675), 0, 1);
            map.AddItem(a.LForearm, ResourceStrings4.GetString(-194537633), 1, 1);
            map.AddItem(a.LForearm, ResourceStrings4.GetString(-194537632), 0, 1);
            map.AddItem(a.LForearm, ResourceStrings4.GetString(-194537590), 0, 1);
            map.AddItem(a.LHand, ResourceStrings4.GetString(-194537580), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542548)], ResourceStrings4.GetString(-194537567), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542515)], ResourceStrings4.GetString(-194537526), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542496)], ResourceStrings4.GetString(-194537509), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542461)], ResourceStrings4.GetString(-194537492), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542428)], ResourceStrings4.GetString(-194537482), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542393)], ResourceStrings4.GetString(-194537960), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542342)], ResourceStrings4.GetString(-194537942), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541797)], ResourceStrings4.GetString(-194537934), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541762)], ResourceStrings4.GetString(-194537918), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541743)], ResourceStrings4.GetString(-194537902), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541710)], ResourceStrings4.GetString(-194537861), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541675)], ResourceStrings4.GetString(-194537844), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542155)], ResourceStrings4.GetString(-194537827), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542583)], ResourceStrings4.GetString(-194537810), 1, 1);
            map.AddItem(a.RClavicle, ResourceStrings4.GetString(-194537793), 1, 1);
            map.AddItem(a.RShoulder, ResourceStrings4.GetString(-194537792), 1, 1);
            map.AddItem(a.RShoulder, ResourceStrings4.GetString(-194537775), 0, 1);
            map.AddItem(a.RShoulder, ResourceStrings4.GetString(-194537733), 0, 1);
            map.AddItem(a.RForearm, ResourceStrings4.GetString(-194539259), 1, 1);
            map.AddItem(a.RForearm, ResourceStrings4.GetString(-194539242), 0, 1);
            map.AddItem(a.RForearm, ResourceStrings4.GetString(-194539216), 0, 1);
            map.AddItem(a.RHand, ResourceStrings4.GetString(-194539174), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541958)], ResourceStrings4.GetString(-194539177), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541924)], ResourceStrings4.GetString(-194539152), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541904)], ResourceStrings4.GetString(-194539135), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541868)], ResourceStrings4.GetString(-194539118), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194541834)], ResourceStrings4.GetString(-194539076), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543318)], ResourceStrings4.GetString(-194539058), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543282)], ResourceStrings4.GetString(-194539056), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543264)], ResourceStrings4.GetString(-194539016), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543228)], ResourceStrings4.GetString(-194539512), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543176)], ResourceStrings4.GetString(-194539496), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543142)], ResourceStrings4.GetString(-194539487), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194543106)], ResourceStrings4.GetString(-194539470), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542080)], ResourceStrings4.GetString(-194539453), 1, 1);
            map.AddItem(a[ResourceStrings4.GetString(-194542010)], ResourceStrings4.GetString(-194539436), 1, 1);
            return map;
        }

        /// <summary>
        /// Runs the base rebuild, then overrides one weight of the third target of each limb bone.
        /// </summary>
        protected override void ReloadBoneToBoneMap()
        {
            // The base rebuild runs first, so the adjustments below are applied to the weights it
            // has just produced.
            base.ReloadBoneToBoneMap();

            // When the base leaves no weights, the lookups are skipped.
            if (this.BoneWeights.Count > 0)
            {
                // These eight ids are exactly the third-entry targets for the shoulder, forearm,
                // thigh and shin on each side in LoadProfileItems. Each gets a second weight of 1.
                SetSwingTwistWeight(ResourceStrings4.GetString(-194537733), 1);
                SetSwingTwistWeight(ResourceStrings4.GetString(-194537675), 1);
                SetSwingTwistWeight(ResourceStrings4.GetString(-194539216), 1);
                SetSwingTwistWeight(ResourceStrings4.GetString(-194537590), 1);
                SetSwingTwistWeight(ResourceStrings4.GetString(-194538337), 1);
                SetSwingTwistWeight(ResourceStrings4.GetString(-194538496), 1);
                SetSwingTwistWeight(ResourceStrings4.GetString(-194538279), 1);
                SetSwingTwistWeight(ResourceStrings4.GetString(-194538422), 1);
            }            
        }

        /// <summary>
        /// Finds the target bone by name through GetBoneMapping and uses it as the key into
        /// BoneWeights. It changes only the second tuple item and keeps the first.
        /// </summary>
        private void SetSwingTwistWeight(string targetBoneName, float newSwingToTwist)
        {
            var kv = this.BoneWeights[this.GetBoneMapping()[targetBoneName]];
            // A Tuple cannot be changed in place, so a new one replaces it. For example, an
            // existing (0.5, 0) becomes (0.5, 1) when newSwingToTwist is 1.
            this.BoneWeights[this.GetBoneMapping()[targetBoneName]] = new Tuple<float, float>(kv.Item1, newSwingToTwist);
        }
    }
}
