/*
 * Wraps a native handle in a reference-counted holder and reads a list of vertex poses from it.
 * Equality, hashing and the text form all defer to that holder. ToArray makes one read with an
 * empty array to learn the count, then a second read into an array of that size.
 */
#nullable enable
using System;

internal sealed partial class NativeHandle4 : IDisposable, ISelfCopyable<NativeHandle4>, IEquatable<NativeHandle4>
{
	private readonly RefCountedHandle<SafeNativeHandle3> handle;

	private NativeHandle4(SafeNativeHandle3 nativeHandle)
	{
		// The explicit cast builds the reference-counted holder. Dispose and every read go through
		// this holder, not the raw handle.
		handle = (RefCountedHandle<SafeNativeHandle3>)nativeHandle;
	}

	internal static NativeHandle4 Wrap(SafeNativeHandle3 nativeHandle)
	{
		return new NativeHandle4(nativeHandle);
	}

	public void Dispose()
	{
		handle.Dispose();
	}

	public NativeHandle4 CloneSelf()
	{
		// Acquires the handle, asks it for its own copy, and wraps that copy in a separate holder.
		return new NativeHandle4(handle.Acquire().CloneSelf());
	}

	internal SafeNativeHandle3 Unwrap()
	{
		return handle.Acquire();
	}

	public int Count()
	{
		int count;
		// An empty array is passed, so only the count returned by the read is used.
		ReadVertices(new Pose[0], out count);
		return count;
	}

	/// <summary>
	/// Copies the polygon's vertices into the array and gives their count.
	/// </summary>
	private unsafe void ReadVertices(Pose[] poses, out int count)
	{
		count = ErrorChecker.ReadArray(handle.Acquire(), poses, FbxNative.StbtFbxMeshPolygonGetVertices, nameof(FbxNative.StbtFbxMeshPolygonGetVertices));
	}

	public Pose[] ToArray()
	{
		int count;
		ReadVertices(new Pose[0], out count);
		Pose[] poses = new Pose[count];
		// With zero vertices the second read is skipped and the empty array is returned as is.
		if (poses.Length == 0)
		{
			return poses;
		}
		ReadVertices(poses, out _);
		return poses;
	}

	public bool Equals(NativeHandle4? other)
	{
		if (other is null)
		{
			return false;
		}
		// Two instances are equal when their holders compare equal, which GetHashCode matches by
		// hashing the same holder.
		return other.handle.Equals(handle);
	}

	public override bool Equals(object? obj)
	{
		NativeHandle4? other = obj as NativeHandle4;
		if (other is null)
		{
			return false;
		}
		return Equals(other);
	}

	public override int GetHashCode()
	{
		return handle.GetHashCode();
	}

	public static bool operator ==(NativeHandle4? left, NativeHandle4? right)
	{
		if (left is null && right is null)
		{
			return true;
		}
		if (left is null)
		{
			return false;
		}
		// Here left is non-null, so a null right reaches Equals, which returns false.
		return left.Equals(right);
	}

	public static bool operator !=(NativeHandle4? left, NativeHandle4? right)
	{
		return !(left == right);
	}

	public override string ToString()
	{
		return handle.ToString();
	}
}
