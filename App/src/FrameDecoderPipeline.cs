using ellaZa.Codecs;

/// <summary>
/// Wraps a compressed frame stream: the header supplies the image descriptor and codec id, and an
/// optional second payload supplies per-item statistics.
/// </summary>
internal sealed class FrameDecoderPipeline : IVideoSource, Codec
{
	readonly ImageDescriptor descriptor;
	readonly ItemStatistics statistics;
	readonly IBlockTransform decoder;

	public readonly CodecTypeId CodecType;

	public FrameDecoderPipeline(IShortReader header, IPayloadSource statisticsSource)
	{
		descriptor = new ImageDescriptor();
		descriptor.SetPayload(header.GetPayload());

		statistics = new ItemStatistics();
		// An empty or missing statistics payload leaves the statistics at their defaults instead
		// of being deserialized.
		if (statisticsSource.GetPayload() != null && statisticsSource.GetPayload().Length != 0)
			statistics.Deserialize(statisticsSource.GetPayload());

		CodecType = (CodecTypeId)header.GetVersion();

		// Any codec id other than the two background-subtracted ones falls back to the plain block
		// codec.
		switch (CodecType)
		{
			case CodecTypeId.BitmapSubtractedBackgroundLz4:
				decoder = new Lz4Codec();
				break;
			case CodecTypeId.BitmapSubtractedBackgroundLzf:
				decoder = new WordBuffer();
				break;
			default:
				decoder = new PlainBlockCodec();
				break;
		}

		// The chosen decoder is always wrapped, so every decode goes through the padding reader
		// sized by the descriptor's frame count.
		decoder = new ZeroPaddingReader(decoder, descriptor.GetFrameCount());
	}

	public IFormattedSource GetFrameInfo()
	{
		return descriptor;
	}

	IVideoConfig IVideoSource.GetFrameHeader()
	{
		return GetFrameInfo();
	}

	public IStatisticsProvider GetDetails()
	{
		return statistics;
	}

	/// <summary>
	/// The output capacity passed to the decoder is the whole decoded buffer, so the caller must
	/// size it for one full frame.
	/// </summary>
	public int Decode(byte[] encodedPixels, int encodedOffset, int encodedLength, byte[] decodedPixels)
	{
		return decoder.Decode(encodedPixels, encodedOffset, encodedLength, decodedPixels, decodedPixels.Length);
	}

	/// <summary>
	/// True only for the two background-subtracted codecs; the plain fallback reports not ready.
	/// </summary>
	public bool IsReady()
	{
		return CodecType == CodecTypeId.BitmapSubtractedBackgroundLzf || CodecType == CodecTypeId.BitmapSubtractedBackgroundLz4;
	}

	public cytaRia.Imaging.BitmapFormat GetFormat()
	{
		return descriptor.GetFormat();
	}

	public BytePairKey Background
	{
		get { return descriptor.Background; }
	}

	public int GetWidth()
	{
		return descriptor.GetWidth();
	}

	public int GetHeight()
	{
		return descriptor.GetHeight();
	}

	public int GetFrameCount()
	{
		return descriptor.GetFrameCount();
	}
}
