/// <summary>
/// CloneSelf calls the native reference function on the handle before a second wrapper shares it.
/// ReleaseHandle reports success only when the native release returns Ok. Instance is a single
/// shared static wrapper.
/// </summary>
internal sealed class SafeNativeHandle3 : NativeHandle2, ISelfCopyable<SafeNativeHandle3>
{
    public static readonly SafeNativeHandle3 Instance = new SafeNativeHandle3();

    public SafeNativeHandle3 CloneSelf()
    {
        FbxNative.StbtFbxMeshPolygonReference(handle);
        var output = new SafeNativeHandle3();
        output.handle = handle;
        return output;
    }

    protected override bool ReleaseHandle()
    {
        return FbxNative.StbtFbxMeshPolygonRelease(handle) == NativeResult.Ok;
    }
}
