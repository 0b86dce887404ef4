/*
 * A label that orbits the viewport's default camera while the left mouse button is dragged across
 * it. Mouse-down records the pointer position and the camera's starting angles, captures the mouse
 * and highlights the background. Each move recomputes both angles from that fixed origin, so
 * errors do not accumulate between moves. Mouse-up restores the saved background and releases
 * capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using evveTix.SceneGraph;

namespace ActorSetupWizard
{
    /// <summary>
    /// Implements camera control that handles mouse input to change camera direction.
    /// </summary>
    public sealed class CameraDragLabel : Label
    {
        /// <summary>
        /// Must be assigned before the first click, because every handler dereferences it.
        /// </summary>
        public SceneViewport Viewport;
        Brush backup;
        Point mouseOriginPoint;
        float originAltitude, originAzimuth;

        public CameraDragLabel()
        {
            MouseLeftButtonDown += CameraDragLabel_MouseLeftButtonDown;
            MouseMove += CameraDragLabel_MouseMove;
            MouseLeftButtonUp += CameraDragLabel_MouseLeftButtonUp;
            
            Cursor = Cursors.ScrollAll;
        }

        void CameraDragLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Background = backup;
            ReleaseMouseCapture();
        }

        void CameraDragLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // Capture doubles as the "dragging" flag, so moves without a prior press are ignored.
            if (IsMouseCaptured)
            {
                Vector offset = e.GetPosition(this) - mouseOriginPoint;
                // Dragging 50 units right and 20 down gives azimuth origin+5 and altitude
                // origin-2.
                const float scale = 0.1f;
                Viewport.DefaultCamera.Altitude = originAltitude - scale * (float)offset.Y;
                Viewport.DefaultCamera.Azimuth = originAzimuth + scale * (float)offset.X;

                // After the angles change, the cached camera state is invalidated and the new view
                // is copied to the viewport before a redraw is requested.
                Viewport.InvalidateAnyCameraChange();
                Viewport.View = Viewport.DefaultCamera.View;
                Viewport.NotifyRenderListInvalidated();
            }
        }

        void CameraDragLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseOriginPoint = Mouse.GetPosition(this);
            originAltitude = Viewport.DefaultCamera.Altitude;
            originAzimuth = Viewport.DefaultCamera.Azimuth;
            CaptureMouse();
            backup = Background;
            Background = Brushes.LightGray;
        }
    }
}
