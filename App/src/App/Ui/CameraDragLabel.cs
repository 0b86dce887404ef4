using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace App.Ui
{
	/// <summary>
    /// WPF element for dragging motion capture view.
	/// </summary>
    public sealed class CameraDragLabel : Label
	{
		/// <summary>
		/// 3D view.
		/// </summary>
		public Scene3D Scene;

		/// <summary>
		/// Background of the element before drag has started.
		/// </summary>
        private Brush savedBackground;

		/// <summary>
		/// Position of mouse when drag has started.
		/// </summary>
		private Point dragStart;

		/// <summary>
		/// Camera's altitude when drag has started.
		/// </summary>
		private float startAltitude;

		/// <summary>
		/// Camera's azimuth when drag has started.
		/// </summary>
		private float startAzimuth;

		/// <summary>
		/// Mouse click handler.
		/// </summary>
		void HandleMouseDown(object sender,
            System.Windows.Input.MouseButtonEventArgs e)
		{
			dragStart = System.Windows.Input.Mouse.GetPosition(this);

			// Both angles are captured at press so each move sets the camera from this start plus
			// the total drag offset, rather than adding up per-move deltas.
			startAltitude = Scene.DefaultCamera.Altitude;
            startAzimuth = Scene.DefaultCamera.Azimuth;

			// Capture keeps move events arriving after the cursor leaves the label, and the move
			// handler rotates only while capture is held.
			CaptureMouse();
			savedBackground = this.Background;
			Background = System.Windows.Media.Brushes.LightGray;
		}

		/// <summary>
		/// Mouse release handler.
		/// </summary>
		void HandleMouseUp(object sender,
            System.Windows.Input.MouseButtonEventArgs e)
		{
            this.Background = savedBackground;
			ReleaseMouseCapture();
		}

		/// <summary>
		/// Mouse motion handler.
		/// </summary>
		void HandleMouseMove(object sender, 
            System.Windows.Input.MouseEventArgs e)
		{
            if (IsMouseCaptured)
			{
                System.Windows.Point pos = e.GetPosition(this);
                Vector diff = pos - dragStart;

				// At 0.1 degrees per pixel, a drag of 50 px right lowers azimuth by 5 and a drag
				// of 30 px down raises altitude by 3.
				const float rotationSpeed = 0.1f;
				Scene.DefaultCamera.Altitude = startAltitude + rotationSpeed * (float)diff.Y;
				Scene.DefaultCamera.Azimuth = startAzimuth - rotationSpeed * (float)diff.X;

				Scene.__nffd119a5fcd65eb9123cbf27();
				Scene.gio = Scene.DefaultCamera.View;
				Scene.gjx();
			}
		}
	}
}
