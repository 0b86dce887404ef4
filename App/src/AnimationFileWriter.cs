using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zlib;

public sealed partial class AnimationFileWriter : IDisposable
{
	/// <summary>
	/// writer is the current target. It switches between output, the byte-counting measuringWriter
	/// and the zlib compressedWriter.
	/// </summary>
	private BinaryWriter writer;

	private BinaryWriter output;

	private BinaryWriter measuringWriter;

	private BinaryWriter compressedWriter;

	private BinaryWriter savedWriter;

	private long compressionOffset;

	private int measureDepth;

	private int compressionDepth;

	private long compressedBlockStart;

	public AnimationFileWriter(BinaryWriter baseWriter)
	{
		output = baseWriter;
		writer = baseWriter;
		measuringWriter = new BinaryWriter(new LengthTrackingStream());
		compressedWriter = null;
		savedWriter = null;
		SetMeasureDepth(0);
		SetCompressionDepth(0);
		SetCompressionOffset(0L);
	}

	private long GetCompressionOffset()
	{
		return compressionOffset;
	}

	private void SetCompressionOffset(long value)
	{
		compressionOffset = value;
	}

	private int GetMeasureDepth()
	{
		return measureDepth;
	}

	private void SetMeasureDepth(int value)
	{
		measureDepth = value;
	}

	private bool IsMeasuring()
	{
		return GetMeasureDepth() != 0;
	}

	/// <summary>
	/// Measuring nests. Only the outermost call swaps writers, and the saved writer comes back when
	/// the depth returns to 0.
	/// </summary>
	private void BeginMeasure()
	{
		if (!IsMeasuring())
		{
			savedWriter = writer;
			writer = measuringWriter;
		}
		int depth = GetMeasureDepth();
		SetMeasureDepth(depth + 1);
	}

	private void EndMeasure()
	{
		int depth = GetMeasureDepth();
		SetMeasureDepth(depth - 1);
		if (!IsMeasuring())
		{
			writer = savedWriter;
		}
	}

	private int GetCompressionDepth()
	{
		return compressionDepth;
	}

	private void SetCompressionDepth(int value)
	{
		compressionDepth = value;
	}

	private bool IsCompressing()
	{
		return GetCompressionDepth() != 0;
	}

	private long GetCompressedBlockStart()
	{
		return compressedBlockStart;
	}

	private void SetCompressedBlockStart(long value)
	{
		compressedBlockStart = value;
	}

	/// <summary>
	/// This is ignored while measuring so that measured sizes stay uncompressed. Nested calls only
	/// raise the depth, and only the outermost call opens a block.
	/// </summary>
	public void BeginCompression()
	{
		if (!IsMeasuring())
		{
			if (!IsCompressing())
			{
				SetCompressedBlockStart(output.BaseStream.Position);
				output.Write(15);
				// This length is a placeholder, patched 4 bytes after the block start once
				// compression ends. It excludes the 8 header bytes.
				output.Write(0u);
				// leaveOpen is true so that closing the zlib stream does not close the output
				// stream.
				compressedWriter = new BinaryWriter(new ZlibStream(output.BaseStream, CompressionMode.Compress, true));
				writer = compressedWriter;
			}
			int depth = GetCompressionDepth();
			SetCompressionDepth(depth + 1);
		}
	}

	public void EndCompression()
	{
		long uncompressedLength = 0L;
		if (!IsMeasuring())
		{
			int depth = GetCompressionDepth();
			SetCompressionDepth(depth - 1);
			if (!IsCompressing())
			{
				compressedWriter.Flush();
				ZlibStream zlibStream = (ZlibStream)compressedWriter.BaseStream;
				// TotalIn is read before Close. The compressed length is taken after Close, once
				// the remaining data has been written.
				uncompressedLength = zlibStream.TotalIn;
				zlibStream.Close();
				// The length is measured from the block start, so it includes the 8 header bytes.
				long compressedLength = output.BaseStream.Length - GetCompressedBlockStart();
				// The saved bytes accumulate so that output length plus offset gives uncompressed
				// positions. With 1000 bytes in and 300 written, the offset grows by 700.
				SetCompressionOffset(GetCompressionOffset() + (uncompressedLength - compressedLength));
				output.BaseStream.Seek(GetCompressedBlockStart() + 4, SeekOrigin.Begin);
				output.Write((uint)(compressedLength - 8));
				// Seek back to the end so that later writes append.
				output.BaseStream.Seek(0L, SeekOrigin.End);
				compressedWriter = null;
				writer = output;
			}
		}
	}

