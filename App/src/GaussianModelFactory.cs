public sealed partial class GaussianModelFactory : ICharacterBuilder, System.IDisposable {
    /// <summary>
    /// Holds at most one builder. The old builder is disposed and replaced only when the preset
    /// calls for a builder of another type.
    /// </summary>
    private ICharacterBuilder currentBuilder;
    /// <summary>
    /// Created on first use by either builder and shared by both, so switching builders keeps the
    /// same skin sampler.
    /// </summary>
    private readonly System.Lazy<ICharacterSource> characterSource;
    private App.Views.ReconstructionMode preset;
    public GaussianModelFactory(SharpDX.Toolkit.Content.ContentManager content) {
        characterSource = new System.Lazy<ICharacterSource>(() => new CharacterSkinSampler(content, SkinnedCharacter.JointSetThree));
        SetPreset(DefaultPreset);
    }
    public static readonly App.Views.ReconstructionMode DefaultPreset = App.Views.ReconstructionMode.ManualDetailed;
    /// <summary>
    /// Disposes the builder before the character source it was built on, and touches the source
    /// only if it was ever created.
    /// </summary>
    public void Dispose() {
        cytaRia.DisposableHelper.SafeDispose(currentBuilder);
        if (characterSource.IsValueCreated) {
            cytaRia.DisposableHelper.SafeDispose(characterSource.Value);
        }
    }
    public App.Views.ReconstructionMode GetPreset() {
        return preset;
    }
    /// <summary>
    /// A new preset takes effect on the next BuildCharacter call, not here.
    /// </summary>
    public void SetPreset(App.Views.ReconstructionMode value) {
        preset = value;
    }
    public ExpansionLevels BuildCharacter(evveTix.CharacterAnimation.Character3D character, evveTix.CharacterAnimation.ActorAppearance appearance) {
        EnsureBuilder();
        return currentBuilder.BuildCharacter(character, appearance);
    }
    private TBuilder GetOrCreateBuilder<TBuilder>(System.Func<TBuilder> create) where TBuilder : class, ICharacterBuilder {
        // The type test decides reuse: ManualRough and ManualDetailed both map to OutlineBuilder,
        // so switching between them keeps the current instance.
        TBuilder builder = currentBuilder as TBuilder;
        if (builder == null) {
            cytaRia.DisposableHelper.SafeDispose(currentBuilder);
            builder = create();
            currentBuilder = builder;
        }
        return builder;
    }
    /// <summary>
    /// The manual presets build the body from outline shapes, the generated ones sample the skin.
    /// </summary>
    private void EnsureBuilder() {
        switch (GetPreset()) {
            case App.Views.ReconstructionMode.ManualRough:
            case App.Views.ReconstructionMode.ManualDetailed:
                GetOrCreateBuilder(CreateOutlineBuilder);
                break;
            default:
                GetOrCreateBuilder(CreateBodyCloudBuilder);
                break;
        }
    }
    private BodyCloudBuilder CreateBodyCloudBuilder() {
        return new BodyCloudBuilder(characterSource.Value);
    }
    private OutlineBuilder CreateOutlineBuilder() {
        return new OutlineBuilder(characterSource.Value);
    }
}
