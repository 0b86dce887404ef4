/*
 * Binary serialization helpers for BinaryWriter and BinaryReader, where each Write method has a
 * matching Read method that consumes the same layout, plus equality and hash helpers for the same
 * value types. Null values are written with in-band markers: a zero length, an empty string, NaN
 * or long.MinValue. So null and empty collapse together once written, and the equality and hash
 * helpers treat them alike to stay consistent. The readers throw NullDataException when a length,
 * marker or expected constant does not fit the layout.
 */
using System;

internal static class BinaryExtensions
{
	/// <summary>
	/// Writes an Int32 length and then the raw bytes. A null array is written as length 0, so it
	/// reads back as an empty array, not null. Lengths above 268435456 are refused before anything
	/// is written, which is the same cap ReadByteArray enforces.
	/// </summary>
	public static void WriteByteArray(this System.IO.BinaryWriter writer, byte[] buffer)
	{
		int num = (buffer == null) ? 0 : buffer.Length;
		bool flag = num > 268435456;
		if (flag)
		{
			throw new ArgumentException(ResourceStrings4.GetString(-194704065));
		}
		writer.Write(num);
		bool flag2 = num != 0;
		if (flag2)
		{
			writer.Write(buffer);
		}
	}

	/// <summary>
	/// Checks the Int32 length prefix written by WriteByteArray before reading the bytes, so a
	/// negative or oversized prefix fails with NullDataException instead of attempting a huge read.
	/// </summary>
	public static byte[] ReadByteArray(this System.IO.BinaryReader reader)
	{
		int num = reader.ReadInt32();
		bool flag = num < 0 || num > 268435456;
		if (flag)
		{
			throw new NullDataException();
		}
		return reader.ReadBytes(num);
	}

	/// <summary>
	/// The layout is an Int32 count, then the key and the value of each pair, each as a
	/// BinaryWriter length-prefixed string. Null keys and values are stored as empty strings.
	/// </summary>
	public static void WriteStringPairs(this System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, string>> pairs, System.IO.BinaryWriter writer)
	{
		writer.Write(pairs.Count);

		foreach (System.Collections.Generic.KeyValuePair<string, string> keyValuePair in pairs)
		{
			System.IO.BinaryWriter binaryWriter = writer;
			string text = keyValuePair.Key;
			bool flag = text == null;
			if (flag)
			{
				text = string.Empty;
			}
			binaryWriter.Write(text);
			writer.Write(keyValuePair.Value ?? string.Empty);
		}
	}

