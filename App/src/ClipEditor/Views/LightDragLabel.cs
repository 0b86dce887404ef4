/*
 * Lets a label act as a drag handle that orbits the scene's light around the character. Pressing
 * saves the pointer and light position and captures the mouse. Moving while captured rotates the
 * light about the character's current translation. Releasing restores the background and the
 * capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xna.Framework;

namespace ClipEditor.Views
{
	public sealed class LightDragLabel : Label
		{
			public rl scene;

			private Brush previousBackground;

			private System.Windows.Point dragStart = default(System.Windows.Point);

			private Vector3 startLightPosition = default(Vector3);

			private void OnLabelMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        	{
        	    dragStart = System.Windows.Input.Mouse.GetPosition(this);
        	    startLightPosition = scene.Light.Position;
        	    CaptureMouse();
        	    // The background is saved before highlighting so that mouse up can restore the
        	    // same brush.
        	    previousBackground = Background;
        	    Background = Brushes.LightGray;
        	}

        	private void OnLabelMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        	{
        	    Background = previousBackground;
        	    ReleaseMouseCapture();
        	}

        	private void OnLabelMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        	{
        	    if (IsMouseCaptured)
        	    {
        	        // The offset is measured from the press point and applied to the light
        	        // position saved at press, so each move recomputes the whole rotation instead
        	        // of adding to the last one; for example, a drag of 100 pixels to the right
        	        // gives a yaw of 10 degrees.
        	        Vector vector = e.GetPosition(this) - dragStart;
        	        float yawDegrees = 0.1f * (float)vector.X;
        	        float pitchDegrees = 0.1f * (float)vector.Y;
        	        Microsoft.Xna.Framework.Matrix m = Microsoft.Xna.Framework.Matrix.CreateRotationX(Microsoft.Xna.Framework.MathHelper.ToRadians(pitchDegrees)) * Microsoft.Xna.Framework.Matrix.CreateRotationY(Microsoft.Xna.Framework.MathHelper.ToRadians(yawDegrees));
        	        Vector3 translation = scene.Character3D.CurrentPose.Translation;
        	        // Rotating the vector between character and light keeps the light at the same
        	        // distance from the character.
        	        Microsoft.Xna.Framework.Vector3 offset = Microsoft.Xna.Framework.Vector3.Transform(translation - startLightPosition, m);
        	        scene.Light.Position = translation - offset;
        	        scene.fnt();
        	        scene.fnv();
        	    }
        	}

		}
}
