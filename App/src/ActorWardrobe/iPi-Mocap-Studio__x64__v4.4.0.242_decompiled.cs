using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SharpDX;
using Label = System.Windows.Controls.Label;

namespace ActorWardrobe
{
	public sealed class LightDragLabel : System.Windows.Controls.Label
	{
		public SceneModel Scene;

		private System.Windows.Media.Brush savedBackground;

		private System.Windows.Point dragStart;

		private SharpDX.Vector3 lightStartPosition;

		public LightDragLabel()
		{
			this.MouseLeftButtonDown += delegate(object sender, System.Windows.Input.MouseButtonEventArgs e)
			{
				this.dragStart = System.Windows.Input.Mouse.GetPosition(this);
				this.lightStartPosition = this.Scene.Light.Position;
				this.CaptureMouse();
				this.savedBackground = this.Background;
				this.Background = System.Windows.Media.Brushes.LightGray;
			};
			this.MouseMove += delegate(object sender, System.Windows.Input.MouseEventArgs e)
			{
				if (this.IsMouseCaptured)
				{
					SharpDX.Vector3 translation = this.Scene.Character3D.CurrentPose.Translation;
					System.Windows.Vector position = e.GetPosition(this) - this.dragStart;
					float y = 0.1f * (float)position.X;
					SharpDX.Matrix mat = SharpDX.Matrix.RotationX(SharpDX.MathUtil.DegreesToRadians(0.1f * (float)position.Y)) * SharpDX.Matrix.RotationY(SharpDX.MathUtil.DegreesToRadians(y));
					SharpDX.Vector3 vector = translation - this.lightStartPosition;
					SharpDX.Vector3 result = SharpDX.Vector3.TransformNormal(vector, mat);
					this.Scene.Light.Position = translation - result;
					this.Scene.ymi();
					this.Scene.ymk();
				}
			};
			this.MouseLeftButtonUp += delegate(object sender, System.Windows.Input.MouseButtonEventArgs e)
			{
				this.Background = this.savedBackground;
				this.ReleaseMouseCapture();
			};
			this.Cursor = System.Windows.Input.Cursors.SizeAll;
		}
	}
	public sealed partial class ItemNameConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			LightItem item = value as LightItem;
			if (item != null)
			{
				return item.shs() + StringLookup.cpr(-2113579075) + item.ToString() + StringLookup.cpr(-2113589286);
			}
			return null;
		}
	}
	public sealed class ItemIndexConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			LightItem item = (LightItem)value;
			for (int i = 0; i < LightItem.All.Count; i++)
			{
				if ((object)LightItem.All[i] == (object)item)
				{
					return i;
				}
			}
			return null;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			return LightItem.All[(int)value];
		}
	}
}
