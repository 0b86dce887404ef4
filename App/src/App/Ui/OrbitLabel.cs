/*
 * Pans the scene's default camera while the label is dragged. A press records the cursor point and
 * the camera's position and target, captures the mouse and greys the background. Each move offsets
 * both saved points by a vector built from the cursor delta, and release restores the background
 * and capture.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Ui
{
	public sealed class OrbitLabel : System.Windows.Controls.Label
	{
		private Brush _savedBackground;
		/// <summary>
		/// Initial cursor position on mouse down
		/// </summary>
		private Point _mouseDownPosition;
		/// <summary>
		/// Initial camera target position on mouse down
		/// </summary>
		private Microsoft.Xna.Framework.Vector3 _targetOnMouseDown;
		/// <summary>
		/// Initial camera position on mouse down
		/// </summary>
		private Microsoft.Xna.Framework.Vector3 _positionOnMouseDown;
		/// <summary>
		/// Must be assigned before the first press, since the handlers use it without a null check.
		/// </summary>
		public Scene3D Scene;

		private void MouseWheelCaptureStart(object sender, MouseButtonEventArgs e)
		{
			_mouseDownPosition = Mouse.GetPosition(this);
			_targetOnMouseDown = Scene.DefaultCamera.Target;
			_positionOnMouseDown = Scene.DefaultCamera.Position;

			CaptureMouse();

			_savedBackground = Background;
			Background = Brushes.LightGray;
		}

		private void MouseWheelCaptureEnd(object sender, MouseButtonEventArgs e)
		{
			Background = _savedBackground;
			ReleaseMouseCapture();
		}

		private void MouseWheelCaptureMove(object sender, MouseEventArgs e)
		{
			if (IsMouseCaptured)
			{
				Microsoft.Xna.Framework.Vector3 cameraDirection = _targetOnMouseDown - _positionOnMouseDown;
				// Right axis is the view direction crossed with up, negated. Looking straight up
				// or down gives a zero vector, so normalizing it is skipped to avoid NaN.
				Microsoft.Xna.Framework.Vector3 cameraRight = -Microsoft.Xna.Framework.Vector3.Cross(cameraDirection, Microsoft.Xna.Framework.Vector3.Up);
				if (cameraRight.LengthSquared() > 0f)
					cameraRight.Normalize();

				Microsoft.Xna.Framework.Vector3 moveVector = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);

				// Delta is taken from the press point, not the last move, so offsets are applied
				// to the saved pose and never accumulate.
				Vector delta = e.GetPosition(this) - _mouseDownPosition;

				moveVector.Y = 0.01f*(float)delta.Y;
				// Example: 100 px right moves 1 unit along the right axis, and 50 px down adds 0.5
				// to Y.
				moveVector += cameraRight*0.01f*(float)delta.X;

				// Position and target shift by the same vector, so the view direction stays the
				// same and the camera only pans.
				Scene.DefaultCamera.Position = _positionOnMouseDown + moveVector;
				Scene.DefaultCamera.Target = _targetOnMouseDown + moveVector;
				Scene.UpdateCamera();
				// The marker view is copied after UpdateCamera, so markers use the new view.
				Scene.marker_cameraView = Scene.DefaultCamera.View;
				Scene.UpdateMarkerInfo();
			}
		}
	}
}
