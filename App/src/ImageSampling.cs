/*
 * Maps a flat index through a resampling grid to an element of a target vector buffer, converts
 * Vector4 colour components to bytes and to packed BGRA, and counts the entries in dictionaries of
 * vector arrays. ResampleGrid holds four sizes, and SampleVector uses its two scale ratios to turn
 * an index into a row and column of target.
 */
using System;
using System.Collections.Generic;

public sealed class ImageSampling
{
	public struct ResampleGrid
	{
		private int sourceWidth;

		private int targetWidth;

		private int sourceHeight;

		private int targetStride;

		public int GetSourceWidth()
		{
			return this.sourceWidth;
		}

		public void SetSourceWidth(int value)
		{
			this.sourceWidth = value;
		}

		public int GetTargetWidth()
		{
			return this.targetWidth;
		}

		public void SetTargetWidth(int value)
		{
			this.targetWidth = value;
		}

		public int GetSourceHeight()
		{
			return this.sourceHeight;
		}

		public void SetSourceHeight(int value)
		{
			this.sourceHeight = value;
		}

		public int GetTargetStride()
		{
			return this.targetStride;
		}

		public void SetTargetStride(int value)
		{
			this.targetStride = value;
		}

		/// <summary>
		/// The ratio sourceHeight / sourceWidth, which SampleVector applies to row numbers.
		/// </summary>
		public double GetRowScale()
		{
			return this.GetSourceHeight() / (double)this.GetSourceWidth();
		}

		/// <summary>
		/// The ratio targetStride / targetWidth, which SampleVector applies to column numbers.
		/// </summary>
		public double GetColumnScale()
		{
			return this.GetTargetStride() / (double)this.GetTargetWidth();
		}

		public ResampleGrid(int sourceWidth, int targetWidth, int sourceHeight, int targetStride)
		{
			this = default(ImageSampling.ResampleGrid);
			this.SetSourceWidth(sourceWidth);
			this.SetTargetWidth(targetWidth);
			this.SetSourceHeight(sourceHeight);
			this.SetTargetStride(targetStride);
		}
	}

	/// <summary>
	/// Entries whose W is exactly -1 are not counted, and a null dictionary counts as 0.
	/// </summary>
	public static int CountValidVectors(Dictionary<int, SharpDX.Vector4[]> vectorsByKey)
	{
		int result;
		bool flag = vectorsByKey == null;
		if (flag)
		{
			result = 0;
		}
		else
		{
			int num = 0;
			foreach (KeyValuePair<int, SharpDX.Vector4[]> keyValuePair in vectorsByKey)
			{
				SharpDX.Vector4[] vector4 = keyValuePair.Value;
				for (int i = 0; i < vector4.Length; i++)
				{
					bool flag2 = vector4[i].W != -1f;
					if (flag2)
					{
						num++;
					}
				}
			}
			result = num;
		}
		return result;
	}

	public static int CountAllVectors(Dictionary<int, SharpDX.Vector4[]> vectorsByKey)
	{
		bool flag = vectorsByKey == null;
		int result;
		if (flag)
		{
			result = 0;
		}
		else
		{
			int num = 0;
			foreach (KeyValuePair<int, SharpDX.Vector4[]> keyValuePair in vectorsByKey)
			{
				num += keyValuePair.Value.Length;
			}
			result = num;
		}
		return result;
	}

	public static int SampleBgra(SharpDX.Vector4[] source, int index, SharpDX.Vector4[] target, ImageSampling.ResampleGrid grid)
	{
		return ImageSampling.ToBgra(ImageSampling.SampleVector(source, index, target, grid));
	}

	public static SharpDX.Vector4 SampleVector(SharpDX.Vector4[] source, int index, SharpDX.Vector4[] target, ImageSampling.ResampleGrid grid)
	{
		SharpDX.Vector4 result;
		// When both ratios equal 1 the index maps to itself, so target is read directly.
		bool flag = grid.GetTargetWidth() == grid.GetTargetStride() && grid.GetSourceWidth() == grid.GetSourceHeight();
		if (flag)
		{
			result = target[index];
		}
		else
		{
			// Example: targetWidth 4, targetStride 8, sourceWidth 2 and sourceHeight 4 make both
			// ratios 2. Index 5 is row 1, column 1, which scales to row 2, column 2 and reads
			// target[2 * 8 + 2], that is target[18]. Math.Round rounds halves to even.
			int num = index / grid.GetTargetWidth();
			int num2 = (int)Math.Round((index - num * grid.GetTargetWidth()) * grid.GetColumnScale());
			int num3 = (int)Math.Round(num * grid.GetRowScale());
			result = target[num3 * grid.GetTargetStride() + num2];
		}
		return result;
	}

	/// <summary>
	/// Starts from Black so its alpha is kept, and W is ignored. Each component is scaled by 255
	/// and truncated, so 0.5 gives 127.
	/// </summary>
	public static int ToBgra(SharpDX.Vector4 vector)
	{
		SharpDX.Color color = SharpDX.Color.Black;
		color.R = (byte)(vector.X * 255f);
		color.G = (byte)(vector.Y * 255f);
		color.B = (byte)(vector.Z * 255f);
		return color.ToBgra();
	}

	/// <summary>
	/// Uses the same truncating scale by 255 as ToBgra, for a single channel.
	/// </summary>
	public static byte RedByte(SharpDX.Vector4 vector)
	{
		return (byte)(vector.X * 255f);
	}

	public static byte GreenByte(SharpDX.Vector4 vector)
	{
		return (byte)(vector.Y * 255f);
	}

	public static byte BlueByte(SharpDX.Vector4 vector)
	{
		return (byte)(vector.Z * 255f);
	}
}
