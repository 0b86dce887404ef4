internal sealed class DefaultStepHandler : ShaderEffectBase
{
    public override void __n97a15d36eaa8a24037494097(PoseStore[] poses, double[] values)
    {

    }

    public override void UpdateBuffers()
    {
        // Dispatches a single group; ProcessSamples leaves inputs untouched.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, 1);
    }
}
