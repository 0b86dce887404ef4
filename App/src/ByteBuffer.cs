using System;
using System.IO;
using System.Text;

public sealed class ByteBuffer
{
	/// <summary>
	/// Backing storage. The byte[] constructor wraps the caller's array without copying, and
	/// ToArray and Buffer hand the same array back out, so writes made outside show through here.
	/// </summary>
	private byte[] buffer;

	private int position;

	/// <summary>
	/// Exclusive end for every read, write and indexed access. SetLimit may lower it below
	/// buffer.Length but never raise it above.
	/// </summary>
	private int limit;

	public ByteBuffer(int capacity)
	{
		buffer = new byte[capacity];
		position = 0;
		limit = capacity;
	}

	public ByteBuffer(byte[] data)
	{
		buffer = data;
		position = 0;
		limit = data.Length;
	}

	/// <summary>
	/// Changes only the bound and leaves position as it is. If position now lies past the new
	/// limit, Remaining goes negative and fixed-size cursor reads and writes throw until Rewind or
	/// SetPosition.
	/// </summary>
	public void SetLimit(int newLimit)
	{
		if (newLimit > buffer.Length)
		{
			throw new ApplicationException(ResourceStrings4.GetString(-194563697));
		}
		limit = newLimit;
	}

	/// <summary>
	/// Returns a second view over the same array rather than a copy, so writes through either show
	/// in both. The new view starts at position 0 with limit at the full array length, whatever
	/// this buffer's limit is.
	/// </summary>
	public ByteBuffer Duplicate()
	{
		return new ByteBuffer(buffer);
	}

	/// <summary>
	/// Bytes left between cursor and limit; for example, limit 10 and position 6 give 4.
	/// </summary>
	public int Remaining()
	{
		return limit - position;
	}

	public bool HasRemaining()
	{
		return Remaining() > 0;
	}

