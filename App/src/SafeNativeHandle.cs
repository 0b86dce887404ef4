/// <summary>
/// Wraps a native FBX scene handle. CloneSelf calls StbtFbxSceneReference before sharing the same
/// pointer with a new wrapper, and ReleaseHandle reports success only when the native release
/// returns Ok.
/// </summary>
internal sealed class SafeNativeHandle : NativeHandle2, ISelfCopyable<SafeNativeHandle>
{
    public static readonly SafeNativeHandle Instance = new SafeNativeHandle();
    public SafeNativeHandle CloneSelf()
    {
        FbxNative.StbtFbxSceneReference( handle );
        SafeNativeHandle handle2 = new SafeNativeHandle();
        handle2.handle = handle;
        return handle2;
    }

    protected override bool ReleaseHandle()
    {
        return FbxNative.StbtFbxSceneRelease( handle ) == NativeResult.Ok;
    }
}
