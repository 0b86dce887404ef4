using evveTix.CharacterAnimation;

public sealed class PoseFilterDefaults : PoseEditorBase
{
	protected override void Initialize(CharacterViewport viewport)
	{
		// A single value of 0.1 is shared by the step size and every weight. The tolerance is set
		// on its own.
		float num = 0.1f;
		tolerance = 0.001f;
		stepSize = num;
		positionWeight = num;
		rotationWeight = num;
		scaleWeight = num;
		smoothingWeight = num;
		base.Initialize(viewport);
	}

	/// <summary>
	/// Does nothing on purpose, so this editor never changes a pose.
	/// </summary>
	public override void ApplyPose(Pose3D pose)
	{
	}
}
