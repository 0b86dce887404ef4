/*
 * Dragging on this label orbits the scene's default camera around its target. Mouse down records
 * the pointer position and the camera pose, captures the mouse and shows a gray background. Each
 * move rebuilds the camera from that saved pose, so changes do not pile up between events. Mouse
 * up restores the background and releases capture.
 */
using Microsoft.Xna.Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Viewer
{
  public sealed class ResetCameraLabel : Label
  {
    public Scene3D Scene;
    private Brush savedBackground;
    private Point dragStart;
    private Vector3 startTarget;
    private Vector3 startPosition;

    private void HandleMouseDown(object sender, MouseButtonEventArgs e)
    {
      this.dragStart = Mouse.GetPosition((IInputElement) this);
      this.startTarget = this.Scene.DefaultCamera.Target;
      this.startPosition = this.Scene.DefaultCamera.Position;
      this.CaptureMouse();
      this.savedBackground = this.Background;
      this.Background = (Brush) Brushes.LightGray;
    }

    private void HandleMouseUp(object sender, MouseButtonEventArgs e)
    {
      this.Background = this.savedBackground;
      this.ReleaseMouseCapture();
    }

    private void HandleMouseMove(object sender, MouseEventArgs e)
    {
      // Without capture there is no saved starting pose, so plain hovering leaves the camera
      // unchanged.
      if (!this.IsMouseCaptured)
        return;
      System.Windows.Vector delta = e.GetPosition((IInputElement) this) - this.dragStart;
      // Each horizontal pixel turns the camera 0.1 degrees about the Y axis, so a 100-pixel drag
      // turns it 10 degrees.
      float angle = 0.1f * (float) delta.X;
      float lift = 0.01f * (float) delta.Y;
      Vector3 offset = Vector3.Transform(this.startTarget - this.startPosition, Matrix.CreateRotationY(MathHelper.ToRadians(angle)));
      offset.Y = offset.Y + lift;
      // The target stays fixed while the position moves around it. Because the offset is
      // subtracted, a downward drag (positive lift) lowers the camera.
      this.Scene.DefaultCamera.Position = this.startTarget - offset;
      this.Scene.DefaultCamera.Target = this.startTarget;
      this.Scene.UpdateCamera();
      // ViewMatrix is set after UpdateCamera and before Redraw, so the frame is drawn with the new
      // view.
      this.Scene.ViewMatrix = this.Scene.DefaultCamera.View;
      this.Scene.Redraw();
    }
  }
}
