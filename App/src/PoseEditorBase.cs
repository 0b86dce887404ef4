/// <summary>
/// Binds the editor to a viewport. It enables tracking, hides the selected character's skin, turns
/// on auto coloring, loads the left frame as the pose and as absolute bone matrices, then raises
/// zeroed values sized by SolveSize.
/// </summary>
public abstract class PoseEditorBase : EditorBase
{
	public override void SetOwner(CharacterViewport owner)
	{
		Viewport = owner;
		Tracking = Owner.GetTracking();
		Tracking.Flags = new TrackingFlags(true);
		owner.CharacterArrayVisualizer[Owner.SelectedCharacterIndex].Skin.SetVisible(false);
		owner.CostFunctionOptions.SetIsAutoColoringEnabled(true);
		SetPose(Owner.GetLeftFrame());
		Owner.GetLastFrameAnimation().BoneMatrices = Owner.GetSelectedCharacter().ToAbsolutePose(Owner.GetLeftFrame());
		UpdatePositions(owner);
		ApplyFrame(Owner.GetLeftFrame());
		RaiseUpdateValueEvent(new double[SolveSize()]);
	}
}
