/*
 * Renders an effect pass into a render target and downsamples the result, and lays out region
 * copies that cut a grid of tiles into strips one pixel row high. RenderEffect binds up to three
 * input textures, issues one draw sized by the group layout fields and returns the downsampler's
 * output. TileCopier walks the tiles row by row and issues one numbered CopyRegion per strip row.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class TileEffectRenderer : RenderPass
{
	private int groupWidth = 0;

	private int sourceWidth = 0;

	private int sourceHeight = 0;

	private int outputWidth = 0;

	private int outputHeight = 0;

	private EffectParameter inputParameter0 = null;

	private EffectParameter inputParameter1 = null;

	private EffectParameter inputParameter2 = null;

	private int groupCount = 0;

	private int groupsPerRow = 0;

	private int rowsPerGroup = 0;

	private readonly TextureDownsampler downsampler = new TextureDownsampler();

	private double[] values = new double[0];

	/// <summary>
	/// The downsampler is owned here, so it is disposed before the base pass.
	/// </summary>
	public override void Dispose()
	{
		downsampler.Dispose();
		base.Dispose();
	}

	public RenderTarget2D RenderEffect(Texture2DBase texture0, Texture2DBase texture1, Texture2DBase texture2, int workGroupsPerLocation)
	{
		device.SetRenderTargets(target);
		device.Clear(new SharpDX.Color(0));
		inputParameter0.SetResource(texture0);
		// The second and third inputs are bound only when the effect exposes those parameters; the
		// first is always set.
		if (null != inputParameter1)
		{
			inputParameter1.SetResource(texture1);
		}
		if (null != inputParameter2)
		{
			inputParameter2.SetResource(texture2);
		}
		device.SetBlendState(GetBlendState());
		effect.CurrentTechnique.Passes[0].Apply();
		// Each location gets groupsPerRow*rowsPerGroup groups: 2 locations, 3 strips per row and 4
		// rows draw 24.
		depthBuffer.Draw(workGroupsPerLocation * groupsPerRow * rowsPerGroup);
		effect.CurrentTechnique.Passes[0].UnApply(false);
		return downsampler.RenderPass6(target, null, null);
	}

	private sealed class TileCopier
	{
		public int TileWidth = 0;

		public int TileHeight = 0;

		public int Columns = 0;

		public TileEffectRenderer Owner = null;

		public int Rows = 0;

		internal void CopyTiles(RenderContext.DepthStencilBuffer2 resources)
		{
			int num;
			int num2;
			int num3;
			int num4;
			SharpDX.Rectangle rectangle;
			SharpDX.Rectangle rectangle2;

			num4 = 0;
			rectangle = new SharpDX.Rectangle(0, 0, 0, 0);
			rectangle2 = new SharpDX.Rectangle(0, 0, 0, 0);
			SharpDX.Rectangle resource;
			resource = new SharpDX.Rectangle(0, 0, TileWidth, TileHeight);
			for (num = 0; num < Rows; num++)
			{
				for (num2 = 0; num2 < Columns; num2++)
				{
					resource.X = num2 * TileWidth;
					resource.Y = num * TileHeight;
					// The destination row is the tile's row-major index (row*Columns+column); the
					// destination X stays 0.
					num3 = num * Columns + num2;
					rectangle.Y = num3;
					for (int num5 = 0; num5 < Owner.groupsPerRow; num5++)
					{
						rectangle2.X = TileWidth * num2 + Owner.groupWidth * num5;
						rectangle2.Width = Owner.groupWidth;
						// Clips the last strip to the tile edge: TileWidth 10 with groupWidth 4
						// gives strips at 0, 4 and 8 with widths 4, 4 and 2.
						if (rectangle2.Right > resource.Right)
						{
							rectangle2.Width = resource.Right - rectangle2.X;
						}
						for (int i = 0; i < Owner.rowsPerGroup; i++)
						{
							rectangle2.Y = TileHeight * num + i;
							rectangle2.Height = 1;
							if (rectangle2.Bottom > resource.Bottom)
							{
								rectangle2.Height = resource.Bottom - rectangle2.Y;
							}
							rectangle.Width = rectangle2.Width;
							rectangle.Height = rectangle2.Height;
							// The last argument is a running copy number across all tiles, strips
							// and rows.
							resources.CopyRegion(TileWidth * Columns, TileHeight * Rows, rectangle, rectangle2, num4);
							num4++;
						}
					}
				}
			}
		}
	}
}