	public ByteBuffer SetPosition(int newPosition)
	{
		// Accepts only 0 to limit-1, so the cursor cannot be set to exactly limit, even though
		// reading to the end leaves it there.
		if (newPosition < 0 || newPosition >= limit)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563629));
		}
		position = newPosition;
		return this;
	}

	public int Position()
	{
		return position;
	}

	public int Limit()
	{
		return limit;
	}

	public ByteBuffer Rewind()
	{
		position = 0;
		return this;
	}

	public byte ReadByte()
	{
		if (position >= limit)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194564065));
		}
		return buffer[position++];
	}

	public ByteBuffer WriteByte(byte value)
	{
		if (position >= limit)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194564065));
		}
		buffer[position++] = value;
		return this;
	}

	/// <summary>
	/// Absolute access, checked against limit; position is unchanged.
	/// </summary>
	public byte GetByte(int index)
	{
		if (index < 0 || index >= limit)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194564014));
		}
		return buffer[index];
	}

	public ByteBuffer PutByte(int index, byte value)
	{
		if (index < 0 || index >= limit)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194564014));
		}
		buffer[index] = value;
		return this;
	}

	/// <summary>
	/// Copies count bytes from the cursor into destination starting at offset, then advances the
	/// cursor. The first check guards the source side and the second guards the destination range.
	/// For example, with destination length 8 and offset 5, count may be at most 3.
	/// </summary>
	public ByteBuffer ReadBytes(ref byte[] destination, int offset, int count)
	{
		if (count > Remaining())
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563946) + limit.ToString() + ResourceStrings4.GetString(-194563918));
		}
		if (offset < 0 || offset > destination.Length || count < 0 || count > destination.Length - offset)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563863));
		}
		Array.Copy(buffer, position, destination, offset, count);
		position += count;
		return this;
	}

	/// <summary>
	/// Sends count bytes from the cursor to writer and advances the cursor by the same amount.
	/// </summary>
	public ByteBuffer WriteTo(BinaryWriter writer, int count)
	{
		if (count > Remaining())
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563946) + limit.ToString() + ResourceStrings4.GetString(-194563918));
		}
		writer.Write(buffer, position, count);
		position += count;
		return this;
	}

	/// <summary>
	/// Fills the whole destination array, so its length must not exceed Remaining.
	/// </summary>
	public ByteBuffer ReadBytes(ref byte[] destination)
	{
		if (destination.Length > Remaining())
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563946) + destination.Length.ToString() + ResourceStrings4.GetString(-194563918));
		}
		return ReadBytes(ref destination, 0, destination.Length);
	}

	/// <summary>
	/// Drains source into this buffer byte by byte, which leaves source's cursor at its limit.
	/// Passing this buffer itself is refused because reads and writes would then share one cursor.
	/// Space is checked before any byte moves, so an overflow leaves both buffers untouched.
	/// </summary>
	public ByteBuffer PutBuffer(ByteBuffer source)
	{
		if (source == this)
		{
			throw new ArgumentException(ResourceStrings4.GetString(-194563278));
		}
		if (source.Remaining() > Remaining())
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563203));
		}
		while (source.HasRemaining())
		{
			// Writes straight to the array; the capacity check above keeps position below limit.
			buffer[position++] = source.ReadByte();
		}
		return this;
	}

	/// <summary>
	/// Mirror of ReadBytes: copies source[offset] through source[offset+count-1] to the cursor and
	/// advances it.
	/// </summary>
	public ByteBuffer PutBytes(byte[] source, int offset, int count)
	{
		if (count > Remaining())
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563946) + count.ToString() + ResourceStrings4.GetString(-194563918));
		}
		if (offset < 0 || offset > source.Length || count < 0 || count > source.Length - offset)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563863));
		}
		Array.Copy(source, offset, buffer, position, count);
		position += count;
		return this;
	}

	public ByteBuffer PutBytes(byte[] source)
	{
		if (source.Length > Remaining())
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563946) + source.Length.ToString() + ResourceStrings4.GetString(-194563918));
		}
		PutBytes(source, 0, source.Length);
		return this;
	}

	/// <summary>
	/// Returns the backing array itself, including any bytes past limit.
	/// </summary>
	public byte[] ToArray()
	{
		return buffer;
	}

	/// <summary>
	/// Renders bytes 0 through limit-1, not just those after the cursor, separated by '-', each
	/// formatted with a format string from ResourceStrings4.
	/// </summary>
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		int num = 0;
		while (num < limit)
		{
			stringBuilder.Append(buffer[num].ToString(ResourceStrings4.GetString(-194563108)));
			if (num < buffer.Length - 1)
			{
				stringBuilder.Append('-');
			}
			num++;
		}
		return stringBuilder.ToString();
	}

	public char ReadChar()
	{
		// position > limit - 2 means fewer than 2 bytes remain. For example, with limit 10,
		// position 8 passes and reads bytes 8 and 9, while position 9 throws. The wider types
		// below follow the same pattern with 4 and 8.
		if (position > limit - 2)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563115));
		}
		char result = BitConverter.ToChar(buffer, position);
		position += 2;
		return result;
	}

	public ByteBuffer WriteChar(char value)
	{
		if (position > limit - 2)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563115));
		}
		// BitConverter yields 2 bytes for a char, so the cursor advances by exactly the amount
		// just checked.
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, position, bytes.Length);
		position += bytes.Length;
		return this;
	}

	public char GetChar(int index)
	{
		// Absolute-index form of the same check: the whole value must fit within index to limit-1.
		if (index < 0 || index > limit - 2)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		return BitConverter.ToChar(buffer, index);
	}

	public ByteBuffer PutChar(int index, char value)
	{
		if (index < 0 || index > limit - 2)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, index, bytes.Length);
		return this;
	}

	public short ReadInt16()
	{
		if (position > limit - 2)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563115));
		}
		short result = BitConverter.ToInt16(buffer, position);
		position += 2;
		return result;
	}

	public ByteBuffer WriteInt16(short value)
	{
		if (position > limit - 2)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563115));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, position, bytes.Length);
		position += bytes.Length;
		return this;
	}

	public short GetInt16(int index)
	{
		if (index < 0 || index > limit - 2)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		return BitConverter.ToInt16(buffer, index);
	}

	public ByteBuffer PutInt16(int index, short value)
	{
		if (index < 0 || index > limit - 2)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, index, bytes.Length);
		return this;
	}

	/// <summary>
	/// 4-byte read; for example, limit 12 and position 8 read bytes 8 to 11 and leave position at
	/// 12.
	/// </summary>
	public int ReadInt32()
	{
		if (position > limit - 4)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563479));
		}
		int result = BitConverter.ToInt32(buffer, position);
		position += 4;
		return result;
	}

	public ByteBuffer WriteInt32(int value)
	{
		if (position > limit - 4)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563479));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, position, bytes.Length);
		position += bytes.Length;
		return this;
	}

	public int GetInt32(int index)
	{
		if (index < 0 || index > limit - 4)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		return BitConverter.ToInt32(buffer, index);
	}

	public ByteBuffer PutInt32(int index, int value)
	{
		if (index < 0 || index > limit - 4)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, index, bytes.Length);
		return this;
	}

	public long ReadInt64()
	{
		// 8-byte check; with limit 16, positions 0 through 8 pass.
		if (position > limit - 8)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563416));
		}
		long result = BitConverter.ToInt64(buffer, position);
		position += 8;
		return result;
	}

	public ByteBuffer WriteInt64(long value)
	{
		if (position > limit - 8)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563416));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, position, bytes.Length);
		position += bytes.Length;
		return this;
	}

	public long GetInt64(int index)
	{
		if (index < 0 || index > limit - 8)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		return BitConverter.ToInt64(buffer, index);
	}

	public ByteBuffer PutInt64(int index, long value)
	{
		if (index < 0 || index > limit - 8)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, index, bytes.Length);
		return this;
	}

	public float ReadSingle()
	{
		if (position > limit - 4)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563479));
		}
		float result = BitConverter.ToSingle(buffer, position);
		position += 4;
		return result;
	}

	public ByteBuffer WriteSingle(float value)
	{
		if (position > limit - 4)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563479));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, position, bytes.Length);
		position += bytes.Length;
		return this;
	}

	public float GetSingle(int index)
	{
		if (index < 0 || index > limit - 4)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		return BitConverter.ToSingle(buffer, index);
	}

	public ByteBuffer PutSingle(int index, float value)
	{
		if (index < 0 || index > limit - 4)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, index, bytes.Length);
		return this;
	}

	public double ReadDouble()
	{
		if (position > limit - 8)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563416));
		}
		double result = BitConverter.ToDouble(buffer, position);
		position += 8;
		return result;
	}

	/// <summary>
	/// Same live array as ToArray, covering the full capacity rather than stopping at limit.
	/// </summary>
	public byte[] Buffer()
	{
		return buffer;
	}

	public ByteBuffer WriteDouble(double value)
	{
		if (position > limit - 8)
		{
			throw new OverflowException(ResourceStrings4.GetString(-194563416));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, position, bytes.Length);
		position += bytes.Length;
		return this;
	}

	public double GetDouble(int index)
	{
		if (index < 0 || index > limit - 8)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		return BitConverter.ToDouble(buffer, index);
	}

	public ByteBuffer PutDouble(int index, double value)
	{
		if (index < 0 || index > limit - 8)
		{
			throw new IndexOutOfRangeException(ResourceStrings4.GetString(-194563565));
		}
		byte[] bytes = BitConverter.GetBytes(value);
		Array.Copy(bytes, 0, buffer, index, bytes.Length);
		return this;
	}
}
/// <summary>
/// Motion retargeter whose bone mapping comes from BuildProfile, which is passed to the base
/// constructor.
/// </summary>
public sealed class CharacterBoneBlend : MotionRetargeter
{
	public CharacterBoneBlend(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton)
		: base(character, skeleton, BuildProfile(character, skeleton))
	{
		// Set after the base constructor has already run with the finished profile.
		LegScale = 0.7f;
	}

