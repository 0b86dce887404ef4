/// <summary>
/// Sets fixed weight and limit values on the tracking model before calling the base ApplyOptions.
/// </summary>
public sealed class ShaderDefaults : FullBodyTrackingModel
{
	protected override void ApplyOptions(CharacterViewport viewport)
	{
		basePositionWeight = 0.001f;
		jointLimitDegrees = 0.25f;
		rootPositionLimit = 0.25f;
		rootRotationLimit = 0.25f;
		footLimit = 0.25f;
		base.ApplyOptions(viewport);
	}
}
