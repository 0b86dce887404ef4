/*
 * A label that rotates the Globe's default camera when dragged. Pressing records the start point
 * and camera angles and captures the mouse. Each move sets altitude and azimuth from those start
 * angles plus the scaled drag offset, then calls three Globe members in turn. Releasing restores
 * the background and the capture. Globe must be set before the first press.
 */
namespace App.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public sealed class OrbitLabel : Label
    {
        public GlobeView Globe;

        #region Mouse Events

        private Brush _previousBackground;
        private Point _dragStart;
        private float _startAltitude, _startAzimuth;

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = Mouse.GetPosition(this);
            _startAltitude = Globe.DefaultCamera.Altitude;
            _startAzimuth = Globe.DefaultCamera.Azimuth;
            CaptureMouse();
            _previousBackground = Background;
            // The prior background is saved so releasing can restore it instead of clearing it.
            Background = Brushes.LightGray;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Background = _previousBackground;
            ReleaseMouseCapture();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Point position = e.GetPosition(this);
                // The offset is measured from the press point, not the last move, so each move
                // sets absolute angles and rounding does not build up.
                Vector delta = position - _dragStart;
                const float factor = 0.1f;
                // At 0.1 per pixel, dragging 50 pixels down and 20 right from altitude 10 and
                // azimuth 30 gives altitude 15 and azimuth 28.
                Globe.DefaultCamera.Altitude = _startAltitude + (factor * (float)delta.Y);
                Globe.DefaultCamera.Azimuth = _startAzimuth - (factor * (float)delta.X);
                Globe.__n876adaf75e3bba879206f447();
                Globe.jso = Globe.DefaultCamera.View;
                Globe.jtx();
            }
        }

        #endregion
    }
}
