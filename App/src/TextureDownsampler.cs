/*
 * Renders up to three input textures through an effect into the pass's render target, covering a
 * targetWidth by targetHeight area as a grid of tiles. The constructor looks up the three effect
 * inputs by name, counts tile columns and rows by ceiling division, and swaps base.depthBuffer for
 * a DepthStencilBuffer2 with one entry per tile, given TileRenderer.RenderTile as its callback.
 * Downsample binds and clears the target, sets the inputs, draws and resets targets.
 * ComputeChannelSum reads a texture back and sums its first channel, picking the element type by
 * pixel format.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using System;

public sealed class TextureDownsampler : RenderPass {
	private readonly Int32 tileColumns;
	private readonly Int32 tileRows;
	protected readonly EffectParameter InputParameter;
	protected readonly EffectParameter SecondInputParameter;
	protected readonly EffectParameter ThirdInputParameter;


	public TextureDownsampler(ContentManager content,
			  String effectName,
			  PixelFormat format,
			  Int32 targetWidth,
			  Int32 targetHeight,
			  Int32 tileWidth,
			  Int32 tileHeight)
	: base(content, effectName, format, tileWidth, tileHeight) {
		TileRenderer tileRenderer = new TileRenderer();

		tileRenderer.TargetWidth = targetWidth;
		tileRenderer.TargetHeight = targetHeight;
		tileRenderer.Owner = this;
		this.InputParameter = base.effect.Parameters[ResourceStrings4.GetString(-194523590)];
		this.SecondInputParameter = base.effect.Parameters[ResourceStrings4.GetString(-194523595)];
		this.ThirdInputParameter = base.effect.Parameters[ResourceStrings4.GetString(-194523584)];
		// Dividing as Double keeps the ceiling: a width of 1000 with 256-wide tiles gives 3.906,
		// so 4 columns, the last one partial.
		this.tileColumns = (Int32)Math.Ceiling(tileRenderer.TargetWidth / (Double)tileWidth);
		this.tileRows = (Int32)Math.Ceiling(tileRenderer.TargetHeight / (Double)tileHeight);
		// The buffer made by the base constructor is disposed before being replaced.
		base.depthBuffer.Dispose();
		base.depthBuffer = RenderContext.DepthStencilBuffer2.Create(base.device,
																 base.target.Width,
																 base.target.Height,
																 (this.tileColumns * this.tileRows),
																 new Action<RenderContext.DepthStencilBuffer2>(tileRenderer.RenderTile));
		return;
	}


	public Texture2DBase Downsample(Texture2DBase input)
	{
		return this.Downsample(input, null, null);
	}


	public Texture2DBase Downsample(Texture2DBase input,
							 Texture2DBase secondInput)
	{
		return this.Downsample(input, secondInput, null);
	}
	/// <summary>
	/// Leaves the target bound; Downsample resets targets after calling this.
	/// </summary>
	public RenderTarget2D RenderPass6(Texture2DBase input,
							  Texture2DBase secondInput,
							  Texture2DBase thirdInput)
	{
		this.BindTargets();
		base.device.Clear((Color4)new Color(0));
		this.InputParameter.SetResource<Texture2DBase>(input);
		// The second and third inputs may be missing from the effect and are then skipped; the
		// first input is set without a check.
		if (null != this.SecondInputParameter) {
			this.SecondInputParameter.SetResource<Texture2DBase>(secondInput);
		}
		if (null != this.ThirdInputParameter) {
			this.ThirdInputParameter.SetResource<Texture2DBase>(thirdInput);
		}
		base.device.SetBlendState(base.GetBlendState());
		base.depthBuffer.Draw(base.effect);
		return base.target;
	}


	public Texture2DBase Downsample(Texture2DBase input,
							 Texture2DBase secondInput,
							 Texture2DBase thirdInput)
	{
		this.RenderPass6(input, secondInput, thirdInput);
		base.device.ResetTargets();
		return target;
	}
	public static Double ComputeChannelSum(Texture2DBase texture)
	{
		// Only the first channel is summed. Unmatched formats are read as 8-bit Color, whose
		// ToVector4 scales 255 to 1.0.
		if (texture.Format == PixelFormats2.Rgba16Float) {
			return TextureDownsampler.SumHalfChannel(texture);
		}
		if (texture.Format == PixelFormats2.Rgba32Float) {
			return TextureDownsampler.SumVectorChannel(texture);
		}
		if (texture.Format == PixelFormats2.R32Float) {
			return TextureDownsampler.SumFloatChannel(texture);
		}
		return TextureDownsampler.SumColorChannel(texture);
	}


	protected static Double SumHalfChannel(Texture2DBase texture)
	{
		// Reads array slice 0, mip level 0, sized width times height; for example a 2×2 texture of
		// 0.5 sums to 2.0.
		Half4[] data = new Half4[texture.Width * texture.Height];
		Double sum = 0.0;
		texture.GetData<Half4>(data, 0, 0, false);
		for (Int32 index = 0; index < data.Length; index += 1) {
			sum += (Single)data[index].X;
		}
		return sum;
	}
	protected static Double SumColorChannel(Texture2DBase texture)
	{
		Color[] data = new Color[texture.Width * texture.Height];
		Double sum = 0.0;
		texture.GetData<Color>(data, 0, 0, false);
		for (Int32 index = 0; index < data.Length; index += 1) {
			sum += data[index].ToVector4().X;
		}
		return sum;
	}
	protected static Double SumVectorChannel(Texture2DBase texture)
	{
		Vector4[] data = new Vector4[texture.Width * texture.Height];
		Double sum = 0.0;
		texture.GetData<Vector4>(data, 0, 0, false);
		for (Int32 index = 0; index < data.Length; index += 1) {
			sum += data[index].X;
		}
		return sum;
	}
	protected static Double SumFloatChannel(Texture2DBase texture)
	{
		Single[] data = new Single[texture.Width * texture.Height];
		Double sum = 0.0;
		texture.GetData<Single>(data, 0, 0, false);
		for (Int32 index = 0; index < data.Length; index += 1) {
			sum += data[index];
		}
		return sum;
	}

	private sealed class TileRenderer {
		public TextureDownsampler Owner;
		public Int32 TargetWidth;
		public Int32 TargetHeight;


		internal void RenderTile(RenderContext.DepthStencilBuffer2 buffer)
		{
			SharpDX.Rectangle destination = new SharpDX.Rectangle(0, 0, 0, 0);
			SharpDX.Rectangle source = new SharpDX.Rectangle(0, 0, 0, 0);
			// Source tiles step by the pass target's size, clipped to the target area: with
			// TargetWidth 1000 and width 256, column 3 starts at 768, its right edge 1024
			// overflows, so its width becomes 232.
			for (Int32 column = 0; column < this.Owner.tileColumns; column += 1) {
				source.Width = this.Owner.target.Width;
				source.X = this.Owner.target.Width * column;
				if (source.Right > this.TargetWidth) {
					source.Width = (this.TargetWidth - source.X);
				}
				for (Int32 row = 0; row < this.Owner.tileRows; row += 1) {
					source.Height = this.Owner.target.Height;
					source.Y = this.Owner.target.Height * row;
					if (source.Bottom > this.TargetHeight) {
						source.Height = (this.TargetHeight - source.Y);
					}
					// Destination stays at the origin with the source's clipped size.
					destination.Width = source.Width;
					destination.Height = source.Height;
					// Tiles are numbered column by column: with 3 rows, column 1 row 2 is index 5.
					Int32 tileIndex = this.Owner.tileRows * column + row;
					this.Owner.depthBuffer.SetSprite(this.TargetWidth,
									  this.TargetHeight,
										  destination,
										  source,
										  tileIndex);
				}
			}
			return;
		}
	}
}
