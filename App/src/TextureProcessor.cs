/*
 * Runs the inherited third render pass on the source with two null arguments.
 */
using SharpDX.Toolkit.Graphics;

public sealed class TextureProcessor : TiledRenderPass
{
    public Texture2DBase CreateRenderTarget(Texture2DBase src)
    {
        return RenderPass3(src, null, null, 1);
    }
}
