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
}
