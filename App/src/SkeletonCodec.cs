/*
 * Exposes a skeleton model record as a session source. Stream info packs the skeleton codec type
 * as its version along with the model's bytes. The footer serializes whatever frame SetFrame
 * stored last, with null data if none was set, and Decode passes bytes through unchanged.
 */
using System;
using ellaZa.Codecs;

sealed class SkeletonCodec : ISessionSource
{
    readonly SkeletonModelRecord model;
    readonly CodecTypeId codecType;
    readonly IMetadataSource metadata;
    CodecFrame frame;

    public SkeletonCodec(SkeletonModelRecord model, IMetadataSource metadata)
    {
        this.model = model;
        this.metadata = metadata;
        codecType = CodecTypeId.Skeleton;
    }

    public ISkeletonModelSource GetSource() => model;

    public CodecFrame GetFrame() => frame;

    public void SetFrame(CodecFrame value)
    {
        frame = value;
    }

    public ellaZa.Format.TrackKind GetHeader() => ellaZa.Format.TrackKind.Skeleton;

    public VersionedRecord GetStreamInfo()
    {
        var header = new VersionedRecord(metadata);
        header.SetVersion((short)codecType);
        header.SetData(model.ToBytes());

        return header;
    }

    public ByteBlob GetFooter()
    {
        ByteBlob footer = new ByteBlob();
        var current = frame;

        var data = current == null ? null : current.Serialize();

        footer.SetData(data);

        return footer;
    }

    public bool IsValid() => true;

    /// <summary>
    /// Copies the first SrcCurLength bytes verbatim and returns that count; Dest must hold at least
    /// that many bytes or BlockCopy throws.
    /// </summary>
    public int Decode(byte[] Src, int SrcCurLength, byte[] Dest)
    {
        System.Buffer.BlockCopy(Src, 0, Dest, 0, SrcCurLength);
        return SrcCurLength;
    }
}
