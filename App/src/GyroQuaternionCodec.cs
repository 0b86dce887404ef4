using System;
using ellaZa.Codecs;

/// <summary>
/// Gyro data is stored unchanged; only the stream info carries the codec id and serialized state.
/// </summary>
internal sealed class GyroQuaternionCodec : ISessionSource
{
    private readonly PersistentState state;
    private readonly IMetadataSource metadataSource;
    private readonly CodecTypeId compression;

    public GyroQuaternionCodec(PersistentState eventData, IMetadataSource metadataSource = null)
    {
        state = eventData;
        this.metadataSource = metadataSource;
        compression = CodecTypeId.GyroQuaternion;
    }

    public IStateReport GetSource()
    {
        return state;
    }

    public ellaZa.Format.TrackKind GetHeader() => ellaZa.Format.TrackKind.Gyro;

    public VersionedRecord GetStreamInfo()
    {
        var result = new VersionedRecord(metadataSource);
        // The codec id is stored as the record version, so the enum value must fit in a short.
        result.SetVersion((short) compression);
        result.SetData(state.Serialize());
        return result;
    }

    public ByteBlob GetFooter() => new ByteBlob();

    public bool IsValid() => true;

    /// <summary>
    /// Decoding is a plain copy: destination must hold at least length bytes, and length is
    /// returned as the output size.
    /// </summary>
    public int Decode(byte[] source, int length, byte[] destination)
    {
        Buffer.BlockCopy(source, 0, destination, 0, length);
        return length;
    }
}
