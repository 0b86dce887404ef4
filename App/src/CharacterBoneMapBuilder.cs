/*
 * Builds the bone mapping that a MotionRetargeter needs for a Character3D and passes it, with the
 * character and skeleton, to the base constructor. Each of the character's named bones is paired
 * with a target bone name, fetched from ResourceStrings4 by a numeric key. Every pair gets factors
 * of 1, except the second entry for each forearm. The profile is built once per instance, while
 * the constructor runs.
 */
using evveTix.CharacterAnimation;

public class CharacterBoneMapBuilder : MotionRetargeter
{
	/// <summary>
	/// The profile comes from a static method because a base constructor argument cannot use
	/// instance members, so it has to be built from the character parameter alone.
	/// </summary>
	public CharacterBoneMapBuilder(Character3D character, Skeleton skeleton)
		: base(character, skeleton, CreateTransferProfile(character))
	{
	}

	/// <summary>
	/// Maps each character bone to a target bone name with two factors.
	/// </summary>
	private static MotionTransferProfile CreateTransferProfile(Character3D character)
	{
		MotionTransferProfile profile = new MotionTransferProfile();
		// Entries run from the root up the spine to the head, then cover the left and right legs,
		// then the left and right arms.
		profile.AddItem(character.Root, ResourceStrings4.GetString(-194541397), 1f, 1f);
		profile.AddItem(character.LowerSpine, ResourceStrings4.GetString(-194535640), 1f, 1f);
		profile.AddItem(character.MiddleSpine, ResourceStrings4.GetString(-194535618), 1f, 1f);
		profile.AddItem(character.Chest, ResourceStrings4.GetString(-194535611), 1f, 1f);
		profile.AddItem(character.Neck, ResourceStrings4.GetString(-194535573), 1f, 1f);
		profile.AddItem(character.Head, ResourceStrings4.GetString(-194535568), 1f, 1f);
		// Each leg chain goes thigh, shin, foot, toe, and the left side is listed before the
		// right.
		profile.AddItem(character.LThigh, ResourceStrings4.GetString(-194535547), 1f, 1f);
		profile.AddItem(character.LShin, ResourceStrings4.GetString(-194535512), 1f, 1f);
		profile.AddItem(character.LFoot, ResourceStrings4.GetString(-194535492), 1f, 1f);
		profile.AddItem(character.LToe, ResourceStrings4.GetString(-194535487), 1f, 1f);
		profile.AddItem(character.RThigh, ResourceStrings4.GetString(-194535467), 1f, 1f);
		profile.AddItem(character.RShin, ResourceStrings4.GetString(-194535431), 1f, 1f);
		profile.AddItem(character.RFoot, ResourceStrings4.GetString(-194535922), 1f, 1f);
		profile.AddItem(character.RToe, ResourceStrings4.GetString(-194535916), 1f, 1f);
		// Each arm chain goes clavicle, shoulder, forearm, hand.
		profile.AddItem(character.LClavicle, ResourceStrings4.GetString(-194535879), 1f, 1f);
		profile.AddItem(character.LShoulder, ResourceStrings4.GetString(-194535871), 1f, 1f);
		profile.AddItem(character.LForearm, ResourceStrings4.GetString(-194535831), 1f, 1f);
		// Each forearm is added a second time with a first factor of 0, giving a second target
		// name that receives no weight from the first factor.
		profile.AddItem(character.LForearm, ResourceStrings4.GetString(-194535810), 0f, 1f);
		profile.AddItem(character.LHand, ResourceStrings4.GetString(-194535782), 1f, 1f);
		profile.AddItem(character.RClavicle, ResourceStrings4.GetString(-194535761), 1f, 1f);
		profile.AddItem(character.RShoulder, ResourceStrings4.GetString(-194535736), 1f, 1f);
		profile.AddItem(character.RForearm, ResourceStrings4.GetString(-194535727), 1f, 1f);
		profile.AddItem(character.RForearm, ResourceStrings4.GetString(-194535705), 0f, 1f);
		profile.AddItem(character.RHand, ResourceStrings4.GetString(-194537212), 1f, 1f);
		return profile;
	}
}
