/*
 * Label that orbits the Viewer's default camera around its target during a left-button drag. Mouse
 * down records the start point and camera pose and captures the mouse. Each move recomputes the
 * pose from that fixed start, and mouse up restores the background and releases capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SharpDX;

namespace App.Views
{
    public sealed class OrbitDragLabel : Label
    {
        /// <summary>
        /// Must be assigned before the first press, since the down handler reads
        /// Viewer.DefaultCamera.
        /// </summary>
        public SceneModel Viewer;

        private System.Windows.Media.Brush previousBackground;
        private System.Windows.Point dragStart;
        private Vector3 startTarget;
        private Vector3 startPosition;

       public OrbitDragLabel()
        {
            this.MouseLeftButtonDown += (o, e) =>
                                            {
                                                dragStart = Mouse.GetPosition(this);
                                                startTarget = Viewer.DefaultCamera.Target;
                                                startPosition = Viewer.DefaultCamera.Position;
                                                CaptureMouse();
                                                previousBackground = Background;
                                                Background = System.Windows.Media.Brushes.LightGray;
                                            };
            this.MouseMove += OnDragMove;
            this.MouseLeftButtonUp += (o, e) =>
            {
                Background = previousBackground;
                ReleaseMouseCapture();
            };

            Cursor = Cursors.SizeAll;
        }

        private void OnDragMove(object o, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                var currPoint = e.GetPosition(this);
                // Offsets are measured from the drag start, not the previous move, so per-move
                // error does not build up. Each horizontal pixel gives 0.1 degree about world Y,
                // so 100 px gives 10 degrees.
                var diff = currPoint - dragStart;

                var deltaX = 0.1f * (float)diff.X;
                var deltaY = 0.01f * (float) diff.Y;

                var delta = Quaternion.RotationAxis(Vector3.UnitY, MathUtil.DegreesToRadians(deltaX));
                delta.Normalize();

                var relativeCameraPosition = Vector3.Transform(startTarget - startPosition, delta);
                relativeCameraPosition.Y += deltaY;

                // With no rotation this restores the start position. The added deltaY lowers the
                // camera, so dragging down 100 px moves it 1 unit down.
                Viewer.DefaultCamera.Position = startTarget - relativeCameraPosition;
                Viewer.DefaultCamera.Target = startTarget;

                Viewer.__n2f9394c21fa786065b878103();
                Viewer.View = Viewer.DefaultCamera.View;
                Viewer.str();
            }
        }
    }
}
