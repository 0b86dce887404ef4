public sealed class CharacterSelectionState
    : SkeletonRenderer
{
    /// <summary>
    /// Switches the viewport into manual fitting of the selected character: hides its skin, sets up
    /// the cost function, seeds the pose and clears the parameters.
    /// </summary>
    public void Enter(CharacterViewport viewport)
    {
        scene = viewport;
        options = setup.skx();
        viewport.CharacterArrayVisualizer[setup.SelectedCharacterIndex].Skin.jec(false);
        viewport.CostFunctionOptions.__n36f0ff8e76c79de524971992(true);
        SetInitialPose(setup.slq());
        setup.slr().ajkt = setup.slp().ToAbsolutePose(setup.slq());
        ApplyOptions(viewport);
        UploadPose(setup.slq());
        // All parameters start at zero, sized to the feature count, so fitting begins from the
        // initial pose.
        SetParameters(new double[GetFeatureCount()]);
    }

    public CharacterSelectionState(SharpDX.Toolkit.Content.ContentManager content)
        : base(content)
    {
    }
}
