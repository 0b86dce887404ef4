/*
 * Overrides four visibility properties of VisibilityOverrides for action projects. Marker
 * calibration, camera field-of-view editing and camera manipulation are collapsed, and movement
 * direction is shown; the track flag passes to the base.
 */
using System.Windows;

internal sealed class ActionModeVisibilityProfile : VisibilityOverrides
{
    public ActionModeVisibilityProfile(bool isPrimaryTrack)
        : base(isPrimaryTrack)
    {
    }

    public override Visibility MarkerCalibrationTabVisibility => Visibility.Collapsed;

    public override Visibility CameraFovEditorVisibility => Visibility.Collapsed;

    public override Visibility CameraManipulatorVisibility => Visibility.Collapsed;

    public override Visibility MovementDirectionVisibility => Visibility.Visible;
}
