using System.Windows;

/// <summary>
/// View policy for colour-only projects with several cameras: marker calibration is shown on top
/// of the plain session settings. Calibration and action projects derive from it.
/// </summary>
internal class VisibilityOverrides : SessionViewPolicy
{
    public VisibilityOverrides()
        : this(false)
    {
    }

    public VisibilityOverrides(bool isPrimaryTrack)
        : base(isPrimaryTrack)
    {
    }

    public override Visibility MarkerCalibrationTabVisibility => Visibility.Visible;
}
