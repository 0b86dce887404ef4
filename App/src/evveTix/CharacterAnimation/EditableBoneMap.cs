#if Animation

using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace evveTix.CharacterAnimation
{
    public sealed class EditableBoneMap : IReadOnlyList<MotionTransferProfileItem>
    {
        private const string UNUSED_BONE_NAME = "(Unused)";
        private readonly MotionTransferProfileItem[] items;
        private readonly string[] targetBoneNames;
        private readonly string[] symmetricTargetBoneNames;

        private EditableBoneMap(MotionTransferProfileItem[] items, string[] targetBoneNames, string[] symmetricTargetBoneNames)
        {
            this.items = items;
            this.targetBoneNames = targetBoneNames;
            this.symmetricTargetBoneNames = symmetricTargetBoneNames;
        }

        public static EditableBoneMap Create(Character3D sourceCharacter, TargetSkeleton targetCharacter, IDictionary<Bone3D, string> boneToNameMap)
        {
            var items = sourceCharacter.GetBones().Select(bone => CreateEditableBoneMapItem(bone, targetCharacter, boneToNameMap)).ToArray();
            var targetBoneNames = targetCharacter.GetBones().Select(bone => GetIndentedName(bone)).Concat(Enumerable.Repeat(UNUSED_BONE_NAME, 1)).ToArray();
            var symmetricTargetBoneNames = targetCharacter.GetBones().Select(bone => GetIndentedName(bone.SymmetricBone())).Concat(Enumerable.Repeat(UNUSED_BONE_NAME, 1)).ToArray();
            return new EditableBoneMap(items, targetBoneNames, symmetricTargetBoneNames);
        }

        private static MotionTransferProfileItem CreateEditableBoneMapItem(Bone3D bone, TargetSkeleton targetCharacter, IDictionary<Bone3D, string> boneToNameMap)
        {
            var item = new MotionTransferProfileItem(GetIndentedName(bone), GetIndentedName(bone.SymmetricBone())) { TargetBone = UNUSED_BONE_NAME };
            if (boneToNameMap.ContainsKey(bone))
            {
                var targetBone = targetCharacter.GetBone(boneToNameMap[bone]);
                if (targetBone == null)
                {
                    boneToNameMap.Remove(bone);
                }
                else
                    item.TargetBone = GetIndentedName(targetBone);
            }
            return item;
        }

        private static string GetIndentedName(Bone3D bone)
        {
            return bone == null ? null : new string(' ', bone.HierarchicalLevel()) + bone.Name;
        }

        private static string GetIndentedName(BoneNode bone)
        {
            return bone == null ? null : new string(' ', bone.HierarchicalLevel()) + bone.Name;
        }

        public MotionTransferProfileItem this[int index] { get { return items[index]; } }

        public int Count { get { return items.Length; } }

        public IReadOnlyList<string> TargetBoneNames { get { return targetBoneNames; } }

        public IReadOnlyList<string> SymmetricTargetBoneNames { get { return symmetricTargetBoneNames; } }

        public IEnumerator<MotionTransferProfileItem> GetEnumerator()
        {
            return ((IEnumerable<MotionTransferProfileItem>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}

#endif
