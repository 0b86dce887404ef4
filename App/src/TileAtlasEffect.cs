/*
 * Sets up a tiled render pass over an atlas of cntX by cntY tiles and uploads view corners for
 * each tile to the effect. The constructor sets the atlas size and a half-texel size, then builds
 * one full-tile rectangle per tile and hands them to FillUvRects. FillUvRects turns each
 * rectangle's corners into atlas coordinates and uploads both corner arrays at once.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed class TileAtlasEffect : TiledRenderPass
{
    private EffectParameter texArraySizeParam;
    private EffectParameter viewportSizeHlsl;
    private int layerParam;
    private EffectParameter viewP0Param;
    private EffectParameter viewP1Param;
    private Vector3[] _P0, _P1;

    public TileAtlasEffect( ContentManager Content, string fxName, PixelFormat format, int width, int height, int cntX, int cntY )
        : base( Content, fxName, format, width, height, cntX, cntY )
    {
        texArraySizeParam = effect.Parameters["TextureArraySize"];
        texArraySizeParam.SetValue( new Vector2( cntX, cntY ) );
        viewportSizeHlsl = effect.Parameters["ViewportSize"];
        // Gives half a texel of the whole atlas in each direction; for example, 4 tiles of width
        // 256 give 0.5 / 1024 across.
        viewportSizeHlsl.SetValue( new Vector2( 0.5f / (width * cntX), 0.5f / (height * cntY) ) );
        layerParam = effect.Parameters["Layer"].GetValue<int>();

        viewP0Param = effect.Parameters["viewP0"];
        // Sized by passIndex, yet the loop below writes index y*cntX+x, so it must hold at least
        // cntX*cntY entries.
        _P0 = new Vector3[passIndex];
        viewP1Param = effect.Parameters["viewP1"];
        _P1 = new Vector3[passIndex];

        Rectangle[] all = new Rectangle[passIndex];
        for (int y = 0; y < cntY; y++)
            for (int x = 0; x < cntX; x++)
            {
                int idx = y * cntX + x;
                all[idx].X = 0;
                all[idx].Y = 0;
                all[idx].Width = width;
                all[idx].Height = height;
            }
        FillUvRects( all, passIndex );
    }

    public void FillUvRects( Rectangle[] rArray, int nLength )
    {
        for (int iy = 0; iy < tileOffsetY; iy++)
            for (int ix = 0; ix < tileOffsetX; ix++)
            {
                int idx = iy * tileOffsetX + ix;
                // Tiles at or past nLength keep their earlier corners, but the whole arrays are
                // uploaded all the same.
                if (idx < nLength)
                {
                    _P0[idx] = viewportPointToTextureCoords( rArray[idx].Left, rArray[idx].Top, ix, iy );
                    _P1[idx] = viewportPointToTextureCoords( rArray[idx].Right, rArray[idx].Bottom, ix, iy );
                }
            }

        viewP0Param.SetValue( _P0 );
        viewP1Param.SetValue( _P1 );
    }

    // Apply scaling and offsets to have viewport point in the layer range between (0; 1]
    private Vector3 viewportPointToTextureCoords( int x, int y, int tileX, int tileY )
    {
        Vector3 r = new Vector3();
        // Offsets the point by its tile's place and divides by the atlas size. With a stride of
        // 256, 4 tiles, tile 1 and x = 256, this gives (256 + 256) / 1024 = 0.5.
        r.X = (float)(x + tileX * tileStrideX) / (float)(tileStrideX * tileOffsetX);
        r.Y = (float)(y + tileY * tileStrideY) / (float)(tileStrideY * tileOffsetY);
        float halfcx = tileStrideX / 2f;
        float delta = -0.5f / halfcx;
        // Maps x across one tile stride to about [-1, 1], shifted by half a pixel: with stride
        // 256, x = 0 gives -1 - 1/256 and x = 256 gives 1 - 1/256.
        r.Z = ((float)x - halfcx) / halfcx + delta;
        return r;
    }

    // capture whole atlas
    public RenderTarget2D CreateTarget( Texture2DBase tex, int clip0 )
    {
        // Renders over the whole texture, with both optional inputs null and clip0 passed through.
        return RenderPass3( tex, null, null, clip0 );
    }
}
