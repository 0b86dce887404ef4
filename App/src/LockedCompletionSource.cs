/*
 * A reusable one-shot operation: Run schedules an action on the scheduler and later reports the
 * outcome to a callback. One lock guards all state. While an operation runs, the action, name and
 * callback cannot change. Completion clears the running flag, so Run can be called again
 * afterwards.
 */
using System;

internal sealed class LockedCompletionSource : ITaskRunner
{
    private readonly IScheduler m_app;
    private Action m_action;
    private Action<Exception> m_callback;
    private bool m_isRunning;
    private string m_name;
    private readonly object m_locker = new object();

    public LockedCompletionSource(IScheduler app)
    {
        if (app == null) throw new ArgumentNullException("app");
        this.m_app = app;
    }

    public Action GetCompletedCallback()
    {
        lock (m_locker)
        {
            return m_action;
        }
    }

    public void SetCompletedCallback(Action op)
    {
        lock (m_locker)
        {
            // Throws if an operation is in progress, so the action cannot be swapped mid-run.
            throwIfOpRunning();
            m_action = op;
        }
    }

    private void throwIfOpRunning()
    {
        if (m_isRunning) throw new InvalidOperationException("Cannot modify an AsyncOperation while it's running");
    }

    public void Run(Action<Exception> callback)
    {
        lock (m_locker)
        {
            throwIfOpRunning();
            m_callback = callback;
            m_isRunning = true;
            // Only schedules the work; the action runs later, when the scheduler invokes
            // executeOp.
            m_app.ScheduleNow(executeOp);
        }
    }

    private void executeOp()
    {
        lock (m_locker)
        {
            // Returns early if completeOp has already cleared the flag.
            if (!m_isRunning) return;

            try
            {
                if (m_action != null)
                {
                    m_action();
                }

                // completeOp takes the same lock again. This works because C# locks are reentrant
                // on the same thread.
                completeOp(null);
            }
            catch (Exception ex)
            {
                completeOp(ex);
            }
        }
    }

    public void Start()
    {
    }

    private void completeOp(Exception exception)
    {
        lock (m_locker)
        {
            // Guards against completing twice, so the callback fires at most once per Run.
            if (!m_isRunning) return;

            m_isRunning = false;
            var cb = m_callback;
            // Clears the callback before invoking it, so a later Run starts with a fresh callback.
            m_callback = null;

            if (cb != null)
            {
                // Schedules the callback separately so it runs after this lock is released, with
                // null on success or the caught exception.
                m_app.ScheduleNow(() => cb(exception));
            }
        }
    }

    public bool IsRunning()
    {
        lock (m_locker)
        {
            return m_isRunning;
        }
    }

    /// <summary>
    /// Name of this async operation.
    /// </summary>
    public string Name
    {
        get
        {
            lock (m_locker)
            {
                return m_name;
            }
        }
        set
        {
            lock (m_locker)
            {
                throwIfOpRunning();
                m_name = value;
            }
        }
    }

    public bool WaitForCompletion(TimeSpan timeout)
    {
        return false;
    }
}
