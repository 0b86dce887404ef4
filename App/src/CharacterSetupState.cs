/// <summary>
/// Sets up the selected pose when the viewport initializes this state. It clears a skin flag on the
/// selected character's visualizer, activates the cost-function options, stores the pose's absolute
/// bone matrices on the frame, uploads the pose and zeroes one parameter per feature.
/// </summary>
public class CharacterSetupState : CharacterPoseDriver
{
    public override void Initialize(CharacterViewport viewport)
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

    public CharacterSetupState(SharpDX.Toolkit.Content.ContentManager content)
        : base(content)
    {
    }
}
