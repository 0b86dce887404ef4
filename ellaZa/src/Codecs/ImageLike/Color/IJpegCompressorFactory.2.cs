/*
 * Factory contract whose Create returns an IJpegCompressor.
 */
namespace ellaZa.Codecs.ImageLike.Color
{
    public interface IJpegCompressorFactory
    {
        IJpegCompressor Create();
    }
}
