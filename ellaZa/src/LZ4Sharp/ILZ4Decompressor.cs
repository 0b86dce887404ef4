/*
 * LZ4 decompression contract with array and pointer overloads. Decompress overloads take a
 * compressed size or a maximum output. DecompressKnownSize overloads take the exact decompressed
 * size. The unsafe members need an unsafe caller with fixed or native buffers.
 */
namespace LZ4Sharp
{
    public interface ILZ4Decompressor
    {
        unsafe int Decompress(byte* compressedBuffer, byte* decompressedBuffer, int compressedSize,
            int maxDecompressedSize);

        byte[] Decompress(byte[] compressed);

        int Decompress(byte[] compressed, byte[] decompressedBuffer);

        int Decompress(byte[] compressedBuffer, byte[] decompressedBuffer, int compressedSize);

        int Decompress(byte[] compressedBuffer, int compressedPosition, byte[] decompressedBuffer,
            int decompressedPosition, int compressedSize);

        unsafe int DecompressKnownSize(byte* compressed, byte* decompressedBuffer, int decompressedSize);

        void DecompressKnownSize(byte[] compressed, byte[] decompressed);

        int DecompressKnownSize(byte[] compressed, byte[] decompressedBuffer, int decompressedSize);
    }
}
