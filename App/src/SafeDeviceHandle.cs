/// <summary>
/// Handle of a native FBX animation; poses share this wrapper.
/// </summary>
internal sealed class SafeDeviceHandle : NativeHandle2, ISelfCopyable<SafeDeviceHandle>
{
    public static readonly SafeDeviceHandle Invalid=new SafeDeviceHandle();

    /// <summary>
    /// The native reference count is raised before the copy shares the raw handle, so each copy can
    /// release it once on its own.
    /// </summary>
    public SafeDeviceHandle CloneSelf()
    {
        FbxNative.StbtFbxAnimationReference(handle);
        var copy=new SafeDeviceHandle();
        copy.handle=handle;
        return copy;
    }

    /// <summary>
    /// A non-Ok native result is reported as a failed release.
    /// </summary>
    protected override bool ReleaseHandle()
        =>FbxNative.StbtFbxAnimationRelease(handle)==NativeResult.Ok;
}
