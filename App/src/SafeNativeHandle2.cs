/// <summary>
/// Shares one native animation handle between copies. CloneSelf calls the native reference function
/// before sharing the handle, and ReleaseHandle succeeds only when the native release returns Ok.
/// </summary>
internal sealed class SafeNativeHandle2 : NativeHandle2, ISelfCopyable<SafeNativeHandle2>
{
    public static readonly SafeNativeHandle2 Invalid=new SafeNativeHandle2();

    public SafeNativeHandle2 CloneSelf()
    {
        FbxNative.StbtFbxNodeAnimationReference(handle);
        var copy=new SafeNativeHandle2();
        copy.handle=handle;
        return copy;
    }

    protected override bool ReleaseHandle()
        =>FbxNative.StbtFbxNodeAnimationRelease(handle)==NativeResult.Ok;
}
