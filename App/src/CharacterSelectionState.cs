/// <summary>
/// Enter binds the viewport and reads the tracking options. It then disables the selected skin's
/// flag and activates the cost-function options. Next it sets the selected character frame's bone
/// matrices from the selected pose, applies options, uploads that pose, and resets parameters to
/// zeros sized by the feature count.
/// </summary>
public sealed class CharacterSelectionState
    : SkeletonRenderer
{
    public void Enter(CharacterViewport viewport)
    {
        scene = viewport;
        options = setup.GetTrackingOptions();
        viewport.CharacterArrayVisualizer[setup.SelectedCharacterIndex].Skin.SetFlagOne(false);
        viewport.CostFunctionOptions.SetActive(true);
        SetInitialPose(setup.GetSelectedPose());
        setup.GetSelectedCharacterFrame().BoneMatrices = setup.GetSelectedCharacter().ToAbsolutePose(setup.GetSelectedPose());
        ApplyOptions(viewport);
        UploadPose(setup.GetSelectedPose());
        SetParameters(new double[GetFeatureCount()]);
    }

    public CharacterSelectionState(SharpDX.Toolkit.Content.ContentManager content)
        : base(content)
    {
    }
}
