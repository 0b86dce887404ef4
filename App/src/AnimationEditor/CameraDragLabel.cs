/*
 * Lets a left-button drag on the label pan the scene's default camera. The button-down handler
 * captures the mouse, records the pointer position and the camera's position and target, and greys
 * the background. While the mouse stays captured, the move handler offsets the camera from those
 * recorded values. The button-up handler restores the background and releases capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xna.Framework;

namespace AnimationEditor
{
    public sealed class CameraDragLabel : Label
    {
        public SceneModel Scene;
        Brush previousBackgroundColor;
        System.Windows.Point mousePosition;
        Vector3 cameraTarget;
        Vector3 cameraLocation;

        // Handle MouseLeftButtonDown event.
        void viewportHostControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This is the drag origin. Each move computes its offset from here rather than from
            // the previous move, so offsets don't pile up.
            mousePosition = System.Windows.Input.Mouse.GetPosition(this);
            cameraTarget = Scene.DefaultCamera.Target;
            cameraLocation = Scene.DefaultCamera.Position;
            CaptureMouse();
            previousBackgroundColor = Background;
            Background = Brushes.LightGray;
        }
        // Handle MouseLeftButtonUp event.
        void viewportHostControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Background = previousBackgroundColor;
            ReleaseMouseCapture();
        }

        void viewportHostControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Vector3 cameraDirection = cameraTarget - cameraLocation;
                // Crossing the view direction with world up gives a horizontal side axis. It is
                // zero when looking straight up or down, so the length check skips normalizing,
                // and horizontal drags then do nothing.
                Vector3 cameraSideDirection = -Vector3.Cross(cameraDirection, Vector3.Up);
                if (cameraSideDirection.LengthSquared() > 0f)
                    cameraSideDirection.Normalize();
                Vector vec = e.GetPosition(this) - mousePosition;
                Vector3 dragVector = new Vector3(0, 0, 0);
                // WPF screen Y grows downward, so a 100-pixel drag down adds 1.0 to world Y.
                // Horizontal pixels move the camera 0.01 each along the side axis.
                dragVector.Y = (float)vec.Y * 0.01f;
                dragVector = dragVector + cameraSideDirection * 0.01f * (float)vec.X;
                // Position and target shift by the same vector, so the view direction is unchanged
                // and the camera pans.
                Scene.DefaultCamera.Position = cameraLocation + dragVector;
                Scene.DefaultCamera.Target = cameraTarget + dragVector;
                Scene.UpdateCameraDirection();
                Scene.CurrentCamera = Scene.DefaultCamera.View;
                Scene.RefreshTransform();
            }
        }
    }
}
