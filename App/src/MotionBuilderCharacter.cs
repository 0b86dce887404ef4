using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;

/// <summary>
/// Motion retargeter for characters exported with the motion builder profile.
/// </summary>
public sealed class MotionBuilderCharacter : MotionRetargeter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MotionBuilderCharacter"/> class.
    /// </summary>
    /// <param name="forReferenceCharacter">Reference character.</param>
    /// <param name="names">Target skeleton.</param>
    public MotionBuilderCharacter(Character3D forReferenceCharacter, Skeleton names)
        : base(forReferenceCharacter, names, CreateProfile(forReferenceCharacter))
    {
        // Leg IK is switched on only after the base class has been built with the profile.
        enableLegIk = true;
    }

    /// <summary>
    /// Builds the transfer profile for the character.
    /// </summary>
    /// <param name="character">Character whose bones are mapped.</param>
    /// <returns>Transfer profile.</returns>
    private static MotionTransferProfile CreateProfile(Character3D character)
    {
        // Assumes the built skeleton lists its bones in the same order as the character's bones,
        // since both are read with the same index.
        Skeleton skeleton = SkeletonHelper.BuildSkeleton(character, MotionBuilderExportProfile.GetBoneNameMap(character));
        MotionTransferProfile profile = new MotionTransferProfile();
        for (int i = 0; i < character.Bones.Count; i++)
        {
            // Special joints are left out of the profile. All other bones are mapped with both
            // factors set to 1.
            if (!character.Bones[i].IsVisible)
            {
                profile.AddItem(character.Bones[i], skeleton.Bones[i].Name, 1f, 1f);
            }
        }

        return profile;
    }
}
