/*
 * Exposes a native scene's nodes as a read-only list. It reads the node count once at construction
 * and fetches a node from the native scene on each index access. The nested enumerator walks
 * indices 0 to Count-1 through that same indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class NativeSequence : IReadOnlyList<SceneNode>
{
    private readonly SceneDocument document;

    internal NativeSequence(SceneDocument document)
    {
        this.document = document;
        UIntPtr count;
        ErrorChecker.Verify(FbxNative.StbtFbxSceneGetNodeCount(document.GetNativeHandle(), out count), ResourceStrings4.GetString(-194565786));
        // Count is set only here and stays at this value for the object's whole life.
        Count = (int)count.ToUInt32();
    }

    public SceneNode this[int index]
    {
        get
        {
            // The range is checked here so that a negative or too-large index never reaches the
            // native call.
            if (index < 0 || index >= Count)
            {
                throw new IndexOutOfRangeException();
            }

            var handle = new UIntPtr((uint)index);
            NativePointer nodePointer;
            ErrorChecker.Verify(FbxNative.StbtFbxSceneGetNode(document.GetNativeHandle(), handle, out nodePointer), ResourceStrings4.GetString(-194565746));
            return SceneNode.Wrap(nodePointer);
        }
    }

    public int Count { get; private set; }

    public IEnumerator<SceneNode> GetEnumerator()
    {
        return new NativeEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new NativeEnumerator(this);
    }

    private sealed class NativeEnumerator : IEnumerator<SceneNode>
    {
        private readonly NativeSequence owner;
        private int position = -1;

        public NativeEnumerator(NativeSequence owner)
        {
            this.owner = owner;
        }

        public void Dispose()
        {
        }

        public SceneNode Current
        {
            get
            {
                // This goes through the indexer, so reading Current before the first MoveNext, or
                // after MoveNext returned false, throws IndexOutOfRangeException.
                return owner[position];
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return owner[position];
            }
        }

        public bool MoveNext()
        {
            position = position + 1;
            // Repeated calls past the end keep raising position beyond Count, but the result stays
            // false.
            return position < owner.Count;
        }

        public void Reset()
        {
            position = -1;
        }
    }
}
