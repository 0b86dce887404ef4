/*
 * Rotates the scene's default camera when the user drags across the label. Pressing the left
 * button records the pointer position and the current altitude and azimuth, captures the mouse and
 * greys the background. Each move while captured sets both angles from the drag offset and then
 * updates the scene. Releasing the button restores the saved background and frees the mouse.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Timeline
{
	public sealed partial class OrbitLabel : System.Windows.Controls.Label
	{
		public Scene scene;

		private System.Windows.Media.Brush backgroud;
		private System.Windows.Point startPoint;
		private float element;
		private float dth;

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.startPoint = Mouse.GetPosition(this);
			this.element = this.scene.DefaultCamera.Altitude;
			this.dth = this.scene.DefaultCamera.Azimuth;

			// Capture keeps move events coming when the pointer leaves the label, and OnMouseMove
			// only acts while it is held.
			this.CaptureMouse();

			this.backgroud = this.Background;
			this.Background = Brushes.LightGray;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.Background = this.backgroud;
			this.ReleaseMouseCapture();
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (this.IsMouseCaptured)
			{
				Point pos = e.GetPosition(this);
				Vector diff = pos - this.startPoint;

				// Angles are set from the values saved at press time rather than added up step by
				// step: a drag 30 pixels down and 20 right gives altitude +3 and azimuth −2.
				const float SPEED = 0.1f;

				// Up-Down Rotate
				this.scene.DefaultCamera.Altitude = this.element + SPEED*(float)diff.Y;

				// Left-Right Rotate
				this.scene.DefaultCamera.Azimuth = this.dth - SPEED*(float)diff.X;

				this.scene.__n8a729b3bf478a57c9574cb73();
				this.scene.gmr = this.scene.DefaultCamera.View;
				this.scene.gny();
			}
		}
	}
}
