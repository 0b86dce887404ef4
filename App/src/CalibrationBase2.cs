using System;
using System.Linq;

partial class CalibrationBase2 : ObservableBase
{
    protected CalibrationBase2(
		MotionProject session, 
		CharacterViewport host, 
		evveTix.MotionCapture.CalibrationMode mode, 
		float scaleFactor, 
		bool shouldRefine, 
		CalibrationBase2.SolverType solverKind, 
		bool isPreview, 
		PointCloudGrouping frameInput,
		int segmentIndex)
    {
        CalibrationSession = session;
        ProcessHost = host;
        ScaleFactor = scaleFactor;
        ShouldRefine = shouldRefine;
        SolverKind = solverKind;
        IsPreview = isPreview;
        FrameInput = frameInput;
        Mode = mode;
        this.segmentIndex = segmentIndex;

        TargetFrames = ComputeFrameBudget();
    }

    public override double ComputeValue()
    {
		// Work estimate used for progress weighting: the frame budget times the input point count.
		return TargetFrames * FrameInput.pointCount;
	}
	
	/// <summary>
	/// True only when the input splits into more than one segment and this index is the final one,
	/// which is the joint refinement pass.
	/// </summary>
	protected static bool IsLastSegment(int count, evveTix.MotionCapture.CalibrationMode mode, int arrayIndex)
	{
		int segmentCount = CountSegments(count, mode);
		return (segmentCount>1 && arrayIndex == segmentCount-1);
	}
	
	/// <summary>
	/// A count at or below the mode's threshold gives a single segment. Otherwise it gives one
	/// segment per step-sized subset plus one extra final segment; with a step of 50 and a count of
	/// 120, that is ceil(2.4)+1 = 4.
	/// </summary>
	public static int CountSegments(int count, evveTix.MotionCapture.CalibrationMode mode)
	{
		if (count <= ThresholdTable[(int)mode])
			return 1;
		{
			return (int)Math.Ceiling(count / (double)StepTable[(int)mode]) + 1;
		}
	}

    /// <summary>
    /// Iteration budget for this segment, scaled by mode. Unknown modes fall through to the Normal
    /// value.
    /// </summary>
    protected virtual int ComputeFrameBudget()
    {
        if (IsLastSegment(FrameInput.pointCount, Mode, segmentIndex))
        {
            // The final segment gets 150 iterations per segment, so four segments give 600 in
            // Normal mode and 300 in Fast mode.
            int budget = CountSegments(FrameInput.pointCount, Mode)*150;
            switch(Mode)
            {
                default:
                case evveTix.MotionCapture.CalibrationMode.Normal:
                    return budget;
                case evveTix.MotionCapture.CalibrationMode.Extended: 
                    return budget*2;
                case evveTix.MotionCapture.CalibrationMode.Extreme: 
                    return budget*3; 
                case evveTix.MotionCapture.CalibrationMode.Fast:
                    return budget/2;
            }
        }
        else if (FrameInput.pointCount <= ThresholdTable[1])
        {
            // The index is clamped to the table's last entry, so counts beyond the table reuse its
            // final value.
            int frames = CalibrationBase2.FrameTable[Math.Min(FrameInput.pointCount, CalibrationBase2.FrameTable.Length -1)];
            switch (Mode)
            {
                default:
                case evveTix.MotionCapture.CalibrationMode.Normal:
                    return frames; 
                case evveTix.MotionCapture.CalibrationMode.Extended: 
                    return frames*3/2; 
                case evveTix.MotionCapture.CalibrationMode.Extreme: 
                    return frames*2; 
                case evveTix.MotionCapture.CalibrationMode.Fast:
                    return frames/2;
            }
        }
        else
        {

            // Above the mode's threshold, a subset holds at most one step's worth of points, so
            // the budget is looked up by step size instead of total count.
            var frameLimit = FrameInput.pointCount <= ThresholdTable[(int)Mode] ? FrameInput.pointCount : StepTable[(int)Mode];
            return CalibrationBase2.FrameTable[Math.Min(Math.Min(frameLimit, FrameInput.pointCount), CalibrationBase2.FrameTable.Length - 1)];
        }
    }

