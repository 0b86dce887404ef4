using System;

/// <summary>
/// The uncompressed block transform: both directions copy the bytes as they are.
/// </summary>
internal sealed class PlainBlockCodec : IBlockTransform
{
    public int Encode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        Buffer.BlockCopy(input, inputOffset, output, outputOffset, count);
        return count;
    }

    public int Decode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        Buffer.BlockCopy(input, inputOffset, output, outputOffset, count);
        return count;
    }
}
