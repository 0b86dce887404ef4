/*
 * Exposes the polygons of a native FBX mesh as a read-only list. The polygon count is read once
 * through the native API in the constructor. Each index access then makes a fresh native call,
 * checked by ErrorChecker.Verify, and wraps the result in a NativeHandle4. The nested enumerator
 * walks indices through that same indexer. PartRecord is a plain data struct of joint vectors,
 * bounds, a bone reference, a pivot and two matrices, with its active flag kept in a byte.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class ResultList : IReadOnlyList<NativeHandle4>
{
    private readonly ObjectHandle handle;
    private int count;

    internal ResultList(ObjectHandle handle)
    {
        this.handle = handle;
        UIntPtr polygonCount;
        ErrorChecker.Verify(FbxNative.StbtFbxMeshGetPolygonCount(handle.GetInstance(), out polygonCount), ResourceStrings4.GetString(-194571426));
        // Set only here, so the count is not refreshed if the native mesh later changes.
        Count = (int)polygonCount.ToUInt32();
    }

    public NativeHandle4 this[int index]
    {
        get
        {
            // The check runs before the native call, so a bad index throws without reaching native
            // code.
            if (index < 0 || index >= Count)
            {
                throw new IndexOutOfRangeException();
            }
            UIntPtr position = new UIntPtr((uint)index);
            SafeNativeHandle3 item;
            ErrorChecker.Verify(FbxNative.StbtFbxMeshGetPolygon(handle.GetInstance(), position, out item), ResourceStrings4.GetString(-194571400));
            return NativeHandle4.Wrap(item);
        }
    }

    public int Count
    {
        get { return count; }
        private set { count = value; }
    }

    public IEnumerator<NativeHandle4> GetEnumerator()
    {
        return new Enumerator2(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new Enumerator2(this);
    }

    private sealed class Enumerator2 : IEnumerator<NativeHandle4>
    {
        private readonly ResultList owner;
        /// <summary>
        /// Starts before the first item: MoveNext must run before Current is read, otherwise the
        /// indexer throws for -1.
        /// </summary>
        private int index = -1;

        public Enumerator2(ResultList owner)
        {
            this.owner = owner;
        }

        public void Dispose()
        {
        }

        public NativeHandle4 Current
        {
            get { return owner[index]; }
        }

        object IEnumerator.Current
        {
            get { return owner[index]; }
        }

        public bool MoveNext()
        {
            index = index + 1;
            return index < owner.Count;
        }

        public void Reset()
        {
            index = -1;
        }
    }
}

internal struct PartRecord
{
    /// <summary>
    /// Stored as 1 or 0 in a byte and accessed only through IsActive and SetActive.
    /// </summary>
    private byte active;
    public Vector3d2 JointInfoA;
    public Bounds ChannelA;
    public Vector3d2 JointInfoB;
    public Vector3d2 JointInfoC;
    public Bounds ChannelB;
    public Vector3d2 JointInfoD;
    public Vector3d2 JointInfoE;
    public Vector3d2 JointInfoF;
    public Bounds ChannelC;
    public Bounds ChannelD;
    public Vector3d2 JointInfoG;
    public Vector3d2 JointInfoH;
    public BoneRef BoneRef;
    public Pivot Pivot;
    public Matrix4Data SamplerA;
    public Matrix4Data SamplerB;

    public bool IsActive()
    {
        return active != 0;
    }

    public void SetActive(bool value)
    {
        active = (byte)(value ? 1 : 0);
    }
}
