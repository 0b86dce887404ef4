/*
 * Zooms a scene's default camera in or out as the pointer is dragged vertically across this label.
 * A press records the pointer and the camera's target and position, captures the mouse and shows a
 * grey background; each move while captured rescales the camera's offset from the fixed target and
 * redraws; release restores the background and frees the mouse. Scene must be assigned before the
 * first press, since the handlers read it directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xna.Framework;
namespace App.Timeline
{
    public sealed class OrbitCameraLabel : Label
    {
        public SceneHost Scene;
        private System.Windows.Media.Brush previousBackground;
        private System.Windows.Point dragStart;
        private Vector3 initialTarget;
        private Vector3 initialPosition;
        public OrbitCameraLabel()
        {
            MouseDown += OnMouseDown;
            MouseUp += OnMouseUp;
            MouseMove += OnMouseMove;
        }
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Drag start and camera pose are saved once per press; each move is measured against
            // them, so zoom never accumulates across move events.
            this.dragStart = Mouse.GetPosition(this);
            this.initialTarget = this.Scene.DefaultCamera.Target;
            this.initialPosition = this.Scene.DefaultCamera.Position;
            base.CaptureMouse();
            this.previousBackground = base.Background;
            base.Background = System.Windows.Media.Brushes.LightGray;
        }
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.Background = this.previousBackground;
            base.ReleaseMouseCapture();
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a prior press on this label are ignored, because capture is only taken
            // in OnMouseDown.
            if (base.IsMouseCaptured)
            {
                System.Windows.Point position = e.GetPosition(this);
                System.Windows.Vector offset = position - this.dragStart;
                // Each pixel dragged down scales the target-to-camera distance by 0.2%: 100 px
                // down gives 1.2, or 20% farther; 100 px up gives 0.8.
                float zoom = 0.002f * (float)offset.Y;
                Vector3 vector = this.initialTarget - this.initialPosition;
                // The 0.01 floor keeps the camera from reaching or passing the target: dragging
                // 500 px up gives 1 - 1.0 = 0, clamped to 0.01, leaving 1% of the original
                // distance.
                vector *= System.Math.Max(1f + zoom, 0.01f);
                this.Scene.DefaultCamera.Position = this.initialTarget - vector;
                this.Scene.DefaultCamera.Target = this.initialTarget;
                this.Scene.UpdateCamera();
                this.Scene.ViewMatrix = this.Scene.DefaultCamera.View;
                this.Scene.Redraw();
            }
        }
    }
}
