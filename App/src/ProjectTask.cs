using System;
using System.Collections.Generic;

sealed class ProjectTask : ClampedRangeSampler
{
    /// <summary>
    /// Throws during construction if any actor lacks a pose on any frame of the region of interest,
    /// so the task never starts with gaps.
    /// </summary>
    public ProjectTask(MotionCaptureSession gizmoWindow)
        : base(gizmoWindow)
    {
        gizmoWindow.TrajectoryFilterPasses = 1;
        // A single non-depth camera gets 5 trajectory passes; more cameras or depth video get 2.
        trajectoryPasses = gizmoWindow.Scene.Cameras.Count == 1 && !gizmoWindow.Scene.IsDepthVideo ? 5 : 2;
        // Both region bounds are inclusive; frames 10 to 12 check three frames per actor.
        for (int frameIndex = gizmoWindow.Project.RegionOfInterest.BeginFrame; frameIndex <= gizmoWindow.Project.RegionOfInterest.EndFrame; frameIndex++)
        {
            for (int actorIndex = 0; actorIndex < gizmoWindow.Project.GetCharacters().Length; actorIndex++)
            {
                if (gizmoWindow.Project.GetCharacters()[actorIndex].Frames[frameIndex].KeyPose2 == null)
                {
                    throw new Exception(ResourceStrings4.GetString(-194620868));
                }
            }
        }
    }

    protected override string Caption
    { get {
        return ResourceStrings4.GetString(-194561050);
    } }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void Run()
    {
        base.Run();
    }

    protected override IEnumerable<PoseOptimizerBase> GetFrames()
    {
        return PoseSmoother.EnumerateDepthSources(context);
    }

    protected override void OnBeforeStep()
    {
    }

    /// <summary>
    /// Each progress step loads neighbouring frames using the pass count chosen in the constructor.
    /// </summary>
    protected override void OnProgress(int frameIndex)
    {
        base.OnProgress(trajectoryPasses);
    }
}
