using LZ4Sharp;

/// <summary>
/// Кэширующий объект с алгоритмом LZ4 для сжатия данных. 
/// </summary>
sealed class Lz4Codec : IBlockTransform
{
    /// <summary>
    /// Both codec objects are created once and reused for every call.
    /// </summary>
    private readonly ILZ4Compressor LZ4Compressor;
    private readonly ILZ4Decompressor LZ4Decompressor;
    /// <summary>
    /// Конструктор.
    /// </summary>
    public Lz4Codec()
    {
        LZ4Compressor = LZ4CompressorFactory.CreateNew();
        LZ4Decompressor = LZ4DecompressorFactory.CreateNew();
    }
    /// <summary>
    /// Сжимает чанки данных.
    /// </summary>
    /// <param name="input">Массив исходных данных.</param>
    /// <param name="inputStart">Номер байта с которого начинается архивация.</param>
    /// <param name="inputCount">Количество архивируемых байтов.</param>
    /// <param name="output">Куда записывается архивированная версия.</param>
    /// <param name="outputStart">Номер байта на который зхаписывается первый архивированный.</param>
    public int Encode(byte[] input, int inputStart, int inputCount, byte[] output, int outputStart)
    {
        // Returns the compressed length reported by the compressor.
        return LZ4Compressor.Compress(input, inputStart, inputCount, output, 0);
    }
    /// <summary>
    /// Расаковывает чанки архива. 
    /// </summary>
    /// <param name="input">Массив исходных архивированных данных.</param>
    /// <param name="inputStart">Номер байта с которого начинается разархивация.</param>
    /// <param name="outputCount">Количество разархивированных байтов.</param>
    /// <param name="output">Куда записывается архивированная версия.</param>
    /// <param name="outputStart">Номер байта на который зхаписывается первый архивированный.</param>
    public int Decode(byte[] input, int inputStart, int outputCount, byte[] output, int outputStart)
    {
        // The callers pass the packed block's length here; the decompressor takes it as the compressed size.
        return LZ4Decompressor.Decompress(input, inputStart, output, 0, outputCount);
    }
    /// <summary>
    /// максимум неархивируемых байтов при битрейте.
    /// </summary>
    /// <param name="inputSize">количество байтов при битрейте.</param>
    /// <returns>Максимум неархивируемых байтов при битрейте.</returns>
    public int GetMaxCompressedLength(int inputSize)
    {
        // Output buffers for Encode should be at least this size for the given input size.
        return LZ4Compressor.CalculateMaxCompressedLength(inputSize);
    }
}
