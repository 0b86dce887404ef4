/*
 * Draws a horizontal strip of tile textures anchored to the right edge of the default viewport.
 * Prepare draws the tiles side by side, while Render draws a white background rectangle spanning
 * the whole strip, tinted by the opacity the scene returns when the strip registers as pickable.
 * GetRectangle sizes one tile from the first tile's aspect ratio and the viewport.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using Texture2D = SharpDX.Toolkit.Graphics.Texture2D;

public sealed class ThumbnailStrip : RenderableBase
{
    public Texture2DBase[] Tiles;
    private Texture2D m_bkg;
    public bool IsVisible = true;
    public bool UseLargeLayout = true;

    public ThumbnailStrip() : base()
    {
    }

    /// <summary>
    /// The background is a 1x1 white texture that SpriteBatch stretches over the destination
    /// rectangle; ReleaseResources disposes it.
    /// </summary>
    public override void ApplyDefaults(Scene2 info)
    {
        base.ApplyDefaults(info);
        m_bkg = GraphicsExtensions.CreateTextureArray(info.GraphicsDevice, 1, 1, PixelFormats2.Rgba8Unorm, TextureFlags.ShaderResource, 1, ResourceUsage.Default);
        m_bkg.SetData(new Color[]{ Color.White });
    }

    protected override void ReleaseResources()
    {
        if (m_bkg != null)
            m_bkg.Dispose();
        base.ReleaseResources();
    }
    
    public override void Render(Scene2 f)
    {
        Vector4 opacity = f.RegisterPickable(this);
        Render(f, opacity);
    }
    public override void Render(Scene2 s, Vector4 opacity)
    {
        if (Tiles != null && IsVisible)
        {
            Color m4_opac = new Color(opacity);
            var rcDest = GetRectangle(s);
            // GetRectangle returns the rectangle of one tile, so widening it by the tile count
            // covers the whole strip.
            rcDest.Width *= Tiles.Length;

            s.SpriteBatch.Begin(SpriteSortMode.Immediate, s.GraphicsDevice.BlendStates.Opaque, s.GraphicsDevice.SamplerStates.Default, s.GraphicsDevice.DepthStencilStates.None, s.GraphicsDevice.RasterizerStates.CullNone);
            s.SpriteBatch.Draw(m_bkg, rcDest, m4_opac);
            s.SpriteBatch.End();
        }
    }

    /// <summary>
    /// Tile height is the viewport height over 16 (large layout) or 5, reduced when needed so all
    /// tiles fit the viewport width. Example: 1920x1080 viewport, large layout and 4 tiles of 16:9
    /// give height 67.5, width 120 and X = 1920 - 480 = 1440. Needs at least one tile, since
    /// Tiles[0] supplies the aspect ratio.
    /// </summary>
    private RectangleF GetRectangle(Scene2 s)
    {
        if (Tiles == null)
            return new RectangleF(0, (float)System.Math.Round(s.DefaultViewport.Width), 0, 0);

        float h = s.DefaultViewport.Height / (UseLargeLayout ? 16 : 5);

        float sizeMax = s.DefaultViewport.Width / Tiles.Length;

        RectangleF rcDest = new RectangleF();

        var res_aspect = Tiles[0].Width / (float)Tiles[0].Height;

        if (h * res_aspect > sizeMax)
        {
            rcDest.Width = sizeMax;
            rcDest.Height = sizeMax / res_aspect;
        }
        else
        {
            rcDest.Width = h * res_aspect;
            rcDest.Height = h;
        }
        rcDest.X = s.DefaultViewport.Width - rcDest.Width * Tiles.Length;
        return rcDest;
    }

    public override void Prepare(Scene2 s)
    {
        if (Tiles != null && IsVisible)
        {
            s.SpriteBatch.Begin(SpriteSortMode.Immediate, s.GraphicsDevice.BlendStates.Opaque, s.GraphicsDevice.SamplerStates.Default, s.GraphicsDevice.DepthStencilStates.None, s.GraphicsDevice.RasterizerStates.CullNone);
            var rcDest = GetRectangle(s);
            for (int i = 0; i < Tiles.Length; ++i)
            {
                s.SpriteBatch.Draw(Tiles[i], rcDest, Color.White);
                // Each tile is placed right after the previous one, so the last ends at the
                // viewport's right edge.
                rcDest.X += rcDest.Width;
            }
            s.SpriteBatch.End();
        }
    }
}
