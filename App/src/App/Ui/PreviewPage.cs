/*
 * Dragging over this label swings the scene's light around the character. Pressing saves the
 * pointer and light positions and captures the mouse. Moving rotates the saved light offset about
 * the character's current translation. Releasing restores the background and ends capture.
 */
namespace App.Ui
{
    using Microsoft.Xna.Framework;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public sealed class PreviewPage : Label
    {
        public Scene3D Scene;
        private Brush savedBackground;
        private System.Windows.Point dragStart;
        private Microsoft.Xna.Framework.Vector3 lightStart;

        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.dragStart = Mouse.GetPosition(this);

            this.lightStart = Scene.Light.Position;
            this.CaptureMouse();

            this.savedBackground = ((Brush)(Background));
            this.Background = Brushes.LightGray;
        }

        private void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Background = savedBackground;
            this.ReleaseMouseCapture();
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                // Angles come from the offset since the press, not since the last move, so the
                // light is rebuilt from lightStart each time and errors never build up. At 0.1
                // degree per pixel, a 30-pixel drag to the right turns 3 degrees about Y.
                System.Windows.Vector delta = e.GetPosition(this) - dragStart;
                float angleY = 0.1f * (float)delta.X;
                float angleX = 0.1f * (float)delta.Y;

                var m =
                Microsoft.Xna.Framework.Matrix.CreateRotationX(MathHelper.ToRadians(angleX)) *
                Microsoft.Xna.Framework.Matrix.CreateRotationY(MathHelper.ToRadians(angleY));

                var x = Scene.Character3D.CurrentPose.Translation;

                var y = Microsoft.Xna.Framework.Vector3.Transform(x - lightStart, m);

                // With no movement, m is the identity and the light returns exactly to lightStart.
                Scene.Light.Position = x - y;

                Scene.gjx();
                Scene.gjz();

            }
        }
    }
}
