/*
 * Runs a mocap evaluation step over the project's region of interest. It smooths the project
 * before starting, then schedules every frame of that range with at least one trajectory filter
 * pass. After each step it copies the runner's root poses into the current frame of each
 * character. Stop raises the pass count to at least one before applying the pending passes saved
 * at start.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal sealed class ProjectRunStep : MocapEvaluatorBase
{
    public ProjectRunStep(MotionCaptureSession session) : base(session)
    {
    }

    public override int BeginFrame => this.context.Project.RegionOfInterest.BeginFrame;

    protected override void InitializeFilterPasses()
    {
    }

    protected override string Caption
    { get {
        return ResourceStrings4.GetString(-194613941);
    } }

    public override async void Flush()
    {
        this.ResetTimers();
        // Waits one second between resetting the timers and refreshing progress; because the
        // method is async void, its caller resumes before the delay ends and before base.Flush
        // runs.
        await Task.Delay(1000);
        this.UpdateProgress();
        base.Flush();
    }

    protected override void OnStart()
    {
        JitterRemover.SmoothProjectOnUi(this.context, false);
        base.OnStart();
    }

    protected override void OnStarted()
    {
        this.ScheduleFrames(this.context.Project.RegionOfInterest.BeginFrame, this.context.Project.RegionOfInterest.EndFrame, Math.Max(this.context.TrajectoryFilterPasses, 1));
        this.context.SavePendingTrajectoryFilterPasses();
        this.HideProgress();
    }

    public override void Stop()
    {
        base.Stop();
        // The same minimum of one pass is used here as when the frames were scheduled in
        // OnStarted.
        this.context.TrajectoryFilterPasses = Math.Max(this.context.TrajectoryFilterPasses, 1);
        this.context.ApplyPendingTrajectoryFilterPasses();
    }

    protected override void OnBeforeStep()
    {
        base.OnBeforeStep();
        this.context.Scene.CostFunctionOptions.SetLocked(false);
    }

    protected override void ApplyPoses()
    {
        evveTix.CharacterAnimation.Pose3D[] poses = this.mocapRunner.GetRootPoses();
        for (int index = 0; index < poses.Length; index++)
        {
            if (poses[index] != null)
            {
                // Pose i is written to CharacterMocaps[i]; a null entry leaves that character's
                // frame as it was, and each of the two slots gets its own Clone call.
                PoseStore store = this.context.CharacterMocaps[index].CurrentFrameData();
                store.KeyPose3 = poses[index].Clone();
                store.KeyPose1 = poses[index].Clone();
            }
        }
    }

    protected override IEnumerable<PoseOptimizerBase> GetFrames()
    {
        yield return new DefaultConfig();
        yield return new SolverSettings();
    }

}
