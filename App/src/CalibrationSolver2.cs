/*
 * Calibrates the project's cameras with a differential-evolution search over the parameters of a
 * CalibrationOptimizer, running one step per posted callback. Execute builds the optimizer and
 * first either refines visibility or flags blobs whose size is far from the median. It then sets
 * up the evaluation context and posts Step. Step reposts itself and reports progress until the run
 * is stopped or the generation count reaches maxIterations. It then posts NotifyHandlers, which
 * applies the final parameters and the frame correction before the base notification.
 */
using System;

internal sealed class CalibrationSolver2 : ObservableBase
{
    private readonly MotionCaptureSession session;
    private readonly bool refineVisibility;
    private readonly int maxIterations = 300;
    private EvaluationContext context;
    private CalibrationOptimizer optimizer;
    private CalibrationSummary.VisibilityCache visibilityCache;
    
    /// <summary>
    /// Total work is maxIterations per camera, so 4 cameras give 1200.
    /// </summary>
    public override double ComputeValue() => maxIterations * session.Project.GetCameras().Count;
    
    protected CalibrationOptimizer CreateModel() => new CalibrationOptimizer(session.Project, refineVisibility);
    
    public CalibrationSolver2(MotionCaptureSession session, bool refineVisibility)
    {
        this.session = session;
        this.refineVisibility = refineVisibility;
    }
    
    public override void Execute()
    {
        visibilityCache = new CalibrationSummary.VisibilityCache();
        optimizer = CreateModel();
        // Visibility refinement and size-based blob flagging are alternatives; only one runs
        // before the search starts.
        if (refineVisibility) UpdateVisibility();
        else MarkBlobsBySize();
        context = new EvaluationContext(optimizer, new DifferentialMutator())
        {
            InitRange = 1,
            PopulationSize = optimizer.GetOutputCount(),
            MutationScale = 0.8,
            CrossoverRate = 0.9
        };
        Post(Step);
    }
    
    private void Step()
    {
        context.ContinueRunning();
        optimizer.ApplyCurrentParameters();
        // A stop request ends the run at the next step, even before maxIterations.
        bool final = isStopped || context.GetGenerationCount() >= maxIterations;
        // Progress and a redraw happen only on even generation counts, or on the final step.
        if (final || context.GetGenerationCount() % 2 == 0)
        {
            // The final step always reports exactly 1; otherwise the value is the count over
            // maxIterations, so generation 150 gives 0.5.
            onValueChanged.Invoke(final ? 1 : context.GetGenerationCount() / (double)maxIterations);
            RefreshScene();
            session.Scene.NotifyStateChanged();
        }
        // With refinement on, visibility is recomputed every tenth generation while the search
        // runs.
        if (context.GetGenerationCount() % 10 == 0 && refineVisibility) UpdateVisibility();
        if (final) Post(NotifyHandlers);
        else Post(Step);
    }
    
    protected override void NotifyHandlers()
    {
        optimizer.ApplyCurrentParameters();
        optimizer.ApplyCorrectionToFrames();
        RefreshScene();
        base.NotifyHandlers();
    }
    
    protected void RefreshScene() => session.Scene.DrawAndPresent();

    private void MarkBlobsBySize()
    {
        var uHistogram = new int[50];
        var vHistogram = new int[50];
        
        int filterFrame;
        int frame;
        int camera;
        int uBin;
        int vBin;
        int filterCamera;
        int blob;

        var blobCount = 0;
        var project = session.Project;
        for(frame = project.RegionOfInterest.BeginFrame; frame <= project.RegionOfInterest.EndFrame; ++frame)
        {
            var calibrationFrame = project.GetCalibrationFrames()[frame];
            if(calibrationFrame.DetectedBlobs != null)
            {
                for(camera = 0; camera < project.GetCameras().Count; ++camera)
                {
                    foreach(var point in calibrationFrame.DetectedBlobs[camera])
                    {
                        // Half-sizes are binned at 1/40 by rounding, so 0.26 goes to bin 10 (10.4
                        // rounded). Values of about 1.2375 or more fall outside the 50 bins but
                        // still count in blobCount.
                        var uIndex = (int)Math.Round(point.HalfSizeU * 40);
                        if(uIndex >= 0 && uIndex < 50)
                            ++uHistogram[uIndex];
                        var vIndex = (int)Math.Round(point.HalfSizeV * 40);
                        if(vIndex >= 0 && vIndex < 50)
                            ++vHistogram[vIndex];
                        ++blobCount;
                    }
                }
            }
        }
        var uSum = 0;
        var uMedianBin = 0;
        for(uBin = 0; uBin < uHistogram.Length; ++uBin)
        {
            uSum += uHistogram[uBin];
            // The median bin is the first bin whose running total reaches half of blobCount
            // (integer division). With no blobs the threshold is 0, so bin 0 is chosen.
            if(uSum >= blobCount / 2)
            {
                uMedianBin = uBin;
                break;
            }
        }
        var vSum = 0;
        var vMedianBin = 0;
        for(vBin = 0; vBin < vHistogram.Length; ++vBin)
        {
            vSum += vHistogram[vBin];
            if(vSum >= blobCount / 2)
            {
                vMedianBin = vBin;
                break;
            }
        }
        // The median is taken as (bin + 0.5) / 40, so bin 10 gives 0.2625.
        var uMedian = (uMedianBin + 0.5) / 40.0;
        double vMedian = (vMedianBin + 0.5) / 40.0;
        for(filterFrame = project.RegionOfInterest.BeginFrame; filterFrame <= project.RegionOfInterest.EndFrame; ++filterFrame)
        {
            var calibrationFrame = project.GetCalibrationFrames()[filterFrame];
            if(calibrationFrame.DetectedBlobs != null)
            {
                for(filterCamera = 0; filterCamera < project.GetCameras().Count; ++filterCamera)
                {
                    var blobs = calibrationFrame.DetectedBlobs[filterCamera];
                    for(blob = 0; blob < blobs.Length; ++blob)
                    {
                        var point = blobs[blob];
                        // A blob is flagged true when either half-size differs from its median by
                        // more than 0.05. With uMedian 0.2625, a half-size of 0.20 is flagged and
                        // 0.25 is not.
                        calibrationFrame.DetectedBlobFlags[filterCamera][blob] = Math.Abs(point.HalfSizeU - uMedian) > 0.05 || Math.Abs(point.HalfSizeV - vMedian) > 0.05;
                    }
                }
            }
        }
    }

    private void UpdateVisibility()
    {
        CalibrationSummary.Compute(session.Project).RefineVisibility(session.Project, visibilityCache);
    }
}
