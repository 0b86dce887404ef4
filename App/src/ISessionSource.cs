internal interface ISessionSource
{
    ellaZa.Format.TrackKind GetHeader();
    VersionedRecord GetStreamInfo();
    ByteBlob GetFooter();
    int Decode(byte[] input, int count, byte[] output);
    bool IsValid();
}
