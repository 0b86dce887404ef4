/*
 * Wraps the Windows multimedia timer functions in winmm.dll as a component that raises Started,
 * Stopped and Ticked notifications. Start registers a native timer event with the current
 * interval, resolution and mode, choosing a periodic callback or a one-shot callback that stops
 * the timer after its single tick; Stop kills that event by its id. When a sync target is set,
 * ticks are posted to it with BeginInvoke; otherwise handlers run on the thread that calls the
 * native callback. Changing interval, resolution or mode while running restarts the timer, and
 * device capabilities read once in the static constructor bound the allowed interval.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

public sealed class MultimediaTimer : IComponent, IDisposable
{
    private int mTimerId;
    private volatile TimerMode mMode;
    private volatile int mInterval;
    private volatile int mResolution;
    /// <summary>
    /// Both callbacks are kept in fields so the delegates handed to timeSetEvent stay reachable
    /// while the native timer may still call them.
    /// </summary>
    private TimerCallback mPeriodicCallback;
    private TimerCallback mOneShotCallback;
    private TickHandler mTickHandler;
    private bool mIsRunning;
    private volatile bool mIsDisposed;
    private ISynchronizeInvoke mSyncTarget;
    private ISite mSite;
    /// <summary>
    /// Column serves as the smallest and default interval and Row as the largest, as Initialize and
    /// SetInterval use them.
    /// </summary>
    private static GridPosition sCaps;
    private EventHandler mStarted;
    private EventHandler mStopped;
    private EventHandler mTicked;

    public event EventHandler Disposed;

    [DllImport("winmm.dll", EntryPoint = "timeGetDevCaps")]
    private static extern int TimeGetDevCaps(ref GridPosition caps, int sizeOfCaps);

    [DllImport("winmm.dll", EntryPoint = "timeSetEvent")]
    private static extern int TimeSetEvent(int delay, int resolution, TimerCallback callback, int user, int mode);

    [DllImport("winmm.dll", EntryPoint = "timeKillEvent")]
    private static extern int TimeKillEvent(int id);

    static MultimediaTimer()
    {
        TimeGetDevCaps(ref sCaps, Marshal.SizeOf<GridPosition>(sCaps));
    }

    /// <summary>
    /// The timer is added to the container before its fields are initialized.
    /// </summary>
    public MultimediaTimer(IContainer container)
    {
        container.Add(this);
        Initialize();
    }

    public MultimediaTimer()
    {
        Initialize();
    }

    #region Handlers

    /// <summary>
    /// Lock-free update: if another thread replaced the handler list between the read and
    /// CompareExchange, the returned value differs and the loop retries with the newer list; the
    /// other five handler methods follow the same pattern.
    /// </summary>
    public void AddStartedHandler(EventHandler handler)
    {
        EventHandler current = mStarted, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref mStarted, (EventHandler)Delegate.Combine(previous, handler), previous);
        } while (current != previous);
    }

    public void RemoveStartedHandler(EventHandler handler)
    {
        EventHandler current = mStarted, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref mStarted, (EventHandler)Delegate.Remove(previous, handler), previous);
        } while (current != previous);
    }

    public void AddStoppedHandler(EventHandler handler)
    {
        EventHandler current = mStopped, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref mStopped, (EventHandler)Delegate.Combine(previous, handler), previous);
        } while (current != previous);
    }

    public void RemoveStoppedHandler(EventHandler handler)
    {
        EventHandler current = mStopped, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref mStopped, (EventHandler)Delegate.Remove(previous, handler), previous);
        } while (current != previous);
    }

    public void AddTickedHandler(EventHandler handler)
    {
        EventHandler current = mTicked, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref mTicked, (EventHandler)Delegate.Combine(previous, handler), previous);
        } while (current != previous);
    }

    public void RemoveTickedHandler(EventHandler handler)
    {
        EventHandler current = mTicked, previous;
        do
        {
            previous = current;
            current = Interlocked.CompareExchange(ref mTicked, (EventHandler)Delegate.Remove(previous, handler), previous);
        } while (current != previous);
    }
    #endregion

    private void Initialize()
    {
        mMode = TimerMode.Periodic;
        mInterval = GetTimeCaps().Column;
        mResolution = 1;
        mIsRunning = false;
        mPeriodicCallback = new TimerCallback(OnPeriodicTimerEvent);
        // The one-shot callback raises the tick and then calls Stop itself, so IsRunning becomes
        // false and Stopped is raised; with a sync target the tick is only queued, so it may run
        // after Stop.
        mOneShotCallback = new TimerCallback((id, msg, user, param1, param2) =>
        {
            if (mSyncTarget != null)
            {
                mSyncTarget.BeginInvoke(mTickHandler, new object[] { EventArgs.Empty });
            }
            else
            {
                OnTicked(EventArgs.Empty);
            }
            Stop();
        });
        // One delegate is reused for every marshalled tick, so no new delegate is created on each
        // tick.
        mTickHandler = new TickHandler(OnTicked);
    }

    public void Start()
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        // A second Start while running does nothing, so only one native event is created.
        if (IsRunning()) return;

        if (GetTimerType() == TimerMode.Periodic)
        {
            mTimerId = TimeSetEvent(GetInterval(), GetResolution(), mPeriodicCallback, 0, (int)GetTimerType());
        }
        else
        {
            mTimerId = TimeSetEvent(GetInterval(), GetResolution(), mOneShotCallback, 0, (int)GetTimerType());
        }

        // timeSetEvent returns 0 when it cannot create the event; mIsRunning then stays false.
        if (mTimerId == 0) throw new TimerStartException(ResourceStrings4.GetString(-194575563));

        mIsRunning = true;
        // Started is posted only when the target reports InvokeRequired; ticks, by contrast, are
        // posted whenever a target is set.
        if (GetSyncTarget() != null && GetSyncTarget().InvokeRequired)
        {
            GetSyncTarget().BeginInvoke(new TickHandler(OnStarted), new object[] { EventArgs.Empty });
            return;
        }
        OnStarted(EventArgs.Empty);
    }

    public void Stop()
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        // Stopping an idle timer is a no-op, so a one-shot Stop after a manual Stop does nothing.
        if (!mIsRunning) return;

        TimeKillEvent(mTimerId);
        mIsRunning = false;
        if (GetSyncTarget() != null && GetSyncTarget().InvokeRequired)
        {
            GetSyncTarget().BeginInvoke(new TickHandler(OnStopped), new object[] { EventArgs.Empty });
            return;
        }
        OnStopped(EventArgs.Empty);
    }

    private void OnPeriodicTimerEvent(int id, int msg, int user, int param1, int param2)
    {
        if (mSyncTarget != null)
        {
            mSyncTarget.BeginInvoke(mTickHandler, new object[] { EventArgs.Empty });
            return;
        }
        OnTicked(EventArgs.Empty);
    }

    private void OnDisposed(EventArgs e)
    {
        Disposed?.Invoke(this, e);
    }

    private void OnStarted(EventArgs e)
    {
        mStarted?.Invoke(this, e);
    }

    private void OnStopped(EventArgs e)
    {
        mStopped?.Invoke(this, e);
    }

    private void OnTicked(EventArgs e)
    {
        mTicked?.Invoke(this, e);
    }

    public ISynchronizeInvoke GetSyncTarget()
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        return mSyncTarget;
    }

    public void SetSyncTarget(ISynchronizeInvoke value)
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        mSyncTarget = value;
    }

    public int GetInterval()
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        return mInterval;
    }

    public void SetInterval(int value)
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        // Bounds are inclusive, so if Column were 1, a value of 0 would throw and 1 would be
        // accepted.
        if (value < GetTimeCaps().Column || value > GetTimeCaps().Row)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194575507), value, ResourceStrings4.GetString(-194575494));
        }

        mInterval = value;
        // The restart through Stop and Start raises Stopped and then Started.
        if (IsRunning())
        {
            Stop();
            Start();
        }
    }

    public int GetResolution()
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        return mResolution;
    }

    public void SetResolution(int value)
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        // Zero is accepted; only negative values are rejected.
        if (value < 0)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194575466), value, ResourceStrings4.GetString(-194575449));
        }

        mResolution = value;
        if (IsRunning())
        {
            Stop();
            Start();
        }
    }

    public TimerMode GetTimerType()
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        return mMode;
    }

    public void SetTimerType(TimerMode value)
    {
        if (mIsDisposed) throw new ObjectDisposedException(ResourceStrings4.GetString(-194575559));
        mMode = value;
        if (IsRunning())
        {
            Stop();
            Start();
        }
    }

    /// <summary>
    /// Unlike the other getters, this one does not check disposal, so Dispose can call it.
    /// </summary>
    public bool IsRunning()
    {
        return mIsRunning;
    }

    public static GridPosition GetTimeCaps()
    {
        return sCaps;
    }

    public ISite Site
    {
        get => mSite;
        set => mSite = value;
    }

    /// <summary>
    /// Stop runs before mIsDisposed is set, because Stop throws once the flag is true; a second
    /// Dispose returns at once.
    /// </summary>
    public void Dispose()
    {
        if (mIsDisposed) return;
        if (IsRunning())
        {
            Stop();
        }
        mIsDisposed = true;
        OnDisposed(EventArgs.Empty);
    }

    /// <summary>
    /// Matches OnTicked, OnStarted and OnStopped, so each can be posted through BeginInvoke with a
    /// single EventArgs argument.
    /// </summary>
    private delegate void TickHandler(EventArgs e);

    /// <summary>
    /// Its five ints are the arguments the native timer passes to every callback.
    /// </summary>
    private delegate void TimerCallback(int id, int msg, int user, int param1, int param2);
}