	/// <summary>
	/// Builds one profile item per character bone, pairing each with a skeleton bone name from
	/// ResourceStrings4; every item passes 1 for both numeric arguments.
	/// </summary>
	private static MotionTransferProfile BuildProfile(evveTix.CharacterAnimation.Character3D character, Skeleton skeleton)
	{
		MotionTransferProfile profile = new MotionTransferProfile();
		// The root maps to the first name when the skeleton contains it (IndexOf >= 0). Otherwise
		// it falls back to a second name, which is not checked against the skeleton.
		if (skeleton.IndexOf(ResourceStrings4.GetString(-194531539)) >= 0)
		{
			profile.AddItem(character.Root, ResourceStrings4.GetString(-194531539), 1f, 1f);
		}
		else
		{
			profile.AddItem(character.Root, ResourceStrings4.GetString(-194531527), 1f, 1f);
		}
		profile.AddItem(character.LowerSpine, ResourceStrings4.GetString(-194531508), 1f, 1f);
		profile.AddItem(character.Chest, ResourceStrings4.GetString(-194531490), 1f, 1f);
		profile.AddItem(character.Head, ResourceStrings4.GetString(-194531487), 1f, 1f);
		profile.AddItem(character.LThigh, ResourceStrings4.GetString(-194531470), 1f, 1f);
		profile.AddItem(character.LShin, ResourceStrings4.GetString(-194531450), 1f, 1f);
		profile.AddItem(character.LFoot, ResourceStrings4.GetString(-194531415), 1f, 1f);
		profile.AddItem(character.LToe, ResourceStrings4.GetString(-194531396), 1f, 1f);
		profile.AddItem(character.RThigh, ResourceStrings4.GetString(-194531377), 1f, 1f);
		profile.AddItem(character.RShin, ResourceStrings4.GetString(-194531373), 1f, 1f);
		profile.AddItem(character.RFoot, ResourceStrings4.GetString(-194531354), 1f, 1f);
		profile.AddItem(character.RToe, ResourceStrings4.GetString(-194531831), 1f, 1f);
		profile.AddItem(character.LClavicle, ResourceStrings4.GetString(-194531812), 1f, 1f);
		profile.AddItem(character.LShoulder, ResourceStrings4.GetString(-194531805), 1f, 1f);
		profile.AddItem(character.LForearm, ResourceStrings4.GetString(-194531766), 1f, 1f);
		profile.AddItem(character.LHand, ResourceStrings4.GetString(-194531760), 1f, 1f);
		profile.AddItem(character.RClavicle, ResourceStrings4.GetString(-194531741), 1f, 1f);
		profile.AddItem(character.RShoulder, ResourceStrings4.GetString(-194531702), 1f, 1f);
		profile.AddItem(character.RForearm, ResourceStrings4.GetString(-194531695), 1f, 1f);
		profile.AddItem(character.RHand, ResourceStrings4.GetString(-194531673), 1f, 1f);
		return profile;
	}
}
/// <summary>
/// Holder for a batch path, exposed as a property, and a name, exposed through get and set methods;
/// neither is validated, and both start null.
/// </summary>
public sealed class BatchInfo
{
	private string batchPathname;

	private string batchName;

	public string BatchPathname
	{
		get
		{
			return batchPathname;
		}
		set
		{
			batchPathname = value;
		}
	}

	public string GetBatchName()
	{
		return batchName;
	}

	public void SetBatchName(string name)
	{
		batchName = name;
	}
}
