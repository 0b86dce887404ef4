using cytaRia.Imaging;

namespace ellaZa.Background
{
	/// <summary>
	/// Bitmap frames use the generic per-byte accumulation; the format tells how the bytes form
	/// pixels.
	/// </summary>
	public class BitmapBackgroundAccumulator : PerByteBackgroundAccumulator
	{
        public BitmapBackgroundAccumulator(int sizeInBytes, BitmapFormat bitmapFormat) : base(sizeInBytes)
        {
            this.BitmapFormat = bitmapFormat;
        }

        public BitmapFormat BitmapFormat { get; private set; }
    }
}
