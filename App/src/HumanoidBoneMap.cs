/*
 * Builds a bone mapping for MotionRetargeter. CreateProfile pairs bones of a Character3D with bone
 * names read from ResourceStrings4 and collects the pairs in a MotionTransferProfile. The
 * constructor then passes the character, the skeleton and that profile to the base class.
 * Twenty-one pairs take the character bone from a named property, and thirty take it from the
 * character's string indexer. Building the profile also writes the skeleton's AimBone, so
 * constructing a map changes the skeleton that was passed in, not only the new object.
 */
using evveTix.CharacterAnimation;

/// <summary>
/// Maps the character bones to the bones of the capture skeleton
/// </summary>
public sealed class HumanoidBoneMap : MotionRetargeter
{
	/// <summary>
	/// CreateProfile is evaluated as a base-constructor argument, so the profile is complete and
	/// the skeleton's AimBone is already set when MotionRetargeter's constructor runs. Nothing
	/// further happens in this body.
	/// </summary>
	public HumanoidBoneMap(Character3D character, Skeleton skeleton)
		: base(character, skeleton, CreateProfile(character, skeleton))
	{
	}

	/// <summary>
	/// Both name columns are resource strings, so every name must match a bone in the character or
	/// the skeleton.
	/// </summary>
	private static MotionTransferProfile CreateProfile(Character3D character, Skeleton skeleton)
	{
		// The aim bone is set on the skeleton before the profile is built; the indexer call needs
		// that name to exist in the skeleton.
		skeleton.AimBone = skeleton[ResourceStrings4.GetString(-194543598)];
		// Every item uses weights 1 and 1, so no bone is scaled in the transfer.
		MotionTransferProfile profile = new MotionTransferProfile();

		// Main body bones
		profile.AddItem(character.Root, ResourceStrings4.GetString(-194543560), 1f, 1f);
		// The spine runs upward from LowerSpine through MiddleSpine and Chest to Head, and each
		// bone gets its own resource string name on the skeleton side.
		profile.AddItem(character.LowerSpine, ResourceStrings4.GetString(-194543564), 1f, 1f);
		profile.AddItem(character.MiddleSpine, ResourceStrings4.GetString(-194543546), 1f, 1f);
		profile.AddItem(character.Chest, ResourceStrings4.GetString(-194543511), 1f, 1f);
		profile.AddItem(character.Head, ResourceStrings4.GetString(-194543492), 1f, 1f);
		// The left leg runs thigh, shin, foot, toe, and the right leg below lists the same four
		// bones in the same order, so the two blocks line up item for item.
		profile.AddItem(character.LThigh, ResourceStrings4.GetString(-194543475), 1f, 1f);
		profile.AddItem(character.LShin, ResourceStrings4.GetString(-194543471), 1f, 1f);
		profile.AddItem(character.LFoot, ResourceStrings4.GetString(-194543452), 1f, 1f);
		profile.AddItem(character.LToe, ResourceStrings4.GetString(-194543433), 1f, 1f);
		profile.AddItem(character.RThigh, ResourceStrings4.GetString(-194543398), 1f, 1f);
		profile.AddItem(character.RShin, ResourceStrings4.GetString(-194543378), 1f, 1f);
		profile.AddItem(character.RFoot, ResourceStrings4.GetString(-194543375), 1f, 1f);
		profile.AddItem(character.RToe, ResourceStrings4.GetString(-194542844), 1f, 1f);
		// Each arm runs clavicle, shoulder, forearm, hand, with the left side first and then the
		// right. Each bone has its own skeleton name.
		profile.AddItem(character.LClavicle, ResourceStrings4.GetString(-194542825), 1f, 1f);
		profile.AddItem(character.LShoulder, ResourceStrings4.GetString(-194542786), 1f, 1f);
		profile.AddItem(character.LForearm, ResourceStrings4.GetString(-194542779), 1f, 1f);
		profile.AddItem(character.LHand, ResourceStrings4.GetString(-194542741), 1f, 1f);
		profile.AddItem(character.RClavicle, ResourceStrings4.GetString(-194542722), 1f, 1f);
		profile.AddItem(character.RShoulder, ResourceStrings4.GetString(-194542715), 1f, 1f);
		profile.AddItem(character.RForearm, ResourceStrings4.GetString(-194542676), 1f, 1f);
		profile.AddItem(character.RHand, ResourceStrings4.GetString(-194542670), 1f, 1f);

		// Bones looked up by name
		profile.AddItem(character[ResourceStrings4.GetString(-194542155)], ResourceStrings4.GetString(-194542651), 1f, 1f);
		// In this block the character bone is resolved through the character's indexer when the
		// profile is built. Renaming any of these resources therefore changes which bones are
		// paired without any change to this code.
		profile.AddItem(character[ResourceStrings4.GetString(-194542122)], ResourceStrings4.GetString(-194542613), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542583)], ResourceStrings4.GetString(-194542606), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542548)], ResourceStrings4.GetString(-194543079), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542515)], ResourceStrings4.GetString(-194543057), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542496)], ResourceStrings4.GetString(-194543050), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542461)], ResourceStrings4.GetString(-194543011), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542428)], ResourceStrings4.GetString(-194543005), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542393)], ResourceStrings4.GetString(-194542966), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542342)], ResourceStrings4.GetString(-194542959), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541797)], ResourceStrings4.GetString(-194542937), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541762)], ResourceStrings4.GetString(-194542898), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541743)], ResourceStrings4.GetString(-194542891), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541710)], ResourceStrings4.GetString(-194542853), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541675)], ResourceStrings4.GetString(-194536190), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542080)], ResourceStrings4.GetString(-194536151), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542046)], ResourceStrings4.GetString(-194536129), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194542010)], ResourceStrings4.GetString(-194536122), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541958)], ResourceStrings4.GetString(-194536083), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541924)], ResourceStrings4.GetString(-194536077), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541904)], ResourceStrings4.GetString(-194536038), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541868)], ResourceStrings4.GetString(-194536031), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194541834)], ResourceStrings4.GetString(-194536009), 1f, 1f);
		// The two keys on a line are independent of each other. The pairing comes only from their
		// sharing one AddItem call, so changing one key moves just that side of that single pair.
		profile.AddItem(character[ResourceStrings4.GetString(-194543318)], ResourceStrings4.GetString(-194535970), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194543282)], ResourceStrings4.GetString(-194535963), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194543264)], ResourceStrings4.GetString(-194536437), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194543228)], ResourceStrings4.GetString(-194536430), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194543176)], ResourceStrings4.GetString(-194536391), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194543142)], ResourceStrings4.GetString(-194536369), 1f, 1f);
		profile.AddItem(character[ResourceStrings4.GetString(-194543106)], ResourceStrings4.GetString(-194536362), 1f, 1f);
		// The returned profile does not hold the aim bone. That value stays set on the skeleton
		// itself, so any later user of the same skeleton sees it.
		return profile;
	}
}
