/// <summary>
/// Panel variant that passes its four sensor flags unchanged to the base panel, always collapses
/// the camera manipulator and always shows the movement direction control.
/// </summary>
internal sealed class ManipulatorPanelOverride : ManipulatorPanelBase
{
	public ManipulatorPanelOverride(bool sensorIsKinect, bool sensorIsKinectWrapper, bool sensorIsOrbbec, bool allSensorsSupported)
		: base(sensorIsKinect, sensorIsKinectWrapper, sensorIsOrbbec, allSensorsSupported)
	{
	}

	public override System.Windows.Visibility CameraManipulatorVisibility => System.Windows.Visibility.Collapsed;

	public override System.Windows.Visibility MovementDirectionVisibility => System.Windows.Visibility.Visible;
}
