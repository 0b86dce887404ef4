using System;
using System.ComponentModel;
using System.IO;

/// <summary>
/// Loads a project file in the background and reports the outcome through the scheduler.
/// </summary>
internal sealed class VideoLoadOperation : ITaskRunner
{
    readonly MotionCaptureSession session;
    readonly IScheduler scheduler;
    BackgroundWorker worker;
    string filePath;
    bool isReady;
    Action<Exception> completion;
    bool isRunning;
    bool cancelRequested;
    bool? savedSuppressAutoPlay;
    /// <summary>
    /// Caps how long WaitForCompletion waits at five minutes from the start of the current run; Run
    /// resets it.
    /// </summary>
    readonly ThrottleGate loadTimeout = new ThrottleGate(TimeSpan.FromMinutes(5d));
    readonly object syncRoot = new object();

    public VideoLoadOperation(MotionCaptureSession session, IScheduler scheduler)
    {
        if (session == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194561289));
        if (scheduler == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194562814));
        this.session = session;
        this.scheduler = scheduler;
    }

    public string GetFilePath()
    {
        lock (syncRoot)
        {
            return filePath;
        }
    }

    /// <summary>
    /// Changing the path mid-run throws, so the loaded path cannot drift while a load is in
    /// progress.
    /// </summary>
    public void SetFilePath(string value)
    {
        lock (syncRoot)
        {
            EnsureNotRunning();
            filePath = value;
        }
    }

    public bool GetIsReady()
    {
        lock (syncRoot)
        {
            return isReady;
        }
    }

    public void SetIsReady(bool value)
    {
        lock (syncRoot)
        {
            EnsureNotRunning();
            isReady = value;
        }
    }

    void EnsureNotRunning()
    {
        if (isRunning) throw new InvalidOperationException(ResourceStrings4.GetString(-194562787));
    }

    public string Name
    {
        get { return string.Format(ResourceStrings4.GetString(-194562744), Path.GetFileName(GetFilePath())); }
    }

    public void Run(Action<Exception> onCompleted)
    {
        lock (syncRoot)
        {
            EnsureNotRunning();
            isRunning = true;
            cancelRequested = false;
            completion = onCompleted;
            loadTimeout.Reset();
            // An empty, missing or unreadable path, or a wrong extension, completes at once with
            // an IOException and never stops tracking.
            if (!FileExists(filePath) || !MotionProject.IsProjectFileExtension(filePath, true))
            {
                Complete(new IOException(ResourceStrings4.GetString(-194562731) + filePath));
                return;
            }
            // Tracking is stopped before the load is queued; LoadOnScheduler keeps re-queuing
            // itself while the session is still busy.
            session.StopTracking();
            ScheduleLoad();
        }
    }

    static bool FileExists(string path)
    {
        if (string.IsNullOrEmpty(path)) return false;
        try
        {
            return File.Exists(path);
        }
        catch (Exception)
        {
            return false;
        }
    }

    void ScheduleLoad()
    {
        scheduler.ScheduleNow(LoadOnScheduler);
    }

    void LoadOnScheduler()
    {
        lock (syncRoot)
        {
            if (!isRunning) return;
            if (cancelRequested)
            {
                Complete(null);
                return;
            }
            // The session is still playing or processing, so it stops tracking again and retries
            // on the next scheduler pass rather than loading into a busy session.
            if (session.IsPlayingOrProcessing)
            {
                session.StopTracking();
                ScheduleLoad();
                return;
            }
            // The same project is already open, so it is not reloaded; when it is ready but its
            // video is missing, that still counts as a failure.
            if (session.Project != null && string.Equals(session.Project.ProjectPath, filePath, StringComparison.InvariantCultureIgnoreCase))
            {
                IOException error = GetIsReady() && !session.Project.HasVideoFile()
                    ? new IOException(ResourceStrings4.GetString(-194561313) + session.Project.VideoFilePath)
                    : null;
                Complete(error);
                return;
            }
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }
    }

    void worker_DoWork(object sender, DoWorkEventArgs e)
    {
        lock (syncRoot)
        {
            if (!isRunning) return;
            if (cancelRequested)
            {
                Complete(null);
                return;
            }
            // Auto-play is saved before suppression so that Complete can restore it whichever way
            // the load ends.
            savedSuppressAutoPlay = session.SupressAutoPlay;
            session.SupressAutoPlay = true;
            session.NotifyCharacterEvent(filePath, new LoadCallbacks(this));
        }
    }

    void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        lock (syncRoot)
        {
            if (!isRunning || !ReferenceEquals(sender, worker)) return;
            if (e.Cancelled)
            {
                Complete(new CancelledError());
                return;
            }
            if (e.Error != null) Complete(e.Error);
        }
    }

    /// <summary>
    /// While the worker is busy this only flags cancellation, and the load ends at the next check.
    /// Otherwise a running operation completes at once as cancelled.
    /// </summary>
    public void Start()
    {
        lock (syncRoot)
        {
            if (worker != null && worker.IsBusy)
            {
                cancelRequested = true;
                return;
            }
            if (isRunning) Complete(new CancelledError());
        }
    }

    public bool IsRunning()
    {
        lock (syncRoot)
        {
            return isRunning;
        }
    }

    /// <summary>
    /// Must be called under syncRoot. The completion callback is cleared before it runs, so it
    /// fires at most once. A cancelled run with no error reports CancelledError, and the callback
    /// is posted to the scheduler, never run inline.
    /// </summary>
    void Complete(Exception error)
    {
        Exception failure = error;
        if (cancelRequested && failure == null) failure = new CancelledError();
        Action<Exception> callback = completion;
        completion = null;
        isRunning = false;
        cancelRequested = false;
        if (worker != null)
        {
            try
            {
                worker.Dispose();
            }
            catch (Exception)
            {
            }
            worker = null;
        }
        if (savedSuppressAutoPlay.HasValue)
        {
            session.SupressAutoPlay = savedSuppressAutoPlay.Value;
            savedSuppressAutoPlay = null;
        }
        if (callback != null) scheduler.ScheduleNow(() => callback(failure));
    }

    /// <summary>
    /// Returns false when nothing is running; otherwise it reports whether the timeout has elapsed
    /// since Run reset the gate.
    /// </summary>
    public bool WaitForCompletion(TimeSpan timeout)
    {
        lock (syncRoot)
        {
            if (!isRunning) return false;
            return loadTimeout.HasElapsed(timeout);
        }
    }

    sealed class LoadCallbacks : MotionCaptureSession.ISessionCallbacks
    {
        readonly VideoLoadOperation owner;

        public LoadCallbacks(VideoLoadOperation owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A missing video aborts the import with an error when the operation is ready. Otherwise
        /// the video is skipped and the load goes on without it.
        /// </summary>
        public MotionCaptureSession.ImportResult Evaluate(MotionProject project)
        {
            if (FileExists(project.VideoFilePath)) return MotionCaptureSession.ImportResult.Continue;
            lock (owner.syncRoot)
            {
                if (owner.GetIsReady())
                {
                    owner.Complete(new IOException(ResourceStrings4.GetString(-194561313) + project.VideoFilePath));
                    return MotionCaptureSession.ImportResult.Abort;
                }
                return MotionCaptureSession.ImportResult.Skip;
            }
        }

        public bool CanProceed(string path)
        {
            return true;
        }

        public bool Confirm(string path)
        {
            // Completes with an IOException, and the false return tells the session not to
            // continue.
            owner.Complete(new IOException(string.Format(LocalizedStrings3.GetResourceText12(), path)));
            return false;
        }

        public void OnCompleted(bool success)
        {
            lock (owner.syncRoot)
            {
                owner.Complete(null);
            }
        }

        public void OnFailed(Exception error)
        {
            lock (owner.syncRoot)
            {
                owner.Complete(error);
            }
        }
    }
}
