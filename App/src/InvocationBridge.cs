using System;
using System.Windows;

/// <summary>
/// Stand-in for the confirmation dialog that the session's hidden bodies open over a window
/// (MotionCaptureSession.WindowPropertyWatcher), with the session's message callback; the dialog
/// is not in the source. It shows nothing and reports the dialog as not confirmed, so nothing
/// that waits for a confirmation passes through it.
/// </summary>
internal static class InvocationBridge
{
    internal enum DialogOutcome
    {
        Cancelled,
        Confirmed,
    }

    internal static DialogOutcome CreateDialog(Window owner, Action<string, string> showMessage)
    {
        return DialogOutcome.Cancelled;
    }
}
