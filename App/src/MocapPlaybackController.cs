/*
 * Solves character poses frame by frame, forward or backward from the current frame. StartPlayback
 * picks the stage and model, sets the frame range against the region of interest, and scans
 * outward for the run of frames that already have poses. Run then handles characters one at a
 * time: StartCharacter builds a solver, ProcessBatch runs it in time-bounded slices requeued on
 * the dispatcher, and FlushRenderingFlags moves to the next character or, after the last, requests
 * filtering. Run and the later calls read fields that StartPlayback sets.
 */
using System;
using cytaRia;
using evveTix.CharacterAnimation;

internal sealed class MocapPlaybackController : AnimationPlayerBase2
{
    /// <summary>
    /// StartCharacter replaces this with a new instance for each character; the constructor's
    /// instance is the one StartPlayback resets.
    /// </summary>
    private FrameSolver mSolver;
    private ConfigBase mModel;
    private DefaultTuning mTuning;
    private ConfigBase mActiveModel;
    private ActionTarget mEnabledStage;
    private ActionTarget mDisabledStage;
    private SwitchableStage mSwitchableStage;
    private ActionTarget mActiveStage;
    /// <summary>
    /// Bounds of the run of already posed frames next to the start, found by StartPlayback; they
    /// limit the filter window and the prediction flag.
    /// </summary>
    private int mHistoryStart;
    private int mHistoryEnd;
    /// <summary>
    /// Going forward the begin comes from the current frame and the end from the region of
    /// interest; going backward it is the reverse.
    /// </summary>
    private int mBeginFrame;
    private int mEndFrame;
    private readonly PoseSmoother mSmoother;
    private int mCharacterIndex;
    private bool mRefineMode;
    private int mFilterPasses = 1;

    public MocapPlaybackController(MotionCaptureSession session) : base(session)
    {
        mModel = new ConfigBase();
        mModel.Snapshot = SceneController;
        mTuning = new DefaultTuning();
        mTuning.Snapshot = SceneController;
        // The two buffers differ only in the boolean flag; without the switchable stage, the
        // cost-function option picks between them.
        mEnabledStage = new SkeletonBuffer(session.Scene.ContentManagers[0], SceneController, true, mModel.GetOutputCount());
        mDisabledStage = new SkeletonBuffer(session.Scene.ContentManagers[0], SceneController, false, mModel.GetOutputCount());
        mSwitchableStage = new SwitchableStage(session.Scene.ContentManagers[0], SceneController, mModel.GetOutputCount(), true, null);
        mSmoother = new PoseSmoother(session);
        mSolver = new FrameSolver(mModel.GetOutputCount(), 39);
    }

    public override int BeginFrame
    {
        get
        {
            return mBeginFrame;
        }
    }

    public override int EndFrame
    {
        get
        {
            return mEndFrame;
        }
    }

    public override void Initialize2()
    {
        base.Initialize2();
        // All three stages are attached because StartPlayback may choose any of them.
        mDisabledStage.Attach(SceneController);
        mEnabledStage.Attach(SceneController);
        mSwitchableStage.Attach(SceneController);
    }