	public void WriteEntry(ArrayTypeInfo entry)
	{
		int size = 0;
		long position = 0L;
		// The record goes first, carrying a size computed before the body is written.
		WriteEntryRecord(entry, ref size, ref position);
		WriteEntryProperties(entry);
		WriteEntryData(entry);
	}

	public void Dispose()
	{
		if (output != null)
		{
			// The caller's BinaryWriter is closed here along with its stream.
			output.Close();
		}
		if (measuringWriter != null)
		{
			measuringWriter.Close();
		}
		if (compressedWriter != null)
		{
			compressedWriter.Close();
		}
	}

	public void WriteHeader(string text)
	{
		BuildStamp stamp = new BuildStamp(text);
		char[] description = stamp.Description.ToCharArray();
		byte[] payload = stamp.GetPayload();
		ByteBuffer buffer = new ByteBuffer(128);
		// The description is cut or space-padded to exactly 116 bytes. The byte cast keeps only
		// the low 8 bits of each char.
		int length = ((description.Length > 116) ? 116 : description.Length);
		int i;
		for (i = 0; i < length; i++)
		{
			buffer.WriteByte((byte)description[i]);
		}
		for (; i < 116; i++)
		{
			buffer.WriteByte(32);
		}
		buffer.SetPosition(buffer.Position() + 8);
		int size = stamp.GetSize();
		buffer.WriteInt16((short)size);
		buffer.PutBytes(payload);
		output.Write(buffer.ToArray());
	}

	/// <summary>
	/// Rounds up to a multiple of 8, for example 13 becomes 16 and 16 stays 16.
	/// </summary>
	private static int AlignTo8(int value)
	{
		if (value % 8 == 0)
		{
			return value;
		}
		return value + 8 - value % 8;
	}

	private static int ComputeDataSize(int count, int elementSize, bool isComplex)
	{
		int size = count * elementSize;
		// Up to 4 data bytes go in a small 8-byte element, which AlignTo8 supplies. A zero count
		// gives 0.
		int tagSize = ((size > 4) ? 8 : 0);
		size = AlignTo8(size + tagSize);
		if (isComplex)
		{
			// Complex data has a real and an imaginary element, each with its own tag. For 3
			// doubles: 24+8=32, and 64 when complex.
			size = 2 * size;
		}
		return AlignTo8(size);
	}

	private int ComputeEntrySize(ArrayTypeInfo entry)
	{
		// A name of up to 4 bytes fits in one 8-byte element. A 10-byte name takes
		// AlignTo8(18)=24.
		int nameSize = ((entry.Name.Length <= 4) ? 8 : AlignTo8(8 + entry.Name.Length));
		// 16 covers the flags element. The dimensions element is 8 + 4 bytes per dimension, so 2
		// dimensions take 16.
		int headerSize = 16 + AlignTo8(8 + 4 * entry.GetDimensions().Length) + nameSize;
		switch (entry.GetArrayClass())
		{
		case 4:
			return headerSize + ComputeDataSize(entry.GetCellsCount(), entry.GetCellSize(), false);
		default:
			// Only types 4 and 6-15 can be sized arithmetically. Anything else throws.
			if (entry.GetArrayClass() >= 6 && entry.GetArrayClass() <= 15)
			{
				break;
			}
			throw new IOException(ResourceStrings4.GetString(-194556202) + ArrayTypeInfo.GetArrayClassName(entry.GetArrayClass()));
		}
		return headerSize + ComputeDataSize(entry.GetCellsCount(), entry.GetCellSize(), entry.IsComplex());
	}

	private int GetEntrySize(ArrayTypeInfo entry)
	{
		if (IsMeasuring())
		{
			// While measuring, nested entries report size 0. Byte counts stay correct because the
			// size field is a fixed 4 bytes.
			return 0;
		}
		int type = entry.GetArrayClass();
		if (type == 1 || type == 2 || type == 5)
		{
			// The measuring stream keeps growing across calls, so the size is the difference from
			// this start.
			long start = measuringWriter.BaseStream.Position;
			BeginMeasure();
			WriteEntryProperties(entry);
			WriteEntryData(entry);
			EndMeasure();
			// Measured bodies larger than int.MaxValue overflow this cast.
			return (int)(measuringWriter.BaseStream.Position - start);
		}
		return ComputeEntrySize(entry);
	}

	public void WriteEntryRecord(ArrayTypeInfo entry, ref int size, ref long position)
	{
		size = GetEntrySize(entry);
		writer.Write(14);
		writer.Write(size);
		if (!IsMeasuring())
		{
			// The position just after the size field, in uncompressed coordinates, as used by
			// PatchBlockSize.
			position = output.BaseStream.Length + GetCompressionOffset();
		}
		else
		{
			position = measuringWriter.BaseStream.Length;
		}
	}

