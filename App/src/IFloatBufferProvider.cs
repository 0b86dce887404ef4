/*
 * An AnimationLayer that also exposes its data as a GPU float buffer.
 */
using SharpDX.Toolkit.Graphics;

public interface IFloatBufferProvider : AnimationLayer
{
    Buffer<float> GetFloatBuffer();
}