    public void StartPlayback(bool forward, bool useSwitchableStage, bool refineMode)
    {
        mRefineMode = refineMode;
        IsForward = forward;
        mSolver.Reset();
        // ApplyTrajectoryPasses reads mRefineMode, so it has to follow the assignment above.
        ApplyTrajectoryPasses();

        bool optionEnabled = context.Scene.CostFunctionOptions.IsEnabled();
        if (useSwitchableStage)
        {
            mActiveStage = mSwitchableStage;
            mSwitchableStage.DispatchToStage(optionEnabled, context.Scene.Character3DVisualizer.GaussianModel, mModel.GetOutputCount(), false);
        }
        else
        {
            mActiveStage = optionEnabled ? mEnabledStage : mDisabledStage;
        }

        SceneController.LoadFromSession(context.Scene);
        mActiveStage.ConfigurePipeline();
        mActiveModel = refineMode ? mTuning : mModel;
        mActiveModel.LoadScene(context.Scene);

        if (forward)
            mBeginFrame = context.CurrentFrame;
        else
            mEndFrame = context.CurrentFrame;

        // Fills in the other end of the range and may move the region of interest to hold the
        // start frame.
        AdjustRegionOfInterest();

        if (forward)
        {
            // A frame lacking a pose for any character stops the walk without being included; a
            // key frame for any character is included and then stops it. With begin 100, frames 99
            // to 96 posed and 96 a key frame, mHistoryStart ends at 96; if 99 lacks a pose it
            // stays 100.
            mHistoryStart = mBeginFrame;
            for (int frame = mBeginFrame - 1; frame >= context.Project.RegionOfInterest.BeginFrame; frame--)
            {
                bool missing = false;
                for (int i = 0; i < context.CharacterCount; i++)
                {
                    if (context.CharacterMocaps[i].GetFrames()[frame].KeyPose2 == null)
                        missing = true;
                }
                if (missing)
                    break;

                mHistoryStart = frame;

                bool keyFrame = false;
                for (int i = 0; i < context.CharacterCount; i++)
                {
                    if (context.CharacterMocaps[i].IsKeyFrame(frame))
                        keyFrame = true;
                }
                if (keyFrame)
                    break;
            }
        }
        else
        {
            // Mirror of the forward scan, moving toward the region end and leaving mHistoryEnd on
            // the last included frame.
            mHistoryEnd = mEndFrame;
            for (int frame = mEndFrame + 1; frame <= context.Project.RegionOfInterest.EndFrame; frame++)
            {
                bool missing = false;
                for (int i = 0; i < context.CharacterCount; i++)
                {
                    if (context.CharacterMocaps[i].GetFrames()[frame].KeyPose2 == null)
                        missing = true;
                }
                if (missing)
                    break;

                mHistoryEnd = frame;

                bool keyFrame = false;
                for (int i = 0; i < context.CharacterCount; i++)
                {
                    if (context.CharacterMocaps[i].IsKeyFrame(frame))
                        keyFrame = true;
                }
                if (keyFrame)
                    break;
            }
        }
    }

    /// <summary>
    /// Outside refine mode the count comes from scene classification and the context's count is
    /// only raised here; refine mode sets the context to one pass and uses 5 for a single non-depth
    /// camera, else 2.
    /// </summary>
    protected void ApplyTrajectoryPasses()
    {
        if (!mRefineMode)
        {
            mFilterPasses = PoseSmoother.ClassifyScene(context);
            context.TrajectoryFilterPasses = Math.Max(context.TrajectoryFilterPasses, mFilterPasses);
            return;
        }

        context.TrajectoryFilterPasses = 1;
        mFilterPasses = context.Scene.Cameras.Count == 1 && !context.Scene.IsDepthVideo ? 5 : 2;
    }

    protected override void Run()
    {
        UpdateProgress();
        mCharacterIndex = 0;
        StartCharacter();
    }

    private void StartCharacter()
    {
        // A fresh solver per character, so ReadPose's best result belongs to the current one.
        mSolver = new FrameSolver(mModel.GetOutputCount(), 39);
        FrameSolver solver = mSolver;
        PoseEvaluator evaluator = new PoseEvaluator(mActiveModel, mActiveStage, mActiveModel.GetOutputCount(), new Action(OnEvaluate))
        {
            GenerationSize = mActiveModel.GetOutputCount()
        };
        evaluator.SetIndex(mActiveModel.GetIndex());
        solver.Begin(evaluator, null);
        ProcessBatch();
    }

    /// <summary>
    /// Reached from ProcessBatch once the solver finishes or playback pauses; while characters
    /// remain it starts the next and returns without calling the base.
    /// </summary>
    protected override void FlushRenderingFlags()
    {
        mCharacterIndex = mCharacterIndex + 1;
        if (mCharacterIndex < context.CharacterCount)
        {
            StartCharacter();
            return;
        }

        // && binds tighter than ||, so this reads (not paused and forward and a frame ahead) or
        // (backward and current frame above 0); the pause check sits only in the forward branch.
        if (!IsPaused() && IsForward && context.CurrentFrame + 1 < context.FramesCount || !IsForward && context.CurrentFrame > 0)
        {
            RequestFrameRange(5);
            ScheduleFilterUpdate();
        }

        base.FlushRenderingFlags();
    }

