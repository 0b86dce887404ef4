/// <summary>
/// A shader effect whose per-frame update runs the base effect's compute shader as a single
/// dispatch, with no CPU-side evaluation.
/// </summary>
internal sealed class DefaultStepHandler : ShaderEffectBase
{
    /// <summary>
    /// Deliberately empty, so the poses and values arrays are neither read nor written.
    /// </summary>
    public override void Evaluate(PoseStore[] poses, double[] values)
    {

    }

    public override void UpdateBuffers()
    {
        // Dispatches a single group; ProcessSamples leaves inputs untouched.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, 1);
    }

    /// <summary>
    /// Forwards every argument unchanged, adding the class name as the effect name.
    /// </summary>
    public DefaultStepHandler(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, IBufferProvider buffers, int capacity, bool isSkinned)
        : base(session, content, buffers, capacity, isSkinned, nameof(DefaultStepHandler), 1, 1f)
    {
    }
}
