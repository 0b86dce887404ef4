/*
 * Lets a left-button drag on the label orbit the scene light around the character. A press records
 * the pointer, the light's position and the background, then captures the mouse. Each captured
 * move rotates the light around the character's pose translation. Release restores the background
 * and frees the mouse. Scene must be set before the first press.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
    public sealed class LightDragLabel : Label
    {
        public SceneModel Scene;
        Brush savedBackground;
        System.Windows.Point dragStart;
        SharpDX.Vector3 lightStartPosition;
        public LightDragLabel()
        {
            MouseLeftButtonDown += (sender, e) =>
            {
                dragStart = Mouse.GetPosition(this);
                lightStartPosition = Scene.Light.Position;
                CaptureMouse();
                // Saved so the release handler can restore the look after the gray highlight.
                savedBackground = Background;
                Background = Brushes.LightGray;
            };
            MouseMove += OnMouseMove;
            MouseLeftButtonUp += (sender, e) =>
            {
                Background = savedBackground;
                ReleaseMouseCapture();
            };
            Cursor = Cursors.SizeAll;
        }
        void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                var diff = e.GetPosition(this) - dragStart;
                // This is 0.1 degree per pixel, so a 50-pixel sideways drag gives 5 degrees of
                // yaw.
                var yawDegrees = 0.1f * (float)diff.X;
                var pitchDegrees = 0.1f * (float)diff.Y;
                var m = SharpDX.Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(pitchDegrees)) * SharpDX.Matrix.RotationY(SharpDX.MathUtil.DegreesToRadians(yawDegrees));
                var pos = Scene.Character3D.CurrentPose.Translation;
                // The rotation is applied to the offset taken at press time, so the result depends
                // only on the total drag. Rotation keeps length, so the light stays at its
                // starting distance from the character.
                var dir = SharpDX.Vector3.TransformNormal(pos - lightStartPosition, m);
                Scene.Light.Position = pos - dir;
                Scene.str();
                Scene.stt();
            }
        }
    }
}
