/*
 * Holds two bones fixed at construction and exposes each through its own getter; neither is
 * checked for null.
 */
using evveTix.CharacterAnimation;

public struct BonePair
{
	private readonly Bone3D first;
	private readonly Bone3D second;
	public BonePair(Bone3D first, Bone3D second)
	{
		this.first = first;
		this.second = second;
	}
	public Bone3D GetFirstBone()
	{
		return this.first;
	}
	public Bone3D GetSecondBone()
	{
		return this.second;
	}
}
