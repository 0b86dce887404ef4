using SharpDX.Toolkit.Graphics;

/// <summary>
/// The GPU buffer of constant values that <see cref="ParticleSimulator"/> takes in blocks: each
/// block starts where the last one ended, or again at 0 when it would run past the end.
/// </summary>
public sealed class ConstantBlockBuffer : System.IDisposable
{
    public readonly Buffer<float> Buffer;
    public readonly int BufferSize;
    private int offset;

    public ConstantBlockBuffer(Buffer<float> buffer)
    {
        Buffer = buffer;
        BufferSize = buffer.ElementCount;
    }

    /// <summary>
    /// Takes the next block of count values and returns where it starts.
    /// </summary>
    public int TakeBlock(int count)
    {
        if (offset + count > BufferSize)
            offset = 0;
        int start = offset;
        offset += count;
        return start;
    }

    public void Dispose()
    {
        Buffer.Dispose();
    }
}
