/*
 * Turns a mouse drag over this label into an orbit of the scene's default camera. Mouse down
 * records the start point and the camera angles, captures the mouse, and greys the background.
 * Each move while captured sets the angles from the total drag distance, not from the step since
 * the last move.
 */
using evveTix.CharacterAnimation;
using zalleLixMath;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Timeline
{
    public sealed class RotationEditor3D : Label
    {
        public SceneHost Scene;
        private System.Windows.Media.Brush m_blurBrush;
        private Point m_startPoint;
        private float m_startAltitude;
        private float m_startAzimuth;

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_startPoint = Mouse.GetPosition(this);
            m_startAltitude = Scene.DefaultCamera.Altitude;
            m_startAzimuth = Scene.DefaultCamera.Azimuth;

            CaptureMouse();
            // Keeps the current background so mouse up can restore it.
            m_blurBrush = Background;
            Background = Brushes.LightGray;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Background = m_blurBrush;
            ReleaseMouseCapture();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Point currentPoint = e.GetPosition(this);
                Vector delta = (currentPoint - m_startPoint);
                float speed = 0.1f;

                // At 0.1 per pixel, a drag of 50 right and 20 down from the start gives Azimuth 5
                // lower and Altitude 2 higher than at mouse down.
                Scene.DefaultCamera.Altitude = m_startAltitude + speed * (float)delta.Y;
                Scene.DefaultCamera.Azimuth = m_startAzimuth - speed * (float)delta.X;

                // The camera is updated before its View is copied into the scene's matrix, then
                // the scene is invalidated to redraw.
                Scene.UpdateCamera();
                Scene.mCameraMatrix = Scene.DefaultCamera.View;
                Scene.Invalidate();
            }
        }
    }
}
