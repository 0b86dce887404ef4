/*
 * A SampleBuffer sized by frame count that also keeps the bitmap format it was built with.
 */
using cytaRia.Imaging;

internal sealed class PixelFormatHolder : SampleBuffer {
	readonly BitmapFormat format;
	public PixelFormatHolder(int frameCount, BitmapFormat format) : base(frameCount) {
		this.format = format;
	}
	
	public BitmapFormat GetFormat() {
		return format;
	}
}
