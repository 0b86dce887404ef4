using cytaRia;
using cytaRia.Imaging;
using ellaZa.Codecs;

/// <summary>
/// Decodes background-subtracted Bayer frames as 8-bit gray, with the block codec picked from the
/// stream's codec id.
/// </summary>
internal sealed class BayerFrameDecoder : IVideoSource, Codec
{
    readonly RotatableCalibration calibration;
    readonly ItemStatistics statistics;
    readonly IBlockTransform blockDecoder;

    public readonly CodecTypeId CodecType;

    public BayerFrameDecoder(IShortReader fs, IPayloadSource d)
    {
        calibration = new RotatableCalibration();
        calibration.SetPayload(fs.GetPayload());
        statistics = new ItemStatistics();

        // Statistics stay empty when the payload is null or has zero length.
        if (d.GetPayload() != null)
            if (d.GetPayload().Length > 0)
                statistics.Deserialize(d.GetPayload());

        CodecType = (CodecTypeId)fs.GetVersion();
        switch (CodecType)
        {
            case CodecTypeId.BayerSubtractedBackgroundLz4:
                blockDecoder = new Lz4Codec();
                break;
            case CodecTypeId.BayerSubtractedBackgroundLzf:
                blockDecoder = new WordBuffer();
                break;
            // Unknown codec ids fall back to the plain codec, but IsReady reports false for them.
            default:
                blockDecoder = new PlainBlockCodec();
                break;
        }
        // Wraps the selected codec in a padding reader sized by the frame count from the
        // calibration.
        blockDecoder = new ZeroPaddingReader(blockDecoder, calibration.GetFrameCount());
    }

    public IBoneSource GetBackgroundModel()
    {
        return calibration;
    }

    IVideoConfig IVideoSource.GetFrameHeader()
    {
        return GetBackgroundModel();
    }

    public IStatisticsProvider GetDetails()
    {
        return statistics;
    }

    public BytePairKey Background => calibration.Background;

    public int Decode(byte[] a, int b, int c, byte[] output)
    {
        // The whole output buffer is offered as the capacity; the return value comes from the
        // block decoder.
        return blockDecoder.Decode(a, b, c, output, output.Length);
    }

    public BitmapFormat GetFormat()
    {
        return BitmapFormat.Gray8;
    }

    public int GetWidth()
    {
        return GetBackgroundModel().GetWidth();
    }

    public int GetHeight()
    {
        return GetBackgroundModel().GetHeight();
    }

    public int GetFrameCount()
    {
        return GetBackgroundModel().GetFrameCount();
    }

    public bool IsReady()
    {
        if (CodecType == CodecTypeId.BayerSubtractedBackgroundLzf)
            return true;
        return CodecType == CodecTypeId.BayerSubtractedBackgroundLz4;
    }
}
