/*
 * Zooms the scene's default camera toward or away from its fixed target while the label is
 * dragged. Mouse-down saves the camera's target and position and captures the mouse. Each move
 * scales the saved target-to-camera vector by a factor based on how far the pointer has moved
 * vertically since the press.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xna.Framework;
using Point = System.Windows.Point;

namespace App.BoneSelection
{
    public sealed class ZoomViewport : Label
    {
        public Scene scene;
        Brush savedBackground;
        Point startPt;
        Vector3 _VScrollTarget;
        Vector3 _VScrollPosition;

        public ZoomViewport()
        {
            MouseDown += VScrollDragger_MouseDown;
            MouseUp += VScrollDragger_MouseUp;
            MouseMove += VScrollDragger_MouseMove;
        }

        void VScrollDragger_MouseDown(object sender, MouseButtonEventArgs e)
        {
            startPt = Mouse.GetPosition(this);

            _VScrollTarget = scene.DefaultCamera.Target;
            _VScrollPosition = scene.DefaultCamera.Position;
            CaptureMouse();

            savedBackground = this.Background;
            this.Background = Brushes.LightGray;
        }

        void VScrollDragger_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Background = savedBackground;
            ReleaseMouseCapture();
        }

        void VScrollDragger_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                var diff = e.GetPosition(this) - startPt;
                // The scale is 0.002 per pixel. A drag 100 px down gives a factor of 1.2, moving
                // the camera 20% farther away, and a drag 100 px up gives 0.8.
                float diffZ = 0.002f * (float)diff.Y;
                if (1.0f + diffZ <= 0) return;

                var posOffset = _VScrollTarget - _VScrollPosition;

                // Dragging up 500 px or more would give a factor of 0 or less, putting the camera
                // on or past the target; such a move is ignored above.
                posOffset *= 1.0f + diffZ;


                // The camera stays on its original line of sight; only its distance from the
                // target changes.
                scene.DefaultCamera.Position = _VScrollTarget - posOffset;
                scene.DefaultCamera.Target = _VScrollTarget;
                scene.DrawScene();
                scene.View3D = scene.DefaultCamera.View;
                scene.Refresh();
            }
        }
    }
}
