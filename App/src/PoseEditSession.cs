/*
 * Drives an interactive pose-editing pass that steps frame by frame through a capture region,
 * running solver actions for each character and then scheduling trajectory smoothing over the
 * frames just solved. BeginEdit must run before Run: it picks the setup state (full or
 * simplified), the output target (stage, option buffer or default buffer), the session frame
 * bounds and the edit range between key frames. Run queues a setup action for the first character,
 * and FlushRenderingFlags advances the character index and re-queues until every character is
 * done; it then extends the smoothed range and applies prediction. The nested
 * AutoRecoverEditSession adds a residual-driven recovery step that swaps in detected body
 * rotations, keeps them only if the residual drops, and may backtrack over earlier frames while
 * they keep improving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cytaRia;
using evveTix.CharacterAnimation;
using SharpDX;

internal class PoseEditSession : AnimationPlayerBase2
{
    private CharacterSetupState characterSetup;
    private SolverSettingsDefaults solverDefaults;
    private CharacterSetupState activeSetup;
    private CharacterSelectionState selectionState;
    private SkeletonBuffer optionBuffer;
    private SkeletonBuffer defaultBuffer;
    private SwitchableStage switchableStage;
    private ActionTarget activeTarget;
    /// <summary>
    /// Bounds of the edit range found by FindEditRange around the current frame; ExtendRange clamps
    /// scheduled frames to them, and the nested class moves them while backtracking.
    /// </summary>
    protected int rangeStartFrame;
    protected int rangeEndFrame;
    /// <summary>
    /// Region bounds filled by GetRegionFrames in BeginEdit and exposed through BeginFrame and
    /// EndFrame.
    /// </summary>
    protected int sessionBeginFrame;
    protected int sessionEndFrame;
    protected readonly PoseSmoother trajectoryEditor;
    /// <summary>
    /// Character whose optimization is queued; Run resets it to 0 and FlushRenderingFlags advances
    /// it.
    /// </summary>
    private int characterIndex;
    private bool simplifiedMode;
    /// <summary>
    /// Filter pass count handed to ScheduleFrame; UpdateFilterPasses sets it on each BeginEdit.
    /// </summary>
    private int passCount = 1;

    /// <summary>
    /// All helpers share the first content manager and SceneController. Every buffer, stage and
    /// timeline is sized by the character setup's output count. The simplified solver defaults are
    /// built here even when BeginEdit never selects them.
    /// </summary>
    public PoseEditSession(MotionCaptureSession session) : base(session)
    {
        characterSetup = new CharacterSetupState(session.Scene.ContentManagers[0]);
        characterSetup.setup = SceneController;
        solverDefaults = new SolverSettingsDefaults(session.Scene.ContentManagers[0]);
        solverDefaults.setup = SceneController;
        selectionState = new CharacterSelectionState(session.Scene.ContentManagers[0]);
        selectionState.setup = SceneController;
        optionBuffer = new SkeletonBuffer(session.Scene.ContentManagers[0], SceneController, true, characterSetup.GetOutputCount());
        defaultBuffer = new SkeletonBuffer(session.Scene.ContentManagers[0], SceneController, false, characterSetup.GetOutputCount());
        switchableStage = new SwitchableStage(session.Scene.ContentManagers[0], SceneController, characterSetup.GetOutputCount(), true, null);
        trajectoryEditor = new PoseSmoother(session);
        Timeline = new ParticleSimulator(session.Scene.ContentManagers[0], characterSetup.GetOutputCount(), 39, default(int?));
    }

    /// <summary>
    /// Turns the largest per-limb deviation between two poses into an iteration multiplier from 1
    /// to 5: the deviation is doubled and capped at 1, then scaled by 4 and offset by 1. For
    /// example, a worst-limb deviation of 0.2 gives 1 + 4 × 0.4 = 2.6, and any deviation of 0.5 or
    /// more gives 5.
    /// </summary>
    private float ComputeRecoveryScale(Pose3D before, Pose3D detected)
    {
        Character3D character = context.GetCharacter3D(characterIndex);
        Matrix[] first = character.ToAbsolutePose(before);
        Matrix[] second = character.ToAbsolutePose(detected);
        float leftArm = LimbDeviation(character.LeftArm, first, second);
        float rightArm = LimbDeviation(character.RightArm, first, second);
        float leftLeg = LimbDeviation(character.LeftLeg, first, second);
        float rightLeg = LimbDeviation(character.RightLeg, first, second);
        float deviation = Math.Max(Math.Max(Math.Max(leftArm, rightArm), leftLeg), rightLeg);
        return 1f + 4f * Math.Min(2f * deviation, 1f);
    }

    /// <summary>
    /// Root-mean-square displacement of a limb's root, hinge and end joints between two absolute
    /// poses, divided by the limb's length in the first pose, so the result does not depend on body
    /// size. Joint positions are read from the matrix arrays at each bone's depth. Example: offsets
    /// of 0.1, 0.2 and 0.2 give sqrt((0.01+0.04+0.04)/3) ≈ 0.173, and a limb length of 0.5 makes
    /// that about 0.35.
    /// </summary>
    private float LimbDeviation(BoneLimitSolver limb, Matrix[] first, Matrix[] second)
    {
        Vector3 rootFirst = first[limb.GetRootBone().GetDepth()].TranslationVector;
        Vector3 rootSecond = second[limb.GetRootBone().GetDepth()].TranslationVector;
        Vector3 hingeFirst = first[limb.GetHingeBone().GetDepth()].TranslationVector;
        Vector3 hingeSecond = second[limb.GetHingeBone().GetDepth()].TranslationVector;
        Vector3 endFirst = first[limb.GetEndBone().GetDepth()].TranslationVector;
        Vector3 endSecond = second[limb.GetEndBone().GetDepth()].TranslationVector;
        float limbLength = (hingeFirst - rootFirst).Length() + (endFirst - hingeFirst).Length();
        float squaredOffsets = (rootFirst - rootSecond).LengthSquared()
                               + (hingeFirst - hingeSecond).LengthSquared()
                               + (endFirst - endSecond).LengthSquared();
        return (float)Math.Sqrt(squaredOffsets / 3f) / limbLength;
    }

    public override int BeginFrame
    {
        get { return sessionBeginFrame; }
    }

    public override int EndFrame
    {
        get { return sessionEndFrame; }
    }

    /// <summary>
    /// Attaches both buffers and the stage after base initialization, so that BeginEdit can later
    /// pick any of them as activeTarget.
    /// </summary>
    public override void Initialize2()
    {
        base.Initialize2();
        defaultBuffer.Attach(SceneController);
        optionBuffer.Attach(SceneController);
        switchableStage.Attach(SceneController);
    }

    /// <summary>
    /// Configures the session for one edit run. Filter passes are updated before the target is
    /// chosen. The scene controller is loaded before the setup is initialized and the target
    /// prepared, since Prepare takes both. Frame bounds and the edit range are set last, from the
    /// current frame.
    /// </summary>
    public void BeginEdit(bool forward, bool useStage, bool simplified)
    {
        simplifiedMode = simplified;
        IsForward = forward;
        Timeline.Reset();
        UpdateFilterPasses();
        bool costOption = context.Scene.CostFunctionOptions.IsSelected();
        int outputCount = characterSetup.GetOutputCount();
        if (useStage)
        {
            activeTarget = switchableStage;
            // The stage receives the cost option itself, so the option choice happens inside it
            // rather than by picking a buffer.
            switchableStage.DispatchToStage(costOption, context.Scene.Character3DVisualizer.GaussianModel, outputCount, false);
        }
        else
        {
            activeTarget = costOption ? optionBuffer : defaultBuffer;
        }
        SceneController.LoadFromSession(context.Scene);
        activeSetup = simplified ? solverDefaults : characterSetup;
        activeSetup.SetGeneration(useStage, outputCount);
        activeSetup.Initialize(context.Scene);
        activeTarget.Prepare(SceneController, activeSetup, outputCount);
        activeTarget.ConfigurePipeline();
        // Head tracking primes a second setup state with the same generation settings.
        if (IsHeadTrackingActive())
        {
            selectionState.SetGeneration(useStage, outputCount);
            selectionState.Enter(context.Scene);
        }
        context.GetRegionFrames(forward, out sessionBeginFrame, out sessionEndFrame);
        FindEditRange(context.CurrentFrame);
    }

    /// <summary>
    /// Grows the edit range outward from the frame in both directions within the region of
    /// interest. Each side stops before a frame where any character lacks a pose, and stops on the
    /// first frame flagged as a key, including that frame. Example: from frame 10, with poses on 6
    /// to 14 and a key at 8, the range is 8 to 14 unless frames 11 to 14 hold a key.
    /// </summary>
    protected void FindEditRange(int frame)
    {
        rangeStartFrame = frame;
        for (int f = frame - 1; f >= context.Project.RegionOfInterest.BeginFrame; f--)
        {
            if (IsPoseMissing(f))
            {
                break;
            }
            rangeStartFrame = f;
            if (IsKeyFrame(f))
            {
                break;
            }
        }

        rangeEndFrame = frame;
        for (int f = frame + 1; f <= context.Project.RegionOfInterest.EndFrame; f++)
        {
            if (IsPoseMissing(f))
            {
                break;
            }
            rangeEndFrame = f;
            if (IsKeyFrame(f))
            {
                break;
            }
        }
    }

    /// <summary>
    /// True when any character's frame lacks KeyPose2; the loop checks every character instead of
    /// stopping at the first gap.
    /// </summary>
    private bool IsPoseMissing(int frame)
    {
        bool missing = false;
        for (int i = 0; i < context.CharacterCount; i++)
        {
            if (context.CharacterMocaps[i].GetFrames()[frame].KeyPose2 == null)
            {
                missing = true;
            }
        }
        return missing;
    }

    /// <summary>
    /// A frame counts as a key when any character reports a pose gap there.
    /// </summary>
    private bool IsKeyFrame(int frame)
    {
        bool key = false;
        for (int i = 0; i < context.CharacterCount; i++)
        {
            if (context.CharacterMocaps[i].HasPoseGap(frame))
            {
                key = true;
            }
        }
        return key;
    }

    /// <summary>
    /// In full mode the pass count comes from scene classification, and the context's stored count
    /// is only ever raised. Simplified mode forces the context to one pass and uses 5 local passes
    /// for a single non-depth camera, otherwise 2.
    /// </summary>
    protected virtual void UpdateFilterPasses()
    {
        if (!simplifiedMode)
        {
            passCount = PoseSmoother.ClassifyScene(context);
            context.TrajectoryFilterPasses = Math.Max(context.TrajectoryFilterPasses, passCount);
            return;
        }
        context.TrajectoryFilterPasses = 1;
        passCount = context.Scene.Cameras.Count == 1 && !context.Scene.IsDepthVideo ? 5 : 2;
    }

    /// <summary>
    /// Restarts from the first character with the full iteration budget; FlushRenderingFlags queues
    /// the remaining characters.
    /// </summary>
    protected override void Run()
    {
        characterIndex = 0;
        QueueOptimization(1f);
    }

    /// <summary>
    /// Assigns a setup action whose iteration limit is scaled and rounded (a limit of 40 with scale
    /// 2.6 gives 104). When head tracking is on, it also assigns a head action at that state's own
    /// limit, then processes the batch. OnSetupStep and OnHeadStep are passed as the actions'
    /// callbacks.
    /// </summary>
    private void QueueOptimization(float iterationScale)
    {
        var setupAction = new ActionWrapper(activeSetup, activeTarget, OnSetupStep) { GenerationSize = activeSetup.GenerationSize };
        setupAction.SetIndex((int)Math.Round((double)(activeSetup.GetMaxIterations() * iterationScale)));
        Timeline.Assign(setupAction, null);
        if (IsHeadTrackingActive())
        {
            var headAction = new ActionWrapper(selectionState, activeTarget, OnHeadStep) { GenerationSize = selectionState.GenerationSize };
            headAction.SetIndex(selectionState.GetMaxIterations());
            Timeline.Assign(headAction, null);
        }
        ProcessBatch();
    }

    /// <summary>
    /// When ShouldAdvance allows it, moves to the next character and re-queues. After the last
    /// character, and only if not paused and another frame exists in the current direction, it
    /// schedules smoothing for up to five frames back and applies prediction before the base
    /// handling. When ShouldAdvance returns false, nothing else happens in this call; the nested
    /// class relies on this to run a recovery optimization on the same frame.
    /// </summary>
    protected override void FlushRenderingFlags()
    {
        if (ShouldAdvance())
        {
            characterIndex++;
            if (characterIndex < context.CharacterCount)
            {
                QueueOptimization(1f);
                return;
            }
            if (!IsPaused())
            {
                if (IsForward && context.CurrentFrame + 1 < context.FramesCount || !IsForward && context.CurrentFrame > 0)
                {
                    ExtendRange(5);
                    ApplyAutoRecover();
                }
            }
            base.FlushRenderingFlags();
        }
    }

    /// <summary>
    /// Hook for subclasses to hold the current frame; this session always advances.
    /// </summary>
    protected virtual bool ShouldAdvance()
    {
        return true;
    }

    /// <summary>
    /// Used both for fresh solver results and, in the nested class, to restore a saved pose;
    /// KeyPose2 and KeyPose1 each get their own Clone.
    /// </summary>
    protected override void ApplyPose(PoseStore store, Pose3D pose)
    {
        store.KeyPose2 = pose.Clone();
        store.KeyPose3 = null;
        store.KeyPose1 = pose.Clone();
    }

    /// <summary>
    /// Prefers the pose held by the first timeline entry's root, which is cast to SkeletonRenderer.
    /// Otherwise it falls back to the head-tracking state, then to the active setup.
    /// </summary>
    protected override Pose3D ReadPose()
    {
        if (Timeline.GetFirst() != null)
        {
            return ((SkeletonRenderer)Timeline.GetFirst().GetRoot()).GetPose();
        }
        if (IsHeadTrackingActive())
        {
            return selectionState.GetPose();
        }
        return activeSetup.GetPose();
    }

    /// <summary>
    /// Head tracking is never active in simplified mode, whatever the scene flags say.
    /// </summary>
    private bool IsHeadTrackingActive()
    {
        return !simplifiedMode && context.Scene.HeadTrackingEnabled && context.Scene.TrackHead;
    }

    protected override string Caption
    { get {
        if (simplifiedMode)
        {
            return IsForward ? ResourceStrings4.GetString(-194561050) : ResourceStrings4.GetString(-194561525);
        }
        return IsForward ? ResourceStrings4.GetString(-194561093) : ResourceStrings4.GetString(-194561071);
    } }

    protected virtual bool IsStandardMode()
    {
        return !simplifiedMode;
    }

    /// <summary>
    /// In standard mode, runs trajectory prediction one step in the edit direction. The flag tells
    /// whether the current frame has moved more than one frame past the range edge it started from.
    /// This version passes -1 as the frame, where the nested override passes an explicit frame.
    /// </summary>
    protected virtual void ApplyAutoRecover()
    {
        if (!IsStandardMode())
        {
            return;
        }
        bool beyondRange = IsForward
            ? context.CurrentFrame > rangeStartFrame + 1
            : context.CurrentFrame < rangeEndFrame - 1;
        trajectoryEditor.ApplyPrediction(IsForward ? 1 : -1, beyondRange, context, -1);
    }

    /// <summary>
    /// Schedules a window of at most frames+1 frames, ending at the current frame going forward or
    /// starting there going backward, clipped to the edit range, the region of interest and the
    /// clip. Example: forward at frame 20 with rangeStartFrame 17 and frames 5 schedules 17 to 20;
    /// backward at 20 with rangeEndFrame 40 schedules 20 to 25.
    /// </summary>
    protected virtual void ExtendRange(int frames)
    {
        int first, last;
        if (IsForward)
        {
            int current = context.CurrentFrame;
            first = Math.Max(rangeStartFrame, current - frames);
            last = Math.Min(current, context.Project.RegionOfInterest.EndFrame);
            last = Math.Min(last, context.FramesCount - 1);
        }
        else
        {
            first = Math.Max(context.CurrentFrame, context.Project.RegionOfInterest.BeginFrame);
            first = Math.Max(first, 0);
            last = Math.Min(rangeEndFrame, context.CurrentFrame + frames);
        }
        ScheduleFrame(first, last, passCount, true);
    }

    /// <summary>
    /// Disposes every helper built in the constructor before the base.
    /// </summary>
    public override void Dispose()
    {
        DisposableHelper.SafeDispose(new object[] { characterSetup, solverDefaults, optionBuffer, defaultBuffer, switchableStage, selectionState });
        base.Dispose();
    }

    /// <summary>
    /// Reloads the scene controller for characterIndex and reinitializes and re-prepares the setup,
    /// so each action step works on the character current at that moment.
    /// </summary>
    private void OnSetupStep()
    {
        SceneController.LoadFromScene(context, characterIndex);
        activeSetup.Initialize(context.Scene);
        activeTarget.Prepare(SceneController, activeSetup, activeSetup.GenerationSize);
    }

    /// <summary>
    /// Seeds the head-tracking state with the body pose just solved by the active setup, stored as
    /// KeyPose1 of the selected character's frame, before entering and preparing it.
    /// </summary>
    private void OnHeadStep()
    {
        Pose3D pose = activeSetup.GetPose();
        selectionState.setup.GetCharacterFrames()[SceneController.SelectedCharacterIndex].KeyPose1 = pose;
        selectionState.Enter(context.Scene);
        activeTarget.Prepare(SceneController, selectionState, selectionState.GenerationSize);
    }

    /// <summary>
    /// Adds AI-assisted recovery to standard-mode editing. At a frame far enough from the last key,
    /// it swaps in detected body rotations and re-optimizes. If the residual rises or falls by 1%
    /// or less, the old pose is restored. Otherwise, once more than three residuals are recorded,
    /// the session reverses to re-solve earlier frames while each improves by more than 0.5%, then
    /// turns back and resumes after the key.
    /// </summary>
    internal sealed class AutoRecoverEditSession : PoseEditSession
    {
        /// <summary>
        /// Starting sentinel far from any frame index, so IsFarFromLastKey is true on the first
        /// frame at any ordinary frame rate.
        /// </summary>
        private const int NoKeyFrame = -1073741824;

        /// <summary>
        /// True between TryStartRecovery queuing an optimization and CompleteRecovery judging its
        /// result on the same frame.
        /// </summary>
        private bool recoveryPending;
        private float residualBeforeRecovery;
        private Pose3D poseBeforeRecovery;
        private bool isBacktracking;
        /// <summary>
        /// Frame that GetNextFrame returns once after backtracking ends; reading it clears it.
        /// </summary>
        private int? nextFrameOverride;
        /// <summary>
        /// Copy of the next frame's KeyPose2, taken before that frame is re-solved while
        /// backtracking and restored if re-solving does not help.
        /// </summary>
        private Pose3D nextFramePose;
        /// <summary>
        /// Residual recorded per frame on its first pass, overwritten with improved values by
        /// recovery and backtracking.
        /// </summary>
        private Dictionary<int, float> frameResiduals = new Dictionary<int, float>();
        /// <summary>
        /// Minimum time in seconds between recovery attempts, converted to frames through the
        /// context frame rate.
        /// </summary>
        private float minKeySpacingSeconds = 0.3f;
        private int lastKeyFrame = NoKeyFrame;
        private int previousKeyFrame = NoKeyFrame;
        /// <summary>
        /// Range edge saved when backtracking starts and restored when it ends.
        /// </summary>
        private int savedRangeLimit = -1;

        public AutoRecoverEditSession(MotionCaptureSession session) : base(session)
        {
        }

        /// <summary>
        /// Applies DNN tracking to the current frame before the base decides whether to advance.
        /// </summary>
        protected override void FlushRenderingFlags()
        {
            context.ApplyDnnTrackingToFrame(context.CurrentFrame);
            base.FlushRenderingFlags();
        }

        /// <summary>
        /// Falls back to plain advancing in simplified mode, when AI recovery is off or
        /// unavailable, or when paused with the timeline not ready. Otherwise it returns false only
        /// when a recovery optimization has just been queued, so the same frame is judged again on
        /// the next call.
        /// </summary>
        protected override bool ShouldAdvance()
        {
            if (simplifiedMode || !context.AutoRecoverWithAI || !context.CanApplyNvAR || !context.InitializeDnnTracker()
                || IsPaused() && !Timeline.IsReady())
            {
                return true;
            }
            int frame = context.CurrentFrame;
            float residual = Timeline.GetFirstSample();
            if (!isBacktracking && !recoveryPending && !frameResiduals.ContainsKey(frame))
            {
                // Only the first pass over a frame records its residual; later passes over the
                // same frame are skipped.
                frameResiduals.Add(frame, residual);
            }
            // One state machine per call: start recovery, finish it on the following call, or
            // continue backtracking.
            if (isBacktracking || recoveryPending || IsFarFromLastKey(frame))
            {
                if (!isBacktracking)
                {
                    if (!recoveryPending)
                    {
                        if (TryStartRecovery(frame))
                        {
                            recoveryPending = true;
                            return false;
                        }
                    }
                    else
                    {
                        CompleteRecovery(frame);
                        recoveryPending = false;
                    }
                }
                else
                {
                    // A frame with no recorded residual gets a huge negative baseline. This makes
                    // the relative change positive, so backtracking stops there.
                    float previous = frameResiduals.ContainsKey(frame) ? frameResiduals[frame] : -1.7014117e+38f;
                    // Stops once the re-solved residual improves by no more than 0.5%. For
                    // example, 100 to 99.6 is a -0.4% change and ends backtracking, while 100 to
                    // 99 continues.
                    if ((residual - previous) / Math.Abs(previous) >= -0.005f)
                    {
                        // Restores the pose saved before this frame was re-solved, since the new
                        // solve did not help enough.
                        if (nextFramePose != null)
                        {
                            ApplyPose(context.CharacterMocaps[SceneController.SelectedCharacterIndex].CurrentFrameData(), nextFramePose);
                        }
                        ReverseDirection(false, frame);
                        isBacktracking = false;
                        // Resumes just past the key frame in the restored direction.
                        nextFrameOverride = lastKeyFrame + (IsForward ? 1 : -1);
                    }
                    else
                    {
                        frameResiduals[frame] = residual;
                        PrepareNextFrame(frame);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the current pose and residual, then runs pose detection on the frame. When every
        /// raw body pose entry is valid, it copies the detected body rotations into a copy of the
        /// saved pose, stores it, and queues an optimization with more iterations the more the
        /// detected pose differs. It returns false at a zero residual, which CompleteRecovery would
        /// divide by.
        /// </summary>
        internal bool TryStartRecovery(int frame)
        {
            residualBeforeRecovery = frameResiduals[frame];
            if (residualBeforeRecovery == 0f)
            {
                return false;
            }
            PoseStore store = context.CharacterMocaps[SceneController.SelectedCharacterIndex].CurrentFrameData();
            poseBeforeRecovery = store.KeyPose2.Clone();
            Pose3D corrected = poseBeforeRecovery.Clone();
            context.DetectPoses(frame, default(MotionCaptureSession.PoseRefreshMode));
            Pose3D detected = store.GetPose3D(PoseStore.DnnPoseKind.Raw);
            if (detected != null
                && store.GetPoseEntries()[PoseStore.DnnPoseKind.Raw].GetBodyPoses().All(entry => entry.Value.IsValid))
            {
                trajectoryEditor.CopyBodyRotations(detected, corrected);
                trajectoryEditor.StorePose(context, characterIndex, frame, corrected);
                QueueOptimization(ComputeRecoveryScale(poseBeforeRecovery, detected));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the recovered pose only if the residual fell by more than 1%: 100 to 99.5 is -0.5%
        /// and restores the saved pose, while 100 to 90 keeps it. Either way the frame becomes the
        /// last key, which holds off the next attempt for minKeySpacingSeconds.
        /// </summary>
        internal void CompleteRecovery(int frame)
        {
            float residual = Timeline.GetFirstSample();
            if ((residual - residualBeforeRecovery) / Math.Abs(residualBeforeRecovery) >= -0.01f)
            {
                ApplyPose(context.CharacterMocaps[SceneController.SelectedCharacterIndex].CurrentFrameData(), poseBeforeRecovery);
            }
            else if (HasEnoughSamples())
            {
                frameResiduals[frame] = residual;
                isBacktracking = true;
                ReverseDirection(true, frame);
                PrepareNextFrame(frame);
            }
            previousKeyFrame = lastKeyFrame;
            lastKeyFrame = frame;
        }

        /// <summary>
        /// Marks the neighbouring frame in the current direction for re-processing and keeps a copy
        /// of its KeyPose2. It returns false without changes when that frame lies outside the
        /// session bounds.
        /// </summary>
        private bool PrepareNextFrame(int frame)
        {
            int next = frame + (IsForward ? 1 : -1);
            if (next < BeginFrame || next > EndFrame)
            {
                return false;
            }
            processedFrames[next] = false;
            nextFramePose = context.CharacterMocaps[SceneController.SelectedCharacterIndex].GetFrames()[next].KeyPose2?.Clone();
            return true;
        }

        /// <summary>
        /// Returns the pending override once, then falls back to the base ordering.
        /// </summary>
        protected override int GetNextFrame()
        {
            if (!nextFrameOverride.HasValue)
            {
                return base.GetNextFrame();
            }
            int frame = nextFrameOverride.Value;
            nextFrameOverride = null;
            return frame;
        }

        /// <summary>
        /// Works like the base prediction, but when a resume frame is pending, it predicts from the
        /// frame just before it in the edit direction instead of the current frame.
        /// </summary>
        protected override void ApplyAutoRecover()
        {
            if (!IsStandardMode())
            {
                return;
            }
            int step = IsForward ? 1 : -1;
            int frame = nextFrameOverride.HasValue ? nextFrameOverride.Value - step : context.CurrentFrame;
            bool beyondRange = IsForward ? frame > rangeStartFrame + 1 : frame < rangeEndFrame - 1;
            trajectoryEditor.ApplyPrediction(step, beyondRange, context, frame);
        }

        /// <summary>
        /// Example: 9 frames from the last key at 30 fps is 0.3 s, which is far enough.
        /// </summary>
        internal bool IsFarFromLastKey(int frame)
        {
            double distance = Math.Abs(frame - lastKeyFrame);
            return distance / context.FrameRate >= minKeySpacingSeconds;
        }

        /// <summary>
        /// Flips the direction and refreshes the track. Starting a backtrack pins the range edge
        /// behind the new direction to the key frame and saves the old edge. Ending one restores
        /// that saved edge, which then lies ahead of the reversed direction.
        /// </summary>
        private void ReverseDirection(bool startBacktrack, int frame)
        {
            IsForward = !IsForward;
            RefreshTrack();
            SetTrackDirection();
            if (startBacktrack)
            {
                if (IsForward)
                {
                    savedRangeLimit = Math.Min(frame, rangeStartFrame);
                    rangeStartFrame = frame;
                    return;
                }
                savedRangeLimit = Math.Max(frame, rangeEndFrame);
                rangeEndFrame = frame;
                return;
            }
            if (IsForward)
            {
                rangeEndFrame = savedRangeLimit;
                return;
            }
            rangeStartFrame = savedRangeLimit;
        }

        /// <summary>
        /// Backtracking starts only after more than three frames have residuals.
        /// </summary>
        private bool HasEnoughSamples()
        {
            return frameResiduals.Count > 3;
        }

        /// <summary>
        /// Clears all recovery state, so each run starts with no key and no recorded residuals.
        /// </summary>
        protected override void OnStart()
        {
            lastKeyFrame = NoKeyFrame;
            previousKeyFrame = lastKeyFrame;
            isBacktracking = false;
            recoveryPending = false;
            nextFrameOverride = null;
            frameResiduals.Clear();
            base.OnStart();
        }

        /// <summary>
        /// Reprocesses the frames already passed behind the current frame in the edit direction,
        /// clamped to the region of interest and the clip, before resetting the track.
        /// </summary>
        protected override void OnStarted()
        {
            base.OnStarted();
            int first, last;
            if (IsForward)
            {
                first = sessionBeginFrame;
                last = context.CurrentFrame;
            }
            else
            {
                first = context.CurrentFrame;
                last = sessionEndFrame;
            }
            first = Math.Max(Math.Max(first, context.Project.RegionOfInterest.BeginFrame), 0);
            last = Math.Min(Math.Min(last, context.Project.RegionOfInterest.EndFrame), context.FramesCount - 1);
            context.ReprocessRange(first, last);
            ResetTrack();
        }
    }
}
