/// <summary>
/// Builds a MotionRetargeter for a character and skeleton, picking the builder type by whether the
/// skeleton contains one bone name. Most factories return null when that bone is missing.
/// CreateChainMapping instead falls back to BoneSetBuilder. CreateBoneMapping and
/// CreateEmptyMapping always build a plain MotionRetargeter from a profile.
/// </summary>
internal static class MappingFactory {
    public static MotionRetargeter CreateRootMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        return skeleton.ContainsBone(ResourceStrings4.GetString(-194535831)) ? new CharacterBoneMapBuilder(character, skeleton) : null;
    }

    public static MotionRetargeter CreateSpineMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        return skeleton.ContainsBone(ResourceStrings4.GetString(-194537125)) && skeleton.ContainsBone(ResourceStrings4.GetString(-194532139)) ? new CharacterRigFactory(character, skeleton) : null;
    }

    public static MotionRetargeter CreateLimbMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        return skeleton.ContainsBone(ResourceStrings4.GetString(-194543560)) ? new HumanoidBoneMap(character, skeleton) : null;
    }

    public static MotionRetargeter CreateHeadMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        return skeleton.ContainsBone(ResourceStrings4.GetString(-194539350)) ? new MotionBuilderCharacter(character, skeleton) : null;
    }

    public static MotionRetargeter CreateChainMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        // Never returns null, because a skeleton without the checked bone still gets a
        // BoneSetBuilder.
        return skeleton.ContainsBone(ResourceStrings4.GetString(-194531584)) ? new RigBuilder(character, skeleton) : new BoneSetBuilder(character, skeleton);
    }

    public static MotionRetargeter CreateDefaultMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        return skeleton.ContainsBone(ResourceStrings4.GetString(-194540944)) ? new RigBuilder(character, skeleton) : null;
    }

    public static MotionRetargeter CreateBoneMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        MotionTransferProfile profile = new MotionTransferProfile();
        // Pairs bones by index, matching character.Bones[k] with skeleton.Bones[k].Name. The
        // skeleton needs at least as many bones as the character, and both lists must use the same
        // order. For example, with 3 character bones, skeleton bones 0 to 2 are used and any
        // others are ignored.
        for (int k = 0; k < character.Bones.Count; k++) {
            profile.AddItem(character.Bones[k], skeleton.Bones[k].Name, 1f, 1f);
        }
        return new MotionRetargeter(character, skeleton, profile);
    }

    public static MotionRetargeter CreateEmptyMapping(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton) {
        return new MotionRetargeter(character, skeleton, new MotionTransferProfile());
    }
}
