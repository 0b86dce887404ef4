/*
 * Exposes an effect parameter as a Vector4 buffer by reading and writing the inherited param's
 * resource slot.
 */
using System;

using SharpDX.Toolkit.Graphics;
using SharpDX;
using evveTix.SharpDXIntegration;

public sealed class BufferParameterWrapper : EffectParameterWrapper
{
    public Buffer<Vector4> Value
    {
        get
        {
            return param.GetResource<Buffer<Vector4>>();
        }
        set
        {
            param.SetResource(value);
        }
    }
}
