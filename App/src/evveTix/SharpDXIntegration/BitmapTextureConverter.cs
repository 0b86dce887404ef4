/*
 * Moves pixel data between Toolkit textures and WPF bitmaps. As a binding converter it only goes
 * from texture to BitmapSource, and ConvertBack returns null. Float textures with 32 or 16 bits
 * per channel are scaled to bytes, and other formats are read as raw 4-byte pixels. The reverse
 * conversion and Copy read the image into a CPU byte array and upload it to a new texture.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using Device = SharpDX.Direct3D11.Device;
using Texture2D = SharpDX.Toolkit.Graphics.Texture2D;


namespace evveTix.SharpDXIntegration
{
	[ValueConversion ( typeof ( Texture2D ), typeof ( BitmapSource ) )]
	public partial class BitmapTextureConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A non-null value that is not a Texture2D makes the cast throw InvalidCastException.
			if (value != null)
			{
				return Convert((Texture2D)value);
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			return null;
		}

		public static BitmapSource Convert(Texture2DBase t)
		{
			// Channels are expected in 0..1, and the cast truncates, so 0.5 becomes 127.
			if (t.Format == PixelFormat.R32G32B32A32.Float)
			{
				Vector4[] c = new Vector4[t.Width * t.Height];
				t.GetData(c);
				byte[] c1 = new byte[t.Width * t.Height * 4];
				for (int i = 0; i < c.Length; ++i)
				{
					// Bytes are written in X, Y, Z, W order with no reordering for the target
					// format.
					c1[i * 4] = (byte)(c[i].X * 255);
					c1[i * 4 + 1] = (byte)(c[i].Y * 255);
					c1[i * 4 + 2] = (byte)(c[i].Z * 255);
					c1[i * 4 + 3] = (byte)(c[i].W * 255);
				}
				// The row stride is width*4 because each output pixel is four bytes.
				return BitmapSource.Create(t.Width, t.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, System.Windows.Media.Imaging.BitmapPalettes.WebPalette, c1, t.Width * 4);
			}
			else if (t.Format == PixelFormat.R16G16B16A16.Float)
			{
				Half4[] c = new Half4[t.Width * t.Height];
				t.GetData(c);
				byte[] c1 = new byte[t.Width * t.Height * 4];
				for (int i = 0; i < c.Length; ++i)
				{
					// Half components go through ToVector4 to become floats, then follow the same
					// scaling as the 32-bit path.
					Vector4 vec = ToVector4(c[i]);
					c1[i * 4] = (byte)(vec.X * 255);
					c1[i * 4 + 1] = (byte)(vec.Y * 255);
					c1[i * 4 + 2] = (byte)(vec.Z * 255);
					c1[i * 4 + 3] = (byte)(vec.W * 255);
				}
				return BitmapSource.Create(t.Width, t.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, System.Windows.Media.Imaging.BitmapPalettes.WebPalette, c1, t.Width * 4);
			}
			else
			{
				// Any other format is read as four bytes per pixel and passed through unchanged.
				byte[] c = new byte[t.Width * t.Height * 4];
				t.GetData(c);
				return BitmapSource.Create(t.Width, t.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, System.Windows.Media.Imaging.BitmapPalettes.WebPalette, c, t.Width * 4);
			}
		}

		private static Vector4 ToVector4(Half4 h)
		{
			return new Vector4(h.X, h.Y, h.Z, h.W);
		}
		public static Texture2D Convert(BitmapSource bmp, GraphicsDevice device)
		{
			// Rows are the pixel width at 4 bytes each, and CopyPixels fills the full
			// bitmap at this stride.
			int stride = bmp.PixelWidth * 4;
			byte[] buffer = new byte[stride * bmp.PixelHeight];
			bmp.CopyPixels(buffer, stride, 0);
			// The texture has one mip level and RGBA8 format, and the bitmap's bytes are uploaded
			// without any channel reordering.
			Texture2D ret = GraphicsExtensions.CreateTextureArray(device, bmp.PixelWidth, bmp.PixelHeight, PixelFormats2.Rgba8Unorm, TextureFlags.ShaderResource, 1, ResourceUsage.Default);
			ret.SetData<byte>(buffer, 0, 0);
			return ret;
		}

		public static Texture2D Copy(Texture2D t)
		{
			return Copy(t, new Rectangle(0, 0, t.Width, t.Height));
		}

		/// <summary>
		/// Copies the rectangle of the texture, row by row, into a new texture of its size and format.
		/// </summary>
		public static Texture2D Copy(Texture2D t, Rectangle rect)
		{
			int pixelSize = t.Format.SizeInBytes;
			byte[] source = t.GetData<byte>();
			byte[] buffer = new byte[rect.Width * rect.Height * pixelSize];
			for (int row = 0; row < rect.Height; row++)
			{
				// Source rows are t.Width pixels long, so with Left=2, Top=1, width 10 and 4-byte
				// pixels, row 0 starts at byte (1*10+2)*4 = 48; the rect must lie inside the
				// texture.
				System.Buffer.BlockCopy(source, ((rect.Top + row) * t.Width + rect.Left) * pixelSize, buffer, row * rect.Width * pixelSize, rect.Width * pixelSize);
			}
			// The new texture matches the rect's size and the source's format, with one mip level.
			Texture2D ret = Texture2D.New(t.GraphicsDevice, rect.Width, rect.Height, t.Format, TextureFlags.ShaderResource, 1, ResourceUsage.Default);
			ret.SetData<byte>(buffer);
			return ret;
		}
	}
}
