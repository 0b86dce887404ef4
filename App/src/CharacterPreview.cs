using cytaRia;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using Matrix = SharpDX.Matrix;

/// <summary>
/// A 3D figure for character preview
/// </summary>
public sealed class CharacterPreview : RenderableBase
{
  #region Private fields
  /// <summary>
  /// Two renderers are kept in step: every setter writes both, and DrawPose picks one by level of
  /// detail, so a setting missed on either would show only at that detail level.
  /// </summary>
  private CharacterRenderer3
    m_character,
    m_character_pr;

  private GraphicsDevice
    m_graphicsDevice;

  private ActorAppearance
    m_characterAppearance,
    m_characterAppearance_pr;

  private int
    m_levelOfDetail;
  #endregion // Private fields

  #region Properties
  /// <summary>
  /// The main character of the renderer
  /// </summary>
  public Character3D GetPrimaryCharacter()
  {
    return m_character.mainCharacter;
  }

  /// <summary>
  /// The other character of the renderer
  /// </summary>
  public Character3D GetSecondaryCharacter()
  {
    return m_character.otherCharacter;
  }

  /// <summary>
  /// The visual appearance of the virtual character
  /// </summary>
  public ActorAppearance GetActiveAppearance()
  {
    return m_characterAppearance;
  }

  /// <summary>
  /// Sets the visual appearance of virtual character
  /// </summary>
  /// <param name="value">The new appearance</param>
  public void SetActiveAppearance(ActorAppearance value)
  {
    m_characterAppearance = value;
    ApplyAppearance();
  }

  /// <summary>
  /// The appearance captured when the content was set up
  /// </summary>
  public ActorAppearance GetBaseAppearance()
  {
    return m_characterAppearance_pr;
  }

  /// <summary>
  /// Sets the appearance captured when the content was set up
  /// </summary>
  /// <param name="value">The new base appearance</param>
  protected void SetBaseAppearance(ActorAppearance value)
  {
    m_characterAppearance_pr = value;
  }

  /// <summary>
  /// Re-applies the current appearance to both renderers.
  /// </summary>
  public void ApplyAppearance()
  {
    // Both renderers take the same appearance; the primary character is told its T-pose changed
    // only after they are updated.
    m_character.ApplyAppearance(m_characterAppearance);
    m_character_pr.ApplyAppearance(m_characterAppearance);
    GetPrimaryCharacter().OnTPoseChanged();
  }

  /// <summary>
  /// Whether the character is visible
  /// </summary>
  public bool GetFlagOne()
  {
    return m_character.GetIsVisible();
  }

  /// <summary>
  /// Sets visibility on both renderers; the getter reads only the first one.
  /// </summary>
  public void SetFlagOne(bool value)
  {
    m_character.SetIsVisible(value);
    m_character_pr.SetIsVisible(value);
  }

  /// <summary>
  /// Whether the XOR technique is used
  /// </summary>
  public bool GetFlagTwo()
  {
    return m_character.GetUseXorTechnique();
  }

  public void SetFlagTwo(bool value)
  {
    m_character.SetUseXorTechnique(value);
    m_character_pr.SetUseXorTechnique(value);
  }

  /// <summary>
  /// Whether the Z technique is used
  /// </summary>
  public bool GetFlagThree()
  {
    return m_character.GetUseZTechnique();
  }

  public void SetFlagThree(bool value)
  {
    m_character.SetUseZTechnique(value);
    m_character_pr.SetUseZTechnique(value);
  }

  /// <summary>
  /// Opacity is read from the first renderer only, so the two stay consistent only if they are
  /// always written together.
  /// </summary>
  public override float GetOpacity()
  {
    return m_character.GetAlpha();
  }

  public override void SetOpacity(float value)
  {
    m_character.SetAlpha(value);
    m_character_pr.SetAlpha(value);
  }

  /// <summary>
  /// Color saturation of the character
  /// </summary>
  public float GetIntensity()
  {
    return m_character.GetSaturation();
  }

  public void SetIntensity(float value)
  {
    m_character.SetSaturation(value);
    m_character_pr.SetSaturation(value);
  }

  /// <summary>
  /// Background
  /// </summary>
  public Texture2DBase Background
  {
    get => m_character.Background;
    set
    {
      m_character.Background = value;
      m_character_pr.Background = value;
    }
  }

  /// <summary>
  /// Foreground
  /// </summary>
  public Texture2DBase Foreground
  {
    get => m_character.Foreground;
    set
    {
      m_character.Foreground = value;
      m_character_pr.Foreground = value;
    }
  }

