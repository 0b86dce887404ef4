/*
 * Interface for a JPEG decoder with a fixed OutputFormat that fills a caller's byte buffer and
 * returns the image's BitmapInfo through an out parameter.
 */
using System.Diagnostics.Contracts;
using ellaZa.Codecs.ImageLike.Color.Contracts;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color
{
    [ContractClass(typeof(Contracts.JpegDecompressorContract))]
    public interface IJpegDecompressor
    {
        /// <summary> Returns format data decompressed to. </summary>
        BitmapFormat OutputFormat { get; }

        int Decompress(byte[] data, int offset, int length, byte[] outBuffer, out BitmapInfo bitmapInfo);
    }
}