    /// <summary>
    /// Stores a separate Clone result in the first and second slots and clears the third.
    /// </summary>
    protected override void ApplyPose(PoseStore store, Pose3D pose)
    {
        store.KeyPose2 = pose.Clone();
        store.KeyPose3 = null;
        store.KeyPose1 = pose.Clone();
    }

    /// <summary>
    /// Uses the solver's best candidate, whose root is read as a ConfigBase; with none yet, falls
    /// back to the active model's pose.
    /// </summary>
    protected override Pose3D ReadPose()
    {
        if (mSolver.GetBest() != null)
            return ((ConfigBase)mSolver.GetBest().GetRoot()).GetPose();

        return mActiveModel.GetPose();
    }

    /// <summary>
    /// Runs solver batches until it finishes, playback pauses or MaxBatchDuration passes,
    /// attempting redraws only while progress is strictly between 75 and 90. An unfinished,
    /// unpaused solver resumes by queuing ContinueProcessing on the dispatcher instead of looping
    /// here.
    /// </summary>
    protected override void ProcessBatch()
    {
        BatchStopwatch.Start();
        TimeSpan elapsed = TimeSpan.Zero;
        do
        {
            mSolver.ProcessBatch();
            elapsed = BatchStopwatch.Elapsed;
            if (mSolver.GetProgress() < 90d && mSolver.GetProgress() > 75d)
                FlushRedraw();
        }
        while (!mSolver.IsFinished() && !IsPaused() && elapsed < MaxBatchDuration);
        BatchStopwatch.Reset();

        // The final pose is applied before FlushRenderingFlags can move on to another character.
        if (mSolver.IsFinished())
            ApplyCurrentPose();

        if (mSolver.IsFinished() || IsPaused())
        {
            FlushRenderingFlags();
            return;
        }

        context.Dispatcher.BeginInvoke(GetDispatcherPriority(), new Action(ContinueProcessing));
    }

    /// <summary>
    /// Throttled by RedrawInterval: commits the solver, applies and draws the pose, then restarts
    /// the timer.
    /// </summary>
    protected override void FlushRedraw()
    {
        if (RedrawStopwatch.Elapsed > RedrawInterval)
        {
            mSolver.Commit();
            ApplyCurrentPose();
            context.Scene.DrawAndPresent();
            RedrawStopwatch.Restart();
            UpdateProgress();
            context.SuppressPropertyChangedForTracking = false;
        }
    }

    private void AdjustRegionOfInterest()
    {
        if (IsForward)
        {
            ExtendRegionForward();
            return;
        }
        ExtendRegionBackward();
    }

    /// <summary>
    /// A start before the region moves its begin there, and if the take at the new start differs
    /// from the take at the old begin, the end is cut to that take's end. A start past the region
    /// moves it to begin there and end at the take's end or the last frame: region 50–80, start
    /// 120, take 110–150 gives 120–150 and mEndFrame 150.
    /// </summary>
    private void ExtendRegionForward()
    {
        if (mBeginFrame < context.Project.RegionOfInterest.BeginFrame)
        {
            TimelineClip current = context.Takes.GetAt(context.Project.RegionOfInterest.BeginFrame);
            context.Project.RegionOfInterest.SetBeginFrame(mBeginFrame);
            TimelineClip clip = context.Takes.GetAt(mBeginFrame);
            if (clip != null && !ReferenceEquals(clip, current))
                context.Project.RegionOfInterest.SetEndFrame(clip.EndFrame);
        }
        else if (mBeginFrame > context.Project.RegionOfInterest.EndFrame)
        {
            context.Project.RegionOfInterest.SetBeginFrame(mBeginFrame);
            TimelineClip clip = context.Takes.GetAt(mBeginFrame);
            if (clip != null)
                context.Project.RegionOfInterest.SetEndFrame(clip.EndFrame);
            else
                context.Project.RegionOfInterest.SetEndFrame(context.Project.FramesCount - 1);
        }
        mEndFrame = context.Project.RegionOfInterest.EndFrame;
    }

