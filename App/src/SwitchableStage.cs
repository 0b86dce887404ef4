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
    public override void Attach(SessionSnapshot context)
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
        this.activeStage.Attach(context);
        // The pipeline is built on the first depth session and afterwards only pointed at the
        // stage's current result buffer.
        if (this.pipeline == null)
        {
            this.pipeline = new SpinePipeline(
                context,
                this.Content,
                this.depthRenderer.GetBoneLimit(),
                buffers,
                this.activeStage.GetOutputBuffer());
        }
        else
        {
            this.pipeline.UpdateViewport(this.activeStage.GetOutputBuffer());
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
            this.Attach(context);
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
    public override void SetSource(IFloatBufferProvider provider)
    {
        this.activeStage.SetSource(provider);
    }

    public override void Prepare(SessionSnapshot context, int frame)
    {
        // The stage is refreshed before the per-frame calls so they reach the renderer that
        // matches the session.
        this.RefreshActiveStage(context);
        this.activeStage.Prepare(context, frame);
        this.pipeline.PrepareBatch(frame);
    }

    public override void SetSession(SessionSnapshot context)
    {
        // The base runs first, then the stage is refreshed before it is called.
        base.SetSession(context);
        this.RefreshActiveStage(context);
        this.activeStage.SetSession(context);
    }

    public override void SetPoses(PoseStore[] poses)
    {
        this.activeStage.SetPoses(poses);
    }

    /// <summary>
    /// Finishes the active stage and runs the pipeline.
    /// </summary>
    public override void Update()
    {
        // The active stage finishes before the pipeline runs on its results.
        this.activeStage.Update();
        this.pipeline.StopPipeline();
    }

    /// <summary>
    /// Copies the pipeline output.
    /// </summary>
    /// <param name="target">The target.</param>
    public override void ApplyValues(double[] target)
    {
        this.pipeline.ReadOutput(this.output);
        // Target must be no longer than output, which holds count values; longer targets throw.
        for (var i = 0; i < target.Length; i++)
        {
            target[i] = this.output[i];
        }
    }

    public override Texture2DBase GetResult()
    {
        if (this.GetSession().GetIsDepthVideo())
        {
            return this.depthRenderer.GetResult();
        }

        return this.frameRenderer.GetResult();
    }

    /// <summary>
    /// Gets the current result buffer.
    /// </summary>
    /// <returns>The buffer.</returns>
    public override SharpDX.Toolkit.Graphics.Buffer<float> GetOutputBuffer() => this.pipeline.GetPrimaryBuffer();

    /// <summary>
    /// Disposes the stages and the pipeline.
    /// </summary>
    protected override void DisposeManaged()
    {
        base.DisposeManaged();
        // FrameRenderer and pipeline may be null here, so all three go through SafeDispose.
        DisposableHelper.SafeDispose(new object[] { this.depthRenderer, this.frameRenderer, this.pipeline });
    }
}