    public static CalibrationBase2 CreateStandard(
        MotionProject session, 
        CharacterViewport host, 
        evveTix.MotionCapture.CalibrationMode mode,
        float scaleFactor, 
        bool shouldRefine, 
        PointCloudGrouping frameInput,
		int segmentIndex)
    {
        return new CalibrationBase2(session, host, mode, scaleFactor, shouldRefine, SolverType.Ptz4Axis, false, frameInput, segmentIndex);
    }

    public static CalibrationBase2 CreateCompact(
		MotionProject session, 
		CharacterViewport host, 
		evveTix.MotionCapture.CalibrationMode mode,
		float scaleFactor, 
		bool shouldRefine, 
		PointCloudGrouping frameInput,
		int segmentIndex)
    {
        return new CalibrationBase2(session, host, mode, scaleFactor, shouldRefine, SolverType.Global, true, frameInput, segmentIndex);
    }

    public static CalibrationBase2 CreateRelaxed(
		MotionProject session, 
		CharacterViewport host, 
		evveTix.MotionCapture.CalibrationMode mode,
		float scaleFactor, 
		bool shouldRefine, 
		PointCloudGrouping frameInput,
		int segmentIndex)
    {
        return new CalibrationBase2(session, host, mode, scaleFactor, shouldRefine, SolverType.Ptz1Axis, false, frameInput, segmentIndex);
    }

    public static CalibrationBase2 CreateRelaxedCompact(
		MotionProject session, 
		CharacterViewport host, 
		evveTix.MotionCapture.CalibrationMode mode,
		float scaleFactor, 
		bool shouldRefine, 
		PointCloudGrouping frameInput,
		int segmentIndex)
    {
        return new CalibrationBase2(session, host, mode, scaleFactor, shouldRefine, SolverType.Ptz1Axis, true, frameInput, segmentIndex);
    }
    
    /// <summary>
    /// Picks the cost model for a non-final segment from SolverKind. Any other solver kind yields
    /// null.
    /// </summary>
    protected virtual CalibrationCost CreateLoader(
		int [] markersIdxs)
    {
        switch(SolverKind)
        {
			default:
				break;
			case CalibrationBase2.SolverType.Global:
                return new CalibrationCost(CalibrationSession, ProcessHost.ContentManagers, markersIdxs, IsPreview);
			
			case CalibrationBase2.SolverType.Ptz1Axis:
                return new DelayAdjustedCameraSet(CalibrationSession, ProcessHost.ContentManagers, markersIdxs, IsPreview);
			
			case CalibrationBase2.SolverType.Ptz4Axis:
                return new FieldOfViewAdjuster(CalibrationSession, ProcessHost.ContentManagers, markersIdxs);
        }
        return null;
	}
	
	/// <summary>
	/// Builds the refiner for the final segment, which sees every segment's frames together. It
	/// returns null for solver kinds other than Global and Ptz1Axis.
	/// </summary>
	protected virtual ExtrinsicsRefiner CreateRefiner(
		int [][] markerInliers, 
		int [] markerIdxMap)
	{
		ExtrinsicsRefiner refiner;

		switch(SolverKind)
		{
			case CalibrationBase2.SolverType.Global:
                refiner = new ExtrinsicsRefiner(CalibrationSession, ProcessHost.ContentManagers, markerInliers, markerIdxMap, ScaleFactor, IsPreview);
				break;
			case CalibrationBase2.SolverType.Ptz1Axis:
                refiner = new SyncDelayAdjuster(CalibrationSession, ProcessHost.ContentManagers, markerInliers, markerIdxMap, ScaleFactor, IsPreview);
				break;
			default:
				refiner = null;
				break;
		}
			
		// Preview runs skip the initial per-camera refinement. For other solver kinds the refiner
		// is null here.
		if (!IsPreview && refiner != null)
			refiner.RefineAllCameras();
		
		return refiner;
		
	}

