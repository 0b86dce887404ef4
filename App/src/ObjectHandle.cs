/*
 * Wraps a reference-counted native handle for managed callers, and reaches the native object
 * through GetInstance, which acquires it from that handle. Transforms come from two native reads,
 * and the count from the first one sizes the array for the second. GetInputs and GetOutputs build
 * list objects around this wrapper. CloneSelf wraps a clone of the native object and Dispose
 * disposes this wrapper's handle. Equality, hashing and ToString all defer to the wrapped handle.
 */
using System;
using System.Collections.Generic;

[ByteCode(1)]
[EmbeddedData(0)]
internal sealed partial class ObjectHandle : IDisposable, ISelfCopyable<ObjectHandle>, IEquatable<ObjectHandle>
{
    private readonly RefCountedHandle<NativeHandle3> handle;

    private ObjectHandle(NativeHandle3 docs)
    {
        this.handle = (RefCountedHandle<NativeHandle3>)docs;
    }

    internal static ObjectHandle Create(NativeHandle3 docs)
    {
        ObjectHandle R = new ObjectHandle(docs);
        return R;
    }

    public void Dispose()
    {
        this.handle.Dispose();
    }

    /// <summary>
    /// The new wrapper holds a clone of the acquired native object, not this wrapper's handle, so
    /// disposing one does not dispose the other's handle.
    /// </summary>
    public ObjectHandle CloneSelf() => new ObjectHandle(this.handle.Acquire().CloneSelf());

    internal NativeHandle3 GetInstance() => this.handle.Acquire();

    public IReadOnlyList<PoseHandle> GetInputs() => new NativeItemList2(this);
    public IReadOnlyList<NativeHandle4> GetOutputs() => new ResultList(this);
    /// <summary>
    /// Copies the mesh's transforms into the array and gives their count.
    /// </summary>
    private unsafe void ReadTransforms(TransformPair[] items, out int count)
        => count = ErrorChecker.ReadArray(GetInstance(), items, FbxNative.StbtFbxMeshGetTransforms, nameof(FbxNative.StbtFbxMeshGetTransforms));

    public TransformPair[] GetItemArray()
    {
        // The call with an empty array serves only to learn how many transforms exist, and that
        // count sizes the real array.
        ReadTransforms(new TransformPair[0], out int nCount);
        TransformPair[] doc = new TransformPair[nCount];

        // With zero transforms the second native read is skipped and the empty array is returned.
        if (doc.Length == 0) return doc;
        ReadTransforms(doc, out _);
        return doc;
    }

    public string Describe() => NativeStringReader.ReadNativeString<NativeHandle3>(GetInstance(), new NativeStringReader.NativeStringQuery<NativeHandle3>(FbxNative.StbtFbxMeshGetDiffuseTextureFilePath), ResourceStrings4.GetString(-194572223));

    public override string ToString() => this.handle.ToString();

    [ByteCode(2)]
    public bool Equals(ObjectHandle other) => !(other is null) && other.handle.Equals(this.handle);

    [ByteCode(2)]
    public override bool Equals(object obj) => (obj is ObjectHandle other) ? Equals(other) : false;

    public override int GetHashCode() => this.handle.GetHashCode();

    [ByteCode(2)]
    public static bool operator ==(ObjectHandle left, ObjectHandle right)
    {
        // Two null operands are equal; a null left with a non-null right is not.
        if (left is null) return right is null;
        return left.Equals(right);
    }

    [ByteCode(2)]
    public static bool operator !=(ObjectHandle left, ObjectHandle right) => !(left == right);
}
