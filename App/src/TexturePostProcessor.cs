/*
 * Runs a named effect as a pass over an input texture, binding that texture to one effect
 * parameter and sampling it with linear clamping. The drawing methods differ in which area they
 * draw and in which base Apply variant renders the output.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public class TexturePostProcessor : RenderPass
{
    protected EffectParameter TextureParameter;

    public TexturePostProcessor(ContentManager content, string effectName, PixelFormat format, int width, int height)
        : base(content, effectName, format, width, height)
    {
        // The parameter is looked up by name once here, and every draw call writes the input
        // texture into it.
        TextureParameter = effect.Parameters[ResourceStrings4.GetString(-194523590)];
        SetSamplers(effect, device.SamplerStates.LinearClamp);
    }

    public virtual Texture2DBase Draw(Texture2DBase texture)
    {
        TextureParameter.SetResource<Texture2DBase>(texture);
        // Opaque blending makes the pass overwrite the target instead of mixing with what the
        // target already holds.
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply6();
    }

    public virtual Texture2DBase DrawInRect(Texture2DBase texture, Rectangle source, Rectangle destination)
    {
        TextureParameter.SetResource<Texture2DBase>(texture);
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply5(texture, source, destination);
    }

    public virtual Texture2DBase DrawInBounds(Texture2DBase texture, FloatRectangle source, FloatRectangle destination)
    {
        TextureParameter.SetResource<Texture2DBase>(texture);
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply3(texture, source, destination);
    }

    public void DrawWithState(Texture2DBase texture, RenderTarget2D target, Rectangle source, Rectangle destination)
    {
        // Unlike the other draw methods, this one does not bind TextureParameter and takes its
        // blend state from GetBlendState instead of using opaque blending; the texture and target
        // go straight to Apply4.
        device.SetBlendState(GetBlendState());
        Apply4(texture, target, source, destination);
    }
}
