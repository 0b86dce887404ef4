/*
 * Turns off the strobe and other tracks and automatic refresh for a calibration session view.
 * Collapses most panels, with the calibration marker cloud export as the only overridden panel
 * left visible. The session title comes from a resource string.
 */
using System.Windows;

sealed class CalibrationViewOptions : VisibilityOverrides
{
	public override bool EnableStrobeTrack => false;
	public override bool EnableOtherTracks => false;

	public override Visibility LightSettingsVisibility => Visibility.Collapsed;
	public override Visibility TrackingTabVisibility => Visibility.Collapsed;
	public override Visibility ShowPoseMismatchVisibility => Visibility.Collapsed;
	public override Visibility ExportCalibrationMarkerCloudVisibility => Visibility.Visible;
	public override Visibility ActorDependentVisibility => Visibility.Collapsed;

	public override bool IsAutoRefreshEnabled() => false;

	public override Visibility BiomechTabVisibility => Visibility.Collapsed;

	public override string GetSessionTitle() => ResourceStrings4.GetString(-194561206);
}
