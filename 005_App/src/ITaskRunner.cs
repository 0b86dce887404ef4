using System;

/// <summary>
/// Register the error handler before calling Start. WaitForCompletion returns false on timeout,
/// going by its bool result.
/// </summary>
internal interface ITaskRunner
{
    void SetErrorHandler(Action<Exception> action);
    void Start();
    bool IsRunning();
    string Name { get; }
    bool WaitForCompletion(TimeSpan dtInterval);
}
