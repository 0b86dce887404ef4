/*
 * Draws pose data with one of two back ends. In sessions where IsDepthVideoTracking holds, meaning
 * depth video with LimitJoints tracking, poses and values go to a SwitchableStage; in all other
 * sessions they go to a PoseRenderer. Evaluate submits poses first and then values. Both steps do
 * nothing when the session has no Foreground, except that the graphics device is still flushed.
 * The output texture always comes from the PoseRenderer. PrepareBatch passes the current session
 * to the renderer and, in depth-video tracking, reconfigures the stage.
 */
using SharpDX.Toolkit;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

internal sealed class RenderPipeline : DeformerBase
{
    //========================================================================
    // Fields

    private readonly PoseRenderer renderer;

    private readonly SwitchableStage stage;

    private readonly SharpDX.Toolkit.Graphics.GraphicsDevice graphicsDevice;

    /// <summary>
    /// This is true only for a size of exactly 256, and it is passed to the stage on each
    /// ProcessFrame.
    /// </summary>
    private readonly bool fullSize;

    //========================================================================
    // Constructors
    public RenderPipeline(SessionSnapshot session, ContentManager content, int size, string[] names, int poseCount) : base(session)
    {
        this.graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        this.fullSize = (size == 256);
        // The stage is built, attached and configured whatever the current tracking mode is.
        // PrepareBatch configures it again each batch while depth-video tracking is active.
        this.stage = new SwitchableStage(content, session, poseCount, true, null);
        this.stage.Attach(session);
        this.stage.ConfigurePipeline();
        this.renderer = new PoseRenderer(this.GetSession(), content, size, false, poseCount, names);
        // This sets the renderer's precomputed flag. CheckReady reads the flag back, and
        // ProcessFrame passes its negation to the stage.
        this.SetEnabled(true);
    }

    //========================================================================
    // Methods
    public bool CheckReady()
    {
        return this.renderer.GetPrecomputed();
    }

    public void SetEnabled(bool enabled)
    {
        this.renderer.SetPrecomputed(enabled);
    }

    public int GetFrameCount()
    {
        return this.renderer.Width2();
    }

    public int GetDroppedCount()
    {
        return this.renderer.Height();
    }

    protected override void DisposeResources()
    {
        // The renderer is disposed, then the stage, and base resources last.
        this.renderer.Dispose();
        this.stage.Dispose();
        base.DisposeResources();
    }

    private bool IsDepthVideoTracking(SessionSnapshot session)
    {
        // A null argument means the pipeline's current session. ProcessFrame passes an explicit
        // snapshot instead.
        SessionSnapshot snapshot = (session == null) ? this.GetSession() : session;
        return snapshot.GetIsDepthVideo() && snapshot.GetTrackingOptions().LimitJoints;
    }

    public void SubmitFrames(PoseStore[] poses)
    {
        if (this.GetSession().Foreground != null)
        {
            if (this.IsDepthVideoTracking(null))
            {
                this.stage.SetPoses(poses);
                this.stage.Update();
            }
            else
            {
                this.renderer.RenderPoseSet(poses);
            }
        }
        // The flush runs even when there is no Foreground and nothing was submitted.
        this.graphicsDevice.Flush();
    }

    public void SubmitTimestamps(double[] values)
    {
        if (this.GetSession().Foreground != null)
        {
            if (this.IsDepthVideoTracking(null))
            {
                this.stage.ApplyValues(values);
            }
            else
            {
                this.renderer.ApplyErrorSamples(values);
            }
            return;
        }
    }

    public override void Evaluate(PoseStore[] poses, double[] values)
    {
        this.SubmitFrames(poses);
        // Poses are submitted before values, so the chosen back end has its poses before the
        // values reach it.
        this.SubmitTimestamps(values);
    }

    public override Texture2DBase GetOutputTexture()
    {
        return this.renderer.GetOutputTexture();
    }

    public void ProcessFrame(SessionSnapshot session, ExpansionLevels levels, int index)
    {
        if (this.IsDepthVideoTracking(session))
        {
            this.stage.SetSession(session);
            // The final argument is true while the renderer is not precomputed.
            this.stage.DispatchToStage(this.fullSize, levels, index, !this.CheckReady());
        }
    }

    public override void PrepareBatch(int value)
    {
        // The renderer receives the current session before base.PrepareBatch runs, and its own
        // PrepareBatch runs after it.
        this.renderer.SetSession(this.GetSession());
        base.PrepareBatch(value);
        this.renderer.PrepareBatch(value);
        if (this.IsDepthVideoTracking(null))
        {
            this.stage.ConfigurePipeline();
            this.stage.Prepare(this.GetSession(), value);
        }
    }
}
