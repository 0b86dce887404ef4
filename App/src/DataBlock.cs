/// <summary>
/// Items hold all segments back to back. SegmentEnds[i] is the exclusive end of segment i, and
/// segment i starts where segment i-1 ends (segment 0 starts at 0).
/// </summary>
internal sealed class DataBlock<T0> where T0 : struct
{
	public readonly int[] SegmentEnds;

	public readonly T0[] Items;

	public DataBlock(int segmentCount, int capacity)
	{
		SegmentEnds = new int[segmentCount];
		Items = new T0[capacity];
	}

	/// <summary>
	/// This is the unmanaged size from Marshal.SizeOf, which can differ from the managed size of
	/// T0.
	/// </summary>
	public static readonly int ElementSize = System.Runtime.InteropServices.Marshal.SizeOf<T0>();

	public int SegmentCount()
	{
		return SegmentEnds.Length;
	}

	public DataBlock<T0>.Bucket this[int index]
	{
		get
		{
			DataBlock<T0>.Bucket bucket = default(DataBlock<T0>.Bucket);
			bucket.Data = Items;
			// Negative indices are not treated as 0 for the end, so they still throw when
			// SegmentEnds is read.
			int start = ((index <= 0) ? 0 : SegmentEnds[index - 1]);
			bucket.Start = start;
			bucket.End = SegmentEnds[index];
			return bucket;
		}
	}

	public DataBlock<T0> Clone()
	{
		DataBlock<T0> copy = new DataBlock<T0>(SegmentCount(), Items.Length);
		CopyTo(copy);
		return copy;
	}

	public void CopyTo(DataBlock<T0> target)
	{
		System.Array.Copy(SegmentEnds, target.SegmentEnds, SegmentEnds.Length);
		// Copies only up to the last segment end. Enumerable.Last throws when there are zero
		// segments, and the target's arrays must be at least as large.
		System.Array.Copy(Items, target.Items, System.Linq.Enumerable.Last(SegmentEnds));
	}

	public void Reset()
	{
		// Only the ends are cleared, so every segment reads as empty while Items keep their old
		// values.
		System.Array.Clear(SegmentEnds, 0, SegmentEnds.Length);
	}

	public void SetSegment(int index, T0[] source, int sourceIndex, int count)
	{
		int start = ((index > 0) ? SegmentEnds[index - 1] : 0);
		int end = start + count;
		// Every later end is set to this segment's end, which empties the later segments. Fill
		// them in ascending order. With ends {3,5,9}, SetSegment(1, src, 0, 4) gives {3,7,7}.
		for (int i = index; i < SegmentEnds.Length; i++)
		{
			SegmentEnds[i] = end;
		}
		System.Array.Copy(source, sourceIndex, Items, start, count);
	}

	public void SetSegment(int index, T0[] source)
	{
		SetSegment(index, source, 0, source.Length);
	}

	public void SetSegment(int index, DataBlock<T0>.Bucket source)
	{
		SetSegment(index, source.Data, source.Start, source.Length());
	}

	public struct Bucket
	{
		public T0[] Data;

		public int Start;

		public int End;

		public int Length()
		{
			return End - Start;
		}

		public bool IsEmpty()
		{
			return Length() <= 0;
		}

		/// <summary>
		/// Index is absolute into Data, in the half-open range [Start, End).
		/// </summary>
		public bool Contains(int index)
		{
			if (Start > index)
			{
				return false;
			}
			return index < End;
		}

		public T0 this[int index]
		{
			get
			{
				// Index is relative to Start and is not checked against End.
				return Data[Start + index];
			}
		}

		public T0[] ToArray()
		{
			return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(Data, Start), Length()));
		}
	}
}
