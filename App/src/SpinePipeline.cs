using System;
using evveTix.MotionCapture;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Runs the spine, foot and joint shader stages.
/// </summary>
public sealed class SpinePipeline : DeformerBase
{
    private int techniqueIndex;

    protected readonly Effect SpineEffect;

    private SharpDX.Toolkit.Graphics.Buffer<float> primaryBuffer;

    private SharpDX.Toolkit.Graphics.Buffer<float> secondaryBuffer;

    private readonly JointLimitsRenderer jointLimits;

    private readonly CollisionCapsuleRenderer collisionCapsules;

    private readonly SpineMotionFilter spineFilter;

    private readonly FrameProcessor frameProcessor;

    private readonly FootContactEffect footContact;

    private readonly DefaultStepHandler stepHandler;

    private readonly SpineRotationEffect spineRotation;

    private readonly ClavicleAngleBinder clavicleBinder;

    private readonly IBufferProvider bufferProvider;

    public bool StopRequested;

    private bool trackingEnabled;

    private bool secondaryBufferShared;

    private ContentManager content;

    /// <summary>
    /// Builds every stage on the snapshot for count poses, with the bone data of buffers; the
    /// pipeline writes one value per pose to its primary buffer and reads the given stage result
    /// buffer, which stays its owner's. The spine effect is named after this class (the source
    /// holds no name for it).
    /// </summary>
    public SpinePipeline(SessionSnapshot session, ContentManager content, int count, IBufferProvider buffers, SharpDX.Toolkit.Graphics.Buffer<float> stageResult)
        : base(session)
    {
        this.content = content;
        this.bufferProvider = buffers;
        this.SpineEffect = GraphicsExtensions.LoadEffect(content, nameof(SpinePipeline));
        this.jointLimits = new JointLimitsRenderer(session, content, buffers, count, false);
        this.collisionCapsules = new CollisionCapsuleRenderer(session, content, buffers, count);
        this.spineFilter = new SpineMotionFilter(session, content, buffers, count, false);
        this.frameProcessor = new FrameProcessor(session, content, buffers, count, false);
        this.footContact = new FootContactEffect(session, content, buffers, count, false);
        this.stepHandler = new DefaultStepHandler(session, content, buffers, count, false);
        this.spineRotation = new SpineRotationEffect(session, content, buffers, count, false);
        this.clavicleBinder = new ClavicleAngleBinder(session, content, buffers, count, false);
        this.SetPrimaryBuffer(SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(GraphicsDeviceExtensions.GetGraphicsDevice(content), count, true));
        this.UpdateViewport(stageResult);
    }

    /// <summary>
    /// Reads the stage result from buffer from now on; the buffer stays its owner's.
    /// </summary>
    public void UpdateViewport(SharpDX.Toolkit.Graphics.Buffer<float> buffer)
    {
        this.SetSecondaryBuffer(buffer);
        this.secondaryBufferShared = true;
    }

    /// <summary>
    /// Adds nothing: the owner runs the pipeline through ApplyStage, StopPipeline and ReadOutput.
    /// </summary>
    public override void Evaluate(PoseStore[] poses, double[] values)
    {
    }

    /// <summary>Gets the primary buffer.</summary>
    /// <returns>The buffer.</returns>
    public SharpDX.Toolkit.Graphics.Buffer<float> GetPrimaryBuffer() => this.primaryBuffer;

    private void SetPrimaryBuffer(SharpDX.Toolkit.Graphics.Buffer<float> buffer)
    {
        this.primaryBuffer = buffer;
    }

    private SharpDX.Toolkit.Graphics.Buffer<float> GetSecondaryBuffer() => this.secondaryBuffer;