  /// <summary>
  /// LevelOfDetail
  /// </summary>
  public int LevelOfDetail
  {
    get => m_levelOfDetail;
    set => m_levelOfDetail = value;
  }
  #endregion // Properties

  #region Overrides
  /// <summary>
  /// The renderers and appearance exist only after this runs; every getter and setter above
  /// dereferences m_character and would throw if called earlier.
  /// </summary>
  public override void ApplyDefaults(Scene2 game)
  {
    base.ApplyDefaults(game);

    /// Reset the world transform of this figure
    SetWorldMatrix(Matrix.Identity);

    m_graphicsDevice = game.GraphicsDevice;
    // The two renderers differ only in joint set: JointSetOne for level of detail zero or below,
    // JointSetThree above zero.
    m_character = new CharacterRenderer3(1, 1, game.Content, 1, SkinnedCharacter.JointSetOne, null);
    m_character_pr = new CharacterRenderer3(1, 1, game.Content, 1, SkinnedCharacter.JointSetThree, null);
    m_characterAppearance = new ActorAppearance();
    // Seeds the active appearance from the colors the renderer loaded, so the first render matches
    // the loaded model.
    GetActiveAppearance().HandsColor = m_character.appearanceLoader.HandsColors.Value;
    GetActiveAppearance().HeadColor = m_character.appearanceLoader.HeadColors.Value;
    GetActiveAppearance().PantsColor = m_character.appearanceLoader.PantsColors.Value;
    GetActiveAppearance().ShirtColor = m_character.appearanceLoader.ShirtColors.Value;
    GetActiveAppearance().ShoesColor = m_character.appearanceLoader.ShoeColors.Value;
    GetActiveAppearance().ShoeSolesColor = m_character.appearanceLoader.ShoeSoleColors.Value;
    GetActiveAppearance().HairColor = m_character.appearanceLoader.HairColors.Value;
    GetActiveAppearance().ArmsColor = m_character.appearanceLoader.ArmColors.Value;
    GetActiveAppearance().Height = GetPrimaryCharacter().Height;
    GetActiveAppearance().Weight = GetPrimaryCharacter().Mass;
    GetActiveAppearance().ClothingModel = ClothingModel.LongSleeveShirt;

    // The base appearance is a clone, so later edits to the active appearance do not change it.
    SetBaseAppearance(GetActiveAppearance().Clone());
  }

  protected override void ReleaseResources()
  {
    // Both renderers are released before the base class frees its own resources.
    DisposableHelper.SafeDispose(m_character, m_character_pr);
    base.ReleaseResources();
  }

  /// <summary>
  /// Drawing happens in Prepare through DrawPose, so this override draws nothing.
  /// </summary>
  public override void Render(Scene2 game)
  {
  }

  public override void Prepare(Scene2 game)
  {
    DrawPose(game, GetPrimaryCharacter().CurrentPose);
  }

  public void DrawPose(Scene2 game, evveTix.CharacterAnimation.Pose3D pose)
  {
    var poseDt = new PoseStore[]
    {
      new PoseStore() { KeyPose1 = pose },
    };
    // Any positive level of detail selects the second renderer; zero or negative selects the
    // first.
    var effect2 = m_levelOfDetail > 0 ? m_character_pr : m_character;
    effect2.SetLightPosition(game.Light.Position);
    effect2.SetAmbientLight(game.Light.AmbientLightIntensity);
    // Skinning is transformed before the camera is set and instances are drawn, so the draw uses
    // this pose.
    effect2.TransformSkinning(poseDt);

    // Target, viewport, cull, depth and blend state are set on every call, because other passes
    // may have changed them since the last draw.
    game.GraphicsDevice.SetRenderTargets(game.DepthStencilBuffer, game.GraphicsDevice.BackBuffer);
    game.GraphicsDevice.Viewport = game.GraphicsDevice.Presenter.DefaultViewport;
    game.GraphicsDevice.SetRasterizerState(game.GraphicsDevice.RasterizerStates.CullFront);
    game.GraphicsDevice.SetDepthStencilState(game.GraphicsDevice.DepthStencilStates.Default, 0);
    game.GraphicsDevice.SetBlendState(game.GraphicsDevice.BlendStates.NonPremultiplied);

    effect2.SetCamera(game.View, game.Projection, game.DefaultCamera.Position, game.DefaultCamera.Direction);
    effect2.DrawInstances(0, 1);
    // Buffers are reset after drawing, so the next DrawPose starts empty.
    effect2.ResetBuffers();
  }
  #endregion // Overrides
}