    /// <summary>
    /// Mirror of ExtendRegionForward for the end frame; with no take at the new end, the region
    /// begins at frame 0.
    /// </summary>
    private void ExtendRegionBackward()
    {
        if (mEndFrame > context.Project.RegionOfInterest.EndFrame)
        {
            TimelineClip current = context.Takes.GetAt(context.Project.RegionOfInterest.EndFrame);
            context.Project.RegionOfInterest.SetEndFrame(mEndFrame);
            TimelineClip clip = context.Takes.GetAt(mEndFrame);
            if (clip != null && !ReferenceEquals(clip, current))
                context.Project.RegionOfInterest.SetBeginFrame(clip.BeginFrame);
        }
        else if (mEndFrame < context.Project.RegionOfInterest.BeginFrame)
        {
            context.Project.RegionOfInterest.SetEndFrame(mEndFrame);
            TimelineClip clip = context.Takes.GetAt(mEndFrame);
            if (clip != null)
                context.Project.RegionOfInterest.SetBeginFrame(clip.BeginFrame);
            else
                context.Project.RegionOfInterest.SetBeginFrame(0);
        }
        mBeginFrame = context.Project.RegionOfInterest.BeginFrame;
    }

    protected override string Caption
    {
        get
        {
            if (mRefineMode)
                return IsForward ? ResourceStrings4.GetString(-194561050) : ResourceStrings4.GetString(-194561525);

            return IsForward ? ResourceStrings4.GetString(-194561093) : ResourceStrings4.GetString(-194561071);
        }
    }

    /// <summary>
    /// Skipped in refine mode. The flag tells whether the current frame is more than three frames
    /// past the history bound; forward with history start 96 and current frame 100 gives 100 &gt;
    /// 99, true.
    /// </summary>
    protected void ScheduleFilterUpdate()
    {
        if (mRefineMode)
            return;

        mSmoother.ApplyPrediction(IsForward ? 1 : -1,
            IsForward ? context.CurrentFrame > mHistoryStart + 3 : context.CurrentFrame < mHistoryEnd - 3,
            context, -1);
    }

    /// <summary>
    /// Outside refine mode schedules up to count frames behind the current one in the direction of
    /// travel, clipped to history and region; forward at 100 with count 5 and history start 98
    /// gives 98 to 100.
    /// </summary>
    protected void RequestFrameRange(int count)
    {
        if (!mRefineMode)
        {
            int first, last;
            if (IsForward)
            {
                int current = context.CurrentFrame;
                first = Math.Max(mHistoryStart, current - count);
                last = current;
                last = Math.Min(last, context.Project.RegionOfInterest.EndFrame);
                last = Math.Min(last, context.FramesCount - 1);
            }
            else
            {
                first = context.CurrentFrame;
                first = Math.Max(first, context.Project.RegionOfInterest.BeginFrame);
                first = Math.Max(first, 0);
                last = Math.Min(mHistoryEnd, context.CurrentFrame + count);
            }
            ScheduleFrame(first, last, mFilterPasses, true);
            return;
        }

        LoadNearbyFrames(mFilterPasses);
    }

    public override void Dispose()
    {
        DisposableHelper.SafeDispose(new object[] { mModel, mTuning, mEnabledStage, mDisabledStage, mSwitchableStage });
        base.Dispose();
    }

    /// <summary>
    /// Evaluator callback: reloads the current character into the scene controller, then the model,
    /// then prepares the stage with the model's output count.
    /// </summary>
    private void OnEvaluate()
    {
        SceneController.LoadFromScene(context, mCharacterIndex);
        mActiveModel.LoadScene(context.Scene);
        mActiveStage.Prepare(SceneController, mActiveModel.GetOutputCount());
    }

    private void ContinueProcessing()
    {
        ProcessBatch();
    }
}
