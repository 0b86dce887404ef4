using System;
using System.Runtime.InteropServices;

/// <summary>
/// Turns a failed status of the native FBX library into an exception naming the call.
/// </summary>
internal static class ErrorChecker
{
    public static void Verify(NativeResult result, string context)
    {
        if (result != NativeResult.Ok)
            throw new ExternalException(context + ": " + result, (int)result);
    }

    /// <summary>
    /// Copies a native array into the items and returns the native element count. An empty array
    /// only asks for the count, which the native side answers with BufferTooSmall.
    /// </summary>
    public static unsafe int ReadArray<THandle, T>(THandle handle, T[] items, NativeArrayQuery<THandle, T> query, string context) where T : unmanaged
    {
        nuint length = (nuint)items.Length;
        fixed (T* buffer = items)
        {
            NativeResult result = query(handle, buffer, ref length);
            if (result != NativeResult.BufferTooSmall || items.Length != 0)
                Verify(result, context);
        }
        return (int)length;
    }

    public unsafe delegate NativeResult NativeArrayQuery<THandle, T>(THandle handle, T* buffer, ref nuint count) where T : unmanaged;
}
