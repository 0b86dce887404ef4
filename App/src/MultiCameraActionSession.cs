/*
 * Adjusts the base visibility rules for a multi-camera session: the depth calibration tab, the
 * camera field-of-view editor and the camera manipulator are collapsed, the movement direction
 * control is shown, and AllowsPlaybackRate returns false for any argument.
 */
using System.Windows;

sealed class MultiCameraActionSession : CalibrationVisibility
{
    public MultiCameraActionSession(bool sensorIsKinect, bool sensorIsKinectWrapper, bool sensorIsOrbbec, int numOfSensors, bool allSensorsSupported)
        : base(sensorIsKinect, sensorIsKinectWrapper, sensorIsOrbbec, numOfSensors, allSensorsSupported)
    {
    }

    public override Visibility DepthCalibrationTabVisibility => Visibility.Collapsed;

    public override Visibility CameraFovEditorVisibility => Visibility.Collapsed;
    public override Visibility CameraManipulatorVisibility => Visibility.Collapsed;

    public override bool AllowsPlaybackRate(bool value)
    {
        return false;
    }

    public override Visibility MovementDirectionVisibility => Visibility.Visible;
}
