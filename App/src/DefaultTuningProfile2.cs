/*
 * Pose editor profile with a capacity of 300 that sets fixed tuning values before the base
 * defaults run and passes poses to sxe.
 */
using evveTix.CharacterAnimation;

public sealed class DefaultTuningProfile2 : PoseEditorBase
{
	public override int DefaultCapacity()
	{
		return 300;
	}

	protected override void ApplyDefaults(CharacterViewport a)
	{
		wkr = 0.0001f;
		nrs = nrr = nrq = nrp = wks = 0.01f;
		base.ApplyDefaults(a);
	}

	public override void ApplyPose(Pose3D a)
	{
		sxe(a);
	}
}
