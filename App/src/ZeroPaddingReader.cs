using System;

internal sealed class ZeroPaddingReader : IBlockTransform
{
    private readonly IBlockTransform inner;
    private readonly int blockSize;

    public ZeroPaddingReader(IBlockTransform a, int c)
    {
        inner = a;
        blockSize = c;
    }

    public int Encode(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
    {
        return inner.Encode(input, inputOffset, inputCount, output, outputOffset);
    }

    /// <summary>
    /// Decodes through the inner transform and pads <paramref name="output"/>
    /// with zeroes up to the block size.
    /// </summary>
    public int Decode(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
    {
        // A negative count from the inner decoder is clamped to zero, so the whole block is then
        // cleared.
        int n = inner.Decode(input, inputOffset, inputCount, output, outputOffset);
        if (n < blockSize) {
            n = Math.Max(0, n);
            Array.Clear(output, n, blockSize - n);
        }

        // The block size is always reported, even when the inner decoder produced fewer bytes.
        return blockSize;
    }
}
