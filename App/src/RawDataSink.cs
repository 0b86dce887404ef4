/// <summary>
/// Forwards each packet not marked skip to the background updater, passing the same array as both
/// arguments.
/// </summary>
internal sealed class RawDataSink : IPacketWriter
{
	private readonly IBackgroundUpdater updater;

	public RawDataSink(IBackgroundUpdater updater)
	{
		this.updater = updater;
	}

	public void Write(byte[] data, bool skip)
	{
		if (!skip)
		{
			updater.UpdateBackground(data, data);
		}
	}
}
