/*
 * Extension methods on BinaryWriter and BinaryReader define a binary format for arrays, lists,
 * dictionaries, enums, strings, vectors, quaternions, colors, K2SkeletonFrame bodies and
 * calibration results, plus length-prefixed records. Most collections are written as an Int32
 * count followed by each element through a caller-supplied callback, with int.MinValue marking a
 * null collection. Each Read method mirrors its Write counterpart, so both sides must make calls
 * in the same order with matching callbacks. Records carry an Int32 id and Int32 length header:
 * BeginRecord and EndRecord bracket the writing, and ReadRecordHeader, SkipToRecordEnd and the
 * Enumerate methods walk records while skipping bytes a handler left unread. The only shared state
 * is a thread-safe cache of enum underlying type codes.
 */
using cytaRia;
using evveTix.MotionCapture.Calibration;
using evveTix.MotionCapture.Persistence;
using zalleLixMath;
using Quaternion = SharpDX.Quaternion;
using zalleLixSkeletonModels;
using zalleLixSkeletonModels.Kinect2;
using SharpDX;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using SkeletonCalibrationResultData = evveTix.MotionCapture.Calibration.CalibrationFrame.SkeletonCalibrationResultData;

internal static class BinaryIoExtensions
{
	/// <summary>
	/// Lets a callback receive an array element by reference, so the ByRef writers can pass
	/// elements without copying each struct into a parameter.
	/// </summary>
	public delegate void RefWriteAction<T>(BinaryWriter writer, ref T value) where T : struct;

	/// <summary>
	/// Counterpart used by the ByRef readers to fill array elements in place, for example
	/// ReadArrayByRef passing ref array[i].
	/// </summary>
	public delegate void RefReadAction<T>(BinaryReader reader, ref T value) where T : struct;

	/// <summary>
	/// Keyed by enum type; GetOrAdd may run the factory more than once under contention, but every
	/// run yields the same TypeCode, so that is harmless.
	/// </summary>
	private static readonly ConcurrentDictionary<Type, TypeCode> _enumTypeCodeCache = new ConcurrentDictionary<Type, TypeCode>();

	/// <summary>
	/// Enum.GetUnderlyingType throws ArgumentException for a non-enum type, so WriteEnum and
	/// ReadEnum fail there for such a TEnum.
	/// </summary>
	private static TypeCode GetEnumTypeCode(Type t)
	{
		return Type.GetTypeCode(Enum.GetUnderlyingType(t));
	}

	/// <summary>
	/// Writes only as many bytes as the enum's underlying type, for example 1 byte for a
	/// byte-backed enum and 4 for an int-backed one; ReadEnum must be given the same TEnum to read
	/// the matching width.
	/// </summary>
	public static void WriteEnum<TEnum>(this BinaryWriter w, TEnum e) where TEnum : struct, IConvertible
	{
		switch (_enumTypeCodeCache.GetOrAdd(typeof(TEnum), GetEnumTypeCode))
		{
		case TypeCode.SByte:
			w.Write(e.ToSByte(null));
			break;
		case TypeCode.Byte:
			w.Write(e.ToByte(null));
			break;
		case TypeCode.Int16:
			w.Write(e.ToInt16(null));
			break;
		case TypeCode.UInt16:
			w.Write(e.ToUInt16(null));
			break;
		case TypeCode.Int32:
			w.Write(e.ToInt32(null));
			break;
		case TypeCode.UInt32:
			w.Write(e.ToUInt32(null));
			break;
		case TypeCode.Int64:
			w.Write(e.ToInt64(null));
			break;
		case TypeCode.UInt64:
			w.Write(e.ToUInt64(null));
			break;
		}
	}

