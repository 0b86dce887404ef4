using System.Linq;

using ellaZa.Codecs;
using cytaRia.Imaging;

/// <summary>
/// Представляет кодировщик цветных кадров в формате Bayer для записи.
/// </summary>
internal sealed class BayerFrameEncoder : ISessionHost, ISessionSource
{
	/// <summary>
	/// Источник кадра.
	/// </summary>
	private readonly VideoOrientation source;

	/// <summary>
	/// Данные метаданных потока.
	/// </summary>
	private readonly IMetadataSource metadata;

	/// <summary>
	/// Статистика сеанса записи.
	/// </summary>
	private readonly ItemStatistics statistics = new ItemStatistics();
	
	/// <summary>
	/// Кодек растровых изображений.
	/// </summary>
	private readonly IBitmapCodec codec;

	/// <summary>
	/// Кодек записи потока.
	/// </summary>
	private readonly CodecTypeId codecType;

	/// <summary>
	/// Формат изображений цветных кадров.
	/// </summary>
	private readonly BitmapInfo bitmapInfo;

	/// <summary>
	/// Буфер для кадра, преобразованного в тайлы.
	/// </summary>
	private readonly byte[] tileBuffer;

	/// <summary>
	/// Выполняет инициализацию кодировщика.
	/// </summary>
	public BayerFrameEncoder(VideoOrientation info, IBitmapCodec bitmapCodec, IMetadataSource metadata = null)
	{
		source = info;
		codec = bitmapCodec;
		this.metadata = metadata;
		codecType = CodecTypeId.BayerJpeg;
		bitmapInfo = new BitmapInfo
		{
			Width = info.GetWidth(),
			Height = info.GetHeight(),
			Format = BitmapFormat.Bayer
		};

		// The buffer is sized once from the dimensions given here, so every frame must have those
		// dimensions.
		tileBuffer = new byte[bitmapInfo.ImageSizeInBytes];
	}

	/// <summary>
	/// Признак сжатия без потерь.
	/// </summary>
	public bool IsValid()
	{
		// The Bayer JPEG codec is lossy.
		return false;
	}

	/// <summary>
	/// Получает тип кадра.
	/// </summary>
	public ellaZa.Format.TrackKind GetHeader()
	{
		return ellaZa.Format.TrackKind.Color;
	}

	/// <summary>
	/// Получает источник кадра.
	/// </summary>
	public IColorFilterSource GetSource()
	{
		return this.source;
	}

	/// <summary>
	/// Получает статистику сеанса записи.
	/// </summary>
	public ItemStatistics GetSession() => this.statistics;

	/// <summary>
	/// Получает описание потока с закодированными фоновыми кадрами.
	/// </summary>
	public VersionedRecord GetStreamInfo()
	{
		// The background keys are swapped for compressed copies only while the payload is built.
		var temp = source.Background;

		try
		{
			source.Background = new BytePairKey(EncodeBackground(source.Background.primaryKey), EncodeBackground(source.Background.secondaryKey));
			var result = new VersionedRecord(metadata);
			result.SetVersion((short)codecType);
			result.SetData(source.GetPayload());
			return result;
		}
		finally
		{
			// The original background is restored even when encoding or serialization throws.
			source.Background = temp;
		}
	}

	/// <summary>
	/// Сжимает фоновый кадр.
	/// </summary>
	private byte[] EncodeBackground(byte[] data)
	{
		if (data != null && data.Length != 0)
		{
			// The output buffer is twice the input size, and Take trims it to the length actually
			// produced. Null or empty data gives null.
			var buffer = new byte[data.Length * 2];
			var size = Decode(data, data.Length, buffer);
			return buffer.Take(size).ToArray();
		}

		return null;
	}

	/// <summary>
	/// Получает сериализованную статистику сеанса.
	/// </summary>
	public ByteBlob GetFooter()
	{
		var result = new ByteBlob();
		result.SetData(this.statistics.Serialize());
		return result;
	}

	/// <summary>
	/// Выполняет сжатие кадра по кодеку Bayer с разбиением на тайлы.
	/// </summary>
	public int Decode(byte[] source, int sourceSize, byte[] destination)
	{
		// Every call writes into the one shared tile buffer, so calls must not overlap.
		ImageConverters.BayerToTile(source, this.source.GetWidth(), this.source.GetHeight(), this.tileBuffer);
		return this.codec.Encode(this.tileBuffer, this.tileBuffer.Length, this.bitmapInfo, this.source.GetBlackLevel(), destination);
	}
}
