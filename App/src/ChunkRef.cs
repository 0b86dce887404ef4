/// <summary>
/// Holds a chunk index, a position and a signed link length, and derives fixed offsets from them.
/// The header sits 8 before ChunkOffset and the length 4 before it. A negative link makes
/// NextOffset and NextLink return -1; otherwise position 100 with link 24 gives a next offset of
/// 124.
/// </summary>
internal sealed class ChunkRef
{
	private readonly int chunkIndex;

	private readonly long chunkOffset;

	private int link;

	public ChunkRef(int blockCode, long position, int headerLength = -1)
	{
		chunkIndex = blockCode;
		chunkOffset = position;
		link = headerLength;
	}

	public int ChunkIndex()
	{
		return chunkIndex;
	}

	public long ChunkOffset()
	{
		return chunkOffset;
	}

	public long HeaderOffset()
	{
		return chunkOffset - 8;
	}

	public long NextOffset()
	{
		return (link >= 0) ? (chunkOffset + link) : (-1L);
	}

	public long LengthOffset()
	{
		return chunkOffset - 4;
	}

	public int Link()
	{
		return link;
	}

	public void SetLink(int value)
	{
		link = value;
	}

	public int NextLink()
	{
		return (link >= 0) ? (link + 8) : (-1);
	}
}