    private void SetSecondaryBuffer(SharpDX.Toolkit.Graphics.Buffer<float> buffer)
    {
        this.secondaryBuffer = buffer;
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    /// <summary>Gets whether tracking is enabled.</summary>
    /// <returns>The value.</returns>
    public bool IsTrackingEnabled() => this.trackingEnabled;

    /// <summary>Sets whether tracking is enabled.</summary>
    /// <param name="value">The value.</param>
    public void SetTrackingEnabled(bool value)
    {
        this.trackingEnabled = value;
    }

    private bool IsDepthVideo() => this.GetSession().GetIsDepthVideo();

    private bool IsFlexibleSpine() => this.GetSession().GetTrackingOptions().SpineOptions == SpineTrackingOptions.FLEXIBLE_SPINE;

    /// <summary>Gets whether the motion is filtered.</summary>
    /// <returns>The value.</returns>
    public bool IsMotionFiltered() => this.spineFilter.IsMotionFiltered();

    /// <summary>Sets whether the motion is filtered.</summary>
    /// <param name="value">The value.</param>
    public void SetMotionFiltered(bool value)
    {
        this.spineFilter.SetMotionFiltered(value);
    }

    /// <summary>Disposes the stages, the effect and the buffers.</summary>
    protected override void DisposeResources()
    {
        this.jointLimits.Dispose();
        this.collisionCapsules.Dispose();
        this.spineFilter.Dispose();
        this.frameProcessor.Dispose();
        this.footContact.Dispose();
        this.stepHandler.Dispose();
        this.spineRotation.Dispose();
        this.clavicleBinder.Dispose();
        this.SpineEffect.Dispose();
        // The primary buffer is always disposed here.
        this.GetPrimaryBuffer().Dispose();
        // A shared secondary buffer belongs to someone else and is not disposed here.
        if (!this.secondaryBufferShared)
        {
            this.GetSecondaryBuffer().Dispose();
        }

        // The base is disposed last, after the stages and buffers created here.
        base.DisposeResources();
    }

    /// <summary>Selects the technique of every stage.</summary>
    /// <param name="stage">The stage index.</param>
    public void ApplyStage(int stage)
    {
        // The index is kept so StopPipeline sets the capsule pass counts for the same stage.
        this.techniqueIndex = stage;
        this.jointLimits.SetTechnique(stage);
        this.spineRotation.SetTechnique(stage);
        if (this.IsTrackingEnabled())
        {
            this.collisionCapsules.Refresh(stage);
        }

        if (this.IsDepthVideo())
        {
            this.spineFilter.SetTechnique(stage);
        }

        if (this.IsFlexibleSpine())
        {
            this.stepHandler.SetTechnique(stage);
        }

        if (this.GetSession().GetTrackingOptions().SmoothTrajectory)
        {
            this.clavicleBinder.SetTechnique(stage);
        }

        // The foot contact stage runs only when both UseDepth and UseColor are set.
        if (this.GetSession().GetTrackingOptions().UseDepth)
        {
            this.frameProcessor.SetTechnique(stage);
            if (this.GetSession().GetTrackingOptions().UseColor)
            {
                this.footContact.SetTechnique(stage);
            }
        }

        this.SpineEffect.Parameters[ResourceStrings4.GetString(-194633114)].SetValue(this.IsTrackingEnabled());
        this.SpineEffect.Parameters[ResourceStrings4.GetString(-194633079)].SetValue(this.IsDepthVideo());
        this.SpineEffect.Parameters[ResourceStrings4.GetString(-194633064)].SetValue(this.GetSession().GetTrackingOptions().TrackHands);
        this.SpineEffect.Parameters[ResourceStrings4.GetString(-194633043)].SetValue(this.GetSession().GetTrackingOptions().SmoothTrajectory);
        this.SpineEffect.Parameters[ResourceStrings4.GetString(-194633034)].SetValue(this.GetSession().GetTrackingOptions().UseDepth);
        this.SpineEffect.Parameters[ResourceStrings4.GetString(-194632997)].SetValue(this.GetSession().GetTrackingOptions().UseColor);
        this.SpineEffect.Parameters[ResourceStrings4.GetString(-194632968)].SetValue(this.IsFlexibleSpine());
        // The technique name is a fixed prefix plus the stage number, so each stage value needs a
        // matching technique or the lookup fails.
        this.SpineEffect.CurrentTechnique = this.SpineEffect.Techniques[ResourceStrings4.GetString(-194524456) + stage.ToString()];
    }

    public override void PrepareBatch(int frame)
    {
        if (this.IsDepthVideo())
        {
            this.spineFilter.PrepareBatch(frame);
        }

        if (this.GetSession().GetTrackingOptions().SmoothTrajectory)
        {
            this.clavicleBinder.PrepareBatch(frame);
        }
    }

    /// <summary>Runs all stages unless a stop was requested.</summary>
    public void StopPipeline()
    {
        // A requested stop skips every stage and the final dispatch.
        if (this.StopRequested)
        {
            return;
        }

        // Each stage updates its buffers under the same conditions used in ApplyStage, so only the
        // stages given a technique there run here.
        this.jointLimits.Apply();
        if (this.IsTrackingEnabled())
        {
            this.collisionCapsules.SetPassCounts(this.techniqueIndex);
        }

        this.spineRotation.UpdateBuffers();
        if (this.IsDepthVideo())
        {
            this.spineFilter.UpdateBuffers();
        }

        if (this.IsFlexibleSpine())
        {
            this.stepHandler.UpdateBuffers();
        }

        if (this.GetSession().GetTrackingOptions().SmoothTrajectory)
        {
            this.clavicleBinder.UpdateBuffers();
        }

        if (this.GetSession().GetTrackingOptions().UseDepth)
        {
            this.frameProcessor.UpdateBuffers();
            if (this.GetSession().GetTrackingOptions().UseColor)
            {
                this.footContact.UpdateBuffers();
            }
        }

        // The spine effect is dispatched last, after every stage has updated its buffers.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.SpineEffect, 1);
    }

    /// <summary>Reads the primary buffer.</summary>
    /// <param name="target">The target.</param>
    public void ReadOutput(float[] target)
    {
        this.GetPrimaryBuffer().GetData(target);
    }
}
