/*
 * A label that zooms the viewport's default camera while the left mouse button drags it up or
 * down. Pressing records the mouse point and the camera's target and position, captures the mouse
 * and shades the label. Each move rescales the starting distance from the total vertical travel
 * and redraws, and release restores the background and the capture. Viewport must be assigned
 * before the first press, because the press handler reads its camera.
 */
using SharpDX;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ActorSetupWizard
{
    public sealed class CameraDragLabel2 : System.Windows.Controls.Label
    {
        public SceneViewport Viewport;

        private System.Windows.Media.Brush savedBackground;

        private System.Windows.Point dragStart;

        private SharpDX.Vector3 startTarget;

        private SharpDX.Vector3 startPosition;

        public CameraDragLabel2()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(delegate(object sender, MouseButtonEventArgs e)
            {
                // The start values are kept so that each move recomputes from them instead of
                // stacking changes on top of each other. This keeps the zoom free of drift, and
                // returning the mouse to the start point restores the camera exactly.
                this.dragStart = Mouse.GetPosition(this);
                this.startTarget = this.Viewport.DefaultCamera.Target;
                this.startPosition = this.Viewport.DefaultCamera.Position;
                this.CaptureMouse();
                this.savedBackground = this.Background;
                this.Background = Brushes.LightGray;
            });
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(delegate(object sender, MouseButtonEventArgs e)
            {
                this.Background = this.savedBackground;
                this.ReleaseMouseCapture();
            });
            this.Cursor = Cursors.SizeNS;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                System.Windows.Vector delta = e.GetPosition(this) - this.dragStart;
                // Each pixel changes the distance by 0.2%: dragging down 100 px gives zoom 0.2, so
                // the camera sits 1.2 times as far from the target. The factor is kept above 0, so
                // the camera never reaches or passes the target.
                float zoom = 0.002f * (float)delta.Y;
                SharpDX.Vector3 offset = this.startTarget - this.startPosition;
                offset *= System.Math.Max(1f + zoom, 0.01f);
                this.Viewport.DefaultCamera.Position = this.startTarget - offset;
                // The target is written back unchanged, so only the distance along the original
                // line of sight changes and never the direction.
                this.Viewport.DefaultCamera.Target = this.startTarget;
                this.Viewport.UpdateCamera();
                this.Viewport.View = this.Viewport.DefaultCamera.View;
                this.Viewport.Redraw();
            }
        }
    }
}
