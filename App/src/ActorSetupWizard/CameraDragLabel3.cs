/*
 * Pans the scene's default camera sideways and vertically while the left button is dragged over
 * this label. A press records the pointer position and the camera's position and target, then
 * captures the mouse. Each move during capture builds an offset from the total pointer travel and
 * adds it to both recorded values, then pushes the new view to the scene and redraws. Release
 * restores the background and ends the capture.
 */
namespace ActorSetupWizard
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public sealed class CameraDragLabel3 : Label
    {
        /// <summary>
        /// Must be assigned before the first press, since the handlers use it without a null check.
        /// </summary>
        public SceneViewport Scene;
        private Brush previousBackground;
        private Point dragStart;
        private SharpDX.Vector3 startTarget;
        private SharpDX.Vector3 startPosition;

        public CameraDragLabel3()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnMouseLeftButtonUp);
            this.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragStart = Mouse.GetPosition(this);
            this.startTarget = this.Scene.DefaultCamera.Target;
            this.startPosition = this.Scene.DefaultCamera.Position;
            // Capture keeps moves outside the label arriving here, and it is what turns on the
            // IsMouseCaptured check in OnMouseMove.
            this.CaptureMouse();
            this.previousBackground = this.Background;
            this.Background = System.Windows.Media.Brushes.LightGray;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Background = this.previousBackground;
            this.ReleaseMouseCapture();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                // Crossing the view direction with world up gives a horizontal axis across the
                // view, so horizontal drags slide the camera sideways.
                SharpDX.Vector3 vector = SharpDX.Vector3.Cross(this.startTarget - this.startPosition, SharpDX.Vector3.Up);
                vector.Normalize();
                // Travel is measured from the press rather than from the last move, so each offset
                // replaces the previous one instead of accumulating.
                System.Windows.Vector vector2 = e.GetPosition(this) - this.dragStart;
                SharpDX.Vector3 vector3 = new SharpDX.Vector3(0f, 0f, 0f);
                // Screen Y grows downward, so the sign is flipped. A drag of 100 px right and 50
                // px down gives a sideways offset of 1 unit and a vertical offset of -0.5.
                vector3.Y = -0.01f * ((float)vector2.Y);
                vector3 += vector * 0.01f * ((float)vector2.X);
                this.Scene.DefaultCamera.Position = this.startPosition + vector3;
                // Moving the target by the same offset as the position keeps the view direction
                // unchanged, so the camera pans without rotating.
                this.Scene.DefaultCamera.Target = this.startTarget + vector3;
                // The camera changes are applied before its View is read and copied to the scene,
                // and only then is the frame redrawn.
                this.Scene.ApplyCameraChanges();
                this.Scene.View = this.Scene.DefaultCamera.View;
                this.Scene.Redraw();
            }
        }
    }
}
