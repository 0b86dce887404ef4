using System.Collections.Generic;

/// <summary>
/// Index of one record set in a recording: its payload and one blob per stream, in the order of
/// the set's entries.
/// </summary>
internal sealed class IndexEntry : IGroupNode
{
    private byte[] payload;
    public readonly List<ByteBlob> blobs = new List<ByteBlob>();

    public IndexEntry() { }

    /// <summary>
    /// Copies the payload and every child, so the two entries share no buffer.
    /// </summary>
    public IndexEntry(IGroupNode source)
    {
        if (source.GetPayload() != null)
        {
            SetPayload(new byte[source.GetPayload().Length]);
            source.GetPayload().CopyTo(GetPayload(), 0);
        }
        foreach (IPayloadSource child in source.GetChildren())
        {
            blobs.Add(new ByteBlob(child));
        }
    }

    public byte[] GetPayload() => payload;

    public void SetPayload(byte[] value) => payload = value;

    IReadOnlyList<IPayloadSource> IGroupNode.GetChildren() => blobs;
}
