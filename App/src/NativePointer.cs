[ByteCode(1)]
[EmbeddedData(0)]
internal sealed class NativePointer : NativeHandle2, ISelfCopyable<NativePointer>
{
	public static readonly NativePointer Instance = new NativePointer();

	public NativePointer CloneSelf()
	{
		// Every copy releases the handle on its own in ReleaseHandle, so a reference is taken
		// before the handle is shared.
		FbxNative.StbtFbxNodeReference(handle);
		NativePointer copy = new NativePointer();
		copy.handle = handle;
		return copy;
	}

	protected override bool ReleaseHandle()
	{
		// Any native result other than Ok is reported as a failed release.
		return FbxNative.StbtFbxNodeRelease(handle) == NativeResult.Ok;
	}
}