	public static void ReadStringPairs(this System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, string>> pairs, System.IO.BinaryReader reader)
	{
		// Clearing first means the list's old entries are replaced, not appended to.
		pairs.Clear();
		int num = reader.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			// C# evaluates arguments left to right, so the first string read becomes the key and
			// the second the value, matching the write order.
			pairs.Add(new System.Collections.Generic.KeyValuePair<string, string>(reader.ReadString(), reader.ReadString()));
		}
	}

	/// <summary>
	/// Each null element is stored as NaN, so the output is an Int32 count followed by eight bytes
	/// per element.
	/// </summary>
	public static void WriteNullableDoubles(this System.Collections.Generic.IList<double?> values, System.IO.BinaryWriter writer)
	{
		writer.Write(values.Count);

		foreach (double? nullable in values)
		{
			writer.Write(nullable.GetValueOrDefault(double.NaN));
		}
	}

	public static void ReadNullableDoubles(this System.Collections.Generic.IList<double?> values, System.IO.BinaryReader reader)
	{
		values.Clear();
		int num = reader.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			double num2 = reader.ReadDouble();
			System.Collections.Generic.IList<double?> target = values;
			double? item;
			// A stored NaN is turned back into null, so a non-null NaN element also reads back as
			// null.
			if (!double.IsNaN(num2))
			{
				double? num3 = new double?(num2);
				item = num3;
			}
			else
			{
				double? num3 = default(double?);
				item = num3;
			}
			target.Add(item);
		}
	}

	/// <summary>
	/// Writes four doubles in the order Average, Deviation, Max, Min, and ReadStatisticalValue must
	/// consume them in that same order.
	/// </summary>
	public static void WriteStatisticalValue(this System.IO.BinaryWriter writer, cytaRia.StatisticalValue value)
	{
		writer.Write(value.Average);
		writer.Write(value.Deviation);
		writer.Write(value.Max);
		writer.Write(value.Min);
	}

	public static cytaRia.StatisticalValue ReadStatisticalValue(this System.IO.BinaryReader reader)
	{
		double average = reader.ReadDouble();
		double deviation = reader.ReadDouble();
		double max = reader.ReadDouble();

		// The fourth double, read inline here after max, is the value that was written last, Min.
		cytaRia.StatisticalValue result = new cytaRia.StatisticalValue(average, deviation, reader.ReadDouble(), max);
		return result;
	}

	public static void WriteNullableTimeSpan(this System.IO.BinaryWriter writer, TimeSpan? value)
	{
		// Null is encoded as long.MinValue ticks, which ReadNullableTimeSpan maps back to null.
		long ticks = (value == null) ? long.MinValue : value.Value.Ticks;
		writer.Write(ticks);
	}

	public static TimeSpan? ReadNullableTimeSpan(this System.IO.BinaryReader reader)
	{
		long num = reader.ReadInt64();
		// Only zero or positive tick counts and the long.MinValue marker are accepted; any other
		// negative tick count throws NullDataException.
		bool flag = num >= 0L;
		TimeSpan? result;
		if (flag)
		{
			result = new TimeSpan?(new TimeSpan(num));
		}
		else
		{
			bool flag2 = num == long.MinValue;
			if (flag2)
			{
				result = default(TimeSpan?);
			}
			else
			{
				throw new NullDataException();
			}
		}
		return result;
	}

	public static void WriteByteArrayPair(this System.IO.BinaryWriter writer, BytePairKey key)
	{
		writer.WriteByteArray(key.primaryKey);
		writer.WriteByteArray(key.secondaryKey);
	}

	public static BytePairKey ReadByteArrayPair(this System.IO.BinaryReader reader)
	{
		// Arguments are evaluated left to right, so the primary key is read before the secondary
		// key, matching WriteByteArrayPair.
		return new BytePairKey(reader.ReadByteArray(), reader.ReadByteArray());
	}

	/// <summary>
	/// Null and empty arrays compare equal, matching how WriteByteArray stores null as length 0.
	/// Otherwise the lengths must match and the bytes are compared in order, returning false at the
	/// first difference.
	/// </summary>
	public static bool ByteArrayEquals(this byte[] first, byte[] second)
	{
		bool result;
		bool flag = first == null || second == null;
		if (flag)
		{
			result = ((first == null || first.Length == 0) && (second == null || second.Length == 0));
		}
		else
		{
			bool flag2 = first.Length != second.Length;
			if (flag2)
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < first.Length; i++)
				{
					bool flag3 = first[i] != second[i];
					if (flag3)
					{
						return false;
					}
				}
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Pairs are compared position by position, so the same pairs in a different order are unequal.
	/// A null key or value counts as empty, and a null list counts as an empty one.
	/// </summary>
	public static bool StringPairListEquals(this System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, string>> first, System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, string>> second)
	{
		bool result;
		bool flag = first == null || second == null;
		if (flag)
		{
			result = ((first == null || first.Count == 0) && (second == null || second.Count == 0));
		}
		else
		{
			bool flag2 = first.Count != second.Count;
			if (flag2)
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < first.Count; i++)
				{
					System.Collections.Generic.KeyValuePair<string, string> keyValuePair = first[i];
					string text = keyValuePair.Key;
					bool flag3 = text == null;
					if (flag3)
					{
						text = string.Empty;
					}
					keyValuePair = second[i];
					string text2 = keyValuePair.Key ?? string.Empty;
					bool flag4 = text != text2;
					if (flag4)
					{
						return false;
					}
					keyValuePair = first[i];
					string text3 = keyValuePair.Value;
					bool flag5 = text3 == null;
					if (flag5)
					{
						text3 = string.Empty;
					}
					keyValuePair = second[i];
					bool flag6 = text3 != (keyValuePair.Value ?? string.Empty);
					if (flag6)
					{
						return false;
					}
				}
				result = true;
			}
		}
		return result;
	}

	public static bool NullableDoubleListEquals(this System.Collections.Generic.IList<double?> first, System.Collections.Generic.IList<double?> second)
	{
		bool result;
		bool flag = first == null || second == null;
		if (flag)
		{
			result = ((first == null || first.Count == 0) && (second == null || second.Count == 0));
		}
		else
		{
			bool flag2 = first.Count != second.Count;
			if (flag2)
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < first.Count; i++)
				{
					double? num = first[i];
					double? num2 = second[i];
					// This is lifted double? equality: it is true when both elements are null, or
					// when both hold values that compare equal with ==, so NaN never matches.
					bool flag3 = num.GetValueOrDefault() == num2.GetValueOrDefault() & num != null == (num2 != null);
					if (!flag3)
					{
						return false;
					}
				}
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// XORs each byte shifted into one of four byte lanes chosen by its index mod 4; for {1, 2} the
	/// result is 1 ^ (2 &lt;&lt; 8) = 513. Null and empty arrays both hash to 0, consistent with
	/// ByteArrayEquals.
	/// </summary>
	public static int ByteArrayHash(this byte[] buffer)
	{
		bool flag = buffer == null;
		int result;
		if (flag)
		{
			result = 0;
		}
		else
		{
			int num = 0;
			for (int i = 0; i < buffer.Length; i++)
			{
				num ^= buffer[i] << i % 4 * 8;
			}
			result = num;
		}
		return result;
	}

	/// <summary>
	/// XORs the hash of every key and value, taking nulls as empty strings, so lists that are equal
	/// under StringPairListEquals hash the same. XOR also makes the result independent of pair
	/// order.
	/// </summary>
	public static int StringPairListHash(this System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, string>> pairs)
	{
		bool flag = pairs == null;
		int result;
		if (flag)
		{
			result = 0;
		}
		else
		{
			int num = 0;
			foreach (System.Collections.Generic.KeyValuePair<string, string> keyValuePair in pairs)
			{
				string text = keyValuePair.Key;
				num ^= ((text == null) ? string.Empty : text).GetHashCode();
				num ^= (keyValuePair.Value ?? string.Empty).GetHashCode();
			}
			result = num;
		}
		return result;
	}

	public static int NullableDoubleListHash(this System.Collections.Generic.IList<double?> values)
	{
		bool flag = values == null;
		int result;
		if (flag)
		{
			result = 0;
		}
		else
		{
			int num = 0;
			foreach (double? nullable in values)
			{
				// A null element is hashed as double.MinValue; a null list and an empty list both
				// hash to 0.
				num ^= nullable.GetValueOrDefault(double.MinValue).GetHashCode();
			}
			result = num;
		}
		return result;
	}

	/// <summary>
	/// Reads four bytes and throws NullDataException if they differ from expected. The bytes are
	/// consumed either way, so the stream position has advanced even when it throws.
	/// </summary>
	public static void ReadExpectedUInt32(this System.IO.BinaryReader reader, uint expected)
	{
		bool flag = reader.ReadUInt32() != expected;
		if (flag)
		{
			throw new NullDataException();
		}
	}

	/// <summary>
	/// The same check for a two-byte value.
	/// </summary>
	public static void ReadExpectedUInt16(this System.IO.BinaryReader reader, ushort expected)
	{
		bool flag = reader.ReadUInt16() != expected;
		if (flag)
		{
			throw new NullDataException();
		}
	}
}
