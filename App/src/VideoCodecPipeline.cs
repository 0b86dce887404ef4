using cytaRia.Imaging;
using ellaZa.Codecs;

/// <summary>
/// Decodes the YUV colour streams that VideoEncoder writes: the header is the stream's VideoFrame
/// (size and YUV layout), and the block codec is picked from the codec id.
/// </summary>
internal sealed class VideoCodecPipeline : IVideoSource, Codec
{
    private readonly VideoFrame frame;
    private readonly ItemStatistics statistics;
    private readonly IBlockTransform decoder;

    public readonly CodecTypeId CodecType;

    public VideoCodecPipeline(IShortReader reader, IPayloadSource statisticsSource)
    {
        frame = new VideoFrame();
        frame.SetPayload(reader.GetPayload());
        statistics = new ItemStatistics();
        if (statisticsSource.GetPayload() != null && statisticsSource.GetPayload().Length != 0)
            statistics.Deserialize(statisticsSource.GetPayload());

        CodecType = (CodecTypeId)reader.GetVersion();
        if (CodecType == CodecTypeId.YuvSubtractedBackgroundLz4)
            decoder = new Lz4Codec();
        else if (CodecType == CodecTypeId.YuvSubtractedBackgroundLzf)
            decoder = new WordBuffer();
        else
            decoder = new PlainBlockCodec();
        decoder = new ZeroPaddingReader(decoder, frame.GetFrameCount());
    }

    public IColorFormatSource GetFrameInfo() => frame;

    IVideoConfig IVideoSource.GetFrameHeader() => frame;

    public IStatisticsProvider GetDetails() => statistics;

    public int Decode(byte[] data, int offset, int length, byte[] output) => decoder.Decode(data, offset, length, output, output.Length);

    /// <summary>
    /// True for the two background-subtracted codecs, as for the other colour decoders.
    /// </summary>
    public bool IsReady() => CodecType == CodecTypeId.YuvSubtractedBackgroundLzf || CodecType == CodecTypeId.YuvSubtractedBackgroundLz4;

    /// <summary>
    /// YUV frames have no bitmap format; YuvToBgrConverter turns them into one.
    /// </summary>
    public BitmapFormat GetFormat() => BitmapFormat.Unknown;

    public BytePairKey Background => frame.Background;

    public int GetWidth() => frame.GetWidth();

    public int GetHeight() => frame.GetHeight();

    public int GetFrameCount() => frame.GetFrameCount();
}
