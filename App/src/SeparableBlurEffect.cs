/*
 * Sets up an effect for a tiled render pass: the constructor hands grid sizes and texel offsets to
 * the shader, picks two techniques according to multiSampled and binds four samplers. Each render
 * method sets the current technique itself before drawing, so the calls can come in any order,
 * though the scale set by RenderPass4 stays on the effect afterward.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed class SeparableBlurEffect : TiledRenderPass
{
    #region Private members

    private EffectParameter eInput;
    private EffectParameter eScale;
    private EffectTechnique primaryTechnique;
    private EffectTechnique secondaryTechnique;
    private Vector2 texelStep;
    private Vector2 halfTexelStep;
    #endregion

    public SeparableBlurEffect(ContentManager contentManager, string effectName, PixelFormat rtFormat, int width, int height, int containers, int accuracy, bool multiSampled)
        : base(contentManager, effectName, rtFormat, width, height, containers, accuracy)
    {
        effect.Parameters[ResourceStrings4.GetString(-194527157)].SetValue(containers);
        effect.Parameters[ResourceStrings4.GetString(-194527143)].SetValue(accuracy);

        // Float division keeps odd widths exact: width 5 gives 2.5 and an offset of -0.2, where
        // integer division would give 2 and -0.25.
        float halfWidth = width / 2f;
        // This equals -1 / width, so width 512 gives -1/512.
        float texelOffset = -0.5f / halfWidth;

        effect.Parameters[ResourceStrings4.GetString(-194527148)].SetValue(texelOffset);

        // This is half a texel of the full tiled surface, so width 512 with 2 containers gives 0.5
        // / 1024 in X.
        texelStep = new Vector2(0.5f / (width * containers), 0.5f / (height * accuracy));
        effect.Parameters[ResourceStrings4.GetString(-194527224)].SetValue(texelStep);

        // This is a quarter texel in each axis, for example 0.5 / 2048 in the case above.
        halfTexelStep = 0.5f * texelStep;
        effect.Parameters[ResourceStrings4.GetString(-194527134)].SetValue(halfTexelStep);

        eInput = effect.Parameters[ResourceStrings4.GetString(-194527096)];
        eScale = effect.Parameters[ResourceStrings4.GetString(-194527085)];
        // Both techniques are fixed here, so changing the flag needs a new instance.
        if (multiSampled)
        {
            primaryTechnique = effect.Techniques[ResourceStrings4.GetString(-194527068)];
            secondaryTechnique = effect.Techniques[ResourceStrings4.GetString(-194527028)];
        }
        else
        {
            primaryTechnique = effect.Techniques[ResourceStrings4.GetString(-194527022)];
            secondaryTechnique = effect.Techniques[ResourceStrings4.GetString(-194526984)];
        }

        effect.Parameters[ResourceStrings4.GetString(-194524245)].SetResource<SamplerState>(device.SamplerStates.LinearClamp);
        effect.Parameters[ResourceStrings4.GetString(-194526175)].SetResource<SamplerState>(device.SamplerStates.LinearWrap);
        effect.Parameters[ResourceStrings4.GetString(-194526191)].SetResource<SamplerState>(device.SamplerStates.LinearWrap);
        effect.Parameters[ResourceStrings4.GetString(-194526452)].SetResource<SamplerState>(device.SamplerStates.PointClamp);
    }

    public void SetInputTexture(Texture2DBase texture)
    {
        eInput.SetResource(texture);
    }

    public RenderTarget2D RenderPass5(Texture2DBase texture, int level)
    {
        effect.CurrentTechnique = primaryTechnique;
        // RenderPass3 gets null for both middle arguments, both here and in RenderPass4.
        var result = RenderPass3(texture, null, null, level);

        return result;
    }

    public RenderTarget2D RenderPass4(Texture2DBase texture, int level, float scale)
    {
        effect.CurrentTechnique = secondaryTechnique;
        eScale.SetValue(scale);
        var result = RenderPass3(texture, null, null, level);

        return result;
    }

    public RenderTarget2D RenderPassUnscaled(Texture2DBase texture, int level)
    {
        effect.CurrentTechnique = primaryTechnique;
        // Uses the primary technique like RenderPass5, but draws through RenderPass2 with false as
        // its last argument.
        var result = RenderPass2(texture, null, null, level, false);

        return result;
    }
}
