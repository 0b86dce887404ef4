/*
 * Interface for creating IJpegCompressor instances; the shown JpegCompressorFactory returns a new
 * JpegCompressor from each Create call.
 */
using System.Diagnostics.Contracts;
using ellaZa.Codecs.ImageLike.Color.Contracts;

namespace ellaZa.Codecs.ImageLike.Color
{
    [ContractClass(typeof(JpegCompressorFactoryContract))]
    public interface IJpegCompressorFactory
    {
        IJpegCompressor Create();
    }
}
