/*
 * Refines a camera rig through an evolutionary search, running one generation per action queued
 * with Post so the work proceeds in small steps. Execute builds the problem and the search context
 * and then queues the first Iterate. Each Iterate queues the next one until the generation limit
 * is reached or the job is stopped, and NotifyHandlers then finishes by reporting full progress
 * and redrawing.
 */
using System;

internal sealed class ExportJob : ObservableBase
{
    private readonly MotionCaptureSession session;
    private readonly bool thorough;
    private readonly bool fillMarkers;
    private EvaluationContext context;
    private CameraRigProblem problem;
    /// <summary>
    /// 200 generations, doubled to 400 in thorough mode.
    /// </summary>
    private readonly int iterationCount = 200;

    public ExportJob(MotionCaptureSession session, bool thorough, bool fillMarkers)
    {
        this.session = session;
        this.thorough = thorough;
        this.fillMarkers = fillMarkers;
        if (thorough)
        {
            iterationCount *= 2;
        }
    }

    public override double ComputeValue()
    {
        // The estimated work is generations times cameras. A thorough run on three cameras gives
        // 400 × 3 = 1200.
        return iterationCount * session.Project.GetCameras().Count;
    }

    public override void Execute()
    {
        problem = new CameraRigProblem(session.Project, thorough);
        CalibrationResult.UpdateInliers(session.Project, !thorough);
        EvaluationContext evaluation = new EvaluationContext(problem, new DifferentialMutator());
        evaluation.InitRange = 1d;
        evaluation.PopulationSize = problem.GetOutputCount();
        evaluation.MutationScale = 0.8;
        evaluation.CrossoverRate = 0.9;
        this.context = evaluation;

        Post(new Action(Iterate));
    }

    private void Iterate()
    {
        context.ContinueRunning();
        problem.ResetToInitial();
        if (fillMarkers)
        {
            CalibrationResult.FillMarkerPositions(session.Project);
        }

        // Checked before the periodic work below, so that work still runs for the final
        // generation.
        bool done = isStopped || !(context.GetGenerationCount() < iterationCount);

        // Thorough runs refresh the inliers every 50 generations, at generations 50, 100 and so
        // on.
        if (thorough && context.GetGenerationCount() % 50 == 0)
        {
            CalibrationResult.UpdateInliers(session.Project, !thorough);
        }

        if (context.GetGenerationCount() % 2 == 0)
        {
            // Progress is reported on even generations only. Generation 100 of 200 reports 0.5.
            onValueChanged((double)context.GetGenerationCount() / iterationCount);

            Redraw();
            session.Scene.NotifyStateChanged();
        }

        if (done)
        {
            Post(new Action(NotifyHandlers));
        }
        else
        {
            Post(new Action(Iterate));
        }
    }

    protected override void NotifyHandlers()
    {
        // Restores the problem's initial state and refills the markers once more before the final
        // report of 1.0.
        problem.ResetToInitial();
        if (fillMarkers)
        {
            CalibrationResult.FillMarkerPositions(session.Project);
        }

        onValueChanged(1.0);
        session.Scene.NotifyStateChanged();

        Redraw();

        base.NotifyHandlers();
    }

    private void Redraw()
    {
        session.Scene.DrawAndPresent();
    }
}
