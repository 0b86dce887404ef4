/*
 * Reads a region of the rendered back buffer into CPU memory and can encode it as an image.
 * Construction creates three GPU textures. The first is a single-sample texture matching the back
 * buffer and readable by shaders, the second is a BGRX render target the size of the region, and
 * the third is a staging texture with that same size and format. CopyToPixels passes the back
 * buffer through whichever of these it needs and reads the staging data into a caller's buffer.
 * SaveImage lazily creates a byte array and an Image, fills them through CopyToPixels and writes
 * the image to a stream.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Texture2D = SharpDX.Toolkit.Graphics.Texture2D;

internal sealed class FrameCapture : IDisposable
{
	private readonly GraphicsDevice device;

	private readonly Rectangle region;

	private readonly Texture2D stagingTexture;

	private readonly Texture2D resolvedTexture;

	private readonly RenderTarget2D resizeTarget;

	private readonly SpriteBatch spriteBatch;

	private byte[] pixelData;

	private Image image;

	/// <summary>
	/// With no region given, the device's default viewport bounds are used. GetViewportBounds
	/// returns Rectangle.Empty for a null device.
	/// </summary>
	public FrameCapture(GraphicsDevice device)
		: this(device, GetViewportBounds(device))
	{
	}

	public FrameCapture(GraphicsDevice device, Rectangle rect)
	{
		this.device = device;
		region = rect;
		spriteBatch = new SpriteBatch(device, 2048);
		CreateTextures(out stagingTexture, out resolvedTexture, out resizeTarget);
	}

	private void CreateTextures(out Texture2D intermediateTexture, out Texture2D resolved, out RenderTarget2D resizeRenderTarget)
	{
		Texture backBuffer = device.Presenter.BackBuffer;
		TextureDescription textureDescription = backBuffer.Description;
		// A sample count of 1 lets a multisampled back buffer be resolved into this texture, and
		// the ShaderResource flag lets SpriteBatch draw from it.
		textureDescription.SampleDescription.Count = 1;
		textureDescription.Usage = ResourceUsage.Default;
		textureDescription.BindFlags = BindFlags.ShaderResource;
		resolved = GraphicsExtensions.CreateTexture2D(device, textureDescription);
		TextureDescription textureDescription2 = backBuffer.Description;
		textureDescription2.SampleDescription.Count = 1;
		// The resize target uses the region's size and the same BGRX format as the Image, so the
		// bytes read back match the image layout.
		textureDescription2.Format = PixelFormats2.Bgrx8Unorm;
		textureDescription2.Width = region.Width;
		textureDescription2.Height = region.Height;
		resizeRenderTarget = GraphicsExtensions.CreateRenderTargetFromDescription(device, textureDescription2);
		// The staging texture copies the resize target's size and format, and CopyToPixels
		// compares against these to decide whether a scaling pass is needed.
		TextureDescription textureDescription3 = textureDescription2.ToStagingDescription();
		textureDescription3.SampleDescription.Count = 1;
		intermediateTexture = GraphicsExtensions.CreateTexture2D(device, textureDescription3);
	}

	private void EnsureImage()
	{
		if (image == null)
		{
			// The buffers are created on the first save only, and both are sized from the region,
			// which never changes after construction.
			pixelData = new byte[GetBufferSize()];
			image = Image.New2D(region.Width, region.Height, 1, PixelFormats2.Bgrx8Unorm, 1);
		}
	}

	private static Rectangle GetViewportBounds(GraphicsDevice presenter)
	{
		if (presenter != null)
		{
			return (Rectangle)presenter.Presenter.DefaultViewport.Bounds;
		}
		return Rectangle.Empty;
	}

	public void Dispose()
	{
		if (stagingTexture != null)
		{
			stagingTexture.Dispose();
		}
		if (resolvedTexture != null)
		{
			resolvedTexture.Dispose();
		}
		if (resizeTarget != null)
		{
			resizeTarget.Dispose();
		}
		if (spriteBatch != null)
		{
			spriteBatch.Dispose();
		}
		if (image != null)
		{
			image.Dispose();
		}
	}

	public Rectangle Bounds()
	{
		return region;
	}

	public void SaveImage(Stream stream, ImageFileType imageFileType)
	{
		EnsureImage();
		CopyToPixels(pixelData);
		// The read-back bytes are copied into the image's first pixel buffer before it is encoded.
		Marshal.Copy(pixelData, 0, image.GetPixelBuffer(0, 0).DataPointer, pixelData.Length);
		image.Save(stream, imageFileType);
	}

	public int GetBufferSize()
	{
		Rectangle rectangle = region;
		// Four bytes per BGRX pixel, so a 640×480 region needs 1,228,800 bytes.
		return rectangle.Width * region.Height * 4;
	}

	public void CopyToPixels(byte[] data)
	{
		// The textures were sized when the object was built, so a back buffer that has changed
		// size is rejected instead of being read at the wrong size.
		if (device.BackBuffer.Width != resolvedTexture.Width || device.BackBuffer.Height != resolvedTexture.Height)
		{
			throw new InvalidOperationException(ResourceStrings4.GetString(-194608529));
		}
		Texture2DBase backBuffer = device.BackBuffer;
		if (backBuffer.Description.SampleDescription.Count > 1)
		{
			// A multisampled buffer cannot be read directly, so it is resolved into the
			// single-sample texture, which then stands in for the back buffer.
			device.Copy(backBuffer, backBuffer.GetSubResourceIndex(0, 0), resolvedTexture, resolvedTexture.GetSubResourceIndex(0, 0), resolvedTexture.Format);
			backBuffer = resolvedTexture;
		}
		else if ((backBuffer.Description.BindFlags & BindFlags.ShaderResource) != BindFlags.ShaderResource)
		{
			// SpriteBatch cannot draw from a buffer without the ShaderResource flag, so it is
			// first copied to resolvedTexture, which has that flag.
			device.Copy(backBuffer, resolvedTexture);
			backBuffer = resolvedTexture;
		}
		Texture2DBase texture2DBase = backBuffer;
		// A scaling pass runs when the source differs from the staging texture in format or size.
		// It draws only the region of the source over the whole resize target. For example, a
		// 640×360 region at (100,50) in a 1920×1080 buffer becomes the full 640×360 target.
		if (texture2DBase.Format != stagingTexture.Format || texture2DBase.Width != stagingTexture.Width || texture2DBase.Height != stagingTexture.Height)
		{
			device.SetRenderTargets(resizeTarget);
			spriteBatch.Begin(SpriteSortMode.Immediate, device.BlendStates.Opaque, null, null, null, null);
			spriteBatch.Draw(backBuffer, new Rectangle(0, 0, resizeTarget.Width, resizeTarget.Height), region, Color.White);
			spriteBatch.End();
			texture2DBase = resizeTarget;
		}
		// Data moves through the staging texture into the caller's array, which is expected to be
		// GetBufferSize bytes long.
		texture2DBase.GetData(stagingTexture, data);
		// Restores the render targets on every path, including after the scaling pass changed
		// them.
		device.ResetTargets();
	}
}
