using System;
using cytaRia;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Defines the <see cref="SwitchableStage" />.
/// </summary>
public sealed class SwitchableStage : ActionTarget
{
    private DepthCloudRenderer depthRenderer;

    private FrameRenderer frameRenderer;

    private ActionTarget activeStage;

    private SpinePipeline pipeline;

    private readonly float[] output;

    private int workCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="SwitchableStage"/> class.
    /// </summary>
    /// <param name="content">The content manager.</param>
    /// <param name="session">The session.</param>
    /// <param name="count">The number of outputs.</param>
    /// <param name="flag">The renderer option.</param>
    /// <param name="target">The render target.</param>
    public SwitchableStage(ContentManager content, SessionSnapshot session, int count, bool flag = false,
        IRenderTarget target = null)
        : base(content)
    {
        // Only the depth renderer is created; frameRenderer stays null, so non-depth sessions have
        // no stage to use.
        this.depthRenderer = new DepthCloudRenderer(
            session,
            content,
            count,
            flag,
            target);
        this.frameRenderer = null;
        // The output array is sized once to count, so CopyOutputTo can copy at most count values.
        this.output = new float[count];
        this.workCount = count;
    }

    /// <summary>
    /// Selects the active stage and updates the pipeline.
    /// </summary>
    /// <param name="context">The session.</param>
    public override void UpdateActiveStage(SessionSnapshot context)
    {
        IBufferProvider buffers = null;
        if (context.GetIsDepthVideo())
        {
            this.activeStage = this.depthRenderer;
            buffers = this.depthRenderer.Skinner;
        }
        else
        {
            // Non-depth sessions return here, leaving the active stage and pipeline as they were,
            // possibly null.
            return;
        }

        // The stage is updated before its result buffer is handed to the pipeline.
        this.activeStage.UpdateActiveStage(context);
        // The pipeline is built on the first depth session and afterwards only pointed at the
        // stage's current result buffer.
        if (this.pipeline == null)
        {
            this.pipeline = new SpinePipeline(
                context,
                this.rsg,
                this.depthRenderer.GetBoneLimit(),
                buffers,
                this.activeStage.CurrentResultBuffer());
        }
        else
        {
            this.pipeline.gnr(this.activeStage.CurrentResultBuffer());
        }
    }

    /// <summary>
    /// Switches the stage when it does not match the session.
    /// </summary>
    /// <param name="context">The session.</param>
    private void RefreshActiveStage(SessionSnapshot context)
    {
        bool changed;
        if (context.GetIsDepthVideo())
        {
            // Reference comparison only tells whether the matching renderer is active; it does not
            // compare state.
            changed = !object.ReferenceEquals(this.activeStage, this.depthRenderer);
        }
        else
        {
            changed = !object.ReferenceEquals(this.activeStage, this.frameRenderer);
        }

        if (changed)
        {
            this.UpdateActiveStage(context);
        }
    }

    /// <summary>
    /// Configures the active stage.
    /// </summary>
    /// <param name="enabled">The enabled flag.</param>
    /// <param name="levels">The expansion levels.</param>
    /// <param name="workCount">The work count.</param>
    /// <param name="autoIndexing">The indexing flag.</param>
    public void DispatchToStage(bool enabled, ExpansionLevels levels, int workCount, bool autoIndexing)
    {
        // The work count is kept even when no stage matches, and ConfigurePipeline later uses it.
        this.workCount = workCount;
        if (object.ReferenceEquals(this.depthRenderer, this.activeStage))
        {
            this.depthRenderer.Configure(enabled, levels, this.workCount, autoIndexing);
            return;
        }

        if (object.ReferenceEquals(this.frameRenderer, this.activeStage))
        {
            this.frameRenderer.Configure(enabled, levels, this.workCount, autoIndexing);
        }
    }

    /// <summary>
    /// Configures the active stage and the pipeline.
    /// </summary>
    public override void ConfigurePipeline()
    {
        if (this.activeStage != null)
        {
            this.activeStage.ConfigurePipeline();
        }

        if (this.pipeline != null)
        {
            // The stored work count is passed as the pipeline's stage index.
            this.pipeline.ApplyStage(this.workCount);
        }
    }

    /// <summary>
    /// Passes the render command to the active stage.
    /// </summary>
    /// <param name="provider">The buffer provider.</param>
    public override void ApplyRenderCommand(IFloatBufferProvider provider)
    {
        this.activeStage.ApplyRenderCommand(provider);
    }

    public override void __ndfe235c50c3380c096e67ea5(SessionSnapshot context, int frame)
    {
        // The stage is refreshed before the per-frame calls so they reach the renderer that
        // matches the session.
        this.RefreshActiveStage(context);
        this.activeStage.__ndfe235c50c3380c096e67ea5(context, frame);
        this.pipeline.__ndfe235c50c3380c096e67ea5(frame);
    }

    public override void __n9255992add7d365195f9a8e6(SessionSnapshot context)
    {
        // The base runs first, then the stage is refreshed before it is called.
        base.__n9255992add7d365195f9a8e6(context);
        this.RefreshActiveStage(context);
        this.activeStage.__n9255992add7d365195f9a8e6(context);
    }

    public override void __n0add923d486fb56bc2e2a7c6(PoseStore[] poses)
    {
        this.activeStage.__n0add923d486fb56bc2e2a7c6(poses);
    }

    /// <summary>
    /// Finishes the active stage and runs the pipeline.
    /// </summary>
    public override void FinishStage()
    {
        // The active stage finishes before the pipeline runs on its results.
        this.activeStage.FinishStage();
        this.pipeline.StopPipeline();
    }

    /// <summary>
    /// Copies the pipeline output.
    /// </summary>
    /// <param name="target">The target.</param>
    public override void CopyOutputTo(double[] target)
    {
        this.pipeline.ReadOutput(this.output);
        // Target must be no longer than output, which holds count values; longer targets throw.
        for (var i = 0; i < target.Length; i++)
        {
            target[i] = this.output[i];
        }
    }

    public override Texture2DBase __nd1cdee437f6d6205d121e7ba()
    {
        if (this.rsj().GetIsDepthVideo())
        {
            return this.depthRenderer.__nd1cdee437f6d6205d121e7ba();
        }

        return this.frameRenderer.__nd1cdee437f6d6205d121e7ba();
    }

    /// <summary>
    /// Gets the current result buffer.
    /// </summary>
    /// <returns>The buffer.</returns>
    public override SharpDX.Toolkit.Graphics.Buffer<float> CurrentResultBuffer() => this.pipeline.GetPrimaryBuffer();

    /// <summary>
    /// Disposes the stages and the pipeline.
    /// </summary>
    protected override void DisposeResources()
    {
        base.DisposeResources();
        // FrameRenderer and pipeline may be null here, so all three go through SafeDispose.
        DisposableHelper.SafeDispose(new object[] { this.depthRenderer, this.frameRenderer, this.pipeline });
    }
}
