/*
 * Runs a frame-by-frame pose evaluation that starts at the session's current frame. The
 * constructor sets the filter passes and stretches the region of interest to contain the start
 * frame. It then scans forward to find lastFrame, which bounds later scheduling and the trajectory
 * filter. Run starts a CharacterPlayback over the optimizers from CreateFrameSequence. On
 * completion, OnEvaluationCompleted records the statistics and copies the root poses into the
 * current frame. Unless paused, it schedules a few frames ahead and filters, then clears the job
 * and tries to step. Stop cancels any running job.
 */
using evveTix.CharacterAnimation;
using System;
using System.Collections.Generic;

/// <summary>
/// Evaluates character poses frame by frame inside the region of interest.
/// </summary>
internal class RegionOfInterestEvaluation : FrameSequenceBase
{
    /// <summary>
    /// The running evaluation.
    /// </summary>
    protected CharacterPlayback evaluationJob;

    /// <summary>
    /// The last frame that can be evaluated.
    /// </summary>
    private readonly int lastFrame;

    /// <summary>
    /// The frame the evaluation starts at.
    /// </summary>
    private readonly int startFrame;

    /// <summary>
    /// The pose smoother.
    /// </summary>
    private readonly PoseSmoother smoother;

    /// <summary>
    /// The number of filter passes.
    /// </summary>
    protected int filterPasses = 1;

