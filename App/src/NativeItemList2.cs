/*
 * Exposes a native mesh's control points as a read-only list of PoseHandle. The count is read once
 * through the native API when the list is built. Each indexer access makes a fresh native call
 * that fetches one point and checks its error code. The nested enumerator only walks indices
 * through that indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class NativeItemList2 : IReadOnlyList<PoseHandle>
{
    public PoseHandle this[int index]
    {
        get
        {
            // Checked against the count cached at construction, so items added natively later are
            // not visible.
            if (index < 0 || index >= this.Count)
                throw new IndexOutOfRangeException();
            UIntPtr nativeIndex = new UIntPtr((uint)index);
            NativeHandleWrapper item;
            ErrorChecker.Verify(FbxNative.StbtFbxMeshGetControlPoint(constrans_handle.GetInstance(), nativeIndex, out item),
                ResourceStrings4.GetString(-194571492));
            return PoseHandle.Wrap(item);
        }
    }

    public int Count { get; private set; }

    private readonly ObjectHandle constrans_handle;

    internal NativeItemList2(ObjectHandle handle)
    {
        this.constrans_handle = handle;
        UIntPtr count;
        ErrorChecker.Verify(FbxNative.StbtFbxMeshGetControlPointCount(handle.GetInstance(), out count),
            ResourceStrings4.GetString(-194572035));
        // The native count is a pointer-sized unsigned value, narrowed here to int.
        this.Count = (int)count.ToUInt32();
    }

    public IEnumerator<PoseHandle> GetEnumerator()
    {
        return new NativeItemEnumerator(this);
    }
    IEnumerator IEnumerable.GetEnumerator() {  return new NativeItemEnumerator(this); }

    #region Nested types

    private sealed class NativeItemEnumerator: IEnumerator<PoseHandle>
    {
        private readonly NativeItemList2 parent;
        /// <summary>
        /// Starts at -1, so Current throws through the indexer until MoveNext has been called.
        /// </summary>
        private int position = -1;

        public NativeItemEnumerator(NativeItemList2 parent)
        {
            this.parent = parent;
        }

        public void Dispose() { }

        // Current exposed by IEnumerator<T>
        public PoseHandle Current => parent[position];
        // Current exposed by IEnumerator
        object IEnumerator.Current => parent[position];

        public bool MoveNext()
        {
            // The position keeps advancing past the end, so Current after a false MoveNext also
            // throws.
            var position = this.position + 1;
            var hasValue = position < parent.Count;
            this.position = position;
            return hasValue;
        }

        public void Reset()
        {
            this.position = -1;
        }
    }
    #endregion
}
