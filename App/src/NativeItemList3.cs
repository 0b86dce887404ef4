using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Read-only view of the native FBX version list. The count is fetched once here, and every element
/// read goes back to the native side.
/// </summary>
internal sealed class NativeItemList3 : IReadOnlyList<PackedStringPair>
{
    private readonly int count;

    public NativeItemList3()
    {
        ErrorChecker.Verify(FbxNative.StbtFbxVersionCount(out UIntPtr jointCount), "évolutionJoint_GetJointCount");
        count = (int)jointCount.ToUInt32();
    }

    public PackedStringPair this[int index]
    {
        get
        {
            // Checked against the cached count, so the native getter never sees an index outside
            // it.
            if (index < 0 || index >= Count)
            {
                throw new IndexOutOfRangeException();
            }

            ErrorChecker.Verify(FbxNative.StbtFbxVersionGet(new UIntPtr((uint)index), out PackedStringPair joint), "évolutionJoint_GetJoint");
            return joint;
        }
    }

    public int Count => count;

    public IEnumerator<PackedStringPair> GetEnumerator()
    {
        return new Enumerator2(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new Enumerator2(this);
    }

    private sealed class Enumerator2 : IEnumerator<PackedStringPair>
    {
        private readonly NativeItemList3 source;

        public Enumerator2(NativeItemList3 source)
        {
            position = -1;
            this.source = source;
        }

        private int position;

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads through the indexer, so Current before the first MoveNext or after the last one
        /// throws IndexOutOfRangeException.
        /// </summary>
        public PackedStringPair Current => source[position];

        object IEnumerator.Current => source[position];

        public bool MoveNext()
        {
            int newIndex = position + 1;
            position = newIndex;
            return position < source.Count;
        }

        public void Reset()
        {
            position = -1;
        }
    }
}
