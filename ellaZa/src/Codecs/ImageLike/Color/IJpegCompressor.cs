using System;
using System.Diagnostics.Contracts;
using zalleLixMath;
using ellaZa.Codecs.ImageLike.Color.Contracts;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color
{
    /// <summary>
    /// Code Contracts attaches the preconditions of the contract class to every implementation.
    /// </summary>
    [ContractClass(typeof(JpegCompressorContract))]
    public interface IJpegCompressor
    {
		/// <summary> Compresses image to JPEG format. </summary>
		/// <param name="image">The image data.</param>
		/// <param name="length">Length of the image data.</param>
		/// <param name="info">The BitmapInfo to determine attributes of the image.</param>
		/// <param name="quality">The quality.</param>
		/// <param name="outBuffer">The output buffer.</param>
		/// <returns>Length of compressed data in the output buffer.</returns>
        int Compress(byte[] image, int length, BitmapInfo info, int quality, byte[] outBuffer);

        /// <summary>
        /// Returns unmanaged memory sized for the described image, to be filled and then passed to
        /// CompressBuffer.
        /// </summary>
        IntPtr GetBufferForCompression(BitmapInfo info);

        /// <summary>
        /// Compresses the buffer from the last GetBufferForCompression call.
        /// </summary>
        int CompressBuffer(int quality, byte[] outBuffer);
    }
}
