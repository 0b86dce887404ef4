using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// A GPU stage that scores a batch of poses: it is attached to a session, takes its input buffer
/// from a provider, is prepared for a batch size, gets the poses, runs, and hands back one value
/// per pose.
/// </summary>
public abstract class ActionTarget : DisposableBase
{
    protected readonly ContentManager Content;
    protected readonly GraphicsDevice Device;
    private SessionSnapshot session;

    protected ActionTarget(ContentManager content)
    {
        Content = content;
        Device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
    }

    public SessionSnapshot GetSession()
    {
        return session;
    }

    public virtual void SetSession(SessionSnapshot value)
    {
        session = value;
    }

    public virtual void Attach(SessionSnapshot session)
    {
        SetSession(session);
    }

    public abstract void SetSource(IFloatBufferProvider source);

    public abstract void Prepare(SessionSnapshot session, int count);

    /// <summary>
    /// Takes the input from source, then prepares for count poses.
    /// </summary>
    public void Prepare(SessionSnapshot session, IFloatBufferProvider source, int count)
    {
        SetSource(source);
        Prepare(session, count);
    }

    public virtual void ConfigurePipeline()
    {
    }

    public virtual void SetPoses(PoseStore[] poses)
    {
    }

    public abstract void Update();

    public override void ApplyValues(double[] values)
    {
    }

    /// <summary>
    /// Scores the poses: one value per pose lands in values.
    /// </summary>
    public virtual void Evaluate(PoseStore[] poses, double[] values)
    {
        SetPoses(poses);
        Update();
        ApplyValues(values);
    }

    public abstract Texture2DBase GetResult();

    public abstract Buffer<float> GetOutputBuffer();
}
