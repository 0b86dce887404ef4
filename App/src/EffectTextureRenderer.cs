/*
 * Runs an effect over a source texture in a single draw call made of tileColumns times tileRows
 * sprites. The output is a target one texel wide with tileRows rows. The constructor swaps the
 * base depthBuffer for a sprite buffer and lets TileLayout.Dispatch fill in each sprite's
 * rectangles. Render binds the target, clears it, sets whichever effect parameters exist, then
 * applies the first pass around the draw.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class EffectTextureRenderer : RenderPass
{
	private readonly int layoutWidth;

	private readonly int layoutHeight;

	private readonly EffectParameter sourceTextureParameter;

	private readonly EffectParameter secondaryTextureParameter;

	private readonly int tileColumns;

	private readonly int tileRows;

	private readonly EffectParameter valueParameter;

	/// <summary>
	/// The source is tileColumns by tileRows texels; the target is one texel per row (the callers
	/// read one value per row), into which TileLayout's sprites, one per source column and row, add
	/// up. The texture and value parameters stay unbound (Render checks for them), as the source
	/// holds no names for them.
	/// </summary>
	public EffectTextureRenderer(SharpDX.Toolkit.Content.ContentManager content, string effectName, PixelFormat format, int tileColumns, int tileRows)
		: base(content, effectName, format, 1, tileRows)
	{
		this.tileColumns = tileColumns;
		this.tileRows = tileRows;
		layoutWidth = tileColumns;
		layoutHeight = tileRows;
		TileLayout tileLayout = new TileLayout();
		tileLayout.Width = layoutWidth;
		tileLayout.Height = layoutHeight;
		tileLayout.Owner = this;
		// The base buffer is disposed before the field is overwritten so that its resources are
		// released. The replacement holds exactly tileColumns * tileRows sprites, and Render draws
		// that same count.
		depthBuffer.Dispose();
		depthBuffer = RenderContext.DepthStencilBuffer2.Create(device, target.Width, target.Height, tileColumns * tileRows, tileLayout.Dispatch);
	}

	/// <summary>
	/// The target height is the tileRows value passed to the base, so each sprite spans every
	/// source row. For example, with tileRows 4 the height is 4, which equals the bounds height, so
	/// no clipping happens.
	/// </summary>
	private int GetTileHeight()
	{
		return GetTarget().Height;
	}

	public RenderTarget2D Render(Texture2DBase source)
	{
		return Render(source, null, 1);
	}

	public RenderTarget2D Render(Texture2DBase source, Texture2DBase secondary, int value)
	{
		BindTargets();
		// The sprites add up under the blend state, so the target is cleared to zero first to keep
		// earlier results out of the sum.
		device.Clear(ClearOptions.Target, (SharpDX.Color4)new SharpDX.Color(0), 1f, 0);
		if (sourceTextureParameter != null)
		{
			sourceTextureParameter.SetResource(source);
		}
		secondaryTextureParameter?.SetResource(secondary);
		valueParameter?.SetValue(value);
		device.SetBlendState(GetBlendState());
		effect.CurrentTechnique.Passes[0].Apply();
		depthBuffer.Draw(tileColumns * tileRows);
		effect.CurrentTechnique.Passes[0].UnApply();
		return target;
	}

	private sealed class TileLayout
	{
		public int Width;

		public int Height;

		public EffectTextureRenderer Owner;

		/// <summary>
		/// Sprites are numbered column by column, index = column * tileRows + row. With 3 columns
		/// and 2 rows, column 1 row 0 gets index 2. Every row of one column receives the same
		/// one-texel-wide source strip. The destination keeps X and Y at 0 and copies only its size
		/// from the source.
		/// </summary>
		internal void Dispatch(RenderContext.DepthStencilBuffer2 buffer)
		{
			SharpDX.Rectangle destination = new SharpDX.Rectangle(0, 0, 0, 0);
			SharpDX.Rectangle source = new SharpDX.Rectangle(0, 0, 0, 0);
			SharpDX.Rectangle bounds = new SharpDX.Rectangle(0, 0, Width, Height);
			int index = 0;
			for (int column = 0; column < Owner.tileColumns; column++)
			{
				source.X = column;
				source.Width = 1;
				if (source.Right > bounds.Right)
				{
					source.Width = bounds.Right - source.X;
				}
				for (int row = 0; row < Owner.tileRows; row++)
				{
					// Y is reset on every row, because the height can be clipped against the
					// bounds below.
					source.Y = 0;
					source.Height = Owner.GetTileHeight();
					if (source.Bottom > bounds.Bottom)
					{
						source.Height = bounds.Bottom - source.Y;
					}
					destination.Width = source.Width;
					destination.Height = source.Height;
					buffer.SetSprite(Width, Height, destination, source, index);
					index++;
				}
			}
		}
	}
}