	public void WriteEntryProperties(ArrayTypeInfo entry)
	{
		WriteFlags(writer, entry);
		WriteDimensions(writer, entry);
		WriteName(writer, entry);
		if (entry.GetArrayClass() == 2)
		{
			writer.Write(262149);
			// Field names follow as the maximum name length, then all the names in one chunk.
			writer.Write(((KeyedFrameTable)entry).GetMaxNameLength());
			RecordChunk chunk = new RecordChunk(1, ((KeyedFrameTable)entry).EncodeNames());
			chunk.WriteTo(writer);
		}
	}

	private void WriteEntryData(ArrayTypeInfo entry)
	{
		MemoryStream memoryStream;
		BinaryWriter binaryWriter;
		double[] values;
		switch (entry.GetArrayClass())
		{
		case 4:
		{
			memoryStream = new MemoryStream();
			binaryWriter = new BinaryWriter(memoryStream);
			char[] chars = ((evveTix.Biomech.CSMatIO.Types.MLChar)entry).ExportChar();
			for (int i = 0; i < chars.Length; i++)
			{
				// Each char is written as one 2-byte UTF-16 code unit.
				binaryWriter.Write((ushort)chars[i]);
			}
			RecordChunk chunk = new RecordChunk(4, memoryStream.ToArray());
			chunk.WriteTo(writer);
			break;
		}
		case 6:
		{
			RecordChunk chunk = new RecordChunk(9, ((ElementGrid<double>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(9, ((ElementGrid<double>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 7:
		{
			RecordChunk chunk = new RecordChunk(7, ((ElementGrid<float>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(7, ((ElementGrid<float>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 9:
		{
			RecordChunk chunk = new RecordChunk(2, ((ElementGrid<byte>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(2, ((ElementGrid<byte>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 8:
		{
			RecordChunk chunk = new RecordChunk(1, ((ElementGrid<byte>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(1, ((ElementGrid<byte>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 11:
		{
			RecordChunk chunk = new RecordChunk(4, ((ElementGrid<ushort>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(4, ((ElementGrid<ushort>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 10:
		{
			RecordChunk chunk = new RecordChunk(3, ((ElementGrid<short>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(3, ((ElementGrid<short>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 13:
		{
			RecordChunk chunk = new RecordChunk(6, ((ElementGrid<uint>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(6, ((ElementGrid<uint>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 12:
		{
			RecordChunk chunk = new RecordChunk(5, ((ElementGrid<int>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(5, ((ElementGrid<int>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 15:
		{
			RecordChunk chunk = new RecordChunk(13, ((ElementGrid<ulong>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(13, ((ElementGrid<ulong>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 14:
		{
			RecordChunk chunk = new RecordChunk(12, ((ElementGrid<long>)entry).FetchPrimaryBuffer());
			chunk.WriteTo(writer);
			if (entry.IsComplex())
			{
				RecordChunk imaginary = new RecordChunk(12, ((ElementGrid<long>)entry).FetchSecondaryBuffer());
				imaginary.WriteTo(writer);
			}
			break;
		}
		case 2:
		{
			// Each field is written as a full entry, frame by frame.
			foreach (Dictionary<string, ArrayTypeInfo> frame in ((KeyedFrameTable)entry).GetFrames())
			{
				foreach (ArrayTypeInfo field in frame.Values)
				{
					WriteEntry(field);
				}
			}
			break;
		}
		case 1:
			foreach (ArrayTypeInfo item in ((MLCell)entry).GetCells())
			{
				WriteEntry(item);
			}
			break;
		case 5:
		{
			memoryStream = new MemoryStream();
			binaryWriter = new BinaryWriter(memoryStream);
			// Written in order: row indices, column pointers, real values, then imaginary values
			// only when complex.
			foreach (int rowIndex in ((SparseMatrix)entry).GetRowIndices())
			{
				binaryWriter.Write(rowIndex);
			}
			RecordChunk rowChunk = new RecordChunk(5, memoryStream.ToArray());
			rowChunk.WriteTo(writer);
			memoryStream = new MemoryStream();
			binaryWriter = new BinaryWriter(memoryStream);
			foreach (int pointer in ((SparseMatrix)entry).GetCompressedPointers())
			{
				binaryWriter.Write(pointer);
			}
			RecordChunk pointerChunk = new RecordChunk(5, memoryStream.ToArray());
			pointerChunk.WriteTo(writer);
			memoryStream = new MemoryStream();
			binaryWriter = new BinaryWriter(memoryStream);
			values = ((SparseMatrix)entry).GetValues();
			for (int j = 0; j < values.Length; j++)
			{
				binaryWriter.Write(values[j]);
			}
			RecordChunk valueChunk = new RecordChunk(9, memoryStream.ToArray());
			valueChunk.WriteTo(writer);
			if (!entry.IsComplex())
			{
				break;
			}
			memoryStream = new MemoryStream();
			binaryWriter = new BinaryWriter(memoryStream);
			values = ((SparseMatrix)entry).GetFlaggedValues();
			for (int k = 0; k < values.Length; k++)
			{
				binaryWriter.Write(values[k]);
			}
			RecordChunk flaggedChunk = new RecordChunk(9, memoryStream.ToArray());
			flaggedChunk.WriteTo(writer);
			break;
		}
		default:
			throw new IOException(ResourceStrings4.GetString(-194557665) + ArrayTypeInfo.GetArrayClassName(entry.GetArrayClass()));
		}
	}

	public void PatchBlockSize(int size, long position)
	{
		// A seek cannot go back inside a zlib stream, so patching is refused while compressing.
		if (IsCompressing())
		{
			throw new IOException(ResourceStrings4.GetString(-194557645));
		}
		long actualSize = output.BaseStream.Length + GetCompressionOffset() - position;
		if (actualSize != size)
		{
			// The size field sits in the 4 bytes before position and is rewritten only when it
			// differs.
			writer.BaseStream.Seek(position - 4, SeekOrigin.Begin);
			writer.Write((int)actualSize);
			writer.BaseStream.Seek(0L, SeekOrigin.End);
		}
	}

	private void WriteFlags(BinaryWriter target, ArrayTypeInfo entry)
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		binaryWriter.Write(entry.GetLayoutKey());
		if (entry.IsSparse())
		{
			// The second word is the sparse size when IsSparse() is set, otherwise 0.
			binaryWriter.Write(((SparseMatrix)entry).GetSize());
		}
		else
		{
			binaryWriter.Write(0);
		}
		RecordChunk chunk = new RecordChunk(6, memoryStream.ToArray());
		chunk.WriteTo(target);
	}

	private void WriteDimensions(BinaryWriter target, ArrayTypeInfo entry)
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		int[] dimensions = entry.GetDimensions();
		for (int i = 0; i < dimensions.Length; i++)
		{
			binaryWriter.Write(dimensions[i]);
		}
		RecordChunk chunk = new RecordChunk(5, memoryStream.ToArray());
		chunk.WriteTo(target);
	}

	private void WriteName(BinaryWriter target, ArrayTypeInfo entry)
	{
		byte[] name = entry.GetNameBytes();
		RecordChunk chunk = new RecordChunk(1, name);
		chunk.WriteTo(target);
	}

	private sealed partial class RecordChunk : PixelFormat2
	{
		private ByteBuffer data;

		private int padding;

		private bool isSmall;

		public RecordChunk(int type, ByteBuffer buffer)
			: base(type, buffer.Limit())
		{
			data = buffer;
			data.Rewind();
			isSmall = buffer.Limit() <= 4;
			padding = PadToAlignment(buffer.Limit(), isSmall);
		}

		public RecordChunk(int type, byte[] data)
			: this(type, new ByteBuffer(data))
		{
		}

		public void WriteTo(BinaryWriter target)
		{
			if (isSmall)
			{
				// Small elements pack both header fields into one 32-bit word, followed by the
				// data.
				uint tag = (uint)(channelCount << 16 | bitDepth);
				target.Write(tag);
				data.WriteTo(target, data.Limit());
				if (padding > 0)
				{
					for (int i = 0; i < padding; i++)
					{
						// Under the default UTF-8 encoding, each '\0' char is one byte.
						target.Write('\0');
					}
				}
				return;
			}
			target.Write(bitDepth);
			target.Write(channelCount);
			int blockSize = 1024;
			int maxChunk = ((data.Remaining() < blockSize) ? data.Remaining() : blockSize);
			int count = 0;
			try
			{
				// Data is copied in pieces of at most 1024 bytes.
				while (data.Remaining() > 0)
				{
					count = ((data.Remaining() > maxChunk) ? maxChunk : data.Remaining());
					data.WriteTo(target, count);
				}
				if (padding > 0)
				{
					for (int i = 0; i < padding; i++)
					{
						target.Write('\0');
					}
				}
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}
	}
}
