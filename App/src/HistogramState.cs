/*
 * Holds up to 256 integer counts plus a running total, and writes them to or reads them from a
 * binary stream between two fixed marker values. Add appends in order until the array is full.
 * SumFirst adds a prefix of the counts to the total. Equality compares the total, the count and
 * all 256 slots.
 */
using System;
using System.IO;

internal sealed class HistogramState : ISerializable2
{
    private const int Capacity = 256;
    private const ushort StartMarker = 25148;
    private const ushort EndMarker = 15970;

    private long total;
    private int count;
    /// <summary>
    /// Slots at or beyond count keep whatever they held before; Equals compares them too.
    /// </summary>
    private readonly int[] values = new int[Capacity];

    public long GetTotal()
    {
        return total;
    }

    public void SetTotal(long value)
    {
        total = value;
    }

    public int GetCount()
    {
        return count;
    }

    private void SetCount(int value)
    {
        count = value;
    }

    public bool IsFull()
    {
        return GetCount() == Capacity;
    }

    public void Add(int value)
    {
        if (IsFull())
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194579773));
        }
        int index = GetCount();
        SetCount(index + 1);
        values[index] = value;
    }

    public int GetCountAt(int index)
    {
        return values[index];
    }

    /// <summary>
    /// Starts from the total and adds the first length counts; with total 10 and counts 3 and 4,
    /// SumFirst(2) is 17. A length above 256 throws.
    /// </summary>
    public long SumFirst(int length)
    {
        long sum = GetTotal();
        for (int i = 0; i < length; i++)
        {
            sum += values[i];
        }
        return sum;
    }

    /// <summary>
    /// The layout is the start marker, the total, the count, that many ints, and then the end
    /// marker.
    /// </summary>
    void ISerializable2.Write(BinaryWriter writer)
    {
        writer.Write(StartMarker);
        writer.Write(GetTotal());
        writer.Write(GetCount());
        for (int i = 0; i < GetCount(); i++)
        {
            writer.Write(values[i]);
        }
        writer.Write(EndMarker);
    }

    void ISerializable2.Read(BinaryReader reader)
    {
        BinaryExtensions.ReadExpectedUInt16(reader, StartMarker);
        SetTotal(reader.ReadInt64());
        SetCount(reader.ReadInt32());
        // A count outside 0 to 256 is rejected before any values are read into the fixed array.
        if (GetCount() < 0 || GetCount() > Capacity)
        {
            throw new NullDataException();
        }
        for (int i = 0; i < GetCount(); i++)
        {
            values[i] = reader.ReadInt32();
        }
        BinaryExtensions.ReadExpectedUInt16(reader, EndMarker);
    }

    public override bool Equals(object obj)
    {
        HistogramState other = obj as HistogramState;
        if (other == null)
        {
            return false;
        }
        if (GetTotal() != other.GetTotal() || GetCount() != other.GetCount())
        {
            return false;
        }
        for (int i = 0; i < Capacity; i++)
        {
            if (values[i] != other.values[i])
            {
                return false;
            }
        }
        return true;
    }

    public override int GetHashCode()
    {
        // Objects that are equal share their total and count, so they hash alike.
        return GetTotal().GetHashCode() ^ GetCount();
    }
}
