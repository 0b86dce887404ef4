using System;
using K4os.Compression.LZ4;

namespace LZ4Sharp
{
    /// <summary>
    /// Creates LZ4 block decompressors; the work is handed on to the K4os.Compression.LZ4 package.
    /// </summary>
    public static class LZ4DecompressorFactory
    {
        public static ILZ4Decompressor CreateNew()
        {
            return new Decompressor();
        }

        /// <summary>
        /// Each call returns the decompressed length, or -1 for corrupt input or a too small
        /// buffer. A raw LZ4 block tells neither size, so the two calls that lack one of them are
        /// not supported.
        /// </summary>
        private sealed class Decompressor : ILZ4Decompressor
        {
            public unsafe int Decompress(byte* compressedBuffer, byte* decompressedBuffer, int compressedSize, int maxDecompressedSize)
            {
                return LZ4Codec.Decode(compressedBuffer, compressedSize, decompressedBuffer, maxDecompressedSize);
            }

            public byte[] Decompress(byte[] compressed)
            {
                throw new NotSupportedException("The decompressed size is needed.");
            }

            public int Decompress(byte[] compressed, byte[] decompressedBuffer)
            {
                return Decompress(compressed, 0, decompressedBuffer, 0, compressed.Length);
            }

            public int Decompress(byte[] compressedBuffer, byte[] decompressedBuffer, int compressedSize)
            {
                return Decompress(compressedBuffer, 0, decompressedBuffer, 0, compressedSize);
            }

            public int Decompress(byte[] compressedBuffer, int compressedPosition, byte[] decompressedBuffer, int decompressedPosition, int compressedSize)
            {
                return LZ4Codec.Decode(compressedBuffer, compressedPosition, compressedSize,
                    decompressedBuffer, decompressedPosition, decompressedBuffer.Length - decompressedPosition);
            }

            public unsafe int DecompressKnownSize(byte* compressed, byte* decompressedBuffer, int decompressedSize)
            {
                throw new NotSupportedException("The compressed size is needed.");
            }

            public void DecompressKnownSize(byte[] compressed, byte[] decompressed)
            {
                DecompressKnownSize(compressed, decompressed, decompressed.Length);
            }

            public int DecompressKnownSize(byte[] compressed, byte[] decompressedBuffer, int decompressedSize)
            {
                return LZ4Codec.Decode(compressed, 0, compressed.Length, decompressedBuffer, 0, decompressedSize);
            }
        }
    }
}
