/*
 * Runs a list of project items one after another on a WPF dispatcher, building a sequence of steps
 * for each item and recording a status and message on the item when it finishes. PrepareNextItem
 * builds and runs a job for the item at CurrentIndex and passes Cancel as the completion callback.
 * Cancel either moves on to the next item (null error) or marks the item and ends the batch. A
 * repeating tick timer raises change notifications and checks a stopwatch so the batch can be
 * cancelled after a stall. All scheduled work is posted to the dispatcher at SystemIdle priority,
 * so it runs behind higher-priority UI work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using cytaRia;
using evveTix.Batch.Model;

public sealed class BatchProcessor : INotifyPropertyChanged
{
    /// <summary>
    /// The priority level used by the scheduler and the tick timer.
    /// </summary>
    public static readonly DispatcherPriority IdlePriority = DispatcherPriority.SystemIdle;

    /// <summary>
    /// Stall limit used by OnElapsedCalculatorTick: once more than 30 seconds of stopwatch time
    /// pass after the recorded timeout mark, the current item is cancelled.
    /// </summary>
    private static readonly TimeSpan maxIdleTime = TimeSpan.FromSeconds(30);

    private readonly ProjectItemList items;
    private readonly DispatcherScheduler scheduler;
    private readonly MotionCaptureSession session;
    private readonly Func<string, bool> getCurrentFileIsOpen;
    private readonly Stopwatch elapsed = new Stopwatch();
    private readonly IEventSubscriber elapsedCalculator;
    /// <summary>
    /// Index of the item being processed; it reaches ItemsCount once every item has been handled.
    /// </summary>
    private int currentIndex;
    private SequentialTaskGroup currentJob;
    /// <summary>
    /// Stopwatch reading taken when the current job last reported completion in a tick; null until
    /// then. Cancel also reads it to tell a stall from a user cancel.
    /// </summary>
    private TimeSpan? timeout;
    private EventHandler ended;
    private object userState;
    private bool? lastResult;
    private PropertyChangedEventHandler propertyChanged;

    /// <summary>
    /// The three checked arguments must be non-null, while getCurrentFileIsOpen may be null and is
    /// tested before use in SetBonesMapping.
    /// </summary>
    internal BatchProcessor(ProjectItemList items, Dispatcher dispatcher, MotionCaptureSession session, Func<string, bool> getCurrentFileIsOpen)
    {
        if (items == null)  throw new ArgumentNullException(ResourceStrings4.GetString(-194562088));
        if (dispatcher == null)    throw new ArgumentNullException(ResourceStrings4.GetString(-194562093));
        if (session == null)   throw new ArgumentNullException(ResourceStrings4.GetString(-194562066));

        this.items              = items;
        this.scheduler          = new DispatcherScheduler(dispatcher);
        this.session            = session;
        this.getCurrentFileIsOpen = getCurrentFileIsOpen;
        // Tick source with a 3-second interval; its handler raises change notifications and checks
        // for stalls.
        this.elapsedCalculator  = scheduler.ScheduleAfter(TimeSpan.FromSeconds(3));
        this.elapsedCalculator.AddChangedHandler(this.OnElapsedCalculatorTick);
    }


    public int ItemsCount
    {
        get { return this.items.Items.Count; }
    }

    public int CurrentItemNumber
    {
        // Gives a one-based position capped at the count. For example, with 3 items, index 0 shows
        // 1, and index 3 (after the last item) shows 3 rather than 4.
        get { return Math.Min(this.ItemsCount, this.CurrentIndex + 1); }
    }

    public string CurrentAction
    {
        // Empty when no job has been created yet.
        get { return this.CurrentJob == null ? string.Empty : this.CurrentJob.Name; }
    }

    public string FormattedElapsed
    {
        get { return Formatter.RoundTimeSpan(this.elapsed.Elapsed); }
    }



    private int CurrentIndex
    {
        get { return this.currentIndex; }
        set
        {
            // Notifies only on a real change, so setting the same index raises nothing.
            if (value != this.currentIndex)
            {
                this.currentIndex = value;
                this.NotifyPropertyChanged(ResourceStrings4.GetString(-194562055));
            }
        }
    }

    /// <summary>
    /// If operation still running then it contains the current job
    /// </summary>
    private SequentialTaskGroup CurrentJob
    {
        get { return this.currentJob; }
        set
        {
            // Moves the stopped listener from the old job to the new one, so only the current job
            // can raise this notification and a replaced job is no longer referenced by its
            // handler.
            if (!ReferenceEquals(value, this.currentJob)) 
            {
                if (this.currentJob != null) 
                   this.currentJob.RemoveStoppedListener(this.OnCurrentJobStopped);

                this.currentJob = value;

                if (this.currentJob != null)
                    this.currentJob.AddStoppedListener(this.OnCurrentJobStopped);
                // Uses the same property name as OnCurrentJobStopped, so views refresh both when
                // the job changes and when it stops.
                this.NotifyPropertyChanged(ResourceStrings4.GetString(-194562559));
            }
        }
    }

    private void OnCurrentJobStopped(object sender, EventArgs e)
    {
        this.NotifyPropertyChanged(ResourceStrings4.GetString(-194562559));
    }

    public void AddFinishedHandler(EventHandler value)
    {
        // Lock-free add: combine with the delegate read, then publish with CompareExchange. If
        // another thread changed the field in between, the returned value differs and the loop
        // retries with it.
        EventHandler oldEvent = this.ended;
        EventHandler newEvent;
        do
        {
            newEvent = oldEvent;
            var expectedEvent = (EventHandler)Delegate.Combine(newEvent, value);
            oldEvent = Interlocked.CompareExchange(ref this.ended, expectedEvent, newEvent);
        } while (!ReferenceEquals(oldEvent, newEvent));
    }

    public void RemoveFinishedHandler(EventHandler value)
    {
        // Same retry loop as AddFinishedHandler, but removing the handler.
        EventHandler oldEvent = this.ended;
        EventHandler newEvent;
        do
        {
            newEvent = oldEvent;
            var expectedEvent = (EventHandler)Delegate.Remove(newEvent, value);
            oldEvent = Interlocked.CompareExchange(ref this.ended, expectedEvent, newEvent);
        } while (!ReferenceEquals(oldEvent, newEvent));
    }

    public void LogStarted()
    {
        ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "U:%G=Yd(KD", new object[] { this });
    }

    private void OnMessage(object sender, MessageDialog.MessageEventArgs e)
    {
        // Turns a dialog message into a failure of the current item: Cancel marks it Error with
        // this text and ends the batch.
        this.Cancel(new ApplicationException(e.Message));
    }

    private void PrepareNextItem()
    {
        // When the index has passed the last item (or the list is empty), the batch ends with no
        // error.
        if (this.CurrentIndex >= this.ItemsCount)
        {
            this.End(null);
            return;
        }

        var job = this.CreateJob(this.GetExportItem());
        this.CurrentJob = job;
        // Cancel is the completion callback: a null error advances to the next item, and an error
        // ends the batch.
        job.Run(this.Cancel);
    }

    private void Cancel(Exception error)
    {
        // The end time is stamped whatever the outcome; item is null when the index is already out
        // of range.
        var item = this.GetExportItem();
        if (item != null)
        {
            item.SetEndTime(DateTime.Now);
        }

        if (error != null)
        {
            // Strips reflection wrappers so the stored message is the underlying error's.
            while (error is TargetInvocationException)
            {
                error = error.InnerException;
            }

            if (item != null)
            {
                if (error is CancelledError)
                {
                    // A CancelledError after a completion mark has been recorded counts as an
                    // Error (the tick-driven stall path); without the mark it counts as a user
                    // cancel.
                    if (this.timeout.HasValue)
                    {
                        item.Status = BatchItemStatus.Error;
                        item.Message = ResourceStrings4.GetString(-194562539);
                    }
                    else
                    {
                        item.Status = BatchItemStatus.Canceled;
                        item.Message = ResourceStrings4.GetString(-194562479);
                    }
                }
                else
                {
                    item.Status = BatchItemStatus.Error;
                    item.Message = error.Message;
                }

            }
            this.End(error);
        }
        else
        {
            if (item != null)
            {
                item.Status = BatchItemStatus.Done;
                item.Message = string.Empty;
            }

            // Advancing the index raises a change notification before the next job starts; the
            // next call recurses through PrepareNextItem until the list is done or an error
            // occurs.
            var currentIndex = this.CurrentIndex;
            this.CurrentIndex = currentIndex + 1;

            this.PrepareNextItem();
        }
    }

    private void End(Exception exception)
    {
        ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "M7'e$Yd(KP", new object[] { this, exception });
    }

    public void LogCompleted()
    {
        ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "&[f'VYd(KG", new object[] { this });
    }

    private ProjectBatchItem GetExportItem()
    {
        // Returns null outside 0..ItemsCount-1. For example, with 2 items, index 2 gives null.
        int current = this.CurrentIndex;

        if (current < 0 || current >= this.ItemsCount)
            return null;
        return this.items.Items[current];
    }

    /// <summary>
    /// Occurs when a property value has changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            // Same lock-free compare-and-swap loop as AddFinishedHandler, applied to the property
            // changed handlers.
            PropertyChangedEventHandler oldEvent = this.propertyChanged;
            PropertyChangedEventHandler newEvent;
            do
            {
                newEvent = oldEvent;
                PropertyChangedEventHandler expectedEvent = (PropertyChangedEventHandler)Delegate.Combine(newEvent, value);
                oldEvent = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, expectedEvent, newEvent);
            } while (!object.ReferenceEquals(oldEvent, newEvent));
        }
        remove
        {
            PropertyChangedEventHandler oldEvent = this.propertyChanged;
            PropertyChangedEventHandler newEvent;
            do
            {
                newEvent = oldEvent;
                PropertyChangedEventHandler expectedEvent = (PropertyChangedEventHandler)Delegate.Remove(newEvent, value);
                oldEvent = Interlocked.CompareExchange(ref this.propertyChanged, expectedEvent, newEvent);
            } while (!object.ReferenceEquals(oldEvent, newEvent));
        }
    }

    /// <summary>
    /// Raises the property changed event.
    /// </summary>
    /// <param name="propertyName">The name of the property which has changed value.</param>
    /// <exception cref="ArgumentNullException">If the property name is null or empty</exception>
    private void NotifyPropertyChanged(string propertyName)
    {
        // Rejects null or empty names instead of raising a notification that would mean every
        // property changed.
        if (string.IsNullOrEmpty(propertyName))
            throw new ArgumentNullException(ResourceStrings4.GetString(-194562439));

        // Copying the field to a local keeps a concurrent removal from nulling it between the
        // check and the call.
        PropertyChangedEventHandler propertyChangedHandler = this.propertyChanged;
        if (propertyChangedHandler != null)
            propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
    }

    private SequentialTaskGroup CreateJob(ProjectBatchItem item)
    {
        // Items that are null, invalid or already Done get an empty step list, so the group holds
        // no work for them.
        ITaskRunner[] steps = new ITaskRunner[0];
        // Steps run in this order: load the input project, wait for the initial frame, set the
        // region of interest, apply mapping keys, then a file source, the frame runner and a
        // second file source, both file sources using the same output path.
        if (item != null && item.IsValid && item.Status != BatchItemStatus.Done)
        {
            item.SetStartTime(DateTime.Now);

            var loadOperation = new VideoLoadOperation(this.session, this.scheduler);
            loadOperation.SetFilePath(item.InputProjectPathname);
            loadOperation.SetIsReady(item.GetDocument().IsReadOnly());

            var frameWaiter = new FrameWaiter(this.session, this.scheduler);
            frameWaiter.SetTargetFrame(item.InitialFrame);

            var rangeStep = new LockedCompletionSource(this.scheduler);
            // The lambdas capture the item, so start and end frames are read when the step runs,
            // not when the job is built.
            rangeStep.SetCompletedCallback(() => this.SetRegionOfInterest(item.GetStartFrame(), item.GetEndFrame()));
            rangeStep.Name = ResourceStrings4.GetString(-194562444);

            var mappingStep = new LockedCompletionSource(this.scheduler);
            mappingStep.SetCompletedCallback(() => this.SetBonesMapping(item.GetDocument(), item.customLimits));
            mappingStep.Name = ResourceStrings4.GetString(-194562409) + item.GetDocument().Name;

            var firstSource = new FileMotionSource(this.session, this.scheduler);
            firstSource.AssignFilePath(item.GetOutputFullPathname());

            var frameRunner = new FrameTaskRunner(this.session, this.scheduler);
            frameRunner.SetTask(item.GetDocument());

            var lastSource = new FileMotionSource(this.session, this.scheduler);
            lastSource.AssignFilePath(item.GetOutputFullPathname());

            steps = new ITaskRunner[] { loadOperation, frameWaiter, rangeStep, mappingStep, firstSource, frameRunner, lastSource };
        }
        return new SequentialTaskGroup(this.scheduler, steps);
    }

    private void SetRegionOfInterest(int firstFrame, int lastFrame)
    {
        // Both bounds must lie in 0..FramesCount-1. For example, with 100 frames, a last frame of
        // 100 throws with that number appended to the message.
        if (firstFrame < 0 || firstFrame >= this.session.FramesCount)
            throw new ApplicationException(ResourceStrings4.GetString(-194562378) + firstFrame.ToString());

        if (lastFrame < 0 || lastFrame >= this.session.FramesCount)
            throw new ApplicationException(ResourceStrings4.GetString(-194562313) + lastFrame.ToString());


        this.session.Project.RegionOfInterest.SetBeginFrame(firstFrame);
        this.session.Project.RegionOfInterest.SetEndFrame(lastFrame);
    }

    private void SetBonesMapping(INamedItem document, IList<StoreKey> keys)
    {
        // The callback's boolean result is discarded; it is only invoked for its effect with the
        // document description.
        if (document != null && getCurrentFileIsOpen != null)
        {
            getCurrentFileIsOpen(document.GetDescription());
        }

        foreach (var key in keys)
        {
            // Null keys are skipped. Any key whose TryRemove returns false stops the step with an
            // error naming its formatter and resolved value.
            if (key != null && !key.TryRemove(this.session))
                throw new ApplicationException(ResourceStrings4.GetString(-194563790) + key.Formatter.Name + ResourceStrings4.GetString(-194563729) + key.Resolve());
        }
    }

    private void OnElapsedCalculatorTick(object sender, EventArgs e)
    {
        // Raised on every tick so bound views re-read their values.
        this.NotifyPropertyChanged(ResourceStrings4.GetString(-194563720));
        var lastProgress = this.timeout;
        if (lastProgress.HasValue)
        {
            // For example, with a mark at 40 s and a stopwatch reading of 71 s, the gap of 31 s
            // exceeds 30 s and the item is cancelled as a stall.
            if (this.elapsed.Elapsed - lastProgress.Value > maxIdleTime)
            {
                this.Cancel(new CancelledError());
                return;
            }
        }
        var job = this.CurrentJob;
        // When the job reports completion for the current time, the stopwatch reading becomes the
        // new mark that the stall check measures from.
        if (job != null && job.WaitForCompletion(this.elapsed.Elapsed))
        {
            this.timeout = this.elapsed.Elapsed;
            this.LogCompleted();
        }
    }

    private sealed class DispatcherScheduler : IScheduler
    {
        private readonly Dispatcher dispatcher;

        public DispatcherScheduler(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public void ScheduleNow(Action action)
        {
            // Posts without waiting, so the action runs later on the dispatcher thread, behind
            // higher-priority work.
            this.dispatcher.BeginInvoke(action, IdlePriority, Array.Empty<object>());
        }

        public IEventSubscriber ScheduleAfter(TimeSpan interval)
        {
            // Each call creates a separate timer that stays stopped until Initialize is called.
            return new TickTimer(this.dispatcher, interval);
        }
    }

    private sealed class TickTimer : IEventSubscriber
    {
        private readonly DispatcherTimer timer;
        private EventHandler changed;

        public TickTimer(Dispatcher dispatcher, TimeSpan interval)
        {
            // Created disabled, so ticks start only after Initialize.
            this.timer = new DispatcherTimer(IdlePriority, dispatcher) { IsEnabled = false, Interval = interval };
            this.timer.Tick += this.OnTimerTick;
        }

        public void Initialize()
        {
            this.timer.Start();
        }

        public void Shutdown()
        {
            this.timer.Stop();
        }

        public void AddChangedHandler(EventHandler value)
        {
            // Same lock-free compare-and-swap loop as in the outer class.
            EventHandler oldEvent = this.changed;
            EventHandler newEvent;
            do
            {
                newEvent = oldEvent;
                var expectedEvent = (EventHandler)Delegate.Combine(newEvent, value);
                oldEvent = Interlocked.CompareExchange(ref this.changed, expectedEvent, newEvent);
            } while (!ReferenceEquals(oldEvent, newEvent));
        }

        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler oldEvent = this.changed;
            EventHandler newEvent;
            do
            {
                newEvent = oldEvent;
                var expectedEvent = (EventHandler)Delegate.Remove(newEvent, value);
                oldEvent = Interlocked.CompareExchange(ref this.changed, expectedEvent, newEvent);
            } while (!ReferenceEquals(oldEvent, newEvent));
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Forwards the timer's tick to subscribers, using this wrapper as the sender.
            EventHandler handler = this.changed;
            if (handler != null)
                handler(this, e);
        }
    }
}
