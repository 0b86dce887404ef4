using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MathUtil = SharpDX.MathUtil;
using Matrix = SharpDX.Matrix;
using Vector3 = SharpDX.Vector3;

namespace App.Views
{
	public sealed class DraggableLightLabel : Label
	{
		public CharacterViewport scene;
		private Brush savedBackground;
		private Point dragStart;
		private Vector3 lightStartPosition;
		public DraggableLightLabel()
		{
			base.MouseLeftButtonDown += this.OnLeftButtonDown;
			base.MouseMove += this.OnDragMove;
			base.MouseLeftButtonUp += this.OnLeftButtonUp;
			base.Cursor = Cursors.SizeAll;
		}

		private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.dragStart = Mouse.GetPosition(this);
			this.lightStartPosition = this.scene.Light.Position;
			this.CaptureMouse();
			this.savedBackground = this.Background;
			this.Background = Brushes.LightGray;
		}

		private void OnLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.Background = this.savedBackground;
			this.ReleaseMouseCapture();
		}

		private void OnDragMove(object sender, MouseEventArgs e)
		{
			if (base.IsMouseCaptured)
			{
				Vector delta = e.GetPosition(this) - this.dragStart;
				float yaw = 0.1f * (float)delta.X;
				Matrix rotation = Matrix.RotationX(MathUtil.DegreesToRadians(0.1f * (float)delta.Y)) * Matrix.RotationY(MathUtil.DegreesToRadians(yaw));
				Vector3 center = this.scene.Character3D.CurrentPose.Translation;
				Vector3 offset = Vector3.TransformNormal(center - this.lightStartPosition, rotation);
				this.scene.Light.Position = center - offset;
				this.scene.DrawAndPresent();
				this.scene.NotifyPending();
			}
		}
	}
}
