/*
 * Runs a frame-by-frame tracking pass over the session's frames on the WPF dispatcher, going
 * forward or in reverse. Flush clears the per-frame flags, sets the start frame and begins the
 * pass, and work is then queued through DispatchNextFrame. Each ProcessBatch call steps Timeline
 * until it is ready, the pass is paused or the batch time budget runs out, and queues itself again
 * if needed. When a frame is ready, its pose is written through the subclass's ApplyPose, and
 * TryAdvanceFrame either moves to the next frame or ends the pass through OnStarted. Redraws are
 * throttled by RedrawStopwatch, and dispatch priority alternates between SystemIdle and Normal.
 */
using cytaRia;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.ModelData;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

internal abstract class AnimationPlayerBase2 : FrameProgressTracker, IDisposable
{
    protected SessionSnapshot SceneController;
    protected ParticleSimulator Timeline;
    protected TimeSpan RedrawInterval;
    protected Stopwatch RedrawStopwatch;
    protected TimeSpan ElevateDelay;
    protected TimeSpan IdleDelay;
    protected Stopwatch PriorityStopwatch;
    protected DispatcherPriority CurrentPriority;
    protected bool IsForward;

    protected readonly TimeSpan MaxBatchDuration;
    protected readonly Stopwatch BatchStopwatch;
    /// <summary>
    /// Kept in a field so each BeginInvoke reuses one delegate for ProcessBatch instead of building
    /// a new one per dispatch.
    /// </summary>
    protected readonly Action PumpCallback;

    protected abstract void ApplyPose(PoseStore poseStore, Pose3D pose);

    protected abstract Pose3D ReadPose();

    public AnimationPlayerBase2(MotionCaptureSession session) : base(session, true)
    {
        SceneController = new SessionSnapshot(session.Scene);
        IdleDelay = TimeSpan.FromSeconds(0.3);
        ElevateDelay = TimeSpan.FromSeconds(0.01);
        CurrentPriority = DispatcherPriority.SystemIdle;
        PriorityStopwatch = new Stopwatch();

        RedrawInterval = TimeSpan.FromSeconds(0.25);
        RedrawStopwatch = new Stopwatch();
        IsForward = true;
        BatchStopwatch = new Stopwatch();
        MaxBatchDuration = TimeSpan.FromSeconds(0.2);
        PumpCallback = new Action(ProcessBatch);

        refreshFrameThreshold = 900;
        _currentBackgroundThreadFrame = 0;
        _currentMainThreadFrame = 0;
        lastRealtimerRenderTimeStamp = DateTime.MinValue;
    }

    internal override int GetExtraCount()
    {
        // One frame step in the playback direction: +1 forward and -1 in reverse, the same step
        // GetNextFrame uses.
        return IsForward ? 1 : -1;
    }

    public virtual void Initialize2()
    {
        // Must run before Flush, which loops over this array; it holds one flag per session frame.
        processedFrames = new bool[context.FramesCount];
        SceneController.LoadFromSession(context.Scene);
    }

    public override void Flush()
    {
        base.Flush();
        OnStart();

        SetRunning(true);
        SetPaused(false);
        // Clearing the flags lets a repeated pass start with no frame marked as processed.
        for (int i = 0; i < processedFrames.Length; i++)
        {
            processedFrames[i] = false;
        }

        // Forward passes start at BeginFrame and reverse passes start at EndFrame; the context
        // frame is set as well, so the scene shows the starting frame.
        currentFrame = IsForward ? BeginFrame : EndFrame;
        context.CurrentFrame = currentFrame;

        AddCompleted(new EventHandler<FramesPerSecondEventArgs>(OnFramesPerSecondChanged));
        RefreshIfNeeded(true);
    }

    protected override void OnStart()
    {
        SetTrackDirection();
        PriorityStopwatch.Start();
        ResetTimers();
        context.Evaluations = 0;
        context.EvaluationsPerSecond = 0;
        this.RedrawStopwatch.Start();
        // Property-changed notifications stay suppressed while tracking; they are turned back on
        // after each throttled redraw and again when the pass ends in OnStarted.
        context.SuppressPropertyChangedForTracking = true;
    }

    protected void SetTrackDirection()
    {
        context.GetVideoPlayer()?.Reset();
        context.GetVideoPlayer()?.SelectVideo(IsForward ? 1 : -1);
    }

    protected void RefreshTrack()
    {
        context.GetVideoPlayer()?.Reset();
    }

    /// <summary>
    /// Runs at the end of a pass, from TryAdvanceFrame: it clears the preview pose, draws once,
    /// autosaves and drops the running and paused state.
    /// </summary>
    protected override void OnStarted()
    {
        RefreshTrack();
        ResetTrack();
        HideProgress();
        PriorityStopwatch.Stop();
        context.Character3D.PoseToShow = null;
        context.Scene.DrawAndPresent();
        context.AutoSaveProject();
        SetRunning(false);
        SetPaused(false);
        context.SuppressPropertyChangedForTracking = false;
    }

    protected virtual void ResetTrack()
    {
        context.ApplyFilterPasses();
    }

    protected override void Run()
    {
        DispatchNextFrame();
    }