    /// <summary>
    /// Sets up the solver for this segment and schedules Step. If this index has no work, it only
    /// recomputes inliers and triangulation and then notifies.
    /// </summary>
    public override void Execute()
    {
        int[] frames = GetInputFrames();
        int segmentCount = CountSegments(frames.Length, Mode);
        bool finished = true;
        // Every segment except the last optimizes its own subset. A single-segment run always
        // takes this branch.
        if (segmentCount == 1 || this.segmentIndex < segmentCount - 1)
        {
            SelectedFrames = SelectSegment(this.segmentIndex, frames, Mode);
            if (SelectedFrames != null)
            {
                // Any solver left from an earlier run is disposed before it is replaced.
                cytaRia.DisposableHelper.SafeDispose(ErrorSolver);
                ErrorSolver = CreateLoader(SelectedFrames);
                Reconstructor = new ReprojectionAnalyzer(CalibrationSession, SelectedFrames);
                finished = false;
            }
        }
        else if (this.segmentIndex == segmentCount - 1)
        {
            // The last segment passes the subset at index segmentCount-2 as the index map. Earlier
            // subsets are stripped of those entries so that no frame appears in both.
            int[] excluded = SelectSegment(segmentCount - 2, frames, Mode);
            // There are segmentCount-2 segment arrays: the final joint segment and the excluded
            // subset are not included.
            int[][] segments = new int[segmentCount - 2][];
            for (int i = 0; i < segments.GetLength(0); i++)
            {
                segments[i] = SelectSegment(i, frames, Mode).Where((a) => excluded.Contains(a) == false).ToArray();
            }
            SelectedFrames = frames;
            cytaRia.DisposableHelper.SafeDispose(ErrorSolver);
            ErrorSolver = CreateRefiner(segments, excluded);
            Reconstructor = new ReprojectionAnalyzer(CalibrationSession, frames);
            finished = ErrorSolver == null;
        }

        if (finished)
        {
            if (ShouldRefine)
            {
                Reconstructor.UpdateOcclusionFlags(ScaleFactor);
                ComputeInliers();
            }
            Reconstructor.TriangulateFrames();
            ReprojectionAnalyzer.RefreshState(CalibrationSession);
            base.NotifyHandlers();
            return;
        }

        Optimizer = new EvaluationContext(ErrorSolver, new DifferentialMutator());
        Optimizer.InitRange = 1d;
        Optimizer.PopulationSize = ErrorSolver.GetOutputCount();
        Optimizer.MutationScale = 0.8;
        Optimizer.CrossoverRate = 0.9;
        if (ShouldRefine)
        {
            Reconstructor.UpdateOcclusionFlags(ScaleFactor);
            ComputeInliers();
        }
        // Extended and Extreme use a tolerance of zero, so any decrease in loss counts as an
        // improvement and delays early stopping.
        if (Mode == evveTix.MotionCapture.CalibrationMode.Extended || Mode == evveTix.MotionCapture.CalibrationMode.Extreme)
            relativeTolerance = 0d;
        else if (IsPreview)
            relativeTolerance = 0.0005;
        else
            relativeTolerance = 0.001;
        // Step runs one iteration per posted call and reposts itself, so the host stays responsive
        // between iterations.
        Post(Step);
    }

    protected virtual int [] GetInputFrames()
    {
        if (FrameInput.excluded != null)
            return FrameInput.excluded.Where((int a) => { return true; }).ToArray();

        return FrameInput.selected;
    }

    protected void ResetState()
    {
    }