	/// <summary>
	/// Reads the value in the underlying type's width and boxes it, so Enum.IsDefined receives an
	/// object of exactly the underlying type, which it requires.
	/// </summary>
	public static TEnum ReadEnum<TEnum>(this BinaryReader r, bool checkDefined) where TEnum : struct, IConvertible
	{
		TypeCode orAdd = _enumTypeCodeCache.GetOrAdd(typeof(TEnum), GetEnumTypeCode);
		object obj = null;
		switch (orAdd)
		{
		case TypeCode.SByte:
			obj = r.ReadSByte();
			break;
		case TypeCode.Byte:
			obj = r.ReadByte();
			break;
		case TypeCode.Int16:
			obj = r.ReadInt16();
			break;
		case TypeCode.UInt16:
			obj = r.ReadUInt16();
			break;
		case TypeCode.Int32:
			obj = r.ReadInt32();
			break;
		case TypeCode.UInt32:
			obj = r.ReadUInt32();
			break;
		case TypeCode.Int64:
			obj = r.ReadInt64();
			break;
		case TypeCode.UInt64:
			obj = r.ReadUInt64();
			break;
		default:
			throw new InvalidOperationException("not enum");
		}
		// With checkDefined false, any stored number is accepted, even one that matches no named
		// member; the Kinect2 and calibration readers below pass false.
		if (checkDefined && !Enum.IsDefined(typeof(TEnum), obj))
		{
			throw new InvalidDataException("undefined value");
		}
		// Unboxing a boxed underlying integer to the enum type is allowed because their types
		// match.
		return (TEnum)obj;
	}

	/// <summary>
	/// Layout example: a three-element array writes the Int32 3 and then three elements; null
	/// writes only int.MinValue, which ReadArray turns back into null.
	/// </summary>
	public static void WriteArray<T>(this BinaryWriter w, T[] data, Action<BinaryWriter, T> writer)
	{
		if (data == null)
		{
			w.Write(int.MinValue);
			return;
		}
		w.Write(data.Length);
		for (int i = 0; i < data.Length; i++)
		{
			writer(w, data[i]);
		}
	}

	public static void WriteReadOnlyList<T>(this BinaryWriter w, IReadOnlyList<T> data, Action<BinaryWriter, T> writer)
	{
		if (data == null)
		{
			w.Write(int.MinValue);
			return;
		}
		w.Write(data.Count);
		for (int i = 0; i < data.Count; i++)
		{
			writer(w, data[i]);
		}
	}

	/// <summary>
	/// Same layout as WriteArray, so ReadArray and ReadArrayByRef can read either form when the
	/// element callbacks match.
	/// </summary>
	public static void WriteArrayByRef<T>(this BinaryWriter w, T[] data, RefWriteAction<T> writer) where T : struct
	{
		if (data == null)
		{
			w.Write(int.MinValue);
			return;
		}
		w.Write(data.Length);
		for (int i = 0; i < data.Length; i++)
		{
			writer(w, ref data[i]);
		}
	}

	/// <summary>
	/// Writes the row count and column count, then the elements in row-major order: a 2x3 array
	/// gives 2, 3, then [0,0], [0,1], [0,2], [1,0] and so on. A null array writes only
	/// int.MinValue, with no second dimension.
	/// </summary>
	public static void WriteArray2DByRef<T>(this BinaryWriter w, T[,] data, RefWriteAction<T> writer) where T : struct
	{
		if (data == null)
		{
			w.Write(int.MinValue);
			return;
		}
		int length = data.GetLength(0);
		int length2 = data.GetLength(1);
		w.Write(length);
		w.Write(length2);
		for (int i = 0; i < data.GetLength(0); i++)
		{
			for (int j = 0; j < data.GetLength(1); j++)
			{
				writer(w, ref data[i, j]);
			}
		}
	}

	public static void WriteArray2D<T>(this BinaryWriter w, T[,] data, Action<BinaryWriter, T> writer) where T : struct
	{
		if (data == null)
		{
			w.Write(int.MinValue);
			return;
		}
		int length = data.GetLength(0);
		int length2 = data.GetLength(1);
		w.Write(length);
		w.Write(length2);
		for (int i = 0; i < data.GetLength(0); i++)
		{
			for (int j = 0; j < data.GetLength(1); j++)
			{
				writer(w, data[i, j]);
			}
		}
	}

