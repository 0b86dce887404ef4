/*
 * Describes an uncompressed sound track to the codec layer. It reports the Sound track kind and
 * builds stream info from the codec id and the serialized format. Its footer is empty, and
 * decoding copies bytes unchanged.
 */
using ellaZa.Codecs;

internal sealed class UncompressedAudioCodec : ISessionSource
{
	private readonly GridDimensions originalFormat;

	private readonly IMetadataSource transportProvider;

	private readonly CodecTypeId codecType;

	public UncompressedAudioCodec(GridDimensions originalFormat, IMetadataSource transportProvider = null)
	{
		this.originalFormat = originalFormat;
		this.transportProvider = transportProvider;
		codecType = CodecTypeId.SoundUncompressed;
	}

	public IStatisticsCounter Source()
	{
		return originalFormat;
	}

	public ellaZa.Format.TrackKind GetHeader()
	{
		return ellaZa.Format.TrackKind.Sound;
	}

	public VersionedRecord GetStreamInfo()
	{
		// The record carries the codec id as its version and the serialized format as its data.
		// transportProvider may be null, which is its default.
		VersionedRecord record = new VersionedRecord(transportProvider);
		record.SetVersion((short)codecType);
		record.SetData(originalFormat.Serialize());
		return record;
	}

	public ByteBlob GetFooter()
	{
		return new ByteBlob();
	}

	public bool IsValid()
	{
		return true;
	}

	public int Decode(byte[] source, int length, byte[] destination)
	{
		// Copies the first length bytes unchanged and returns that count. BlockCopy throws if
		// either array is shorter than length.
		System.Buffer.BlockCopy(source, 0, destination, 0, length);
		return length;
	}
}
