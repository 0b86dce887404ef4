using System;
using System.IO;

using LZ4Sharp;

using velveMex;

using cytaRia;

/// <summary>
/// Представляет данные калибровки глубинной камеры.
/// </summary>
internal sealed class DepthCalibrationData : CameraConfigBase, IDepthCalibrationSource, IVideoConfig
{
	/// <summary>
	/// Таблица, отображающая уменьшенные глубинные координаты в координаты потока кадров цветной камеры.
	/// </summary>
	private velveMex.IDepthToColorApproximation colorApproximation;

	/// <summary>
	/// Таблица, отображающая растровые кадры глубинных координат в трёхмерные декартовы координаты камеры.
	/// </summary>
	private velveMex.IDepthToCameraSpaceTable cameraSpaceTable;

	/// <summary>
	/// Сжатые данные таблицы, отображающей растровые кадры глубинных координат в трёхмерные декартовы координаты камеры, в "ленивом" режиме.
	/// </summary>
	private byte[] cameraSpaceTableData;

	/// <summary>
	/// Объект синхронизации для работы с таблицей, отображающей растровые кадры глубинных координат в трёхмерные декартовы координаты камеры, в "ленивом" режиме.
	/// </summary>
	private readonly object syncRoot = new object();

	/// <summary>
	/// Сериализатор дополнительных полей.
	/// </summary>
	private static readonly KeyedSerializer<DepthCalibrationData> serializer;
	
	/// <summary>
	/// Выполняет инициализацию класса.
	/// </summary>
	static DepthCalibrationData()
	{
		// Keys 1, 2 and 3 identify fields in saved data, so they must stay stable.
		serializer = new KeyedSerializer<DepthCalibrationData>();
		serializer.Register(1, x => SerializeColorApproximation(x.GetDepthToColor()), (x, y) => x.SetColorApproximation(ParseColorApproximation(y)));
		serializer.Register(2, x => SerializeCameraSpaceTable(x.GetCameraSpaceTable()), (x, y) =>
		{
			lock (x.syncRoot)
			{
				// Only the compressed bytes are kept here. Parsing waits until the first
				// GetCameraSpaceTable call, which uses the width and height.
				x.cameraSpaceTableData = y;
			}
		});
		// Key 3 copies the approximation restored by key 1 and adds its extra data. If no
		// approximation exists, the current value stays unchanged.
		serializer.Register(3, x => SerializeSpecCalibration(x.GetDepthToColor()), (x, y) => x.SetColorApproximation(ParseSpecCalibration(y, x.GetDepthToColor())));
	}
	
	/// <summary>
	/// Выполняет инициализацию экземпляра.
	/// </summary>
	public DepthCalibrationData()
	{
	}

	/// <summary>
	/// Копирует данные из заданной конфигурации.
	/// </summary>
	/// <param name="co">Конфигурация-источник информации.</param>
	public override void CopyFrom(IVideoConfig co)
	{
		base.CopyFrom(co);

		if (co is IDepthCalibrationSource me)
		{
			this.SetColorApproximation(me.GetDepthToColor());
			this.SetCameraSpaceTable(me.GetCameraSpaceTable());
		}
	}

	/// <summary>
	/// Получает число байт, необходимый указателю изображения для хранения всех глубинных сэмплов в виде 16-битных целочисленных.
	/// </summary>
	public override int GetFrameCount()
	{
		var width = GetWidth();
		var height = GetHeight();
		// Two bytes per 16-bit sample: 640 x 480 gives 614400.
		return width * height * 2;
	}

	/// <summary>
	/// Получает таблицу, отображающую уменьшенные глубинные координаты в координаты потока кадров цветной камеры.
	/// </summary>
	public velveMex.IDepthToColorApproximation GetDepthToColor()
	{
		return this.colorApproximation;
	}

	/// <summary>
	/// Выполняет назначение таблицы, отображающей уменьшенные глубинные координаты в координаты потока кадров цветной камеры.
	/// </summary>
	public void SetColorApproximation(velveMex.IDepthToColorApproximation value)
	{
		this.colorApproximation = value;
	}

	/// <summary>
	/// Получает таблицу, отображающую растровые кадры глубинных координат в трёхмерные декартовы координаты камеры.
	/// </summary>
	public velveMex.IDepthToCameraSpaceTable GetCameraSpaceTable()
	{
		lock(this.syncRoot)
		{
			// The pending bytes are parsed once and then dropped. If parsing yields null, it is
			// not retried.
			if (this.cameraSpaceTableData != null)
			{
				this.cameraSpaceTable = DepthCalibrationData.ParseCameraSpaceTable(this.cameraSpaceTableData, this.GetWidth(), this.GetHeight());
				this.cameraSpaceTableData = null;
			}

			return this.cameraSpaceTable;
		}
	}

