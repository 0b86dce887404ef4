/// <summary>
/// Holds two scene renderers built with different sizes and joint sets, and sends evaluation, batch
/// preparation, output and size queries to whichever one is current. The current renderer is the
/// small one while selected, and otherwise the preferred one chosen through the toggle value;
/// UpdateCurrentRenderer works it out again after either input changes. Batching, active and
/// fallback settings are written to both renderers so that a switch keeps them, while reads come
/// only from the current renderer. PrepareBatch passes the session and the levels stored by Assign
/// to the current renderer before it prepares the frame.
/// </summary>
public sealed class SwitchableBuffer : DeformerBase, IToggleState, IBoneAssigner, IPlaybackController
{
    private readonly SceneRenderer smallRenderer;

    private readonly SceneRenderer largeRenderer;

    private SceneRenderer currentRenderer;

    private SceneRenderer preferredRenderer;

    private bool selected;

    private ExpansionLevels expansionLevels;

    public SwitchableBuffer(CharacterViewport viewport)
        : base(new SessionSnapshot(viewport))
    {
        smallRenderer = new SceneRenderer(viewport, 256, SkinnedCharacter.JointSetThree);
        largeRenderer = new SceneRenderer(viewport, 384, SkinnedCharacter.JointSetTwo);
        // Starts unselected with the large renderer preferred, so both GetToggleValue and
        // GetCurrentSlot report Standard until something changes.
        currentRenderer = (preferredRenderer = largeRenderer);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsSelected()
    {
        return selected;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetSelected(bool value)
    {
        selected = value;
        UpdateCurrentRenderer();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public CostFunctionKind GetToggleValue()
    {
        // Reports the preference, not the renderer in use: when selected with the large renderer
        // preferred, this returns Standard while GetCurrentSlot returns Extended.
        if (preferredRenderer == smallRenderer)
        {
            return CostFunctionKind.Extended;
        }
        return CostFunctionKind.Standard;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetToggleValue(CostFunctionKind value)
    {
        switch (value)
        {
            // Default is the options' default kind (default(CostFunctionKind), which the viewport's
            // option cache and the solvers set); the written enum gave it a value apart from
            // Standard, so copying the cache onto a new buffer threw.
            case CostFunctionKind.Default:
            case CostFunctionKind.Standard:
                preferredRenderer = largeRenderer;
                break;
            case CostFunctionKind.Extended:
                preferredRenderer = smallRenderer;
                break;
            // Any value outside the three named kinds throws before the current renderer is
            // recomputed, so the previous preference stays in place.
            default:
                throw new System.ArgumentOutOfRangeException(ResourceStrings4.GetString(-194619617));
        }
        UpdateCurrentRenderer();
    }

    public CostFunctionKind GetCurrentSlot()
    {
        if (currentRenderer != smallRenderer)
        {
            return CostFunctionKind.Standard;
        }
        return CostFunctionKind.Extended;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsActive()
    {
        return currentRenderer.IsReady();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetActive(bool value)
    {
        // Written to both renderers so the setting carries over a switch; IsActive reads only the
        // current renderer's readiness, not this batching flag.
        smallRenderer.SetBatching(value);
        largeRenderer.SetBatching(value);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsVisible()
    {
        return currentRenderer.IsActive();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetVisible(bool value)
    {
        smallRenderer.SetActive(value);
        largeRenderer.SetActive(value);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsLocked()
    {
        return currentRenderer.IsFallbackEnabled();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetLocked(bool value)
    {
        smallRenderer.SetFallbackEnabled(value);
        largeRenderer.SetFallbackEnabled(value);
    }

    public int GetPosition()
    {
        // Position and duration come from the current renderer's width and height, so they change
        // when selection or preference switches renderers.
        return currentRenderer.GetWidth();
    }

    public int GetDuration()
    {
        return currentRenderer.GetHeight();
    }

    protected override void DisposeResources()
    {
        // Disposes both renderers, not just the current one, before the base releases its own
        // resources.
        smallRenderer.Dispose();
        largeRenderer.Dispose();
        base.DisposeResources();
    }

    public override void Evaluate(PoseStore[] poses, double[] weights)
    {
        currentRenderer.Evaluate(poses, weights);
    }

    public void Assign(ExpansionLevels levels, int index)
    {
        // The index is ignored; only the levels are kept, and they take effect at the next
        // PrepareBatch.
        expansionLevels = levels;
    }

    public override void PrepareBatch(int frame)
    {
        // The session is given to the current renderer on every frame, so a renderer switched in
        // between frames is brought up to date at its first PrepareBatch.
        currentRenderer.SetSession(GetSession());
        currentRenderer.Load(GetSession(), expansionLevels, frame);
        currentRenderer.PrepareBatch(frame);
    }

    public override SharpDX.Toolkit.Graphics.Texture2DBase GetOutputTexture()
    {
        return currentRenderer.GetOutputTexture();
    }

    public void LoadFrames(PoseStore[] frames, double[] times)
    {
        Evaluate(frames, times);
    }

    public void LoadSnapshot(SessionSnapshot snapshot)
    {
        SetSession(snapshot);
    }

    public void SetScene(CharacterViewport scene)
    {
        GetSession().LoadFromSession(scene);
    }

    public void SetFrame(int frame)
    {
        PrepareBatch(frame);
    }

    /// <summary>
    /// Scores the selected character of the scene in its current pose.
    /// </summary>
    public double? ProcessSamples(CharacterViewport scene)
    {
        // A one-slot array receives the score for the session's selected-character frame; the
        // scene argument is not read.
        var values = new double[1];
        Evaluate(new[] { GetSession().GetSelectedCharacterFrame() }, values);
        return values[0];
    }

    private void UpdateCurrentRenderer()
    {
        // Selection overrides the preference: with the large renderer preferred, selecting gives
        // the small renderer, and deselecting returns to the large one.
        currentRenderer = (selected ? smallRenderer : preferredRenderer);
    }
}
