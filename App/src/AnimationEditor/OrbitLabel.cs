/*
 * Lets a drag on the label orbit the scene's default camera. Mouse-down records the start point
 * and the camera angles and captures the mouse, each captured move sets new angles, and mouse-up
 * restores the background and releases the capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AnimationEditor;

public sealed class OrbitLabel : Label
{
	public SceneModel Scene;

	private Brush savedBackground;

	private Point dragStart;

	private float startAltitude;

	private float startAzimuth;

	private void OnLabelMouseDown(object sender, MouseButtonEventArgs e)
	{
		dragStart = Mouse.GetPosition(this);
		startAltitude = Scene.DefaultCamera.Altitude;
		startAzimuth = Scene.DefaultCamera.Azimuth;
		CaptureMouse();
		savedBackground = Background;
		Background = Brushes.LightGray;
	}

	private void OnLabelMouseUp(object sender, MouseButtonEventArgs e)
	{
		Background = savedBackground;
		ReleaseMouseCapture();
	}

	private void OnLabelMouseMove(object sender, MouseEventArgs e)
	{
		if (IsMouseCaptured)
		{
			Point point = e.GetPosition(this);
			Vector vector = point - dragStart;
			// Angles are recomputed from the drag start rather than the last move, at 0.1 per
			// pixel: 50 px down and 20 px right give altitude +5 and azimuth -2.
			float num = 0.1f;
			Scene.DefaultCamera.Altitude = startAltitude + num * (float)vector.Y;
			Scene.DefaultCamera.Azimuth = startAzimuth - num * (float)vector.X;
			Scene.__ne695689a5d089b0cc3254786();
			Scene.fay = Scene.DefaultCamera.View;
			Scene.fch();
		}
	}
}