	/// <summary>
	/// Выполняет назначение таблицы, отображающей растровые кадры глубинных координат в трёхмерные декартовы координаты камеры.
	/// </summary>
	public void SetCameraSpaceTable(velveMex.IDepthToCameraSpaceTable value)
	{
		lock(this.syncRoot)
		{
			// Pending bytes are cleared so that a later get cannot replace the assigned table with
			// older data.
			this.cameraSpaceTableData = null;
			this.cameraSpaceTable = value;
		}
	}

	/// <summary>
	/// Получает сериализованные данные.
	/// </summary>
	public override byte[] GetPayload()
	{
		var stream = MemoryStreamBag.AquireWriter();
		this.WriteTo(stream);
		// Base fields are written before the keyed fields. SetPayload reads them in the same
		// order.
		DepthCalibrationData.serializer.Serialize(this, stream);
		return MemoryStreamBag.Release(stream);
	}

	/// <summary>
	/// Восстанавливает данные из сериализованного вида.
	/// </summary>
	public override void SetPayload(byte[] data)
	{
		if (data == null)
			throw new NullDataException();

		using (var stream = new MemoryStream(data))
		using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
		{
			// The base fields must be read first so the reader is positioned at the keyed fields.
			this.ReadFrom(reader);
			DepthCalibrationData.serializer.Deserialize(this, reader);
		}
	}

	/// <summary>
	/// Сравнивает с заданным объектом.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (!base.Equals(obj))
			return false;

		var other = obj as DepthCalibrationData;
		if (other == null)
			return false;

