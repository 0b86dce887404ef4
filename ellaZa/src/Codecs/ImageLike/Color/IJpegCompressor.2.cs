/*
 * Compresses a BitmapInfo-described image at a quality, either from a byte array or through an
 * IntPtr buffer and CompressBuffer.
 */
using System;

namespace ellaZa.Codecs.ImageLike.Color
{
    public interface IJpegCompressor
    {
        int Compress(byte[] image, int length, BitmapInfo info, int quality, byte[] outBuffer);

        IntPtr GetBufferForCompression(BitmapInfo info);

        int CompressBuffer(int quality, byte[] outBuffer);
    }
}
