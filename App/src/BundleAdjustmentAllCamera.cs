/// <summary>
/// The new calibration algorithm: one step that hands every camera and the region's marker
/// observations to the native bundle-adjustment solver, with the field of view and the time shift
/// as options and an optional calibration script; it runs as CalibrationSolver does on markers.
/// </summary>
internal sealed class BundleAdjustmentAllCamera : CalibrationSolver
{
    public BundleAdjustmentAllCamera(MotionProject project, CharacterViewport viewport, bool adjustFieldOfView, bool calibrateTimeShift, bool overrideCalibrationScript, string calibrationScript, bool extendedMode, string extendedParams)
        : base(project, viewport, true, false, overrideCalibrationScript, calibrationScript, extendedMode, extendedParams, false)
    {
    }
}
