/*
 * Runs one task against a motion capture session and reports its end to a completion callback. Run
 * binds the task to the session and initializes a poll subscriber. Each poll tick checks whether
 * the session is still processing and, once it is not, finishes with no error. Start cancels a
 * running task by stopping tracking and finishing with a CancelledError. All state is guarded by
 * syncRoot, and Finish clears the completion callback and the running flag before handing the
 * callback to the scheduler, so a run reports at most once.
 */
using System;

internal sealed class FrameTaskRunner : ITaskRunner
    {
        /// <summary>
        /// Reset at the start of every Run and consulted by WaitForCompletion together with the
        /// session's current frame.
        /// </summary>
        private readonly ThrottleGate throttle = new ThrottleGate(TimeSpan.FromMinutes(15.0));

        private readonly MotionCaptureSession session;

        private readonly IScheduler scheduler;

        private readonly IEventSubscriber subscriber;

        private INamedItem task;

        private Action<Exception> completion;

        private bool running;

        private readonly object syncRoot = new object();

        public FrameTaskRunner(MotionCaptureSession session, IScheduler scheduler)
        {
            if (session == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194562568));
            }

            if (scheduler == null)
            {
                throw new ArgumentNullException(ResourceStrings4.GetString(-194562573));
            }

            this.session = session;
            this.scheduler = scheduler;
            // Poll source created once and reused across runs: Run initializes it and Finish shuts
            // it down.
            subscriber = scheduler.ScheduleAfter(TimeSpan.FromSeconds(2.0));
            subscriber.AddChangedHandler(OnPollTick);
        }

        public INamedItem GetTask()
        {
            lock (syncRoot)
            {
                return task;
            }
        }

        public void SetTask(INamedItem value)
        {
            lock (syncRoot)
            {
                // The task cannot be swapped while a run is in progress.
                EnsureNotRunning();
                task = value;
            }
        }

        private void EnsureNotRunning()
        {
            if (running)
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194563058));
            }
        }

        public string Name
        {
            get
            {
                lock (syncRoot)
                {
                    return task != null ? task.Name : ResourceStrings4.GetString(-194563034);
                }
            }
        }

        public void Run(Action<Exception> onCompleted)
        {
            lock (syncRoot)
            {
                EnsureNotRunning();
                if (task == null)
                {
                    // A run needs a task; the running flag is not yet set, so the runner stays
                    // idle.
                    throw new ArgumentNullException(ResourceStrings4.GetString(-194563018));
                }

                running = true;
                completion = onCompleted;
                throttle.Reset();
                try
                {
                    // A binding failure ends the run at once with that exception, and the poll
                    // source is never initialized.
                    task.Bind(session);
                }
                catch (Exception exception)
                {
                    Finish(exception);
                    return;
                }

                subscriber.Initialize();
            }
        }

        public void Start()
        {
            lock (syncRoot)
            {
                if (running)
                {
                    // Cancels only a run in progress; when idle, this does nothing.
                    session.StopTracking();
                    Finish(new CancelledError());
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsRunning()
        {
            lock (syncRoot)
            {
                return running;
            }
        }

        private void Finish(Exception error)
        {
            subscriber.Shutdown();
            Action<Exception> callback = completion;
            // Cleared before the callback is scheduled, so a later Finish finds no callback and
            // does not report a second time.
            completion = null;
            running = false;
            if (callback != null)
            {
                // The callback goes to the scheduler rather than being called here while syncRoot
                // is held.
                scheduler.ScheduleNow(delegate
                {
                    callback(error);
                });
            }
        }

        private void OnPollTick(object sender, EventArgs args)
        {
            lock (syncRoot)
            {
                if (!session.IsProcessing)
                {
                    // The session has stopped processing, so the run ends with a null error.
                    Finish(null);
                }
            }
        }

        public bool WaitForCompletion(TimeSpan timeout)
        {
            lock (syncRoot)
            {
                if (!running)
                {
                    // With no run in progress this returns false without consulting the throttle.
                    return false;
                }

                return throttle.HasElapsed(timeout, session.CurrentFrame);
            }
        }
    }
