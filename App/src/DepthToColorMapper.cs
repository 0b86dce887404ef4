using System;
using SharpDX.Toolkit.Graphics;
using velveMex;

/// <summary>
/// Readies the inputs of the depth-to-colour pass: a frame without a colour image gets a black
/// 1x1 texture (kept here and released on Dispose), and a camera without its own approximation
/// gets the default one of the physical camera.
/// </summary>
public sealed class DepthToColorMapper : IDisposable
{
    private Texture2D blank;

    public void MapDepthToColor(Texture2DBase depthImage, ref Texture2DBase colorImage, ref IDepthToColorApproximation depthToColorApproximation)
    {
        if (colorImage == null)
        {
            if (blank == null)
            {
                blank = GraphicsExtensions.CreateTextureFromData(depthImage.GraphicsDevice, 1, 1, PixelFormats2.Rgba8Unorm, new[] { SharpDX.Color.Black }, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
            }
            colorImage = blank;
        }
        if (depthToColorApproximation == null)
        {
            depthToColorApproximation = DepthToColorApproximation.Default;
        }
    }

    public void Dispose()
    {
        cytaRia.DisposableHelper.SafeDispose(blank);
        blank = null;
    }
}
