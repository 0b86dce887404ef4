/*
 * Factory contract making an IJpegDecompressor for a requested BitmapFormat.
 */
namespace ellaZa.Codecs.ImageLike.Color
{
    public interface IJpegDecompressorFactory
    {
        IJpegDecompressor Create(BitmapFormat bitmapFormat);
    }
}
