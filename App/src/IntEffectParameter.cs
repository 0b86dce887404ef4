/*
 * Exposes a wrapped effect parameter as an int property that reads and writes the underlying
 * parameter.
 */
using SharpDX.Toolkit.Graphics;

public sealed class IntEffectParameter : evveTix.SharpDXIntegration.EffectParameterWrapper
{
    public int Value
    {
        get { return param.GetValue<int>(); }
        set { param.SetValue<int>(value); }
    }
}
