/*
 * Rewrites the histogram stored in a blob by giving each new index a source index in the old
 * histogram. SetRange, SetValues and MapValues each build a mapping and a count, and all pass
 * through Remap, which deserializes the statistics, rebuilds the histogram and serializes it back.
 * A null or empty payload is left untouched. A negative mapping marks a gap, which is filled from
 * the slot before it.
 */
using System;

internal sealed class IndexRemapper
    : IBufferOperations
{
    /// <summary>
    /// New index i reads old index start + i, and the new count is end - start. For example, start
    /// 3 and end 6 copy old slots 3 to 5 into new slots 0 to 2.
    /// </summary>
    public void SetRange(ByteBlob blob, int start, int end)
    {
        var bounds = new RangeBounds();
        bounds.RangeStart = start;
        bounds.RangeEnd = end;
        this.Remap(blob, new Func<int, int>(bounds.MapIndex), bounds.RangeEnd - bounds.RangeStart);
    }
    private static int MapRangeIndex(int index, int start, int end)
    {
        if (index >= 0)
        {
            if (index < end - start)
            {
                return start + index;
            }
        }
        return -1;
    }
    public void SetValues(ByteBlob blob, System.Collections.Generic.IReadOnlyList<int> values)
    {
        var lookup = new ListLookup();
        lookup.Values = values;
        // A null list yields a count of zero, so the histogram becomes empty.
        this.Remap(blob, new Func<int, int>(lookup.LookupValue), (lookup.Values == null) ? 0 : lookup.Values.Count);
    }
    private static int LookupIndex(int index, System.Collections.Generic.IReadOnlyList<int> values)
    {
        if (values != null)
        {
            if (values.Count > index)
            {
                if (index >= 0)
                {
                    return values[index];
                }
            }
        }
        return -1;
    }
    /// <summary>
    /// Indices outside 0 to count - 1 map to -1 before the caller's mapper is ever called.
    /// </summary>
    public void MapValues(ByteBlob blob, System.Func<int, int> mapper, int count)
    {
        var bounded = new BoundedMapper();
        bounded.Limit = count;
        bounded.Mapper = mapper;
        var map = new System.Func<int, int>(bounded.MapBounded);
        this.Remap(blob, map, bounded.Limit);
    }
    private void Remap(ByteBlob blob, System.Func<int, int> map, int count)
    {
        if (blob.GetPayload() != null)
        {
            if (blob.GetPayload().Length != 0)
            {
                ItemStatistics statistics = new ItemStatistics();
                statistics.Deserialize(blob.GetPayload());
                blob.SetData(this.Remap(statistics, map, count).Serialize());
            }
        }
    }
    /// <summary>
    /// A null histogram stays null. A source index past the old histogram's end reads as 0. Gaps
    /// are filled in ascending order, so a run of gaps copies the value just before the run, while
    /// a gap at index 0 stays 0. Example: sources -1, 2, -1, -1 with old[2] = 7 give 0, 7, 7, 7.
    /// </summary>
    private ItemStatistics Remap(ItemStatistics statistics, System.Func<int, int> map, int count)
    {
        int index;
        int[] result;
        int gapIndex;
        var histogram = statistics.GetHistogram();
        if (histogram == null)
        {
            statistics.SetHistogram(null);
            return statistics;
        }
        result = new int[count];
        System.Collections.Generic.List<int> gaps = new System.Collections.Generic.List<int>();
        for (index = 0; index < count; index++)
        {
            var source = map.Invoke(index);
            if (source >= 0)
            {
                result[index] = ((source < histogram.Length) ? histogram[source] : 0);
            }
            else
            {
                gaps.Add(index);
            }
        }
        for (gapIndex = 0; gapIndex < gaps.Count; gapIndex++)
        {
            var gap = gaps[gapIndex];
            if (gap > 0)
            {
                result[gap] = result[gap - 1];
            }
        }
        statistics.SetHistogram(result);
        return statistics;
    }
    sealed class RangeBounds
    {
        public int RangeStart;
        public int RangeEnd;
        internal int MapIndex(int index)
        {
            return IndexRemapper.MapRangeIndex(index, this.RangeStart, this.RangeEnd);
        }
    }
    sealed class ListLookup
    {
        public System.Collections.Generic.IReadOnlyList<int> Values;
        internal int LookupValue(int index)
        {
            return IndexRemapper.LookupIndex(index, this.Values);
        }
    }
    sealed class BoundedMapper
    {
        public int Limit;
        public System.Func<int, int> Mapper;
        internal int MapBounded(int index)
        {
            if (0 <= index)
            {
                if (index < this.Limit)
                {
                    return Mapper(index);
                }
            }
            return -1;
        }
    }
}
