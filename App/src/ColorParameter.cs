/*
 * Exposes an effect parameter as a SharpDX color, storing it as a Vector4 and building a Color
 * from that Vector4 when it is read.
 */
using evveTix.SharpDXIntegration;
using SharpDX.Toolkit.Graphics;
using System.Drawing;

public sealed class ColorParameter : EffectParameterWrapper
{
    public SharpDX.Color Value
    {
        get
        {
            return new SharpDX.Color(param.GetValue<SharpDX.Vector4>());
        }
        set
        {
            param.SetValue<SharpDX.Vector4>(value.ToVector4());
        }
    }
}
