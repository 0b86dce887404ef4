/*
 * Loads a motion file into a capture session as a cancellable task that reports through a
 * callback. Run checks the file and stops tracking. It then polls through the scheduler until the
 * session is idle, and at that point a BackgroundWorker passes the path to the session. Start asks
 * for cancellation. mLockObj guards every mutable field, mIsServicing marks a load in progress
 * from Run until Complete, and Complete resets the state and posts the callback through the
 * scheduler at most once per Run.
 */
using System;
using System.ComponentModel;
using System.IO;

/// <summary>
///   Service to control the asynchronous loading of a motion file
///   into a capture session.
/// </summary>
internal sealed class FileMotionSource : ITaskRunner
{
    private readonly MotionCaptureSession mCharacter;
    private readonly IScheduler mAsyncTask;
    /// <summary>
    /// Reset at the start of each Run, and WaitForCompletion checks against it.
    /// </summary>
    private readonly ThrottleGate mCommandTimeOut = new ThrottleGate(TimeSpan.FromMinutes(5));
    /// <summary>
    /// Monitor locks are reentrant, so a method that holds this lock can call GetFilePath without
    /// blocking itself.
    /// </summary>
    private readonly object mLockObj = new object();
    private BackgroundWorker mBackgroundWorker;
    private string mFileName;
    private Action<Exception> mCallback;
    /// <summary>
    /// Set from Run until Complete. AssignFilePath and Run throw while it is set, and scheduled or
    /// worker code that finds it cleared returns without acting.
    /// </summary>
    private bool mIsServicing;
    /// <summary>
    /// Set by Start while the worker is busy. While it is set, Complete turns a null error into
    /// CancelledError.
    /// </summary>
    private bool mIsCancellationRequested;

    /// <summary>
    ///   Initialize the service with the session that uses the service.
    /// </summary>
    /// <param name="character">The session that uses the service. Cannot be null.</param>
    /// <param name="asyncTask">The dispatcher to the main thread. Cannot be null.</param>
    public FileMotionSource(MotionCaptureSession character, IScheduler asyncTask)
    {
        if (character == null) { throw new ArgumentNullException("character"); }
        if (asyncTask == null) { throw new ArgumentNullException("asyncTask"); }

        mCharacter = character;
        mAsyncTask = asyncTask;
    }

    public string GetFilePath()
    {
        lock (mLockObj)
        {
            return this.mFileName;
        }
    }

    public void AssignFilePath(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException("fileName");
        }
        if (!Path.IsPathRooted(fileName))
        {
            throw new ArgumentException("\"{0}\" is not an absolute path");
        }

