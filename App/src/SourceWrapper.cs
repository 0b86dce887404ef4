using System;

/// <summary>
/// Contains a wrapper around a frame buffer together with its video configuration.
/// </summary>
internal sealed class SourceWrapper : IPoseHolder, IFrameBuffer
{
    private readonly IVideoConfig source;

    private readonly IFrameBuffer adapted;

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceWrapper" /> class.
    /// </summary>
    /// <param name="source">The video configuration.</param>
    /// <param name="buffer">The <see cref="IFrameBuffer" /> to which the actual calls
    /// are relayed, or <c>null</c> for a new buffer.</param>
    public SourceWrapper(IVideoConfig source, IFrameBuffer buffer = null)
    {
        this.source = source;

        // With no buffer given, a new one is sized from the configuration's frame count, so the
        // wrapper always relays to a non-null buffer.
        this.adapted = buffer ?? new LockedByteSource(source.GetFrameCount());
    }

    /// <summary>
    /// Gets the video configuration.
    /// </summary>
    /// <returns>The associated <see cref="IVideoConfig" />.</returns>
    public IVideoConfig GetPoseSource()
    {
        // Returns the configuration given at construction, even when the buffer came from
        // elsewhere.
        return this.source;
    }

    /// <summary>
    /// Gets the data of the wrapped buffer.
    /// </summary>
    /// <returns>The buffer data.</returns>
    public byte[] GetData()
    {
        return this.adapted.GetData();
    }

    /// <summary>
    /// Resets the wrapped buffer.
    /// </summary>
    public void Reset()
    {
        this.adapted.Reset();
    }

    /// <summary>
    /// Subscribes a callback at the wrapped buffer.
    /// </summary>
    /// <param name="callback">The callback to call with the buffer data.</param>
    public void Subscribe(Action<byte[]> callback)
    {
        this.adapted.Subscribe(callback);
    }
}
