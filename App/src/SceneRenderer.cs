/*
 * Evaluates poses through one of two paths. In fallback, the mask model alone produces the values.
 * Otherwise the render batch takes the poses and accumulates values, and either the parallel
 * dispatcher or the modifier stack does the extra work, depending on how many poses arrive. The
 * active and fallback setters mirror their state into the modifier stack. PrepareBatch updates the
 * base, then the mask model in fallback, then the batch and the stack. All three models are
 * disposed before the base resources.
 */
using SharpDX.Toolkit.Graphics;

public sealed class SceneRenderer : DeformerBase {

    private readonly RenderBatch control;
    private readonly ActorModifierStack backGroundModel;
    private readonly ParallelDispatcher backObject;
    private readonly Deformer maskModel;
    private bool active;
    private bool fallbackEnabled;

    /// <summary>
    /// クラスを初期化します。
    /// </summary>
    public SceneRenderer(CharacterViewport viewport, int appVersion, string[] privatedata)
        : base(new SessionSnapshot(viewport)) {

        var contentManager = viewport.Content;
        this.control = new RenderBatch(this.GetSession(), viewport.ContentManagers, appVersion, privatedata, 128);
        this.backGroundModel = new ActorModifierStack(this.GetSession());

        // active starts from the stack's visibility, and fallbackEnabled is still false here, so
        // the stack starts unpaused.
        this.active = this.backGroundModel.IsVisible();
        this.backGroundModel.IsPaused = this.fallbackEnabled;

        this.backObject = new ParallelDispatcher(this.backGroundModel);
        this.maskModel = new Deformer(this.GetSession(), contentManager);
        this.SetBatching(true);
    }

    public bool IsReady() {
        return this.control.IsActive();
    }

    public void SetBatching(bool value) {
        this.control.SetEnabled(value);
    }

    public bool IsActive() {
        return this.active;
    }

    public void SetActive(bool value) {
        this.active = value;
        if (this.backGroundModel != null) {
            this.backGroundModel.SetVisible(value);
        }
    }

    public bool IsFallbackEnabled() {
        return this.fallbackEnabled;
    }

    public void SetFallbackEnabled(bool value) {
        this.fallbackEnabled = value;
        if (this.backGroundModel != null) {
            this.backGroundModel.IsPaused = value;
        }
    }

    /// <summary>
    /// Width and height come from the batch's counts, not from the viewport.
    /// </summary>
    public int GetWidth() {
        return this.control.GetPrimaryCount();
    }

    public int GetHeight() {
        return this.control.GetPrimaryLimit();
    }

    /// <summary>
    /// The batch, stack and mask model are disposed before the base releases its own resources.
    /// </summary>
    protected override void DisposeResources() {

        this.control.Dispose();
        if (this.backGroundModel != null) {
            this.backGroundModel.Dispose();
        }
        this.maskModel.Dispose();

        base.DisposeResources();
    }

    public override void Evaluate(PoseStore[] poses, double[] values) {

        // In fallback only the mask model writes values; the batch, stack and dispatcher are not
        // touched.
        if (this.IsFallbackEnabled()) {
            this.maskModel.Evaluate(poses, values);
            return;
        }

        var prepareChange = true;

        // A single pose, or a missing dispatcher, takes the serial path. With 3 poses the
        // dispatcher processes items and values, and the stack is not evaluated.
        if (poses.Length == 1 || this.backObject == null) {
            prepareChange = false;
        }

        this.control.SetItems(poses);

        if (prepareChange) {
            this.backObject.ProcessItems(poses);
        }

        // The stack evaluates only on the serial path and never in playback mode.
        if (!prepareChange && this.backGroundModel != null && !this.GetSession().GetTrackingOptions().IsPlaybackMode) {
            this.backGroundModel.Evaluate(poses, values);
        }

        // The batch accumulates after the stack has written its values, and the dispatcher
        // processes values only after that accumulation.
        this.control.AccumulateValues(values);

        if (prepareChange) {
            this.backObject.ProcessValues(values);
        }
    }

    public override Texture2DBase GetOutputTexture() {
        return this.control.GetOutputTexture();
    }

    public void Load(SessionSnapshot session, ExpansionLevels levels, int index) {
        this.control.ApplyToBatches(session, levels, index);
    }

    public override void PrepareBatch(int sensor) {

        // The base class is updated first so GetSession() returns the session the batch is given
        // below.
        base.PrepareBatch(sensor);

        // The batch and the modifier stack are prepared in fallback too: the fallback may be lifted
        // before the next evaluation, as the viewport does to show the pose mismatch.
        if (this.IsFallbackEnabled()) {
            // The mask model is prepared only while fallback is on, matching Evaluate, which uses
            // it only then.
            this.maskModel.PrepareBatch(sensor);
        }

        this.control.SetSession(this.GetSession());

        this.control.PrepareBatch(sensor);

        if (this.backGroundModel != null) {
            this.backGroundModel.PrepareBatch(sensor);
        }
    }
}