        lock (this.mLockObj)
        {
            // The path cannot change while a load is in progress.
            CheckNotServicingMonitorLockHeld();
            this.mFileName = fileName;
        }
    }

    /// <summary>
    /// Callers must already hold mLockObj.
    /// </summary>
    private void CheckNotServicingMonitorLockHeld()
    {
        if (this.mIsServicing)
        {
            throw new InvalidOperationException("Last service is not completed");
        }
    }

    public string Name
    {
        get
        {
            // For a rooted path ending in "\take1" this gives "Loading take1...".
            return string.Format("Loading {0}...", Path.GetFileName(this.GetFilePath()));
        }
    }

    public void Run(Action<Exception> callback)
    {
        lock (this.mLockObj)
        {
            this.CheckNotServicingMonitorLockHeld();
            this.mIsServicing = true;
            this.mIsCancellationRequested = false;
            this.mCallback = callback;
            this.mCommandTimeOut.Reset();

            // If the path fails the project-file extension check, the run ends at once with an
            // IOException, and the callback still arrives through the scheduler rather than inside
            // this call.
            if (!MotionProject.IsProjectFileExtension(this.GetFilePath(), false))
            {
                this.Complete(new IOException("File not found: " + this.GetFilePath()));
                return;
            }

            // Tracking is stopped before the first poll so the session can become idle.
            this.mCharacter.StopTracking();
            this.DispatchThenResume();
        }
    }

    /// <summary>
    /// Posts a check to the scheduler. It returns if the run has already ended, ends with
    /// CancelledError if cancellation was asked for, and stops tracking again and posts itself
    /// while the session is still playing or processing. Otherwise it starts the worker.
    /// </summary>
    private void DispatchThenResume()
    {
        this.mAsyncTask.ScheduleNow(() =>
        {
            lock (this.mLockObj)
            {
                if (!this.mIsServicing)
                {
                    return;
                }
                if (this.mIsCancellationRequested)
                {
                    // Complete turns this null error into CancelledError because the flag is set.
                    this.Complete(null);
                }
                else if (this.mCharacter.IsPlayingOrProcessing)
                {
                    this.mCharacter.StopTracking();
                    this.DispatchThenResume();
                }
                else
                {
                    // The worker is kept so that Start can see whether it is busy and Complete can
                    // dispose it.
                    this.mBackgroundWorker = new BackgroundWorker();
                    this.mBackgroundWorker.DoWork += this.BackgroundWorkerDoWorkHandler;
                    this.mBackgroundWorker.RunWorkerCompleted += this.BackgroundWorkerRunWorkerCompletedHandler;
                    this.mBackgroundWorker.RunWorkerAsync();
                }
            }
        });
    }

    /// <summary>
    /// Runs on a worker thread and holds mLockObj for the whole notification, so Start and the
    /// other locked members wait until it returns.
    /// </summary>
    private void BackgroundWorkerDoWorkHandler(object sender, DoWorkEventArgs e)
    {
        lock (this.mLockObj)
        {
            if (!this.mIsServicing)
            {
                return;
            }
            if (this.mIsCancellationRequested)
            {
                this.Complete(null);
            }
            else
            {
                // Any exception thrown here arrives as e.Error in the completed handler.
                this.mCharacter.NotifyNamedChange(this.GetFilePath());
            }
        }
    }

    /// <summary>
    /// If Complete already ran inside DoWork, the callback is gone and this call only resets state
    /// that is already cleared.
    /// </summary>
    private void BackgroundWorkerRunWorkerCompletedHandler(object sender, RunWorkerCompletedEventArgs e)
    {
        lock (this.mLockObj)
        {
            if (e.Cancelled)
            {
                this.Complete(new CancelledError());
            }
            else
            {
                this.Complete(e.Error);
            }
        }
    }

    /// <summary>
    /// Asks for cancellation of the current load rather than starting one.
    /// </summary>
    public void Start()
    {
        lock (this.mLockObj)
        {
            if (this.mBackgroundWorker != null && this.mBackgroundWorker.IsBusy)
            {
                // The load is not interrupted. DoWork's check or Complete sees the flag, and
                // Complete then reports CancelledError even when the work succeeded.
                this.mIsCancellationRequested = true;
            }
            else if (this.mIsServicing)
            {
                // No worker is running yet, so the run ends now, and the pending poll finds
                // mIsServicing false and returns.
                this.Complete(new CancelledError());
            }
        }
    }

    public bool IsRunning()
    {
        lock (this.mLockObj)
        {
            return this.mIsServicing;
        }
    }

    /// <summary>
    /// Must be called with mLockObj held.
    /// </summary>
    private void Complete(Exception error)
    {
        if (this.mIsCancellationRequested && error == null)
        {
            error = new CancelledError();
        }

        // The callback is taken and cleared, so at most one Complete per run delivers it.
        Action<Exception> callback = this.mCallback;
        this.mCallback = null;
        this.mIsServicing = false;
        this.mIsCancellationRequested = false;

        if (this.mBackgroundWorker != null)
        {
            // Disposal failures are ignored so that the callback is still posted.
            try
            {
                this.mBackgroundWorker.Dispose();
            }
            catch
            {
            }
            this.mBackgroundWorker = null;
        }

        if (callback != null)
        {
            // Posting through the scheduler runs the callback outside this lock and after the
            // state is reset, so the callback may call Run again.
            this.mAsyncTask.ScheduleNow(() => callback(error));
        }
    }

    /// <summary>
    /// Returns false when no load is running. Otherwise it returns the gate's HasElapsed check for
    /// the given span, against the five-minute gate that Run reset.
    /// </summary>
    public bool WaitForCompletion(TimeSpan elapsedTime)
    {
        lock (this.mLockObj)
        {
            if (!this.mIsServicing)
            {
                return false;
            }
            return this.mCommandTimeOut.HasElapsed(elapsedTime);
        }
    }
}
