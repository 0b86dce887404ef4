/// <summary>
/// Wraps an ISessionHost and forwards header, session, stream-info and footer calls to it
/// unchanged. Decode first has the IHasBackground run Process over the caller's buffer, writing
/// into a private buffer sized to the background's primaryKey. It then decodes that private buffer
/// instead of the caller's, still passing the caller's offset. IsValid returns false.
/// </summary>
internal sealed class TransformingStream : ISessionHost, ISessionSource
{
    private readonly ISessionHost _original;
    private readonly IHasBackground _frameInfo;
    private readonly byte[] _head;
    public TransformingStream(ISessionHost original, IHasBackground frameInfo)
    {
        _original = original;
        _frameInfo = frameInfo;
        _head = new byte[frameInfo.Background.primaryKey.Length];
    }

    public bool IsValid() => false;
    public ellaZa.Format.TrackKind GetHeader()
    {
        return _original.GetHeader();
    }
    public ItemStatistics GetSession()
    {
        return _original.GetSession();
    }
    public VersionedRecord GetStreamInfo()
    {
        return _original.GetStreamInfo();
    }
    public ByteBlob GetFooter()
    {
        return _original.GetFooter();
    }
    public int Decode(byte[] buffer, int offset, byte[] backbuffer)
    {
        _frameInfo.Process(buffer, offset, _head);
        int frame = _original.Decode(_head, offset, backbuffer);
        return frame;
    }
}
