using ellaZa.Codecs;

internal sealed class FrameCodec : ISessionHost, ISessionSource
{
  private readonly ImageDescriptor _descriptor;
  private readonly IMetadataSource _metadata;
  private readonly IBlockTransform _transform;
  private readonly CodecTypeId _codecType;
  private readonly ItemStatistics _statistics = new ItemStatistics();

  public FrameCodec(bool compress, ImageDescriptor descriptor, IMetadataSource metadata = null)
  {
    _descriptor = descriptor;
    _metadata = metadata;
    _codecType = compress ? CodecTypeId.BitmapSubtractedBackgroundLz4 : CodecTypeId.BitmapUncompressed;

    if (compress)
      _transform = new Lz4Codec();
    else
      _transform = new PlainBlockCodec();
  }

  public bool IsValid()
  {
    return _codecType == CodecTypeId.BitmapUncompressed;
  }

  public ellaZa.Format.TrackKind GetHeader()
  {
    return ellaZa.Format.TrackKind.Color;
  }

  public IFormattedSource GetSource()
  {
    return _descriptor;
  }

  public ItemStatistics GetSession()
  {
    return _statistics;
  }

  public VersionedRecord GetStreamInfo()
  {
    VersionedRecord info = new VersionedRecord(_metadata);
    info.SetVersion((short)_codecType);
    info.SetData(_descriptor.GetPayload());
    return info;
  }

  public ByteBlob GetFooter()
  {
    ByteBlob footer = new ByteBlob();
    footer.SetData(_statistics.Serialize());
    return footer;
  }

  public int Decode(byte[] source, int length, byte[] destination)
  {
    return _transform.Encode(source, 0, length, destination, destination.Length);
  }
}
