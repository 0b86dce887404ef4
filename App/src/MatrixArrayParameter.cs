/*
 * Exposes a write-only Matrix array property that forwards the array to the wrapped effect
 * parameter's SetValue.
 */
using SharpDX;
using evveTix.SharpDXIntegration;

public sealed class MatrixArrayParameter : EffectParameterWrapper
{
    public Matrix[] Value
    {
        set { param.SetValue(value); }
    }
}
