using System.Collections.Generic;

/// <summary>
/// Sizes of the chunks of an animation file in file order; a chunk's offset is the sum of the
/// sizes before it.
/// </summary>
internal sealed class ChunkIndex
{
    private readonly List<int> sizes = new List<int>();
    private readonly List<long> offsets = new List<long>();
    private long length;
    private int maxSize;

    public void Append(int size)
    {
        sizes.Add(size);
        offsets.Add(length);
        length += size;
        if (size > maxSize)
        {
            maxSize = size;
        }
    }

    public int GetCount()
    {
        return sizes.Count;
    }

    public int GetLastIndex()
    {
        return sizes.Count - 1;
    }

    public long GetLength()
    {
        return length;
    }

    public int GetMaxSize()
    {
        return maxSize;
    }

    public void Locate(int index, out int size, out long offset)
    {
        size = sizes[index];
        offset = offsets[index];
    }
}
