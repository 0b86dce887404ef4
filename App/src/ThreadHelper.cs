using System.Threading;
using System.Threading.Tasks;

internal static class ThreadHelper
{
    /// <summary>
    /// Waits up to the given time for the thread to end, then aborts it if it is still running.
    /// A thread that was never started counts as ended.
    /// </summary>
    public static void JoinOrAbort(Thread thread, int millisecondsTimeout)
    {
        if (thread == null || (thread.ThreadState & ThreadState.Unstarted) != 0)
        {
            return;
        }
        if (!thread.Join(millisecondsTimeout))
        {
            thread.Abort();
        }
    }
}

internal static class WaitHandleExtensions
{
    /// <summary>
    /// Completes with true once the handle is signalled, without holding a thread while it waits.
    /// </summary>
    public static Task<bool> WaitOneAsync(this WaitHandle handle)
    {
        var completion = new TaskCompletionSource<bool>();
        RegisteredWaitHandle registration = null;
        registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
        {
            registration?.Unregister(null);
            completion.TrySetResult(!timedOut);
        }, null, Timeout.Infinite, true);
        return completion.Task;
    }
}
