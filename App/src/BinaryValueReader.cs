/// <summary>
/// Helper to read binary files.
/// </summary>
public sealed class BinaryValueReader
{
	/// <summary>
	/// Underlying reader; each Read method advances its stream by the width that the type code
	/// selects, so calls must follow the stored layout in order.
	/// </summary>
	private System.IO.BinaryReader reader;
	/// <summary>
	/// Type code set at construction. It fixes the stored width and signedness for every read, and
	/// a code that a method has no case for makes that method throw ArgumentException.
	/// </summary>
	private int typeCode;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="input">Input stream</param>
	/// <param name="type">Type code</param>
	public BinaryValueReader(System.IO.BinaryReader input, int type)
	{
		typeCode = type;
		reader = input;
	}

	/// <summary>
	/// Read integer.
	/// </summary>
	public int ReadInt()
	{
		// The type code selects the stored form, and the value is then converted to int. For
		// example, a stored byte 0xFF gives -1 under code 1, through the sbyte cast, and 255 under
		// code 2.
		switch (typeCode)
		{
			case 2:
				return reader.ReadByte();
			case 1:
				return (sbyte)reader.ReadByte();
			case 4:
				// The ushort cast reads the 16 bits as unsigned, so a stored -1 becomes 65535.
				return (ushort)reader.ReadInt16();
			case 3:
				return reader.ReadInt16();
			case 6:
				return (int)(uint)reader.ReadInt32();
			case 5:
				return reader.ReadInt32();
			case 12:
				return (int)reader.ReadInt64();
			case 13:
				return (int)(ulong)reader.ReadInt64();
			case 7:
				// The int cast truncates toward zero, so a stored 2.9 gives 2.
				return (int)(float)reader.ReadSingle();
			case 9:
				return (int)(double)reader.ReadDouble();
		}

		throw new System.ArgumentException("PiLang.data.ExpectedNumberGotChecker" + typeCode.ToString());
	}

	/// <summary>
	/// Read char.
	/// </summary>
	public char ReadChar()
	{
		// Every stored form is narrowed to a 16-bit char; code 16 reads one byte, as code 2 does.
		switch (typeCode)
		{
			case 2:
				return (char)reader.ReadByte();
			case 1:
				return (char)reader.ReadByte();
			case 4:
				return (char)(ushort)reader.ReadInt16();
			case 3:
				return (char)reader.ReadInt16();
			case 6:
				return (char)(uint)reader.ReadInt32();
			case 5:
				return (char)reader.ReadInt32();
			case 16:
				return (char)reader.ReadByte();
			case 9:
				return (char)(ushort)reader.ReadDouble();
		}

		throw new System.ArgumentException("PiLang.data.ExpectedNumberGotChecker" + typeCode.ToString());
	}

	/// <summary>
	/// Read double.
	/// </summary>
	public double ReadDouble()
	{
		// Integer forms widen to double without loss; code 6 goes through uint, so a stored -1
		// gives 4294967295.
		switch (typeCode)
		{
			case 2:
				return reader.ReadByte();
			case 1:
				return (sbyte)reader.ReadByte();
			case 4:
				return (ushort)reader.ReadInt16();
			case 3:
				return reader.ReadInt16();
			case 6:
				return (uint)reader.ReadInt32();
			case 5:
				return reader.ReadInt32();
			case 7:
				return (double)(float)reader.ReadSingle();
			case 9:
				return (double)reader.ReadDouble();
		}

		throw new System.ArgumentException("PiLang.data.ExpectedNumberGotChecker" + typeCode.ToString());
	}

	/// <summary>
	/// Read byte.
	/// </summary>
	public byte ReadByte()
	{
		// Wider forms keep only their low 8 bits, so a stored 300 gives 44.
		switch (typeCode)
		{
			case 2:
				return reader.ReadByte();
			case 1:
				return (byte)(sbyte)reader.ReadByte();
			case 4:
				return (byte)(ushort)reader.ReadInt16();
			case 3:
				return (byte)reader.ReadInt16();
			case 6:
				return (byte)(uint)reader.ReadInt32();
			case 5:
				return (byte)(uint)reader.ReadInt32();
			case 7:
				return (byte)(float)reader.ReadSingle();
			case 9:
				return (byte)(double)reader.ReadDouble();
			case 16:
				return reader.ReadByte();
		}

		throw new System.ArgumentException("PiLang.data.ExpectedNumberGotChecker" + typeCode.ToString());
	}

	/// <summary>
	/// Read long.
	/// </summary>
	public long ReadLong()
	{
		// Code 6 zero-extends through uint, while code 5 sign-extends.
		switch (typeCode)
		{
			case 2:
				return reader.ReadByte();
			case 1:
				return (sbyte)reader.ReadByte();
			case 4:
				return (ushort)reader.ReadInt16();
			case 3:
				return reader.ReadInt16();
			case 6:
				return (uint)reader.ReadInt32();
			case 5:
				return reader.ReadInt32();
			case 12:
				return reader.ReadInt64();
			case 13:
				return (long)(ulong)reader.ReadInt64();
			case 7:
				return (long)(float)reader.ReadSingle();
			case 9:
				return (long)(double)reader.ReadDouble();
		}

		throw new System.ArgumentException("PiLang.data.ExpectedNumberGotChecker" + typeCode.ToString());
	}

	/// <summary>
	/// Read values into the buffer until it is full, then rewind it.
	/// </summary>
	/// <param name="arr">Destination buffer</param>
	/// <param name="count">Element count</param>
	/// <param name="to">Element type</param>
	public ByteBuffer ReadIntoBuffer(ByteBuffer arr, int count, ArrayTypeInfo to)
	{
		// Fast path, taken when the stored element width equals the buffer's cell size: bytes are
		// copied raw, with no per-value conversion.
		if (JointHelpers.GetLevelWeight(typeCode) == to.GetCellSize())
		{
			// The scratch array holds at most 1024 bytes and no more than the stream has left. At
			// end of stream it is 0, so the first Read returns 0 and the loop ends at once.
			var n = System.Math.Min((int)(reader.BaseStream.Length - reader.BaseStream.Position), 1024);
			var temp = new byte[n];

			// Start position, kept so that the stream can be placed after the whole block
			// afterwards.
			var init = (int)reader.BaseStream.Position;

			while (arr.Remaining() > 0)
			{
				var readed = System.Math.Min(arr.Remaining(), temp.Length);

				// Read may return fewer bytes than asked for; 0 means end of stream and leaves the
				// buffer partly filled.
				readed = reader.Read(temp, 0, readed);
				if (readed == 0)
					break;
				arr.PutBytes(temp, 0, readed);
			}

			// The position moves to the start plus count cells whatever was actually read; for
			// example, 10 cells of 4 bytes put it 40 bytes past the start.
			reader.BaseStream.Position = init + (count * to.GetCellSize());
		}
		else
		{
			// Slow path: each element is read through the Read method for the buffer's element
			// type, converting from the stored type code.
			var type = to.ElementType();
			while (arr.Remaining() > 0)
			{
				if (type.Equals(typeof(double)))
					arr.WriteDouble(ReadDouble());
				else if (type.Equals(typeof(byte)))
					arr.WriteDouble(ReadByte());
				else if (type.Equals(typeof(int)))
					arr.WriteDouble(ReadInt());
				else if (type.Equals(typeof(long)))
					arr.WriteDouble(ReadLong());
				else
					throw new System.NotSupportedException("For PiLang.data.CnvBuffer2.QuickRead: " + type);
			}
		}

		// Rewinding lets the caller read the buffer from its start.
		arr.Rewind();

		return arr;
	}
}