    /// <summary>
    /// Returns null for any index above zero when the input fits into one segment. Execute relies
    /// on that null to skip optimization.
    /// </summary>
    static int[] SelectSegment(int index, int [] markers, evveTix.MotionCapture.CalibrationMode mode)
    {
        if (markers.Length <= ThresholdTable[(int)mode])
        {
            if (index == 0)
                return markers;

            return null;
        }
            return CameraLayout.SelectSubset(markers, StepTable[(int)mode], index);
    }

    /// <summary>
    /// One optimizer iteration. It stops once past a third of the budget with no improvement for 8%
    /// of it, or at the full budget, or when stopped. With a budget of 600, that means past
    /// iteration 200 and more than 48 iterations without gain.
    /// </summary>
    void Step()
    {
        Optimizer.ContinueRunning();
        ErrorSolver.Optimize();
        
        // An improvement counts only when the loss drops by at least relativeTolerance relative to
        // the new best. Smaller gains do not reset the stall counter.
        if (ErrorSolver.BestLoss < bestLoss && (Math.Abs(bestLoss - ErrorSolver.BestLoss)/ErrorSolver.BestLoss >= relativeTolerance))
        {
            lastImprovementIteration = Optimizer.GetGenerationCount();
            bestLoss = ErrorSolver.BestLoss;
        }

        bool done = false;
        if (Optimizer.GetGenerationCount() > TargetFrames/3 && (Optimizer.GetGenerationCount() - lastImprovementIteration)> TargetFrames * 0.08)
            done = true;
        else
            done = this.isStopped || Optimizer.GetGenerationCount() >= TargetFrames;


        // Progress and redraw are throttled to every tenth iteration plus the final one.
        if (done || (Optimizer.GetGenerationCount()%10) == 0)
        {
            this.onValueChanged(done ? 1.0 : Optimizer.GetGenerationCount() / (double)TargetFrames);
            NotifyProgress();
            ProcessHost.NotifyStateChanged();
        }
        
        if (done)
        {
            Post(NotifyHandlers);
        }
        else
        {
            Post(Step);
        }
    }

    /// <summary>
    /// Runs one last Optimize so the solver state matches its best result, then recomputes inliers
    /// and statistics and disposes the solver. The base notification runs even when no solver
    /// exists.
    /// </summary>
    protected override void NotifyHandlers()
    {
        if (ErrorSolver != null)
        {
            ErrorSolver.Optimize();

            int segmentCount = CountSegments(SelectedFrames.Length, Mode);
            
            // Occlusion flags are always recomputed after the joint final segment, even when
            // refinement is off.
            if (ShouldRefine || (segmentCount > 1 && this.segmentIndex == segmentCount-1))
            {
                Reconstructor.UpdateOcclusionFlags(ScaleFactor);
            }
            ComputeInliers();
            Reconstructor.TriangulateFrames();
            ReprojectionAnalyzer.RefreshState(CalibrationSession);
            NotifyProgress();
            cytaRia.DisposableHelper.SafeDispose(ErrorSolver);
            ErrorSolver = null;
        }
        base.NotifyHandlers();
    }

    protected void NotifyProgress()
    {
        this.ProcessHost.DrawAndPresent();
    }
    
