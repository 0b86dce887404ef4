using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xna.Framework.Graphics;

namespace Viewer
{
    public sealed class CameraZoomLabel : Label
    {
        public Scene3D Scene;

        Brush originalBackground;   // Original background brush
        Point dragStart;
        Vector3 startTarget;
        Vector3 startPosition;

        public CameraZoomLabel()
        {
            MouseDown += OnDragStart;
            MouseUp += OnDragEnd;
            MouseMove += OnDragMove;
        }

        // User clicks and starts dragging with the mouse

        void OnDragStart(Object sender, MouseButtonEventArgs e)
        {
            dragStart = Mouse.GetPosition(this);
            startTarget = Scene.DefaultCamera.Target;
            startPosition = Scene.DefaultCamera.Position;

            CaptureMouse();

            // Saved so that release restores it.
            originalBackground = Background;
            Background = Brushes.LightGray;
        }

        // User releases the mouse (regardless if it was after a drag or just a click)

        void OnDragEnd(Object sender, MouseButtonEventArgs e)
        {
            Background = originalBackground;
            ReleaseMouseCapture();
        }

        // User moves the mouse. If the user is dragging - move the camera closer to or further from its target

        void OnDragMove(Object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                // This is measured from the press point, not the last move, so each move
                // recomputes from the saved camera instead of compounding.
                Vector delta = e.GetPosition(this) - dragStart;

                float zoom = 0.002f * (float)delta.Y;

                Vector3 offset = startTarget - startPosition;

                // The offset scales from the saved camera, so dragging 100 px down gives a factor
                // of 1.2 and puts the camera 20% further from the target. The factor is kept above
                // 0, so the camera never reaches or passes the target.
                offset *= Math.Max(1.0f + zoom, 0.01f);

                Scene.DefaultCamera.Position = startTarget - offset;
                Scene.DefaultCamera.Target = startTarget;
                Scene.__n9f783cce7a5b90cf914a2927();
                Scene.gtc = Scene.DefaultCamera.View;
                Scene.guj();
            }
        }
    }
}
