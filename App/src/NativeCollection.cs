/*
 * Presents a native scene node's children as a read-only list, fetching each child from the native
 * FBX binding by index on demand and wrapping the returned pointer. Count is read once at
 * construction and changed only by Add, so children added to the native node by other means are
 * not reflected. Each native call's status is passed to ErrorChecker.Verify with a message from
 * the resource strings.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

sealed class NativeCollection : IReadOnlyList<SceneNode>
{
    readonly SceneNode m_node;

    internal NativeCollection(SceneNode node)
    {
        m_node = node;
        UIntPtr count;
        ErrorChecker.Verify(FbxNative.StbtFbxNodeGetChildrenCount(node.GetNativeHandle(), out count), ResourceStrings4.GetString(-194565099));
        Count = (int)count.ToUInt32();
    }

    public SceneNode this[int index]
    {
        get
        {
            // Bounds are checked against the cached Count before any native call is made.
            if (index < 0 || index >= Count)
                throw new IndexOutOfRangeException();
            NativePointer child;
            ErrorChecker.Verify(FbxNative.StbtFbxNodeGetChild(m_node.GetNativeHandle(), new UIntPtr((uint)index), out child), ResourceStrings4.GetString(-194565072));
            return SceneNode.Wrap(child);
        }
    }

    public int Count { get; private set; }

    public IEnumerator<SceneNode> GetEnumerator() => new NativeEnumerator(this);

    IEnumerator IEnumerable.GetEnumerator() => new NativeEnumerator(this);

    public void Add(SceneNode node)
    {
        if (node is null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194565053));
        // A node that already has a parent is rejected, so this method attaches a node under only
        // one parent.
        if (!(node.Parent is null))
            throw new ArgumentException(ResourceStrings4.GetString(-194565026), ResourceStrings4.GetString(-194564994));
        ErrorChecker.Verify(FbxNative.StbtFbxNodeAddChild(m_node.GetNativeHandle(), node.GetNativeHandle()), ResourceStrings4.GetString(-194564983));
        // Keeps the cached Count in step with the native child count after the native add.
        Count++;
    }

    sealed class NativeEnumerator : IEnumerator<SceneNode>
    {
        readonly NativeCollection m_collection;
        /// <summary>
        /// Starts before the first element, so the first MoveNext moves to index 0; each read of
        /// Current fetches the child from native code again.
        /// </summary>
        int m_index = -1;

        public NativeEnumerator(NativeCollection collection)
        {
            m_collection = collection;
        }

        public void Dispose()
        {
        }

        public SceneNode Current => m_collection[m_index];

        object IEnumerator.Current => m_collection[m_index];

        public bool MoveNext()
        {
            m_index++;
            return m_index < m_collection.Count;
        }

        public void Reset()
        {
            m_index = -1;
        }
    }
}