    /// <summary>
    /// Triangulation runs first, since the reprojection errors below depend on the current 3D
    /// positions.
    /// </summary>
    protected void ComputeInliers()
    {
        Reconstructor.TriangulateFrames();
        double[] thresholds = new double[SelectedFrames.Length];
        // A single pixel threshold is shared by every camera, scaled from the width of the first
        // selected camera. This assumes the cameras have similar resolutions.
        float threshold = ScaleFactor * CalibrationSession.GetCameras()[SelectedFrames[0]].ResolutionWidth;
        for (int i = 0; i < SelectedFrames.Length; i++)
            thresholds[i] = threshold;

        for (int frame = CalibrationSession.RegionOfInterest.BeginFrame; frame <= CalibrationSession.RegionOfInterest.EndFrame; frame++)
        {
            evveTix.MotionCapture.Calibration.CalibrationFrame calibrationFrame = CalibrationSession.GetCalibrationFrames()[frame];
            if (calibrationFrame.MarkerPositions2D != null && calibrationFrame.MarkerPosition3DValid[0])
            {
                int visibleCount = 0;
                bool isOutlier = false;
                for (int i = 0; i < SelectedFrames.Length; i++)
                {
                    int camera = SelectedFrames[i];
                    if (!calibrationFrame.IsOccluded(camera, 0))
                    {
                        visibleCount++;
                        if (Math.Sqrt(Reconstructor.SquaredReprojectionError(frame, camera, 0, ReprojectionAnalyzer.GetSyncedPosition2D)) > thresholds[i])
                        {
                            isOutlier = true;
                            // One camera over the threshold makes the whole frame an outlier, so
                            // the rest of the cameras are not checked.
                            break;
                        }
                    }
                }
                // An inlier needs at least two visible cameras for triangulation. The region's
                // first and last frames are always excluded.
                calibrationFrame.IsInlier[0] = !isOutlier && visibleCount >= 2 && frame != CalibrationSession.RegionOfInterest.BeginFrame && frame != CalibrationSession.RegionOfInterest.EndFrame;
            }
            else
            {
                calibrationFrame.IsInlier[0] = false;
            }
        }
        // The solver is reset after the inlier flags change, so that it picks up the new inlier
        // set.
        if (ErrorSolver != null)
            ErrorSolver.ResetState();
        UpdateStatistics();
    }

    private void UpdateStatistics()
    {
        for (int p = 0; p < SelectedFrames.Length; p++)
        {
            int camera = SelectedFrames[p];
            int totalCount;
            ReprojectionAnalyzer.ErrorStatistics stats = Reconstructor.ComputeErrorStatistics(camera, out totalCount, ReprojectionAnalyzer.GetSyncedPosition2D);
            CalibrationSession.GetCameras()[camera].Stats.AverageReprojectionError = (float)stats.meanError;
            CalibrationSession.GetCameras()[camera].Stats.MedianReprojectionError = (float)stats.medianError;
            CalibrationSession.GetCameras()[camera].Stats.RMSReprojectionError = (float)Math.Sqrt(stats.meanSquaredError);
            // Max error takes the larger magnitude of the signed extremes.
            CalibrationSession.GetCameras()[camera].Stats.MaxReprojectionError = (float)Math.Max(stats.maxError, -stats.minError);
            // Zero observations report 0% bad markers rather than dividing by zero.
            if (totalCount > 0)
                CalibrationSession.GetCameras()[camera].Stats.BadMarkerPercentCalibrated = 100f * (totalCount - stats.validCount) / totalCount;
            else
                CalibrationSession.GetCameras()[camera].Stats.BadMarkerPercentCalibrated = 0f;
        }
    }

    protected static int[] FrameTable;
    protected int TargetFrames;
    protected int[] SelectedFrames;
    protected MotionProject CalibrationSession;
    protected CharacterViewport ProcessHost;
    protected EvaluationContext Optimizer;
    protected CalibrationOptimizerBase ErrorSolver;
    protected ReprojectionAnalyzer Reconstructor;
    protected PointCloudGrouping FrameInput;
    protected bool ShouldRefine;
    protected readonly float ScaleFactor;
    private int segmentIndex;
    protected static int[] StepTable;
    protected static int[] ThresholdTable;
    protected evveTix.MotionCapture.CalibrationMode Mode;
    protected CalibrationBase2.SolverType SolverKind;
    protected bool IsPreview;
    private int lastImprovementIteration;
    private double relativeTolerance;
    private double bestLoss = double.MaxValue;

    /// <summary>
    /// The cost model of a segment (CreateLoader) and of the final joint segment (CreateRefiner);
    /// DisabledNoWorldTransform builds neither.
    /// </summary>
    public enum SolverType
    {
        Global,
        Ptz1Axis,
        Ptz4Axis,
        DisabledNoWorldTransform
    }
}
