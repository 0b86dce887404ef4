using System;

/// <summary>
/// Run starts the task and calls back with its error, or null, when it ends; Start while it runs
/// cancels it. WaitForCompletion returns false on timeout, going by its bool result.
/// </summary>
internal interface ITaskRunner
{
    void Run(Action<Exception> onCompleted);
    void Start();
    bool IsRunning();
    string Name { get; }
    bool WaitForCompletion(TimeSpan dtInterval);
}
