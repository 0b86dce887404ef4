/// <summary>
/// Sets up a motion retargeter for a character by building, before the base constructor runs, a
/// transfer profile. The profile pairs each main character bone with a skeleton bone name read from
/// the resource table, and every pair is weighted 1 and 1. The root goes to one of two names,
/// chosen by whether the skeleton contains the first. Finger bones are then looked up by formatted
/// name, and only those the character has are added.
/// </summary>
internal sealed class RigBuilder : MotionRetargeter
{
    public RigBuilder(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton)
        : base(character, skeleton, CreateProfile(character, skeleton))
    {
    }

    private static MotionTransferProfile CreateProfile(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton)
    {
        MotionTransferProfile profile = new MotionTransferProfile();
        // The name tested here is also passed as the first argument of every formatted target name
        // below.
        if (skeleton.ContainsBone(ResourceStrings4.GetString(-194540944))) profile.AddItem(character.Root, ResourceStrings4.GetString(-194540944), 1f, 1f);
        else profile.AddItem(character.Root, ResourceStrings4.GetString(-194533175), 1f, 1f);
        int index;
        profile.AddItem(character.MiddleSpine, ResourceStrings4.GetString(-194531584), 1f, 1f);
        profile.AddItem(character.Chest, ResourceStrings4.GetString(-194533161), 1f, 1f);
        profile.AddItem(character.Neck, ResourceStrings4.GetString(-194533131), 1f, 1f);
        profile.AddItem(character.Head, ResourceStrings4.GetString(-194532590), 1f, 1f);
        profile.AddItem(character.LThigh, ResourceStrings4.GetString(-194532545), 1f, 1f);
        profile.AddItem(character.LShin, ResourceStrings4.GetString(-194532514), 1f, 1f);
        profile.AddItem(character.LFoot, ResourceStrings4.GetString(-194532484), 1f, 1f);
        profile.AddItem(character.LToe, ResourceStrings4.GetString(-194532454), 1f, 1f);
        profile.AddItem(character.RThigh, ResourceStrings4.GetString(-194532424), 1f, 1f);
        profile.AddItem(character.RShin, ResourceStrings4.GetString(-194532409), 1f, 1f);
        profile.AddItem(character.RFoot, ResourceStrings4.GetString(-194532379), 1f, 1f);
        profile.AddItem(character.RToe, ResourceStrings4.GetString(-194532861), 1f, 1f);
        profile.AddItem(character.LClavicle, ResourceStrings4.GetString(-194532831), 1f, 1f);
        profile.AddItem(character.LShoulder, ResourceStrings4.GetString(-194532797), 1f, 1f);
        profile.AddItem(character.LForearm, ResourceStrings4.GetString(-194532763), 1f, 1f);
        profile.AddItem(character.LHand, ResourceStrings4.GetString(-194532730), 1f, 1f);
        profile.AddItem(character.RClavicle, ResourceStrings4.GetString(-194532700), 1f, 1f);
        profile.AddItem(character.RShoulder, ResourceStrings4.GetString(-194532666), 1f, 1f);
        profile.AddItem(character.RForearm, ResourceStrings4.GetString(-194532616), 1f, 1f);
        profile.AddItem(character.RHand, ResourceStrings4.GetString(-194534119), 1f, 1f);
        // Each character of this resource string is used as a prefix and tried with indices 0 to 4
        // and variants 0 to 2, so a string of n characters means 15 × n lookups. Variant 0 formats
        // with an empty string and variants 1 and 2 with their digits: index 3 gives the arguments
        // (3, ""), (3, "1") and (3, "2").
        foreach (char prefix in ResourceStrings4.GetString(-194534105))
            for (index = 0; index <= 4; ++index)
                for (int variant = 0; variant <= 2; ++variant)
                {
                    string suffix = string.Format(ResourceStrings4.GetString(-194534096), index, (variant == 0) ? string.Empty : variant.ToString());
                    var bone = character[prefix + suffix];
                    // Names the character lacks are skipped without error.
                    if (bone != null) profile.AddItem(bone, string.Format(ResourceStrings4.GetString(-194534077), ResourceStrings4.GetString(-194540944), prefix, suffix), 1f, 1f);
                }
        return profile;
    }
}
