/// <summary>
/// Passes each complete packet's bytes and length to the target; incomplete writes are dropped.
/// </summary>
internal sealed class ByteSink : IPacketWriter
{
	private readonly IHasBackground target;
	public ByteSink(IHasBackground target)
	{
		this.target = target;
	}
	public void Write(byte[] data, bool isComplete)
	{
		if (isComplete)
		{
			this.target.Process(data, data.Length, data);
		}
	}
}