    /// <summary>
    /// Initializes a new instance of the <see cref="RegionOfInterestEvaluation"/> class.
    /// </summary>
    /// <param name="budSession">The capture session.</param>
    public RegionOfInterestEvaluation(MotionCaptureSession budSession) : base(budSession, true)
    {
        this.smoother = new PoseSmoother(budSession);
        this.ApplyFilterPasses();
        // startFrame must be set before AdjustRegionOfInterest, which compares it against the
        // region bounds. The scan below then uses the possibly moved EndFrame.
        this.startFrame = budSession.CurrentFrame;
        this.AdjustRegionOfInterest();
        // lastFrame starts at startFrame, so it stays there when the very next frame already lacks
        // data.
        this.lastFrame = this.startFrame;

        // The scan stops before a frame where any character lacks KeyPose2, so that frame is
        // excluded. It stops after a frame where any character has a pose gap, so that frame is
        // included. Example: with start 10, data through 14 and a gap at 13, lastFrame is 13.
        for (int budFrame = this.startFrame + 1; budFrame <= budSession.Project.RegionOfInterest.EndFrame; budFrame++)
        {
            bool budMissing = false;
            for (int budIndex = 0; budIndex < budSession.CharacterCount; budIndex++)
            {
                if (budSession.CharacterMocaps[budIndex].GetFrames()[budFrame].KeyPose2 == null)
                {
                    budMissing = true;
                }
            }

            if (budMissing)
            {
                break;
            }

            this.lastFrame = budFrame;

            bool budStop = false;
            for (int budIndex = 0; budIndex < budSession.CharacterCount; budIndex++)
            {
                if (budSession.CharacterMocaps[budIndex].HasPoseGap(budFrame))
                {
                    budStop = true;
                }
            }

            if (budStop)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Gets the end frame.
    /// </summary>
    public override int EndFrame
    {
        get
        {
            // This reports the start frame; lastFrame is used only inside this class.
            return this.startFrame;
        }
    }

    /// <summary>
    /// Moves the region of interest so that it contains the start frame.
    /// </summary>
    private void AdjustRegionOfInterest()
    {
        // A start frame inside the region leaves the region unchanged. A start after the region
        // moves the end to it. The begin then moves to the containing clip's begin only when that
        // clip differs from the clip at the old end; within the same clip the region is just
        // extended.
        if (this.startFrame > this.context.Project.RegionOfInterest.EndFrame)
        {
            TimelineClip budOldClip = this.context.Takes.GetAt(this.context.Project.RegionOfInterest.EndFrame);
            this.context.Project.RegionOfInterest.SetEndFrame(this.startFrame);
            TimelineClip budClip = this.context.Takes.GetAt(this.startFrame);
            if (budClip != null && !ReferenceEquals(budClip, budOldClip))
            {
                this.context.Project.RegionOfInterest.SetBeginFrame(budClip.BeginFrame);
                return;
            }
        }
        else if (this.startFrame < this.context.Project.RegionOfInterest.BeginFrame)
        {
            // A start before the region collapses it to end at startFrame. The region then begins
            // at the containing clip's begin, or at frame 0 when no clip covers that frame.
            this.context.Project.RegionOfInterest.SetEndFrame(this.startFrame);
            TimelineClip budClip = this.context.Takes.GetAt(this.startFrame);
            if (budClip != null)
            {
                this.context.Project.RegionOfInterest.SetBeginFrame(budClip.BeginFrame);
                return;
            }

            this.context.Project.RegionOfInterest.SetBeginFrame(0);
        }
    }

    /// <summary>
    /// Determines the number of trajectory filter passes.
    /// </summary>
    protected virtual void ApplyFilterPasses()
    {
        // The local pass count takes the classification, but the context's count only rises. For
        // example, a context value of 3 with a local value of 2 stays 3.
        this.filterPasses = PoseSmoother.ClassifyScene(this.context);
        this.context.TrajectoryFilterPasses = Math.Max(this.context.TrajectoryFilterPasses, this.filterPasses);
    }

    protected override string Caption
    { get {
        return ResourceStrings4.GetString(-194561071);
    } }

    protected override void HideProgress()
    {
        this.HideProgress(false);
    }

    public override void Stop()
    {
        base.Stop();
        if (this.evaluationJob != null)
        {
            this.evaluationJob.Cancel();
        }

        this.context.Scene.DrawAndPresent();
    }

    protected override void OnStart()
    {
        this.ResetTimers();
        // The counters are cleared at start and overwritten from the playback when it completes.
        this.context.Evaluations = 0;
        this.context.EvaluationsPerSecond = 0d;
    }

    protected override void OnStarted()
    {
        base.OnStarted();
        this.context.ApplyFilterPasses();
        this.context.Scene.DrawAndPresent();
    }

    protected override void Run()
    {
        this.UpdateProgress();
        // A fresh playback is created on each run and kept in evaluationJob. That lets Stop cancel
        // it and lets the completion handler read its results.
        this.evaluationJob = new CharacterPlayback(this.context);
        this.evaluationJob.SendEventsToAll(this.CreateFrameSequence);
        // The handler is attached before Start, and it detaches itself on its first call.
        this.evaluationJob.AddCompleted(this.OnEvaluationCompleted);
        this.evaluationJob.Start();
    }

    /// <summary>
    /// Creates the pose optimizers to evaluate.
    /// </summary>
    /// <returns>The pose optimizers.</returns>
    protected virtual IEnumerable<PoseOptimizerBase> CreateFrameSequence()
    {
        return PoseSmoother.EnumeratePoseSources(this.context);
    }

    /// <summary>
    /// Copies the evaluated poses into the characters.
    /// </summary>
    protected virtual void CopyResults()
    {
        // The same index selects the character in CharacterMocaps, and a null entry leaves that
        // character's frame untouched. Each kept pose is cloned twice so KeyPose1 and KeyPose2
        // never share an instance. KeyPose3 is cleared.
        Pose3D[] budPoses = this.evaluationJob.GetRootPoses();
        for (int budIndex = 0; budIndex < budPoses.Length; budIndex++)
        {
            if (budPoses[budIndex] != null)
            {
                PoseStore budStore = this.context.CharacterMocaps[budIndex].CurrentFrameData();
                budStore.KeyPose2 = budPoses[budIndex].Clone();
                budStore.KeyPose3 = null;
                budStore.KeyPose1 = budPoses[budIndex].Clone();
            }
        }
    }

    private void OnEvaluationCompleted(object budSender, EventArgs budArgs)
    {
        this.evaluationJob.RemoveCompleted(this.OnEvaluationCompleted);
        this.context.Evaluations = this.evaluationJob.GetTotalWeight();
        this.context.EvaluationsPerSecond = this.evaluationJob.GetAverageRate();
        this.CopyResults();

        // When not paused and the current frame is at least 1, frames up to five ahead (capped by
        // lastFrame) are scheduled and then filtered. When paused, the project is autosaved
        // instead.
        if (!this.IsPaused())
        {
            if (this.context.CurrentFrame - 1 >= 0)
            {
                this.EvaluateRange(5);
                this.ApplyTrajectoryFilter();
            }

            this.RefreshIfNeeded(false);
        }
        else
        {
            this.context.AutoSaveProject();
        }

        // The job is cleared before TryStepFrame, so a later Stop does not cancel this finished
        // playback.
        this.evaluationJob = null;
        this.TryStepFrame();
    }

    /// <summary>
    /// Applies the trajectory filter.
    /// </summary>
    protected virtual void ApplyTrajectoryFilter()
    {
        // The flag is true while the current frame is more than three before lastFrame. With
        // lastFrame 20 it holds through frame 16.
        this.smoother.ApplyPrediction(this.GetExtraCount(), this.context.CurrentFrame < this.lastFrame - 3, this.context, -1);
    }

    internal override int GetExtraCount()
    {
        return -1;
    }

    /// <summary>
    /// Schedules a range of frames starting at the current frame.
    /// </summary>
    /// <param name="budCount">The number of frames after the current frame.</param>
    protected virtual void EvaluateRange(int budCount)
    {
        // Example: with current frame 8, region begin 10, lastFrame 11 and a count of 5, the begin
        // is max(8, 10, 0) = 10. The end is min(11, 13) = 11, so frames 10 to 11 are scheduled
        // with filterPasses.
        int budBegin = this.context.CurrentFrame;
        budBegin = Math.Max(budBegin, this.context.Project.RegionOfInterest.BeginFrame);
        budBegin = Math.Max(budBegin, 0);
        int budEnd = Math.Min(this.lastFrame, this.context.CurrentFrame + budCount);
        this.ScheduleFrame(budBegin, budEnd, this.filterPasses, true);
    }
}
