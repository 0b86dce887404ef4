/// <summary>
/// Defines the <see cref="WordBuffer" />: the LZF block codec of the "Lzf" stream types, through
/// ellaZa's LZF (the last argument is the output capacity; 0 when it is too small or the input is
/// corrupt).
/// </summary>
internal sealed class WordBuffer : IBlockTransform
{
    /// <summary>
    /// Defines the words.
    /// </summary>
    private readonly ulong[] words = new ulong[16384];

    /// <summary>
    /// Initializes a new instance of the <see cref="WordBuffer"/> class.
    /// </summary>
    public WordBuffer()
    {
    }

    private readonly ellaZa.Tools.LZF codec = new ellaZa.Tools.LZF();

    public int Encode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        return codec.Compress(input, inputOffset, count, output, outputOffset);
    }

    public int Decode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
    {
        return codec.Decompress(input, inputOffset, count, output, outputOffset);
    }
}
