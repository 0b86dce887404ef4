using System;

/// <summary>
/// Waits until the session's current frame equals the target frame, with all state guarded by
/// m_Lock. Completion detaches the frame handler and posts the callback through the scheduler, so
/// the callback never runs while the lock is held.
/// </summary>
internal sealed class FrameWaiter : ITaskRunner
{
    private readonly MotionCaptureSession m_Session;
    private readonly IScheduler m_Scheduler;
    private Action<Exception> m_Callback;
    private bool m_FrameHandlerAttached;
    private bool m_Running;
    private readonly ThrottleGate m_Timeout = new ThrottleGate(TimeSpan.FromSeconds(60d));
    private readonly object m_Lock = new object();
    private int m_TargetFrame = -1;

    public FrameWaiter(MotionCaptureSession session, IScheduler scheduler)
    {
        if (session == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194562818));
        if (scheduler == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194562295));

        m_Session = session;
        m_Scheduler = scheduler;
    }

    public int GetTargetFrame()
    {
        lock (m_Lock)
        {
            return m_TargetFrame;
        }
    }

    /// <summary>
    /// The target frame cannot change while a wait is running.
    /// </summary>
    public void SetTargetFrame(int frame)
    {
        lock (m_Lock)
        {
            ThrowIfRunning();
            m_TargetFrame = frame;
        }
    }

    private void ThrowIfRunning()
    {
        if (m_Running)
            throw new InvalidOperationException(ResourceStrings4.GetString(-194562300));
    }

    public string Name
    {
        get { return string.Format(ResourceStrings4.GetString(-194562241), GetTargetFrame()); }
    }

    public void Run(Action<Exception> callback)
    {
        lock (m_Lock)
        {
            ThrowIfRunning();
            m_Running = true;
            m_Callback = callback;
            m_Timeout.Reset();
            // An out-of-range target completes at once with an error, before tracking is stopped.
            if (!IsValidFrame(m_TargetFrame))
            {
                Complete(new IndexOutOfRangeException(ResourceStrings4.GetString(-194562214) + m_TargetFrame.ToString()));
                return;
            }
            m_Session.StopTracking();
            ScheduleCheck();
        }
    }

    /// <summary>
    /// Calling Start while a wait is running cancels that wait with CancelledError.
    /// </summary>
    public void Start()
    {
        lock (m_Lock)
        {
            if (m_Running)
                Complete(new CancelledError());
        }
    }

    private void ScheduleCheck()
    {
        m_Scheduler.ScheduleNow(CheckFrame);
    }

    private void CheckFrame()
    {
        lock (m_Lock)
        {
            if (!m_Running)
                return;

            // While playback or processing is active, the check stops it and reschedules itself
            // until the session is idle.
            if (m_Session.IsPlayingOrProcessing)
            {
                m_Session.StopTracking();
                ScheduleCheck();
                return;
            }
            if (m_Session.CurrentFrame == m_TargetFrame)
            {
                Complete(null);
                return;
            }
            // The range is rechecked here because FramesCount may have changed since Run.
            if (m_TargetFrame < 0 || m_TargetFrame >= m_Session.FramesCount)
            {
                Complete(new ApplicationException(ResourceStrings4.GetString(-194562202) + m_TargetFrame.ToString()));
                return;
            }
            // The handler is subscribed before the frame is requested, so a change raised
            // synchronously by the CurrentFrame setter is still seen.
            m_FrameHandlerAttached = true;
            m_Session.PropertyChanged += OnSessionFrameChanged;
            m_Session.CurrentFrame = m_TargetFrame;
        }
    }

    public bool IsRunning()
    {
        lock (m_Lock)
        {
            return m_Running;
        }
    }

    private void OnSessionFrameChanged(object sender, EventArgs e)
    {
        lock (m_Lock)
        {
            if (m_Running && m_Session.CurrentFrame == m_TargetFrame)
                Complete(null);
        }
    }

    private void Complete(Exception error)
    {
        if (m_FrameHandlerAttached)
        {
            m_FrameHandlerAttached = false;
            m_Session.PropertyChanged -= OnSessionFrameChanged;
        }
        // The callback is taken and cleared first, so a second Complete call cannot invoke it
        // twice.
        Action<Exception> callback = m_Callback;
        m_Callback = null;
        m_Running = false;
        if (callback != null)
            m_Scheduler.ScheduleNow(() => callback(error));
    }

    private bool IsValidFrame(int frame)
    {
        return frame >= 0 && frame < m_Session.FramesCount;
    }

    public bool WaitForCompletion(TimeSpan timeout)
    {
        lock (m_Lock)
        {
            // Returns false when nothing is running. Otherwise it reports whether the timeout
            // measured from Run has elapsed.
            if (!m_Running)
                return false;
            return m_Timeout.HasElapsed(timeout);
        }
    }
}
