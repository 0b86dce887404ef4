/*
 * Reads and writes a wrapped effect parameter as one float value.
 */
using evveTix.SharpDXIntegration;
using SharpDX.Toolkit.Graphics;

public sealed class FloatParameter : EffectParameterWrapper
{
    public float Value
    {
        get { return param.GetValue<float>(); }
        set { param.SetValue(value); }
    }
}