		// Extra fields are compared by their serialized form through the keyed serializer.
		return DepthCalibrationData.serializer.AreEqual(this, other);
	}

	/// <summary>
	/// Получает хэш-код.
	/// </summary>
	public override int GetHashCode()
	{
		return base.GetHashCode() ^ DepthCalibrationData.serializer.ComputeHash(this);
	}

	/// <summary>
	/// Сериализует таблицу, отображающую уменьшенные глубинные координаты в координаты потока кадров цветной камеры.
	/// </summary>
	private static byte[] SerializeColorApproximation(velveMex.IDepthToColorApproximation value)
	{
		// Null is written as an empty array, and ParseColorApproximation turns an empty array back
		// into null.
		if (value == null)
			return new byte[0];

		var stream = MemoryStreamBag.AquireWriter();
		// These seven doubles must stay in the same order as the reads in ParseColorApproximation.
		stream.Write(value.DepthCoefficient);
		stream.Write(value.HorizontalOffset);
		stream.Write(value.HorizontalXCoefficient);
		stream.Write(value.HorizontalYCoefficient);
		stream.Write(value.VerticalOffset);
		stream.Write(value.VerticalXCoefficient);
		stream.Write(value.VerticalYCoefficient);
		return MemoryStreamBag.Release(stream);
	}

	/// <summary>
	/// Восстанавливает таблицу, отображающую уменьшенные глубинные координаты в координаты потока кадров цветной камеры.
	/// </summary>
	private static velveMex.IDepthToColorApproximation ParseColorApproximation(byte[] bytes)
	{
		if (bytes == null || bytes.Length == 0)
			return null;

		using (var stream = new MemoryStream(bytes))
		using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
		{
			return new DepthToColorApproximation
			{
				DepthCoefficient = reader.ReadDouble(),
				HorizontalOffset = reader.ReadDouble(),
				HorizontalXCoefficient = reader.ReadDouble(),
				HorizontalYCoefficient = reader.ReadDouble(),
				VerticalOffset = reader.ReadDouble(),
				VerticalXCoefficient = reader.ReadDouble(),
				VerticalYCoefficient = reader.ReadDouble()
			};
		}
	}

	/// <summary>
	/// Сериализует специальные калибровочные данные.
	/// </summary>
	private static byte[] SerializeSpecCalibration(velveMex.IDepthToColorApproximation value)
	{
		if (value == null)
			return new byte[0];

		var stream = MemoryStreamBag.AquireWriter();
		stream.Write((Int32)value.SpecCalibrationDataKind);
		// A length of -1 marks null data and 0 marks an empty array. ParseSpecCalibration restores
		// both cases.
		var length = (value.SpecCalibrationData?.Length).GetValueOrDefault(-1);
		stream.Write(length);

		if (length > 0)
			stream.Write(value.SpecCalibrationData);

		return MemoryStreamBag.Release(stream);
	}

	/// <summary>
	/// Создаёт копию таблицы с восстановленными специальными калибровочными данными.
	/// </summary>
	private static velveMex.IDepthToColorApproximation ParseSpecCalibration(byte[] bytes, velveMex.IDepthToColorApproximation value)
	{
		// This needs the approximation already restored. It returns a new copy instead of changing
		// the given one.
		if (bytes == null || bytes.Length == 0 || value == null)
			return value;

		using (var stream = new MemoryStream(bytes))
		using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
		{
			var result = new DepthToColorApproximation(value)
			{
				SpecCalibrationDataKind = (velveMex.SpecCalibrationDataKind)reader.ReadInt32()
			};

			var length = reader.ReadInt32();

			if (length > 0)
				result.SpecCalibrationData = reader.ReadBytes(length);
			else
				result.SpecCalibrationData = length == 0 ? new byte[0] : null;

			return result;
		}
	}

	/// <summary>
	/// Сериализует и сжимает таблицу, отображающую растровые кадры глубинных координат в трёхмерные декартовы координаты камеры.
	/// </summary>
	private static byte[] SerializeCameraSpaceTable(velveMex.IDepthToCameraSpaceTable value)
	{
		if (value == null)
			return new byte[0];

		var stream = MemoryStreamBag.AquireWriter();

		foreach (var coordinates in value.AsArray)
		{
			stream.Write(coordinates.X);
			stream.Write(coordinates.Y);
		}

		var bytes = MemoryStreamBag.Release(stream);
		// Before compression each entry takes 16 bytes: two doubles for X and Y.
		return LZ4CompressorFactory.CreateNew().Compress(bytes);
	}

	/// <summary>
	/// Распаковывает и восстанавливает таблицу, отображающую растровые кадры глубинных координат в трёхмерные декартовы координаты камеры.
	/// </summary>
	private static velveMex.IDepthToCameraSpaceTable ParseCameraSpaceTable(byte[] bytes, int width, int height)
	{
		if (bytes == null || bytes.Length == 0)
			return null;
		
		var lz4 = LZ4DecompressorFactory.CreateNew();
		// The expected size is width * height * 16 bytes. For example, 512 x 424 gives 3473408
		// bytes.
		var decompressedBytes = new byte[width * height * 2 * sizeof(Double)];

		// If the decompressed size differs from the expected size, the result is null instead of a
		// partial table.
		if (lz4.Decompress(bytes, decompressedBytes) != decompressedBytes.Length)
			return null;
		
		using (var stream = new MemoryStream(decompressedBytes))
		using (var reader = new BinaryReader(stream, MemoryStreamBag.DefaultEncoding, true))
		{
			var result = new zalleLixMath.Vector2d[width * height];

			for (int i = 0; i < result.Length; i++)
			{
				result[i].X = reader.ReadDouble();
				result[i].Y = reader.ReadDouble();
			}

			return new DepthToCameraSpaceTable(width, height, result);
		}
	}

	/// <summary>
	/// Создает повернутую копию данных калибровки.
	/// </summary>
	public override IVideoConfig Clone()
	{
		// An unrotated configuration returns the same instance, not a copy.
		if (this.GetRotation() == 0)
			return this;

		var result = new DepthCalibrationData();
		result.CopyFrom(this);
		result.SetRotation(0);
		var (newWidth, newHeight) = velveMex.VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded(this.GetRotation(), result.GetWidth(), result.GetHeight());
		result.SetOffsetX(newWidth);
		result.SetOffsetY(newHeight);
		
		var (newFocalLength, newDistortion) = velveMex.VideoRotationExtensions.SwapHorizontalAndVerticalIfNeeded(
			this.GetRotation(), 
			result.GetFocalLength(), 
			result.GetDistortion());
		result.SetMinDepth(newFocalLength);
		result.SetMaxDepth(newDistortion);

		// The rotator is built from this object's rotation and dimensions, while the copy's
		// rotation is already reset to 0.
		result.SetCameraSpaceTable(new velveMex.Rotator(this.GetRotation(), this.GetWidth(), this.GetHeight()).Rotate(result.GetCameraSpaceTable()));

		if (result.GetDepthToColor() != null && this.GetRotation() != 0)
		{
			// An approximation that already carries a nonzero rotator is rejected instead of being
			// rotated a second time.
			if (result.GetDepthToColor().CoordinatesRotator != null && result.GetDepthToColor().CoordinatesRotator.Rotation != 0)
			{
				throw new InvalidOperationException();
			}

			result.SetColorApproximation(new velveMex.DepthToColorApproximation(result.GetDepthToColor()) { CoordinatesRotator = velveMex.CoordinatesRotators.Get(this.GetRotation()) });
		}

		return result;
	}
}