	/// <summary>
	/// Writes only column 0 of each row, so any further columns are dropped; ReadColumnByRef
	/// rebuilds an array of shape [n,1].
	/// </summary>
	public static void WriteColumnByRef<T>(this BinaryWriter w, T[,] data, RefWriteAction<T> writer) where T : struct
	{
		if (data == null)
		{
			w.Write(int.MinValue);
			return;
		}
		w.Write(data.GetLength(0));
		for (int i = 0; i < data.GetLength(0); i++)
		{
			writer(w, ref data[i, 0]);
		}
	}

	public static void WriteColumn<T>(this BinaryWriter w, T[,] data, Action<BinaryWriter, T> writer) where T : struct
	{
		if (data == null)
		{
			w.Write(int.MinValue);
			return;
		}
		w.Write(data.GetLength(0));
		for (int i = 0; i < data.GetLength(0); i++)
		{
			writer(w, data[i, 0]);
		}
	}

	/// <summary>
	/// Only int.MinValue means null; any other negative count is rejected before allocating, and a
	/// count of zero gives an empty array.
	/// </summary>
	public static T[] ReadArray<T>(this BinaryReader reader, Func<BinaryReader, T> readT)
	{
		int num = reader.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		T[] array = new T[num];
		for (int i = 0; i < num; i++)
		{
			array[i] = readT(reader);
		}
		return array;
	}

	public static List<T> ReadList<T>(this BinaryReader reader, Func<BinaryReader, T> readT)
	{
		int num = reader.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		List<T> list = new List<T>(num);
		for (int i = 0; i < num; i++)
		{
			list.Add(readT(reader));
		}
		return list;
	}

	public static T[] ReadArrayByRef<T>(this BinaryReader reader, RefReadAction<T> readT) where T : struct
	{
		int num = reader.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		T[] array = new T[num];
		for (int i = 0; i < num; i++)
		{
			readT(reader, ref array[i]);
		}
		return array;
	}

