using System.Text;
using SharpDX.Toolkit.Graphics;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Post-processing effect that performs specified processing upon the input texture.
/// </summary>
public sealed class ScreenSizeComposer : TiledRenderPass
{
    EffectParameter textureSizeParameter;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenSizeComposer"/> class.
    /// </summary>
    public ScreenSizeComposer(SharpDX.Toolkit.Content.ContentManager content, string shaderFile, PixelFormat format,
        int width, int height, int screenWidth, int screenHeight)
        : base(content, shaderFile, format, width, height,
            screenWidth, screenHeight)
    {
        // The texture size is set once from the screen size, not from the render-target width and
        // height, so changing the screen later leaves it stale.
        this.textureSizeParameter = this.effect.Parameters[ResourceStrings4.GetString(-194543650)];
        this.textureSizeParameter.SetValue(new SharpDX.Vector2(screenWidth, screenHeight));
    }

    public RenderTarget2D ComposeTargets(Texture2DBase first, Texture2DBase second, Texture2DBase third, int frames) => RenderPass3(first, second, third, frames);
}
