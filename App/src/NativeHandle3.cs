internal sealed class NativeHandle3 : NativeHandle2, ISelfCopyable<NativeHandle3> {
	public static readonly NativeHandle3 Default = new NativeHandle3();

	public NativeHandle3 CloneSelf() {
		// Adds a native reference so the clone and this handle each release their own count.
		FbxNative.StbtFbxMeshReference(handle);
		return new NativeHandle3 {
			handle = handle
		};
	}

	protected override bool ReleaseHandle() {
		return FbxNative.StbtFbxMeshRelease(handle) == NativeResult.Ok;
	}
}
