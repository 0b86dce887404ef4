/*
 * A label that works as a vertical drag handle for zooming the scene's default camera. A press
 * records the pointer, the camera's target and its position, captures the mouse and greys the
 * background. Each move rescales the stored target-to-camera offset by the vertical drag distance.
 * Release restores the background and capture.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xna.Framework.Graphics;
using System.Windows;
namespace App.Timeline {
    public sealed class CameraZoomLabel : Label
    {
        /// <summary>
        /// Must be assigned before the first mouse press, since the handlers read
        /// scene.DefaultCamera directly.
        /// </summary>
        public Scene scene;
        public CameraZoomLabel()
        {
            MouseDown += OnLabelMouseDown;
            MouseUp += OnLabelMouseUp;
            MouseMove += OnLabelMouseMove;
        }
        private void OnLabelMouseDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = Mouse.GetPosition(this);
            dragTarget = scene.DefaultCamera.Target;
            dragPosition = scene.DefaultCamera.Position;
            this.CaptureMouse();
            this.savedBackground = this.Background;
            this.Background = Brushes.LightGray;
        }
        private void OnLabelMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Background = this.savedBackground;
            this.ReleaseMouseCapture();
        }
        private void OnLabelMouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                // Offsets are always measured from the press point against the stored camera pose,
                // so zooming does not compound across moves. Dragging down 100 px gives pc 0.2,
                // which puts the camera 1.2 times as far from the target. Dragging up 500 px or
                // more makes 1 + pc zero or negative, so the move is ignored rather than letting
                // the camera reach or pass through the target.
                var p = e.GetPosition(this) - dragStart;
                float pc = 0.002f * (float)p.Y;
                if (1 + pc <= 0) return;
                var v = dragTarget - dragPosition;
                v *= (1 + pc);
                scene.DefaultCamera.Position = dragTarget - v;
                scene.DefaultCamera.Target = dragTarget;
                // After the view is rebuilt, the camera's View is copied into scene.gmr before
                // scene.gny is called.
                scene.UpdateView();
                scene.gmr = scene.DefaultCamera.View;
                scene.gny();
            }
        }
        private Brush savedBackground;
        private Point dragStart;
        private Microsoft.Xna.Framework.Vector3 dragTarget;
        private Microsoft.Xna.Framework.Vector3 dragPosition;
    }
}
