/// <summary>
/// The new depth-sensor calibration: one step that hands the sensors' marker and skeleton
/// observations (each as chosen) to the native bundle-adjustment solver (raltaTra), with an
/// optional calibration script and, when asked, computing the marker coordinates. raltaTra is a
/// stand-in that takes no input and solves nothing, so the step only opens and closes the solver
/// and the cameras keep their poses.
/// </summary>
internal class CalibrationSolver : ObservableBase
{
    private readonly MotionProject project;
    private readonly CharacterViewport viewport;

    public CalibrationSolver(MotionProject project, CharacterViewport viewport, bool useMarkers, bool useSkeletons, bool overrideCalibrationScript, string calibrationScript, bool extendedMode, string extendedParams, bool computeMarkerCoordinates)
    {
        this.project = project;
        this.viewport = viewport;
    }

    public override double ComputeValue()
    {
        return 1d;
    }

    public override void Execute()
    {
        using (raltaTra.ISolverInterface solver = raltaTra.SolverNet.CreateSolver())
        {
        }
        ReprojectionAnalyzer.RefreshState(project);
        viewport.NotifyStateChanged();
        base.NotifyHandlers();
    }
}
