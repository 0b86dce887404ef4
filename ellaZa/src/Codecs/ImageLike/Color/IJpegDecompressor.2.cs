/*
 * Decodes a byte-array slice into outBuffer, reporting BitmapInfo through an out parameter.
 */
namespace ellaZa.Codecs.ImageLike.Color
{
    public interface IJpegDecompressor
    {
        BitmapFormat OutputFormat { get; }

        int Decompress(byte[] data, int offset, int length, byte[] outBuffer, out BitmapInfo bitmapInfo);
    }
}
