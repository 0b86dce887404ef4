/*
 * Wraps a reference-counted native FBX node-animation handle and exposes its five channels as
 * NativeArrayReader objects: translations, rotations, export angles, scales and global transforms.
 * Each reader gets the channel's native getter and setter functions, plus a resource string for
 * each. An instance is made either by creating a new animation for a SceneNode or by wrapping an
 * existing native handle. Equality, hashing and ToString all use the shared holder, so two
 * wrappers around the same holder compare equal. Dispose passes straight to that holder.
 */
using System;

internal sealed class MarkerHandle : IDisposable, ISelfCopyable<MarkerHandle>, IEquatable<MarkerHandle>
{
	private readonly RefCountedHandle<SafeNativeHandle2> handle;

	private readonly NativeArrayReader<Vector3d2> translations;

	private readonly NativeArrayReader<Bounds> rotations;

	private readonly NativeArrayReader<Vector3d2> exportAngles;

	private readonly NativeArrayReader<Vector3d2> scales;

	private readonly NativeArrayReader<Matrix4Data> globalTransforms;

	private unsafe MarkerHandle(SafeNativeHandle2 nativeHandle)
	{
		// The cast puts the native handle into the reference-counted holder that every later
		// native call acquires from.
		handle = (RefCountedHandle<SafeNativeHandle2>)nativeHandle;
		// For every channel, the native getter is bound as CountDelegate and the matching setter
		// as FillDelegate.
		translations = new NativeArrayReader<Vector3d2>(this, new NativeArrayReader<Vector3d2>.CountDelegate(FbxNative.StbtFbxNodeAnimationGetTranslations), ResourceStrings4.GetString(-194571776), new NativeArrayReader<Vector3d2>.FillDelegate(FbxNative.StbtFbxNodeAnimationSetTranslations), ResourceStrings4.GetString(-194571741));
		rotations = new NativeArrayReader<Bounds>(this, new NativeArrayReader<Bounds>.CountDelegate(FbxNative.StbtFbxNodeAnimationGetRotations), ResourceStrings4.GetString(-194571706), new NativeArrayReader<Bounds>.FillDelegate(FbxNative.StbtFbxNodeAnimationSetRotations), ResourceStrings4.GetString(-194571674));
		exportAngles = new NativeArrayReader<Vector3d2>(this, new NativeArrayReader<Vector3d2>.CountDelegate(FbxNative.StbtFbxNodeAnimationGetAnglesForExport), ResourceStrings4.GetString(-194571642), new NativeArrayReader<Vector3d2>.FillDelegate(FbxNative.StbtFbxNodeAnimationSetAnglesForExport), ResourceStrings4.GetString(-194571588));
		scales = new NativeArrayReader<Vector3d2>(this, new NativeArrayReader<Vector3d2>.CountDelegate(FbxNative.StbtFbxNodeAnimationGetScales), ResourceStrings4.GetString(-194571566), new NativeArrayReader<Vector3d2>.FillDelegate(FbxNative.StbtFbxNodeAnimationSetScales), ResourceStrings4.GetString(-194571521));
		globalTransforms = new NativeArrayReader<Matrix4Data>(this, new NativeArrayReader<Matrix4Data>.CountDelegate(FbxNative.StbtFbxNodeAnimationGetGlobalTransforms), ResourceStrings4.GetString(-194564836), new NativeArrayReader<Matrix4Data>.FillDelegate(FbxNative.StbtFbxNodeAnimationSetGlobalTransforms), ResourceStrings4.GetString(-194564813));
	}

	/// <summary>
	/// A new node animation bound to the node.
	/// </summary>
	public MarkerHandle(SceneNode node)
		: this(CreateAnimation(node))
	{
	}

	internal static MarkerHandle Wrap(SafeNativeHandle2 nativeHandle)
	{
		return new MarkerHandle(nativeHandle);
	}

	private static SafeNativeHandle2 CreateAnimation(SceneNode node)
	{
		// The new animation comes back through the out parameter. Its native status and a resource
		// message go to ErrorChecker.Verify before the handle is returned.
		ErrorChecker.Verify(FbxNative.StbtFbxNodeAnimationCreate(node.GetNativeHandle(), out var animation), ResourceStrings4.GetString(-194564758));
		return animation;
	}

	public void Dispose()
	{
		handle.Dispose();
	}

	public MarkerHandle CloneSelf()
	{
		// The clone wraps the cloned native handle in a new holder instead of sharing this
		// wrapper's holder.
		return new MarkerHandle(handle.Acquire().CloneSelf());
	}

	internal SafeNativeHandle2 GetNative()
	{
		return handle.Acquire();
	}

	public SceneNode ToWrapper()
	{
		// The owning node is fetched natively and returned as a new SceneNode wrapper.
		ErrorChecker.Verify(FbxNative.StbtFbxNodeAnimationGetNode(GetNative(), out var node), ResourceStrings4.GetString(-194564748));
		return SceneNode.Wrap(node);
	}

	/// <summary>
	/// Returns the translations reader.
	/// </summary>
	public NativeArrayReader<Vector3d2> PointChannel()
	{
		return translations;
	}

	/// <summary>
	/// Returns the rotations reader, typed as Bounds.
	/// </summary>
	public NativeArrayReader<Bounds> MarkerChannel()
	{
		return rotations;
	}

	/// <summary>
	/// Returns the export-angles reader.
	/// </summary>
	public NativeArrayReader<Vector3d2> LineChannel()
	{
		return exportAngles;
	}

	/// <summary>
	/// Returns the scales reader.
	/// </summary>
	public NativeArrayReader<Vector3d2> RegionChannel()
	{
		return scales;
	}

	/// <summary>
	/// Returns the global-transforms reader.
	/// </summary>
	public NativeArrayReader<Matrix4Data> EventChannel()
	{
		return globalTransforms;
	}

	public bool Equals(MarkerHandle other)
	{
		// A null argument gives false, and anything else is compared by the holder it wraps.
		if (!(other is null))
		{
			return other.handle.Equals(handle);
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj is MarkerHandle other)
		{
			return Equals(other);
		}
		return false;
	}

	public override int GetHashCode()
	{
		// The hash comes from the holder, matching the equality used in Equals.
		return handle.GetHashCode();
	}

	public static bool operator ==(MarkerHandle left, MarkerHandle right)
	{
		// Two nulls are equal and a null left with a non-null right is not. Every other case goes
		// to Equals, which also handles a null right.
		if (left is null)
		{
			return right is null;
		}
		return left.Equals(right);
	}

	public static bool operator !=(MarkerHandle left, MarkerHandle right)
	{
		return !(left == right);
	}

	public override string ToString()
	{
		return handle.ToString();
	}
}
