using System.Collections.Generic;

/// <summary>
/// Index block of a recording: one entry per record set of its track, in the same order.
/// </summary>
internal sealed class RecordBlock : ISceneGroup
{
    private byte[] payload;
    public readonly List<IndexEntry> entries = new List<IndexEntry>();

    public RecordBlock() { }

    /// <summary>
    /// Copies the payload and every entry, so the two blocks share no buffer.
    /// </summary>
    public RecordBlock(ISceneGroup source)
    {
        if (source.GetPayload() != null)
        {
            payload = new byte[source.GetPayload().Length];
            source.GetPayload().CopyTo(payload, 0);
        }
        foreach (IGroupNode node in source.GetGroups())
        {
            entries.Add(new IndexEntry(node));
        }
    }

    public byte[] GetPayload() => payload;

    IReadOnlyList<IGroupNode> ISceneGroup.GetGroups() => entries;
}
