/*
 * Runs a frame-by-frame tracking pass for one body part over a frame range, then cleans up the
 * result. OnStart, which Flush runs again, resets timers, turns off property notifications and
 * clears the chosen part's joint rotations in the first character's mocap. Each Run applies the
 * body-part pose to the current frame, feeds any raw pose into the height estimator, redraws on a
 * timer and moves to the next frame. When the range ends, OnStarted removes jitter, redraws and
 * resets state, while dispatcher priority alternates between SystemIdle and Normal over time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using App.Views;
using brideRo;
using evveTix.MotionCapture;
using SharpDX;

internal sealed class TrackingJob : FrameProgressTracker
{
    protected TimeSpan renderInterval;
    protected Stopwatch renderStopwatch;
    protected TimeSpan idleToNormalDelay;
    protected TimeSpan normalToIdleDelay;
    protected Stopwatch priorityStopwatch;
    protected DispatcherPriority currentPriority;

    private MotionCaptureSession.BodyPart bodyPart;
    protected SkeletonBasedBodyHeightEstimator height = new SkeletonBasedBodyHeightEstimator(true, 1d, 1.7f);

    private int filterPasses = 1;

    public TrackingJob(MotionCaptureSession session)
        : base(session, true)
    {
        normalToIdleDelay = TimeSpan.FromSeconds(0.3);
        idleToNormalDelay = TimeSpan.FromSeconds(0.01);
        currentPriority = DispatcherPriority.SystemIdle;
        priorityStopwatch = new Stopwatch();
        renderInterval = TimeSpan.FromSeconds(0.33);
        renderStopwatch = new Stopwatch();
    }

    public void SetBodyPart(MotionCaptureSession.BodyPart part)
    {
        bodyPart = part;
    }

    protected override void OnStart()
    {
        priorityStopwatch.Start();
        ResetTimers();
        context.Evaluations = 0;
        context.EvaluationsPerSecond = 0.0;
        renderStopwatch.Start();

        // Property-change notifications stay off while frames are processed. RefreshSceneIfDue
        // turns them back on at each redraw, and AdvanceFrame turns them off again.
        context.SuppressPropertyChangedForTracking = true;

        filterPasses = System.Math.Max(context.TrajectoryFilterPasses, PoseSmoother.ClassifyScene(context));

        // Only the first character's mocap is touched, so at least one must exist.
        var mocap = context.CharacterMocaps[0];

        // Body, or any other value, leaves the mocap joints as they are.
        switch (bodyPart)
        {
            case MotionCaptureSession.BodyPart.Head:
                FilterMocapJoints(context.HeadRelatedJoints, mocap);
                break;

            case MotionCaptureSession.BodyPart.Feet:
                FilterMocapJoints(context.FeetRelatedJoints, mocap);
                break;

            case MotionCaptureSession.BodyPart.Hands:
                FilterMocapJoints(context.HandsRelatedJoints, mocap);
                break;
        }
    }

    protected override string Caption
    {
        get
        {
            return GetCaption(bodyPart);
        }
    }

    public static string GetCaption(MotionCaptureSession.BodyPart part)
    {
        // Caption is a resource prefix followed by the enum member's name.
        return ResourceStrings4.GetString(-194620783) + part.ToString();
    }

    public override void Flush()
    {
        base.Flush();

        // Running OnStart again restarts the timers and clears the joint rotations again before
        // the pass starts over.
        OnStart();

        SetRunning(true);
        SetPaused(false);

        // Every frame is marked unprocessed and the position goes back to BeginFrame, so the whole
        // range is tracked again.
        for (int i = 0; i < processedFrames.Length; i++)
        {
            processedFrames[i] = false;
        }
        currentFrame = BeginFrame;

        context.CurrentFrame = currentFrame;

        AddCompleted(new EventHandler<FramesPerSecondEventArgs>(OnFramesPerSecond));
    }


    protected override void Run()
    {
        UpdateProgress();

        // The pose is applied before the raw pose is read and the scene may be redrawn.
        // AdvanceFrame comes last because it may end the run.
        AdjustBasedOnMocapHint(context, bodyPart, currentFrame);

        // A null frame, or a frame without a raw pose entry, adds nothing to the height estimate.
        PoseData3 mocapTDPose = GetTDPoseIfAny(context.Project.GetFrames()[currentFrame]);
        if (mocapTDPose != null)
        {
            height.RegisterPose(mocapTDPose);
        }

        RefreshSceneIfDue();

        AdvanceFrame();
    }

    private PoseData3 GetTDPoseIfAny(PoseStore frame)
    {
        if (frame == null)
        {
            return null;
        }

        // Only the Raw kind counts; other pose kinds in the frame are ignored.
        if (frame.GetPoseEntries().ContainsKey(PoseStore.DnnPoseKind.Raw))
        {
            return frame.GetPoseEntries()[PoseStore.DnnPoseKind.Raw].GetPoseData();
        }
        return null;
    }

    public static void AdjustBasedOnMocapHint(MotionCaptureSession session, MotionCaptureSession.BodyPart hint, int time)
    {
        switch (hint)
        {
            // head hint
            case MotionCaptureSession.BodyPart.Head:
                session.ApplyHeadPose(time, true);
                break;

            // feet hint
            case MotionCaptureSession.BodyPart.Feet:
                session.ApplyFeetPose(time, true, true, true);
                break;

            // hands hint
            case MotionCaptureSession.BodyPart.Hands:
                session.ApplyHandsPose(time, true, true, true);
                break;

            // Body, or any other value, falls back to full pose detection in the default refresh
            // mode.
            default:
                session.DetectPoses(time, MotionCaptureSession.PoseRefreshMode.Default);
                break;
        }
    }

    public static void SetJitterRemovalOptions(MotionProject project, MotionCaptureSession.BodyPart hint)
    {
        var options = project.GetOptions();
        // Body sets every segment to 2 and passes true to the constructor. A single part turns on
        // only its own segments: for example, Hands sets both arms to 2 and the torso, legs and
        // head to 0.
        var jitterOptions = new JitterRemovalOptions(hint == MotionCaptureSession.BodyPart.Body);
        jitterOptions.Torso = hint == MotionCaptureSession.BodyPart.Body ? 2 : 0;
        jitterOptions.LeftArm = hint == MotionCaptureSession.BodyPart.Hands || hint == MotionCaptureSession.BodyPart.Body ? 2 : 0;
        jitterOptions.RightArm = hint == MotionCaptureSession.BodyPart.Hands || hint == MotionCaptureSession.BodyPart.Body ? 2 : 0;
        jitterOptions.LeftLeg = hint == MotionCaptureSession.BodyPart.Feet || hint == MotionCaptureSession.BodyPart.Body ? 2 : 0;
        jitterOptions.RightLeg = hint == MotionCaptureSession.BodyPart.Feet || hint == MotionCaptureSession.BodyPart.Body ? 2 : 0;
        jitterOptions.Head = hint == MotionCaptureSession.BodyPart.Head || hint == MotionCaptureSession.BodyPart.Body ? 2 : 0;
        options.JitterRemovalOptions = jitterOptions;
    }

    public static void RemoveMocapJitter(MotionCaptureSession session, MotionCaptureSession.BodyPart hint, bool discardAllOthers)
    {
        // The project's current options are put back once both passes finish, so the caller's
        // settings are unchanged afterward.
        var oldOptions = session.Project.GetOptions().JitterRemovalOptions;
        if (discardAllOthers)
        {
            // Worked case: Hands with discardAllOthers first runs a full-body pass with firstChain
            // true, then an arms-only pass with firstChain false. Body runs a single pass with
            // firstChain true.
            if (hint != MotionCaptureSession.BodyPart.Body)
            {
                SetJitterRemovalOptions(session.Project, MotionCaptureSession.BodyPart.Body);
                RemoveMocapJitter(session, true);
            }
        }

        SetJitterRemovalOptions(session.Project, hint);
        RemoveMocapJitter(session, hint == MotionCaptureSession.BodyPart.Body);
        session.Project.GetOptions().JitterRemovalOptions = oldOptions;
    }

    private static void RemoveMocapJitter(MotionCaptureSession session, bool firstChain)
    {
        // Segments are built at the project frame rate. An empty list throws ApplicationException,
        // with a message that depends on firstChain.
        var segments = PoseGapFiller.BuildSegments(session, session.Project.FrameRate);
        if (segments.Any())
        {
            // Segments are processed on the session's dispatcher, and Wait blocks until all of
            // them are counted while the status window is shown.
            StatusWindow.ShowAndInvoke(() =>
            {
                session.Dispatcher.InvokeAsync(() =>
                {
                    foreach (ITrackingSession segment in segments)
                    {
                        int frameCount;
                        MotionCaptureProcessor.CountFrames(segment, out frameCount);
                    }
                }).Wait();
            }, ResourceStrings4.GetString(-194629323), false, true);
            return;
        }

        throw new ApplicationException(string.Format(firstChain ? ResourceStrings4.GetString(-194613960) : ResourceStrings4.GetString(-194620750)));
    }

    protected override void OnStarted()
    {
        // Jitter removal runs only when the job reached this point without being stopped.
        if (!hasStopped)
        {
            RemoveMocapJitter(context, bodyPart, true);
        }

        HideProgress();

        context.Scene.DrawAndPresent();
        SetRunning(false);
        SetPaused(false);
        context.SuppressPropertyChangedForTracking = false;

        // A fresh estimator, so poses from this run do not carry over into the next.
        height = new SkeletonBasedBodyHeightEstimator(true, 1d, 1.7f);
    }

    protected bool AdvanceFrame()
    {
        // Moves on only while not paused and while the frame is below both EndFrame and the last
        // frame index; otherwise the run finishes. For example, EndFrame 10 with 8 frames stops at
        // frame 7.
        if (!IsPaused() && context.CurrentFrame < EndFrame
            && context.CurrentFrame < context.FramesCount - 1)
        {
            currentFrame++;
            context.CurrentFrame = currentFrame;
            context.SuppressPropertyChangedForTracking = true;
            return true;
        }
        else
        {
            // OnStarted carries out the end-of-run work here, before RaiseTickedIfRunning.
            OnStarted();
            RaiseTickedIfRunning();
            return false;
        }
    }

    protected void RefreshSceneIfDue()
    {
        // Redraws at most once per renderInterval of 0.33 s, so many fast frames can pass between
        // draws. Notifications are turned back on only at these points.
        if (renderStopwatch.Elapsed > renderInterval)
        {
            context.Scene.DrawAndPresent();
            renderStopwatch.Restart();
            UpdateProgress();
            context.SuppressPropertyChangedForTracking = false;
        }
    }

    /// <summary>
    /// Switches priority based on elapsed time. From SystemIdle it moves to Normal once more than
    /// 10 ms have passed, and from Normal it moves back to SystemIdle after more than 300 ms. The
    /// stopwatch restarts on each switch.
    /// </summary>
    protected override DispatcherPriority GetDispatcherPriority()
    {
        if (currentPriority == DispatcherPriority.SystemIdle)
        {
            if (priorityStopwatch.Elapsed > idleToNormalDelay)
            {
                currentPriority = DispatcherPriority.Normal;
                priorityStopwatch.Restart();
            }
        }
        else
        {
            if (priorityStopwatch.Elapsed > normalToIdleDelay)
            {
                currentPriority = DispatcherPriority.SystemIdle;
                priorityStopwatch.Restart();
            }
        }

        return currentPriority;
    }

    private void SmoothMocapJoints(int[] joints, IMotionSource body)
    {
        int minFrame;
        int maxFrame;
        GetFrameRange(body, out minFrame, out maxFrame);

        var interpolator = new SplineInterpolator();
        foreach (int joint in joints)
        {
            body.Splice(joint, interpolator, minFrame, maxFrame);
        }
    }

    private void FilterMocapJoints(int[] joints, IMotionSource body)
    {
        int begin;
        int end;

        GetFrameRange(body, out begin, out end);

        // The range from GetFrameRange widens the mocap range by 3 frames on each side. Frames
        // without KeyPose2 are skipped.
        for (int k = begin; k <= end; k++)
        {
            if (body.GetFrames()[k].KeyPose2 != null)
            {
                foreach (int jointNumber in joints)
                {
                    body.GetFrames()[k].KeyPose2.Rotations[jointNumber] = Quaternion.Identity;
                }
            }
        }
    }

    private void GetFrameRange(IMotionSource body, out int begin, out int end)
    {
        // For example, BeginFrame 1, EndFrame 50 and 52 frames give begin 0 (1-3 clamped to 0) and
        // end 51 (53 clamped to the last index).
        begin = Math.Max(body.BeginFrame - 3, 0);
        end = Math.Min(body.EndFrame + 3, body.GetFrames().Count - 1);
    }

    private void OnFramesPerSecond(object sender, FramesPerSecondEventArgs e)
    {
        // Redraws once more when the completion event fires; Flush subscribes this handler.
        context.Scene.DrawAndPresent();
    }
}
