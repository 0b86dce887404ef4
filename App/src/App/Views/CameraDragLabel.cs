/*
 * Lets the user rotate the viewport's default camera by dragging this label with the left mouse
 * button. A press records the pointer position and the camera's starting altitude and azimuth,
 * captures the mouse and greys the background. Each later move while captured sets both angles
 * from those starting values plus the scaled pointer offset, then updates and redraws the
 * viewport. Release restores the background and ends capture. Viewport must be assigned before the
 * first press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// Label that rotates the viewport's default camera while dragged with the left mouse button.
    /// </summary>
    public sealed class CameraDragLabel : Label
    {
        public CharacterViewport Viewport;

        private Brush mPreviousBackground;
        private Point mDragStart;
        private float mStartAltitude;
        private float mStartAzimuth;

        public CameraDragLabel()
        {
            this.MouseLeftButtonDown += OnDragStart;
            this.MouseMove += OnDragMove;
            this.MouseLeftButtonUp += OnDragEnd;
            this.Cursor = Cursors.ScrollAll;
        }

        private void OnDragStart(object sender, MouseButtonEventArgs e)
        {
            mDragStart = Mouse.GetPosition(this);
            mStartAltitude = Viewport.DefaultCamera.Altitude;
            mStartAzimuth = Viewport.DefaultCamera.Azimuth;
            // Capture keeps move and release events coming here even when the pointer leaves the
            // label.
            this.CaptureMouse();
            mPreviousBackground = this.Background;
            this.Background = Brushes.LightGray;
        }

        private void OnDragEnd(object sender, MouseButtonEventArgs e)
        {
            this.Background = mPreviousBackground;
            this.ReleaseMouseCapture();
        }

        private void OnDragMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                // The offset is measured from the press point, not the previous move, so the
                // angles are recomputed from the start values.
                Vector delta = e.GetPosition(this) - mDragStart;
                float sensitivity = 0.1f;
                // At 0.1 per pixel, dragging 30 px right and 20 px down gives azimuth +3 and
                // altitude −2.
                Viewport.DefaultCamera.Altitude = mStartAltitude - sensitivity * (float)delta.Y;
                Viewport.DefaultCamera.Azimuth = mStartAzimuth + sensitivity * (float)delta.X;
                Viewport.NotifyStateChanged();
                Viewport.View = Viewport.DefaultCamera.View;
                Viewport.DrawAndPresent();
            }
        }
    }
}
