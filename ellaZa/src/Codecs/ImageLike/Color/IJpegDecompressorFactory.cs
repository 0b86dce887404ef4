/*
 * Interface for creating an IJpegDecompressor that outputs the given BitmapFormat; its
 * ContractClass attribute names JpegDecompressorFactoryContract as the Code Contracts class.
 */
using System.Diagnostics.Contracts;
using ellaZa.Codecs.ImageLike.Color.Contracts;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color
{
    [ContractClass(typeof(JpegDecompressorFactoryContract))]
    public interface IJpegDecompressorFactory
    {
        /// <summary>
        /// Creates decompressor.
        /// </summary>
        /// <param name="bitmapFormat">Output bitmap format.</param>
        IJpegDecompressor Create(BitmapFormat bitmapFormat);
    }
}
