/// <summary>
/// Holds a native FBX handle. CloneSelf adds a native reference and shares the handle with a new
/// wrapper, and ReleaseHandle drops one reference, reporting success only when the native call
/// returns Ok.
/// </summary>
[ByteCode(1)]
[EmbeddedData(0)]
internal sealed class NativeHandleWrapper : NativeHandle2, ISelfCopyable<NativeHandleWrapper>
{
    public static readonly NativeHandleWrapper Instance = new NativeHandleWrapper();

    public NativeHandleWrapper CloneSelf()
    {
        FbxNative.StbtFbxMeshControlPointReference(handle);
        NativeHandleWrapper copy = new NativeHandleWrapper();
        copy.handle = handle;
        return copy;
    }

    protected override bool ReleaseHandle()
    {
        return FbxNative.StbtFbxMeshControlPointRelease(handle) == NativeResult.Ok;
    }
}
