using iPi.Recon;
using evveTix.MotionCapture.Cloud;
using evveTix.MotionCapture.Projects.Proto;
using SharpDX;

/// <summary>
/// Writes video frames either uncompressed or LZ4-compressed, and collects statistics that are
/// written as the footer.
/// </summary>
internal sealed class VideoEncoder : ISessionHost, ISessionSource
{
    readonly VideoFrame _frame;
    readonly IMetadataSource _metadata;
    readonly IBlockTransform _codec;
    readonly ellaZa.Codecs.CodecTypeId _codecType;
    readonly ItemStatistics _statistics = new();


    public VideoEncoder(bool compress, VideoFrame frame, IMetadataSource metadata = null)
    {
        _frame = frame;
        _metadata = metadata;
        // The codec type and the block codec are chosen from the same flag so the stream header
        // matches the payload encoding.
        _codecType = compress
            ? ellaZa.Codecs.CodecTypeId.YuvSubtractedBackgroundLz4
            : ellaZa.Codecs.CodecTypeId.YuvUncompressed;

        _codec = compress ? new Lz4Codec() : new PlainBlockCodec();
    }

    /// <summary>
    /// True only for the uncompressed codec type.
    /// </summary>
    public bool IsValid() =>
        _codecType == ellaZa.Codecs.CodecTypeId.YuvUncompressed;

    public ellaZa.Format.TrackKind GetHeader() => ellaZa.Format.TrackKind.Color;

    public IColorFormatSource GetFrameSource() => _frame;

    public ItemStatistics GetSession() => _statistics;

    public VersionedRecord GetStreamInfo()
    {
        var info = new VersionedRecord(_metadata);
        // The codec type id is stored as the record version, so it must fit in a short.
        info.SetVersion((short)_codecType);
        info.SetData(_frame.GetPayload());

        return info;
    }

    public ByteBlob GetFooter()
    {
        var info = new ByteBlob();
        info.SetData(_statistics.Serialize());

        return info;
    }

    /// <summary>
    /// Despite the name, this encodes: it reads dataOffset bytes from the start of sourceData and
    /// may fill the whole destination buffer.
    /// </summary>
    public int Decode(byte[] sourceData, int dataOffset, byte[] destinationData)
    {
        return _codec.Encode(sourceData, 0, dataOffset, destinationData, destinationData.Length);
    }
}
