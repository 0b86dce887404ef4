using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SharpDX;

namespace App.Views {
    /// <summary>
    /// Add this control to the scene, to create a camera transform manipulator that
    /// modifies the camera position, when dragged.
    /// </summary>
    /// <remarks>
    /// This is a <see cref="Label"/> control that handles the MouseLeftButtonDown, MouseLeftButtonUp and MouseMove events.
    /// Dragging it vertically moves the camera towards or away from its target.
    /// </remarks>
    public sealed class CameraDragHandle : Label {
        public CharacterViewport Viewport;

        private Brush savedBackground;

        private System.Windows.Point dragStart;

        private Vector3 dragTarget;

        private Vector3 dragPosition;

        public CameraDragHandle() {
            MouseLeftButtonDown += HandleMouseDown;
            MouseMove += HandleMouseMove;
            MouseLeftButtonUp += HandleMouseUp;
            Cursor = Cursors.SizeNS;
        }

        private void HandleMouseDown(object? sender, MouseButtonEventArgs e) {
            dragStart = Mouse.GetPosition(this);
            dragTarget = Viewport.DefaultCamera.Target;
            dragPosition = Viewport.DefaultCamera.Position;
            // Capturing keeps move and up events coming here even when the pointer leaves the
            // label, so the background is restored on release.
            CaptureMouse();
            // The background is saved before highlighting so mouse up can put it back.
            savedBackground = Background;
            Background = Brushes.LightGray;
        }

        private void HandleMouseUp(object? sender, MouseButtonEventArgs e) {
            Background = savedBackground;
            ReleaseMouseCapture();
        }

        private void HandleMouseMove(object? sender, MouseEventArgs e) {
            // Moves without a preceding press on this label are ignored, since only
            // HandleMouseDown captures the mouse.
            if (IsMouseCaptured) {
                var delta = e.GetPosition(this) - dragStart;
                // Moving the mouse down by 100 units gives 0.2, so the offset grows by 20% and the
                // camera backs away; moving up shrinks it toward the target.
                var scale = 0.002f * (float)delta.Y;
                if (1f + scale <= 0) return;
                // Zoom is computed from the state at mouse down, not the previous move, so the
                // result depends only on total drag distance.
                var offset = dragTarget - dragPosition;
                offset *= 1f + scale;
                Viewport.DefaultCamera.Position = dragTarget - offset;
                Viewport.DefaultCamera.Target = dragTarget;
                // The view matrix is copied after the camera changes and before drawing, so the
                // frame uses the new position.
                Viewport.NotifyStateChanged();
                Viewport.View = Viewport.DefaultCamera.View;
                Viewport.DrawAndPresent();
            }
        }
    }
}