    protected virtual void DispatchNextFrame()
    {
        context.Dispatcher.BeginInvoke(GetDispatcherPriority(), PumpCallback);
    }

    protected virtual void ProcessBatch()
    {
        BatchStopwatch.Start();
        TimeSpan backgroundTime = TimeSpan.Zero;
        // Steps Timeline repeatedly within one dispatcher callback, stopping once it is ready, the
        // pass is paused or MaxBatchDuration (0.2 s) has passed, so a callback hands control back
        // to the UI soon after the budget.
        do
        {
            Timeline.Clear();
            backgroundTime = BatchStopwatch.Elapsed;
            // An intermediate redraw is attempted only while progress is above 75 and below 90,
            // and FlushRedraw still skips it unless RedrawInterval has passed.
            if (Timeline.GetProgress() < 90)
            {
                if (Timeline.GetProgress() > 75)
                {
                    FlushRedraw();
                }
            }
        }
        while (!Timeline.IsReady() && !IsPaused() && backgroundTime < MaxBatchDuration);
        // The stopwatch is reset rather than just stopped, so the next callback measures its own
        // budget from zero.
        BatchStopwatch.Reset();

        if (Timeline.IsReady())
        {
            ApplyCurrentPose();
        }
        // An exhausted Timeline gets one more redraw, which is still subject to the redraw
        // throttle.
        if (Timeline.IsExhausted())
        {
            FlushRedraw();
        }

        // A ready frame or a pause ends this chain of callbacks; otherwise the same frame
        // continues in a newly queued callback at the current priority.
        if (Timeline.IsReady() || IsPaused())
        {
            FlushRenderingFlags();
            return;
        }
        DispatchNextFrame();
    }

    protected virtual void ApplyCurrentPose()
    {
        Pose3D pose = ReadPose();
        if (pose == null)
        {
            return;
        }
        // The pose is written into the current-frame store of the selected character.
        PoseStore poseStore = context.CharacterMocaps[SceneController.SelectedCharacterIndex].CurrentFrameData();
        ApplyPose(poseStore, pose);
    }

    protected virtual void FlushRenderingFlags()
    {
        if (!IsPaused())
        {
            RefreshIfNeeded(false);
        }
        TryAdvanceFrame();
    }

    protected virtual int GetNextFrame()
    {
        if (IsForward)
        {
            return (currentFrame + 1);
        }
        return (currentFrame - 1);
    }

    protected virtual bool TryAdvanceFrame()
    {
        if (!IsPaused())
        {
            // Forward passes stop at EndFrame or at the last session frame, whichever comes first;
            // for example, with 100 frames and EndFrame 120 the last frame reached is 99. Reverse
            // passes stop at BeginFrame or at frame 0.
            if ((IsForward && context.CurrentFrame < EndFrame && context.CurrentFrame < context.FramesCount - 1) || (!IsForward && context.CurrentFrame > BeginFrame && context.CurrentFrame > 0))
            {
                currentFrame = GetNextFrame();
                context.CurrentFrame = currentFrame;
                context.SuppressPropertyChangedForTracking = true;
                return true;
            }
        }
        // Reached when the pass is paused or there is no further frame, so the pass is finished.
        OnStarted();
        RaiseTickedIfRunning();
        return false;
    }

    protected virtual void FlushRedraw()
    {
        // With a 0.25 s interval, calls made within 0.25 s of the last redraw do nothing; the
        // stopwatch restarts only after a redraw actually happens.
        if (RedrawStopwatch.Elapsed > RedrawInterval)
        {
            Timeline.FinishGeneration();
            ApplyCurrentPose();
            context.Scene.DrawAndPresent();
            RedrawStopwatch.Restart();

            UpdateProgress();
            context.SuppressPropertyChangedForTracking = false;
        }
    }

    protected override DispatcherPriority GetDispatcherPriority()
    {
        // Priority switches only when this method is called: after more than 10 ms at SystemIdle
        // it becomes Normal, and after more than 300 ms at Normal it drops back to SystemIdle,
        // restarting the stopwatch at each switch. For example, a call 12 ms after entering
        // SystemIdle returns Normal, and later calls keep returning Normal until 300 ms have
        // passed.
        TimeSpan current_dt = this.PriorityStopwatch.Elapsed;
        if (CurrentPriority == DispatcherPriority.SystemIdle)
        {
            if (current_dt > ElevateDelay)
            {
                CurrentPriority = DispatcherPriority.Normal;
                this.PriorityStopwatch.Restart();
            }
        }else if (current_dt > IdleDelay)
        {
            CurrentPriority = DispatcherPriority.SystemIdle;
            this.PriorityStopwatch.Restart();
        }
        return CurrentPriority;
    }

    public virtual void Dispose()
    {
        // Only Timeline is released here.
        DisposableHelper.SafeDispose(Timeline);
    }

    /// <summary>
    /// Registered in Flush; it redraws the scene each time the frames-per-second event fires.
    /// </summary>
    private void OnFramesPerSecondChanged(object sender, FramesPerSecondEventArgs e)
    {
        context.Scene.DrawAndPresent();
    }
}
