/*
 * Pans the scene's default camera while the label is dragged, moving its position and target by
 * the same offset so the view direction stays the same. Mouse-down saves both, and each move
 * applies an offset measured from that saved state and the press point. The sideways axis comes
 * from the initial viewing direction crossed with world up.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xna.Framework;
using Point = System.Windows.Point;

namespace App.BoneSelection
{
    public sealed class PanViewport : Label
    {
        public Scene scene;
        Brush savedBackground;
        Point startPt;
        Vector3 _VTScrollTarget;
        Vector3 _VTScrollPosition;

        public PanViewport()
        {
            MouseDown += VTScrollDragger_MouseDown;
            MouseUp += VTScrollDragger_MouseUp;
            MouseMove += VTScrollDragger_MouseMove;
        }

        void VTScrollDragger_MouseDown(object sender, MouseButtonEventArgs e)
        {
            startPt = Mouse.GetPosition(this);

            _VTScrollTarget = scene.DefaultCamera.Target;
            _VTScrollPosition = scene.DefaultCamera.Position;
            CaptureMouse();

            savedBackground = this.Background;
            this.Background = Brushes.LightGray;
        }

        void VTScrollDragger_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Background = savedBackground;
            ReleaseMouseCapture();
        }
        
        void VTScrollDragger_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Vector3 startPos = _VTScrollTarget - _VTScrollPosition;
                // This negated cross product of the forward direction with up is the camera's
                // horizontal right axis, made unit length so the pixel scale is the same for any
                // camera distance.
                Vector3 right = -Vector3.Cross(startPos, Vector3.Up);
                right.Normalize();
                var diff = e.GetPosition(this) - startPt;

                Vector3 offset = new Vector3(0, 0, 0);
                // The scale is 0.01 units per pixel. A drag 100 px right and 50 px down shifts the
                // camera 1 unit along the right axis and 0.5 up, because screen Y grows downward.
                offset.Y = 0.01f * (float)diff.Y;
                offset += right * 0.01f * (float)diff.X;

                scene.DefaultCamera.Position = _VTScrollPosition + offset;
                scene.DefaultCamera.Target = _VTScrollTarget + offset;
                scene.DrawScene();
                scene.View3D = scene.DefaultCamera.View;
                scene.Refresh();
            }
        }
    }
}
