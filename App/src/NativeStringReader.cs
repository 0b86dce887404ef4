using System;
using System.Runtime.InteropServices;

internal static class NativeStringReader
{
	public static string ReadNativeString<THandle>(THandle handle, NativeStringQuery<THandle> query, string context) where THandle : NativeHandle2
	{
		UIntPtr size = UIntPtr.Zero;
		// The first call passes a null buffer to learn the required size. A success at this point
		// means there is no text to return, so the result is an empty string.
		NativeResult result = query(handle, IntPtr.Zero, ref size);
		if (result == NativeResult.Ok)
		{
			return string.Empty;
		}
		// BufferTooSmall is the expected answer to the size probe. Any other failure is passed to
		// ErrorChecker with the caller's context.
		if (result != NativeResult.BufferTooSmall)
		{
			ErrorChecker.Verify(result, context);
		}
		// The size is taken as a count of UTF-16 characters, and each one needs 2 bytes. For
		// example, a size of 10 allocates 20 bytes.
		IntPtr buffer = Marshal.AllocHGlobal((int)size.ToUInt32() * 2);
		try
		{
			result = query(handle, buffer, ref size);
			ErrorChecker.Verify(result, context);
			return Marshal.PtrToStringUni(buffer);
		}
		finally
		{
			Marshal.FreeHGlobal(buffer);
		}
	}

	public delegate NativeResult NativeStringQuery<T>(T handle, IntPtr buffer, ref UIntPtr size) where T : NativeHandle2;
}
