/*
 * Editable bone map for motion transfer: Create turns each source bone into an entry listing its
 * targets from the profile lookup, and builds parallel lists of target bone names and their
 * symmetric counterparts, both ending in an "(Unused)" slot. Names are indented with one space per
 * ancestor, so an entry's target names match items of those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace evveTix.CharacterAnimation.MotionTransfer
{
    public sealed class EditableBoneMap : IReadOnlyList<BoneMapEntry>
    {
        public const string UNUSED_BONE_NAME = "(Unused)";

        private readonly BoneMapEntry[] items;
        private readonly string[] targetBoneNames;
        private readonly string[] symmetricTargetBoneNames;

        private EditableBoneMap(BoneMapEntry[] items, string[] targetBoneNames, string[] symmetricTargetBoneNames) {
            this.items = items;
            this.targetBoneNames = targetBoneNames;
            this.symmetricTargetBoneNames = symmetricTargetBoneNames;
        }

        public static EditableBoneMap Create(
            Character3D sourceCharacter, Skeleton targetCharacter,
            ILookup<Bone3D, MotionTransferProfileItem> mtpItems)
        {
            // One entry per source bone, in AllBones order; the indexer and enumerator expose them
            // in that order.
            var items = sourceCharacter.AllBones().Select(b => CreateEditableBoneMapItem(b, targetCharacter, mtpItems)).ToArray();
            var boneNames = targetCharacter.EnumerateHierarchy().Select(b => GetIndentedName(b)).Concat(Enumerable.Repeat(UNUSED_BONE_NAME, 1)).ToArray();
            // Index i here gives the counterpart of the bone at index i in TargetBoneNames, or
            // null when it has none; both lists hold one more item than the target hierarchy.
            var symBoneNames = targetCharacter.EnumerateHierarchy().Select(b => GetIndentedName(b.GetSymmetricCounterpart())).Concat(Enumerable.Repeat(UNUSED_BONE_NAME, 1)).ToArray();
            return new EditableBoneMap(items, boneNames, symBoneNames);
        }

        /// <summary>
        /// Source bones starting with "LCS_" are marked non-primary. The root bone is left out when
        /// it has no targets. The second name is the bone's mirror on the other side (null on the
        /// centre line): the bone map editor copies a changed entry's targets, mirrored, onto the
        /// entry of that source bone.
        /// </summary>
        private static BoneMapEntry CreateEditableBoneMapItem(Bone3D bone, Skeleton targetCharacter, ILookup<Bone3D, MotionTransferProfileItem> mtpItems)
        {
            var item = new BoneMapEntry(
                GetIndentedName(bone),
                GetIndentedName(BoneHierarchyExtensions.GetMirrorBone(bone)),
                !bone.Name.StartsWith("LCS_"),
                bone != bone.Character.Root
            );

            // An ILookup returns an empty sequence for a bone with no profile items, so such bones
            // end up with the default target below.
            foreach (var mapItem in mtpItems[bone])
            {
                var targetBone = targetCharacter.FindBone(mapItem.TargetBone);
                // Profile targets not found in the target skeleton are dropped.
                if (targetBone == null) continue;
                // targetBone and mapItem are fresh on each iteration, so each lambda keeps its own
                // pair.
                item.AddTarget(x =>
                {
                    x.BoneName = GetIndentedName(targetBone);
                    x.SwingWeight = mapItem.SwingWeight;
                    x.TwistWeight = mapItem.TwistWeight;
                });
            }
            if (item.Targets.Count == 0) item.AddTarget(null); // add default target if none exist yet

            return item;
        }

        private static string GetIndentedName(Bone3D bone)
        {
            if (bone == null) return null;
            // A bone with two ancestors named Hand gives "  Hand"; a null bone gives null.
            return new string(' ', bone.GetAncestorCount()) + bone.Name;
        }

        private static string GetIndentedName(SkeletonJoint bone)
        {
            if (bone == null) return null;
            return new string(' ', bone.GetAncestorCount()) + bone.Name;
        }

        public BoneMapEntry this[int index] => items[index];
        public int Count => items.Length;
        public IReadOnlyList<string> TargetBoneNames => targetBoneNames;
        public IReadOnlyList<string> SymmetricTargetBoneNames => symmetricTargetBoneNames;

        public IEnumerator<BoneMapEntry> GetEnumerator() => ((IEnumerable<BoneMapEntry>)items).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
