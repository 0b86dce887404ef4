using System;

/// <summary>
/// The uncompressed block transform: both directions copy the bytes as they are to the start of
/// the output; the last argument is the output's length, as Lz4Codec takes it.
/// </summary>
internal sealed class PlainBlockCodec : IBlockTransform
{
    public int Encode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        Buffer.BlockCopy(input, inputOffset, output, 0, count);
        return count;
    }

    public int Decode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        Buffer.BlockCopy(input, inputOffset, output, 0, count);
        return count;
    }
}
