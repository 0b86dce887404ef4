/*
 * Turns off extra joints and sets fixed weight and limit values on the tracker before calling the
 * base ApplyOptions.
 */
using velveMex;
using cytaRia;
using SharpDX.Toolkit.Graphics;

public sealed class ProfileDefaults : CharacterPoseTracker
{
	public ProfileDefaults()
	{
		extraJointsEnabled = false;
	}

	protected override void ApplyOptions(CharacterViewport viewport)
	{
		minJointWeight = 0.001f;
		maxAngleDegrees = 0.25f;
		rootLimitWeight = 0.25f;
		rootLimitScale = 0.25f;
		footLimitWeight = 0.25f;
		base.ApplyOptions(viewport);
	}
}
