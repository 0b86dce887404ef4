/*
 * Zooms the character viewport's default camera when the user drags vertically on this label with
 * the left mouse button. Pressing records the pointer position and the camera pose and captures
 * the mouse. Each move then rescales the camera-to-target distance from that recorded pose, not
 * from the previous move. Releasing restores the background and ends the capture.
 */
namespace App.CharacterEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using ixmeDex;
    using SharpDX;

    public sealed class CameraZoomLabel : Label
    {
        /// <summary>
        /// Must be assigned before the first press, because the press handler reads its camera
        /// directly.
        /// </summary>
        public CharacterScene viewport;

        private Brush savedBackground;

        private System.Windows.Point dragStart;

        private Vector3 startTarget, startPosition;

        public CameraZoomLabel()
        {
            MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
            {
                dragStart = Mouse.GetPosition(this);
                startTarget = viewport.DefaultCamera.Target;
                startPosition = viewport.DefaultCamera.Position;
                CaptureMouse();
                savedBackground = Background;
                Background = Brushes.LightGray;
            };
            MouseMove += OnDragMove;
            MouseLeftButtonUp += OnLeftButtonUp;
            Cursor = Cursors.SizeNS;
        }

        private void OnLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Background = savedBackground;
            ReleaseMouseCapture();
        }

        private void OnDragMove(object sender, MouseEventArgs e)
        {
            // Moves without capture, such as plain hovering, leave the camera alone.
            if (IsMouseCaptured)
            {
                Vector vector = e.GetPosition(this) - dragStart;
                float num = 0.002f * (float)vector.Y;
                Vector3 vector2 = startTarget - startPosition;
                // Dragging down 100 px gives num = 0.2, so the offset grows to 1.2 times and the
                // camera backs away. Dragging up 500 px would give 0, which is clamped to 0.01 so
                // the camera never reaches or passes the target.
                vector2 *= System.Math.Max(1f + num, 0.01f);
                viewport.DefaultCamera.Position = startTarget - vector2;
                viewport.DefaultCamera.Target = startTarget;
                viewport.__ne5bcaf5e45431abc84a8ec8d();
                viewport.View = viewport.DefaultCamera.View;
                viewport.oyb();
            }
        }
    }
}
