/// <summary>
/// The motion filter stage of SpinePipeline for depth video. Its compute pass runs only while
/// motion filtering is on.
/// </summary>
internal sealed class SpineMotionFilter : ShaderEffectBase
{
    private bool motionFiltered;

    public bool IsMotionFiltered()
    {
        return motionFiltered;
    }

    public void SetMotionFiltered(bool value)
    {
        motionFiltered = value;
    }

    public override void UpdateBuffers()
    {
        if (motionFiltered)
        {
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, 1);
        }
    }

    public SpineMotionFilter(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, IBufferProvider buffers, int capacity, bool isSkinned)
        : base(session, content, buffers, capacity, isSkinned, nameof(SpineMotionFilter), 1, 1f)
    {
    }
}
