using System;

/// <summary>
/// The error a task runner completes with when it was cancelled before it finished.
/// </summary>
internal sealed class CancelledError : OperationCanceledException
{
}
