internal sealed class DefaultStepHandler : ShaderEffectBase
{
    public override void ProcessSamples(PoseStore[] poses, double[] values)
    {

    }

    public override void UpdateBuffers()
    {
        // Dispatches a single group; ProcessSamples leaves inputs untouched.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, 1);
    }
}
