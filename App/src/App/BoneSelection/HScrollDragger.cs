/*
 * Orbits the scene's default camera around its target while the label is dragged. Mouse-down saves
 * the camera's target and position and captures the mouse. Each move rebuilds the camera from that
 * saved state and the total drag offset. Mouse-up restores the background and releases capture.
 * The scene field must be set before the first press, because every handler reads it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xna.Framework;
using Point = System.Windows.Point;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace App.BoneSelection
{
    public sealed class HScrollDragger : Label
    {
        public Scene scene;
        Brush savedBackground;
        Point startPt;
        /// <summary>
        /// These hold the camera state from mouse-down, so each move is measured from the press and
        /// offsets never add up across move events.
        /// </summary>
        Vector3 _HScrollTarget, _HScrollPosition;

        public HScrollDragger()
        {
            MouseDown += HScrollDragger_MouseDown;
            MouseUp += HScrollDragger_MouseUp;
            MouseMove += HScrollDragger_MouseMove;
        }

        void HScrollDragger_MouseDown(object sender, MouseButtonEventArgs e)
        {
            startPt = Mouse.GetPosition(this);
            _HScrollTarget = scene.DefaultCamera.Target;
            _HScrollPosition = scene.DefaultCamera.Position;
            CaptureMouse();

            savedBackground = this.Background;
            this.Background = Brushes.LightGray;
        }

        void HScrollDragger_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Background = savedBackground;
            ReleaseMouseCapture();
        }

        void HScrollDragger_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Vector diff = e.GetPosition(this) - startPt;

                // This value is in degrees, since ToRadians converts it below; a drag 100 px right
                // gives 10 degrees about the world Y axis.
                float radians = 0.1f * (float)diff.X;
                float deltaY = 0.01f * (float)diff.Y;

                var rotationMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(radians));
                var postionDiffVec = Vector3.Transform(_HScrollTarget - _HScrollPosition, rotationMatrix);

                // The camera sits at target minus this vector, so raising its Y lowers the camera:
                // dragging 100 px down drops it by 1 unit.
                postionDiffVec.Y += deltaY;
                scene.DefaultCamera.Position = _HScrollTarget - postionDiffVec;
                scene.DefaultCamera.Target = _HScrollTarget;

                scene.DrawScene();
                scene.View3D = scene.DefaultCamera.View;
                scene.Refresh();

            }
        }
    }
}
