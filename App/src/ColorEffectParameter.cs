/// <summary>
/// Exposes one color parameter of a TexturePostProcessor's effect, looked up once in the
/// constructor by a name from ResourceStrings4. GetColor reads the parameter as a Vector4 and
/// converts it to a Color, and SetColor writes a Color back as a Vector4.
/// </summary>
public sealed class ColorEffectParameter : TexturePostProcessor
{
    protected SharpDX.Toolkit.Graphics.EffectParameter colorParameter;

    public ColorEffectParameter(SharpDX.Toolkit.Content.ContentManager contentManager, string effectName,
            SharpDX.Toolkit.Graphics.PixelFormat pixelFormat, int width, int height)
        : base(contentManager, effectName, pixelFormat, width,
              height)
    {
        colorParameter = base.effect.Parameters[ResourceStrings4.GetString(-194524836)];
    }

    public SharpDX.Color GetColor()
    {
        var color = new SharpDX.Color(colorParameter.GetValue<SharpDX.Vector4>());
        return color;
    }

    public void SetColor(SharpDX.Color value)
    {
        colorParameter.SetValue(value.ToVector4());
    }
}
