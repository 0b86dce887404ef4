/*
 * Turns this label into a drag handle that zooms the viewport's default camera. A mouse press
 * records the pointer and the camera's target and position, captures the mouse and greys the
 * background. Moving while captured rescales the distance to the target by the vertical drag.
 * Releasing restores the background and the capture. Viewport must be set before the first press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace AnimationEditor
{
	public sealed class CameraZoomLabel : Label
	{
		/// <summary>
		/// The mouse handlers use this without a null check, so it must be assigned before the
		/// label is pressed.
		/// </summary>
		public SceneModel Viewport;

		private Brush _savedBackground;
		private Point _dragStart;
		private Vector3 _startTarget;
		private Vector3 _startPosition;

		public CameraZoomLabel()
		{
			MouseDown += OnMouseDown;
			MouseUp += OnMouseUp;
			MouseMove += OnMouseMove;
		}

		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			_dragStart = Mouse.GetPosition(this);
			_startTarget = Viewport.DefaultCamera.Target;
			_startPosition = Viewport.DefaultCamera.Position;
			// Capture keeps move events arriving when the pointer leaves the label, and
			// IsMouseCaptured is what lets OnMouseMove zoom.
			this.CaptureMouse();
			_savedBackground = this.Background;
			this.Background = Brushes.LightGray;
		}

		private void OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			this.Background = _savedBackground;
			this.ReleaseMouseCapture();
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (this.IsMouseCaptured)
			{
				Vector delta = e.GetPosition(this) - _dragStart;
				// A 100 px drag down gives 0.2, scaling the camera-to-target distance by 1.2. The
				// factor is kept above 0, so the camera never reaches or passes the target.
				float zoom = 0.002f * (float)delta.Y;
				// The offset is rebuilt from the values saved on mouse-down at every move, so the
				// zoom is absolute for the drag and does not compound.
				Vector3 offset = _startTarget - _startPosition;
				offset *= System.Math.Max(1f + zoom, 0.01f);
				Viewport.DefaultCamera.Position = _startTarget - offset;
				Viewport.DefaultCamera.Target = _startTarget;
				Viewport.UpdateCamera();
				// UpdateCamera runs first, then the camera's View is copied into ViewMatrix before
				// the redraw.
				Viewport.ViewMatrix = Viewport.DefaultCamera.View;
				Viewport.Redraw();
			}
		}
	}
}
