/// <summary>
/// Adapts a character to the ISkeleton getters by forwarding each call to one bone property of the
/// wrapped character. Nothing is cached: every call reads the property at that moment, so later
/// changes to the character's bones show through.
/// </summary>
internal sealed class CharacterBoneMap : ISkeleton
{
	/// <summary>
	/// Set only by the constructor and read by every getter and by Head.
	/// </summary>
	private evveTix.CharacterAnimation.Character3D character;

	public evveTix.CharacterAnimation.Bone3D Head
	{
		get
		{
			return character.Head;
		}
	}

	/// <summary>
	/// A null character is not rejected here; the problem surfaces only when a getter or Head is
	/// read.
	/// </summary>
	public CharacterBoneMap(evveTix.CharacterAnimation.Character3D character)
	{
		this.character = character;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetPelvis()
	{
		return character.Root;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetSpine()
	{
		return character.Chest;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetChest()
	{
		return character.MiddleSpine;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLowerSpine()
	{
		return character.LowerSpine;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftCollar()
	{
		return character.Neck;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRightCollar()
	{
		return character.LClavicle;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftShoulder()
	{
		return character.RClavicle;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftUpperArm()
	{
		return character.LShoulder;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftElbow()
	{
		return character.RShoulder;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRightElbow()
	{
		return character.LForearm;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftHand()
	{
		return character.RForearm;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRightHand()
	{
		return character.LHand;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRightHandBone()
	{
		return character.RHand;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftThigh()
	{
		return character.LThigh;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftKnee()
	{
		return character.RThigh;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRightKnee()
	{
		return character.LShin;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftAnkle()
	{
		return character.RShin;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRightAnkle()
	{
		return character.LFoot;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetLeftFoot()
	{
		return character.RFoot;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRightFoot()
	{
		return character.LToe;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public evveTix.CharacterAnimation.Bone3D GetRoot()
	{
		return character.RToe;
	}
}
