/// <summary>
/// Defines the <see cref="WordBuffer" />.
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
}
