using System;

/// <summary>
/// Holds a skeleton model record together with its decoded frame.
/// </summary>
internal sealed class ArchiveEntry : Codec
{
    private readonly SkeletonModelRecord skeletonModel;

    private readonly CodecFrame frame;

    public readonly short Flags;

    /// <summary>
    /// Initializes a new instance of the <see cref="ArchiveEntry"/> class.
    /// </summary>
    /// <param name="reader">Source of the model payload.</param>
    /// <param name="hints">Source of the frame payload. <c>Null</c> if not specified.</param>
    public ArchiveEntry(IShortReader reader, IPayloadSource hints)
    {
        // The model payload is read before the flags short, so the reader's read order must match
        // this sequence.
        skeletonModel = new SkeletonModelRecord(default);
        skeletonModel.LoadBytes(reader.GetPayload());
        Flags = reader.GetVersion();
        frame = new CodecFrame();
        // With no hints, or an empty or null payload, the frame stays empty but is never null.
        if (hints != null)
        {
            if (hints.GetPayload() != null && hints.GetPayload().Length != 0)
            {
                frame.Deserialize(hints.GetPayload());
            }
        }
    }

    public ISkeletonModelSource GetBuffer()
    {
        return skeletonModel;
    }

    public IActorCatalog GetStore()
    {
        return frame;
    }

    /// <summary>
    /// Copies size bytes from pos into the start of target. Size must not exceed the model length,
    /// or the call throws.
    /// </summary>
    public int ReadInto(byte[] bytes, int pos, int size, byte[] target)
    {
        if (size > skeletonModel.GetMaxDataSize())
        {
            throw new NullDataException();
        }
        Buffer.BlockCopy(bytes, pos, target, 0, size);
        return size;
    }
}