	/// <summary>
	/// The null check runs before the second dimension is read, mirroring the writers, which emit
	/// only int.MinValue for a null array.
	/// </summary>
	public static T[,] ReadArray2DByRef<T>(this BinaryReader reader, RefReadAction<T> readT) where T : struct
	{
		int num = reader.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		int num2 = reader.ReadInt32();
		if (num2 < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		T[,] array = new T[num, num2];
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num2; j++)
			{
				readT(reader, ref array[i, j]);
			}
		}
		return array;
	}

	public static T[,] ReadArray2D<T>(this BinaryReader reader, Func<BinaryReader, T> readT) where T : struct
	{
		int num = reader.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		int num2 = reader.ReadInt32();
		if (num2 < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		T[,] array = new T[num, num2];
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num2; j++)
			{
				array[i, j] = readT(reader);
			}
		}
		return array;
	}

	public static T[,] ReadColumnByRef<T>(this BinaryReader reader, RefReadAction<T> readT) where T : struct
	{
		int num = reader.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		T[,] array = new T[num, 1];
		for (int i = 0; i < num; i++)
		{
			readT(reader, ref array[i, 0]);
		}
		return array;
	}

	public static T[,] ReadColumn<T>(this BinaryReader reader, Func<BinaryReader, T> readT) where T : struct
	{
		int num = reader.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		T[,] array = new T[num, 1];
		for (int i = 0; i < num; i++)
		{
			array[i, 0] = readT(reader);
		}
		return array;
	}

	/// <summary>
	/// Fills objects that already exist instead of creating new ones, so data must be non-null and
	/// hold exactly as many elements as the stored count; a mismatch throws before any element is
	/// read.
	/// </summary>
	public static void ReadArrayInto<T>(this BinaryReader reader, T[] data, Action<BinaryReader, T> readT) where T : class
	{
		int num = reader.ReadInt32();
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		if (num != data.Length)
		{
			throw new InvalidDataException("invalid length");
		}
		for (int i = 0; i < num; i++)
		{
			readT(reader, data[i]);
		}
	}

	/// <summary>
	/// The stored count must equal car.Frames.Count, and each existing PoseStore is filled in place
	/// by readFrame.
	/// </summary>
	public static void ReadFrames(this BinaryReader reader, CharacterHeader car, Action<BinaryReader, PoseStore> readFrame)
	{
		int num = reader.ReadInt32();
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		if (num != car.Frames.Count)
		{
			throw new InvalidDataException("invalid length");
		}
		for (int i = 0; i < num; i++)
		{
			readFrame(reader, car.Frames[i]);
		}
	}

	/// <summary>
	/// Writes no null marker, so data must not be null; a stream written here is read by
	/// ReadCollectionInto.
	/// </summary>
	public static void WriteCollection<T>(this BinaryWriter w, ICollection<T> data, Action<BinaryWriter, T> writeT)
	{
		w.Write(data.Count);
		foreach (T datum in data)
		{
			writeT(w, datum);
		}
	}

	/// <summary>
	/// The count is validated before data.Clear, so a negative count throws and leaves the
	/// collection untouched; a valid count replaces the whole contents.
	/// </summary>
	public static void ReadCollectionInto<T>(this BinaryReader r, ICollection<T> data, Func<BinaryReader, T> readT)
	{
		int num = r.ReadInt32();
		if (num < 0)
		{
			throw new InvalidDataException("length < 0");
		}
		data.Clear();
		while (num-- > 0)
		{
			T item = readT(r);
			data.Add(item);
		}
	}

	/// <summary>
	/// With allowNull, a bool presence flag comes before the string. BinaryWriter.Write(string)
	/// adds its own length prefix, so ReadNullableString must be called with the same allowNull
	/// value to stay aligned.
	/// </summary>
	public static void WriteString(this BinaryWriter w, string data, bool allowNull)
	{
		if (allowNull)
		{
			bool flag = data != null;
			w.Write(flag);
			if (flag)
			{
				w.Write(data);
			}
		}
		else
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			w.Write(data);
		}
	}

	public static string ReadNullableString(this BinaryReader r, bool allowNull)
	{
		if (allowNull)
		{
			if (!r.ReadBoolean())
			{
				return null;
			}
		}
		return r.ReadString();
	}

	/// <summary>
	/// Stores the Int64 tick count, 8 bytes, so the TimeSpan round-trips exactly.
	/// </summary>
	public static void WriteTimeSpan(this BinaryWriter w, TimeSpan time)
	{
		w.Write(time.Ticks);
	}

	public static TimeSpan ReadTimeSpan(this BinaryReader r)
	{
		return new TimeSpan(r.ReadInt64());
	}

	public static void WriteVector2(this BinaryWriter writer, Vector2 v)
	{
		writer.Write(v.X);
		writer.Write(v.Y);
	}

	public static void WriteVector2Ref(this BinaryWriter writer, ref Vector2 v)
	{
		writer.Write(v.X);
		writer.Write(v.Y);
	}

	public static Vector2 ReadVector2(this BinaryReader reader)
	{
		return new Vector2(reader.ReadSingle(), reader.ReadSingle());
	}

	public static void ReadVector2Into(this BinaryReader reader, ref Vector2 v)
	{
		v.X = reader.ReadSingle();
		v.Y = reader.ReadSingle();
	}

	public static void WriteVector3(this BinaryWriter writer, Vector3 v)
	{
		writer.Write(v.X);
		writer.Write(v.Y);
		writer.Write(v.Z);
	}

	public static void WriteVector3Ref(this BinaryWriter writer, ref Vector3 v)
	{
		writer.Write(v.X);
		writer.Write(v.Y);
		writer.Write(v.Z);
	}

	public static Vector3 ReadVector3(this BinaryReader reader)
	{
		return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}

	/// <summary>
	/// A null frame, or a frame whose Bodies is null, both write int.MinValue, and ReadKinect2Frame
	/// returns null for either one.
	/// </summary>
	public static void WriteKinect2Frame(this BinaryWriter w, K2SkeletonFrame sf)
	{
		w.WriteArray(sf?.Bodies, WriteKinect2Body);
	}

	/// <summary>
	/// Per body: the tracking statuses array, then the joint positions array, each with its own
	/// count prefix.
	/// </summary>
	public static void WriteKinect2Body(this BinaryWriter w, K2SkeletonBody sf)
	{
		w.WriteArray(sf.JointTrackingStatuses, WriteEnum<TrackingStatus>);
		w.WriteArrayByRef(sf.JointGlobalPositions, WriteVector3d);
	}

	public static void WriteCalibrationResult(this BinaryWriter w, SkeletonCalibrationResultData d)
	{
		// Dictionary keys are written as plain Int32 values, matching x.ReadInt32() in
		// ReadCalibrationResult.
		Action<BinaryWriter, int> keyWriter = (BinaryWriter x, int i) => x.Write(i);
		w.WriteDictionary(d?.Bodies, keyWriter, WriteCalibrationBody);
	}

	public static void WriteCalibrationBody(this BinaryWriter w, SkeletonCalibrationResultData.SkeletonBodyCalibration b)
	{
		Action<BinaryWriter, int> keyWriter = (BinaryWriter x, int i) => x.Write(i);
		w.WriteDictionary(b.Joints, keyWriter, WriteCalibrationEntry);
	}

	/// <summary>
	/// Field order is position (three singles), IsCameraRelative, IsReliable, then the
	/// TrackingStates array; ReadCalibrationEntry reads them in the same order through its object
	/// initializer.
	/// </summary>
	public static void WriteCalibrationEntry(this BinaryWriter w, SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration f)
	{
		w.WriteVector3(f.Position);
		w.Write(f.IsCameraRelative);
		w.Write(f.IsReliable);
		w.WriteArray(f.TrackingStates, WriteEnum<SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration.JointTrackingState>);
	}

	public static K2SkeletonFrame ReadKinect2Frame(this BinaryReader r)
	{
		K2SkeletonBody[] bodies = r.ReadArray(ReadKinect2Body);
		// A null body array becomes a null frame, the counterpart of the sentinel that
		// WriteKinect2Frame writes.
		return bodies == null ? null : new K2SkeletonFrame(bodies);
	}

	public static K2SkeletonBody ReadKinect2Body(this BinaryReader r)
	{
		// Statuses are read without the defined-value check.
		TrackingStatus[] statuses = r.ReadArray(x => x.ReadEnum<TrackingStatus>(false));
		return new K2SkeletonBody(statuses, r.ReadArray(ReadVector3d), null);
	}

	public static SkeletonCalibrationResultData ReadCalibrationResult(this BinaryReader r)
	{
		Dictionary<int, SkeletonCalibrationResultData.SkeletonBodyCalibration> bodies = r.ReadDictionary(x => x.ReadInt32(), ReadCalibrationBody);
		return bodies == null ? null : new SkeletonCalibrationResultData { Bodies = bodies };
	}

	public static SkeletonCalibrationResultData.SkeletonBodyCalibration ReadCalibrationBody(this BinaryReader r)
	{
		return new SkeletonCalibrationResultData.SkeletonBodyCalibration { Joints = r.ReadDictionary(x => x.ReadInt32(), ReadCalibrationEntry) };
	}

	public static SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration ReadCalibrationEntry(this BinaryReader r)
	{
		return new SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration
		{
			Position = r.ReadVector3(),
			IsCameraRelative = r.ReadBoolean(),
			IsReliable = r.ReadBoolean(),
			TrackingStates = r.ReadArray(x => x.ReadEnum<SkeletonCalibrationResultData.SkeletonBodyCalibration.JointCalibration.JointTrackingState>(false))
		};
	}

	/// <summary>
	/// Entries follow the dictionary's enumeration order; each key is written directly before its
	/// value.
	/// </summary>
	public static void WriteDictionary<K, V>(this BinaryWriter w, Dictionary<K, V> dic, Action<BinaryWriter, K> keyWriter, Action<BinaryWriter, V> valueWriter)
	{
		if (dic == null)
		{
			w.Write(int.MinValue);
			return;
		}
		w.Write(dic.Count);
		foreach (KeyValuePair<K, V> item in dic)
		{
			keyWriter(w, item.Key);
			valueWriter(w, item.Value);
		}
	}

	public static Dictionary<K, V> ReadDictionary<K, V>(this BinaryReader r, Func<BinaryReader, K> keyReader, Func<BinaryReader, V> valueReader)
	{
		// Only int.MinValue yields null; any other negative count skips the loop and returns an
		// empty dictionary. Dictionary.Add throws if the stream holds a duplicate key.
		int num = r.ReadInt32();
		if (num == int.MinValue)
		{
			return null;
		}
		Dictionary<K, V> dictionary = new Dictionary<K, V>();
		while (num-- > 0)
		{
			K key = keyReader(r);
			V value = valueReader(r);
			dictionary.Add(key, value);
		}
		return dictionary;
	}

	/// <summary>
	/// Each component is stored as a 4-byte single, matching ReadVector3d, which reads three
	/// singles.
	/// </summary>
	public static void WriteVector3d(this BinaryWriter w, ref Vector3d v)
	{
		w.Write((float)v.X);
		w.Write((float)v.Y);
		w.Write((float)v.Z);
	}

	public static Vector3d ReadVector3d(this BinaryReader reader)
	{
		Vector3d result = new Vector3d
		{
			X = reader.ReadSingle(),
			Y = reader.ReadSingle(),
			Z = reader.ReadSingle()
		};
		return result;
	}

	public static void ReadVector3Into(this BinaryReader reader, ref Vector3 v)
	{
		v.X = reader.ReadSingle();
		v.Y = reader.ReadSingle();
		v.Z = reader.ReadSingle();
	}

	public static void WriteQuaternion(this BinaryWriter writer, Quaternion q)
	{
		writer.Write(q.X);
		writer.Write(q.Y);
		writer.Write(q.Z);
		writer.Write(q.W);
	}

	public static void WriteQuaternionRef(this BinaryWriter writer, ref Quaternion q)
	{
		writer.Write(q.X);
		writer.Write(q.Y);
		writer.Write(q.Z);
		writer.Write(q.W);
	}

	public static Quaternion ReadQuaternion(this BinaryReader reader)
	{
		return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}

	public static void ReadQuaternionInto(this BinaryReader reader, ref Quaternion q)
	{
		q.X = reader.ReadSingle();
		q.Y = reader.ReadSingle();
		q.Z = reader.ReadSingle();
		q.W = reader.ReadSingle();
	}

	/// <summary>
	/// The color is packed into one Int32 via ToBgra, and ReadColor unpacks it with FromBgra.
	/// </summary>
	public static void WriteColor(this BinaryWriter writer, Color c)
	{
		writer.Write(c.ToBgra());
	}

	public static Color ReadColor(this BinaryReader reader)
	{
		return Color.FromBgra(reader.ReadInt32());
	}

	/// <summary>
	/// Writes the id and length header, putting 0 in place of a negative length. The returned
	/// ChunkRef records the stream position just after the header, where the content starts, and
	/// keeps the original length, so EndRecord can back-patch it.
	/// </summary>
	public static ChunkRef BeginRecord(this BinaryWriter writer, int id, int length)
	{
		writer.Write(id);
		writer.Write((length >= 0) ? length : 0);
		return new ChunkRef(id, writer.BaseStream.Position, length);
	}

	/// <summary>
	/// Must be called after all of the record's content is written. If Link() is negative, the
	/// measured size is written back at LengthOffset(), which needs a seekable stream, and the
	/// write position is then restored; otherwise the written size must equal the declared length.
	/// </summary>
	public static void EndRecord(this BinaryWriter w, ChunkRef i)
	{
		long position = w.BaseStream.Position;
		long num = position - i.ChunkOffset();
		// The size is stored back as an Int32, so it must stay at least 8 bytes below
		// int.MaxValue.
		if (num > int.MaxValue - 8)
		{
			throw new InvalidOperationException("too long");
		}
		if (i.Link() < 0)
		{
			i.SetLink((int)num);
			w.BaseStream.Position = i.LengthOffset();
			w.Write(i.Link());
			w.BaseStream.Position = position;
		}
		else if (num != i.Link())
		{
			throw new InvalidOperationException("Size Diff.");
		}
	}

	/// <summary>
	/// A minLength of zero or less turns off the minimum check; the enumerators pass -1.
	/// </summary>
	public static ChunkRef ReadRecordHeader(this BinaryReader reader, int minLength)
	{
		int id2 = reader.ReadInt32();
		int num = reader.ReadInt32();
		if (num < 0)
		{
			throw new InvalidDataException("length <= 0");
		}
		if (minLength > 0 && num < minLength)
		{
			throw new InvalidDataException("length <= 8");
		}
		return new ChunkRef(id2, reader.BaseStream.Position, num);
	}

	/// <summary>
	/// If the caller read less than the record's length, this seeks past the rest. For example,
	/// with 4 bytes read of a 10-byte record, it seeks forward 6. Reading beyond the record throws.
	/// </summary>
	public static void SkipToRecordEnd(this BinaryReader reader, ChunkRef i)
	{
		long num = reader.BaseStream.Position - i.ChunkOffset();
		if (num < i.Link())
		{
			reader.BaseStream.Seek(i.Link() - num, SeekOrigin.Current);
		}
		else if (num > i.Link())
		{
			throw new InvalidOperationException("Underflow");
		}
	}

	/// <summary>
	/// The iterator is lazy: the skip to a record's end runs only when the caller asks for the next
	/// item, so the caller must finish reading that record first. Enumeration stops after the first
	/// record whose ChunkIndex equals id, and that record is still yielded.
	/// </summary>
	public static IEnumerable<ChunkRef> EnumerateRecords(this BinaryReader reader, int id)
	{
		while (reader.BaseStream.Position < reader.BaseStream.Length)
		{
			ChunkRef lenPos = reader.ReadRecordHeader(-1);
			yield return lenPos;
			reader.SkipToRecordEnd(lenPos);
			if (lenPos.ChunkIndex() == id)
			{
				break;
			}
		}
	}

	public static IEnumerable<ChunkRef> EnumerateRecordsUntil(this BinaryReader reader, long length)
	{
		// The bound is the smaller of the given position and the stream length, so a bound beyond
		// the end of the stream cannot make it read past the end.
		long num = Math.Min(length, reader.BaseStream.Length);
		while (reader.BaseStream.Position < num)
		{
			ChunkRef i = reader.ReadRecordHeader(-1);
			yield return i;
			reader.SkipToRecordEnd(i);
		}
	}

	/// <summary>
	/// Walks sibling records from the current position up to pl.NextOffset(), so the reader should
	/// sit at the start of pl's content.
	/// </summary>
	public static IEnumerable<ChunkRef> EnumerateChildRecords(this BinaryReader reader, ChunkRef pl)
	{
		return reader.EnumerateRecordsUntil(pl.NextOffset());
	}

	/// <summary>
	/// Records with no handler for their ChunkIndex are skipped unread by the enumerator. Each
	/// handler reads its record from this same reader, and the results keep stream order.
	/// </summary>
	public static List<T> ReadRecordsWithHandlers<T>(this BinaryReader reader, ChunkRef pl, IDictionary<int, Func<ChunkRef, T>> readers)
	{
		List<T> list = new List<T>();
		foreach (ChunkRef item2 in reader.EnumerateChildRecords(pl))
		{
			if (readers.TryGetValue(item2.ChunkIndex(), out var value))
			{
				T item = value(item2);
				list.Add(item);
			}
		}
		return list;
	}
}
