using K4os.Compression.LZ4;

namespace LZ4Sharp
{
    /// <summary>
    /// Creates LZ4 block compressors; the work is handed on to the K4os.Compression.LZ4 package.
    /// </summary>
    public static class LZ4CompressorFactory
    {
        public static ILZ4Compressor CreateNew()
        {
            return new Compressor();
        }

        /// <summary>
        /// Each call returns the compressed length, or -1 when dest is too small.
        /// </summary>
        private sealed class Compressor : ILZ4Compressor
        {
            public int CalculateMaxCompressedLength(int uncompressedLength)
            {
                return LZ4Codec.MaximumOutputSize(uncompressedLength);
            }

            public byte[] Compress(byte[] source)
            {
                var dest = new byte[CalculateMaxCompressedLength(source.Length)];
                var length = Compress(source, dest);
                System.Array.Resize(ref dest, length);
                return dest;
            }

            public int Compress(byte[] source, byte[] dest)
            {
                return Compress(source, 0, source.Length, dest, 0);
            }

            public int Compress(byte[] source, int srcOffset, int count, byte[] dest, int dstOffset)
            {
                return LZ4Codec.Encode(source, srcOffset, count, dest, dstOffset, dest.Length - dstOffset);
            }
        }
    }
}
