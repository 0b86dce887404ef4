/*
 * A character setup state that sets fixed small limits, then hands off to the base option handling
 * and does nothing when a pose is applied.
 */
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Content;

public sealed class PoseFilterDefaults : CharacterSetupState
{
	public PoseFilterDefaults(ContentManager content)
		: base(content)
	{
	}

	protected override void ApplyOptions(CharacterViewport viewport)
	{
		// All five limits share the value 0.1, while limb length is set to 0.001.
		float num = 0.1f;
		LimbLength = 0.001f;
		LimitDegrees = num;
		RootLimitYZ = num;
		RootLimitX = num;
		ChestLimit = num;
		FootLimit = num;
		base.ApplyOptions(viewport);
	}

	public override void OnPoseApplied(Pose3D pose)
	{
	}
}
