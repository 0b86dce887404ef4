/// <summary>
/// Codec that holds a deserialized state and a code read from the source.
/// </summary>
internal sealed class BufferReader : Codec
{
	private readonly PersistentState state;

	/// <summary>
	/// Code read from the source.
	/// </summary>
	public readonly short Code;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="reader">Source to read from</param>
	/// <param name="animated">Payload source</param>
	public BufferReader(IShortReader reader, IPayloadSource animated)
	{
		state = new PersistentState();
		// The state is filled from the payload before Code is read from the source.
		state.Deserialize(reader.GetPayload());

		Code = reader.GetVersion();
	}
	
	/// <summary>
	/// Get the state.
	/// </summary>
	public IStateReport GetBuffer()
	{
		return state;
	}

	/// <summary>
	/// Copy a block of bytes.
	/// </summary>
	/// <param name="source">Source array to copy</param>
	/// <param name="start">Start index</param>
	/// <param name="length">Length to copy</param>
	/// <param name="target">Target array where to copy</param>
	public int CopyBlock(byte[] source, int start, int length, byte[] target)
	{
		// Lengths above the limit held by the state throw NullDataException before any bytes are
		// copied.
		if (length > state.GetPriority())
			throw new NullDataException();

		// The copy always lands at index 0 of the target; the return value is the requested
		// length.
		System.Buffer.BlockCopy(source, start, target, 0, length);

		return length;
	}
}
