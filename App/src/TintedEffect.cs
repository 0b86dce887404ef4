/*
 * Render pass that writes into a floating-point RGBA target, with source, overlay and tint values
 * bound as effect parameters. The constructor looks up all three parameters once and sets
 * linear-clamp sampling. Callers set the overlay and the tint, then call RenderWithTexture, which
 * binds the source, uses opaque blending and returns the pass output.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed class TintedEffect : RenderPass
{
    readonly EffectParameter _sourceTexture;
    readonly EffectParameter _overlayTexture;
    readonly EffectParameter _tint;

    public TintedEffect(ContentManager content, int width, int height)
        : base(content, ResourceStrings4.GetString(-194519350), PixelFormats2.Rgba32Float, width, height)
    {
        _sourceTexture = effect.Parameters[ResourceStrings4.GetString(-194519330)];
        _overlayTexture = effect.Parameters[ResourceStrings4.GetString(-194519313)];
        _tint = effect.Parameters[ResourceStrings4.GetString(-194519312)];
        RenderPass.SetSamplers(effect, device.SamplerStates.LinearClamp);
    }

    public void SetOverlayTexture(Texture2DBase texture)
    {
        _overlayTexture.SetResource(texture);
    }

    /// <summary>
    /// The tint is stored as RGB only, so any alpha given to SetTint is not kept here.
    /// </summary>
    public Color GetTint()
    {
        return new Color(_tint.GetValue<Vector3>());
    }

    public void SetTint(Color color)
    {
        _tint.SetValue(color.ToVector3());
    }

    public Texture2DBase RenderWithTexture(Texture2DBase texture)
    {
        _sourceTexture.SetResource(texture);
        // With opaque blending the pass output replaces the target contents instead of mixing with
        // them.
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply6();
    }

    public EffectParameterCollection GetParameters()
    {
        return effect.Parameters;
    }
}
