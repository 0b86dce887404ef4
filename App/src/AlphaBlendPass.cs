using SharpDX.Toolkit.Graphics;


internal sealed class AlphaBlendPass : TwoTextureBlendPass
{
    /// <summary>
    /// A colour target of width by height; the effect is named after this class (the source
    /// holds no name for it).
    /// </summary>
    public AlphaBlendPass(SharpDX.Toolkit.Content.ContentManager content, int width, int height)
        : base(content, nameof(AlphaBlendPass), PixelFormats2.Rgba8Unorm, width, height)
    {
    }

    public override Texture2DBase BlendTextures(Texture2DBase image, Texture2DBase pixelMask)
    {

        FirstTextureParameter.SetResource(image);
        SecondTextureParameter.SetResource(pixelMask);

        // Non-premultiplied blending is set before the pass runs, so the mask's alpha weights the
        // image over the cleared target.
        device.SetBlendState(device.BlendStates.NonPremultiplied);
        Clear();
        var ret = Apply6();

        return ret;
    }



}
