/*
 * Recolors an image by palette on the GPU. The constructor reads the source pixels and builds a
 * one-row texture of their distinct colors. It also builds a per-pixel float texture that holds
 * each pixel's coordinate in that row, and binds both textures to the "InverseColorConversion"
 * effect with point-clamp sampling. Callers change entries through the indexer, which is keyed by
 * an original color. ApplyPalette then uploads the edited palette into the row texture and renders
 * the pass. The colors field keeps the original colors, while palette holds the edits.
 */
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using System.Collections.Generic;
using System.Linq;

public sealed class PaletteEncoder : RenderPass
{
	private readonly Texture2D distanceTexture;
	private readonly SharpDX.Color[] palette;
	private readonly Texture2D indexTexture;
	private readonly EffectParameter colorToDistanceParameter;
	private readonly EffectParameter colorToIndexParameter;
	private readonly SharpDX.Color[] colors;
	private readonly Dictionary<SharpDX.Color, int> colorIndices;
	public PaletteEncoder(ContentManager content, Texture2DBase source)
	  : base(content, "InverseColorConversion", PixelFormats2.Rgba8Unorm, source.Width, source.Height)
	{
		SharpDX.Color[] pixels = new SharpDX.Color[source.Width * source.Height];
		source.GetData<SharpDX.Color>(pixels);
		indexTexture = this.CreateIndexTexture(pixels, out colors, out colorIndices);
		// Cloned so that edits through the indexer leave colors, and therefore GetColor, at the
		// original values.
		palette = (SharpDX.Color[])colors.Clone();
		// This must follow the two lines above, because GetPaletteCoordinate reads colorIndices
		// and palette.Length, both of which are null before them.
		distanceTexture = this.CreateDistanceTexture(pixels, source.Width, source.Height);
		colorToDistanceParameter = GetEffect().Parameters["ColorToDistance"];
		colorToIndexParameter = GetEffect().Parameters["ColorToIndex"];
		RenderPass.SetSamplers(GetEffect(), device.SamplerStates.PointClamp);
		colorToDistanceParameter.SetResource<Texture2D>(distanceTexture);
		colorToIndexParameter.SetResource<Texture2D>(indexTexture);
	}
	public SharpDX.Color[] GetPalette()
	{
		return this.palette;
	}
	public int GetColorIndex(SharpDX.Color color)
	{
		// A color that did not occur in the source image throws KeyNotFoundException, from here
		// and from the indexer.
		return this.colorIndices[color];
	}
	public SharpDX.Color GetColor(int index)
	{
		return this.colors[index];
	}
	public SharpDX.Color this[SharpDX.Color color]
	{
		get
		{
			return this.palette[GetColorIndex(color)];
		}
		set
		{
			this.palette[GetColorIndex(color)] = value;
		}
	}
	public override void Dispose()
	{
		indexTexture.Dispose();
		distanceTexture.Dispose();
		base.Dispose();
	}
	private Texture2D CreateIndexTexture(SharpDX.Color[] pixels, out SharpDX.Color[] distinctColors, out Dictionary<SharpDX.Color, int> indices)
	{
		// Distinct keeps the order in which colors first appear, so pixels red, blue, red give red
		// index 0 and blue index 1.
		distinctColors = pixels.Distinct<SharpDX.Color>().ToArray();
		indices = new Dictionary<SharpDX.Color, int>(distinctColors.Length);
		for (int i = 0; i < distinctColors.Length; i++)
		{
			indices.Add(distinctColors[i], i);
		}
		// The texture is as wide as the number of distinct colors and one texel high; Dynamic
		// usage lets ApplyPalette rewrite it.
		return GraphicsExtensions.CreateTextureFromData<SharpDX.Color>(device, distinctColors.Length, 1, PixelFormats2.Rgba8Unorm, distinctColors, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Dynamic);
	}
	private Texture2D CreateDistanceTexture(SharpDX.Color[] pixels, int width, int height)
	{
		float[] distances = pixels.Select<SharpDX.Color, float>(new System.Func<SharpDX.Color, float>(GetPaletteCoordinate)).ToArray();
		// Immutable, because each pixel's palette slot is fixed at construction; only the colors
		// in the slots change.
		return GraphicsExtensions.CreateTextureFromData<float>(device, width, height, PixelFormats2.R32Float, distances, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
	}
	public Texture2DBase ApplyPalette()
	{
		// The whole edited palette is written over the row texture on every call.
		indexTexture.SetData<SharpDX.Color>(palette, 0, 0, default(System.Nullable<SharpDX.Direct3D11.ResourceRegion>));
		device.SetBlendState(device.BlendStates.Opaque);
		return Apply6();
	}
	private float GetPaletteCoordinate(SharpDX.Color color)
	{
		// Turns the color's index into a coordinate along the row of palette.Length texels.
		return RenderPass.ToTexelCoord(this.colorIndices[color], this.palette.Length);
	}
}
