/*
 * SharpDX Matrix view of an effect parameter; every access reads or writes param directly.
 */
using SharpDX;
using evveTix.SharpDXIntegration;

public sealed class MatrixParameter : EffectParameterWrapper
{
    public Matrix Value
    {
        get
        {
            return param.GetMatrix();
        }
        set
        {
            param.SetValue(value);
        }
    }
}
