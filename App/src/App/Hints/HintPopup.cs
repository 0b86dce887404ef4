/*
 * Shows at most one hint window at a time, tracked in the static current field. ShowHint closes
 * any current popup and measures the target in device-independent screen units. When the position
 * is Auto it picks a corner from the free space, then fills HintPanel, shows the window and moves
 * it so the chosen arrow points at the target's centre. Losing activation or any key press closes
 * the window. Window_Closed clears current only if it still points at this window, because the
 * next popup may already have replaced it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using evveTix.Hint;
namespace App.Hints
{
	public sealed partial class HintPopup : Window
	{
		private static HintPopup current;
		public static HintPopup Current()
		{
			return HintPopup.current;
		}
		private static void SetCurrent(HintPopup popup)
		{
			HintPopup.current = popup;
		}
		public static HintPopup ShowFor(HintButton button)
		{
			return HintPopup.ShowHint(button, button.HintPosition, button.HintWidth, button.Hint);
		}
		/// <summary>
		/// Only target is checked for null. A null content leaves the panel empty, and width is
		/// applied as it is.
		/// </summary>
		public static HintPopup ShowHint(Control target, HintPosition position, double width, UIElement content)
		{
			if (target == null)
			{
				throw new ArgumentNullException(LookupStrings.kbz(-912023150));
			}
			if (HintPopup.Current() != null)
			{
				HintPopup.Current().Close();
			}
			Rect rect = HintPopup.GetScreenRect(target);
			HintPosition hintPosition = position;
			if (hintPosition == HintPosition.Auto)
			{
				hintPosition = HintPopup.ChoosePosition(rect, HintPopup.GetWindowRect(target));
			}
			HintPopup popup = new HintPopup();
			popup.Width = width;
			if (content != null)
			{
				popup.HintPanel.Children.Add(content);
			}
			double opacity = popup.Opacity;
			// The window is shown at zero opacity because PlaceNear needs the arrow's laid-out
			// size and screen position, which exist only once the window is shown. The old opacity
			// is restored after the move.
			popup.Opacity = 0.0;
			popup.Show();
			popup.PlaceNear(rect, hintPosition);
			popup.Opacity = opacity;
			HintPopup.SetCurrent(popup);
			return popup;
		}
		/// <summary>
		/// Compares free space below against above and right against left within bounds, and ties
		/// go to the top or left. For example, with bounds 0–600 and a target spanning 100–120
		/// vertically, there are 480 units below and 100 above, so a Bottom position is chosen.
		/// </summary>
		private static HintPosition ChoosePosition(Rect target, Rect bounds)
		{
			bool flag = bounds.Bottom - target.Bottom > target.Top - bounds.Top;
			bool flag2 = bounds.Right - target.Right > target.Left - bounds.Left;
			if (flag)
			{
				if (!flag2)
				{
					return HintPosition.LeftBottom;
				}
				return HintPosition.RightBottom;
			}
			else
			{
				if (!flag2)
				{
					return HintPosition.LeftTop;
				}
				return HintPosition.RightTop;
			}
		}
		private static Rect GetWindowRect(DependencyObject element)
		{
			Window window = Window.GetWindow(element);
			if (window == null)
			{
				// An element that is not inside a Window falls back to the desktop work area.
				return SystemParameters.WorkArea;
			}
			return HintPopup.GetScreenRect(window);
		}
		/// <summary>
		/// The anchor's y starts a quarter of the target's height above the arrow. For Top arrows
		/// it becomes the arrow's height plus that quarter. With a target height of 20 and an arrow
		/// height of 10, that gives y = -5 for Bottom arrows and y = 15 for Top arrows. The anchor
		/// is converted into window coordinates, and Left/Top are set so that it lands on the
		/// target's centre. Auto is resolved earlier in ShowHint, and any unlisted value throws.
		/// </summary>
		private void PlaceNear(Rect target, HintPosition position)
		{
			double num = -target.Height / 4.0;
			HintPosition hintPosition = position;
			Polygon polygon;
			switch (hintPosition)
			{
			case HintPosition.LeftTop:
				polygon = this.ArrowTopLeft;
				num = polygon.ActualHeight - num;
				break;
			case HintPosition.RightTop:
				polygon = this.ArrowTopRight;
				num = polygon.ActualHeight - num;
				break;
			case HintPosition.LeftBottom:
				polygon = this.ArrowBottomLeft;
				break;
			case HintPosition.RightBottom:
				polygon = this.ArrowBottomRight;
				break;
			default:
				throw new NotSupportedException();
			}
			polygon.Visibility = Visibility.Visible;
			Point point = PointFromScreen(polygon.PointToScreen(new Point(polygon.ActualWidth / 2.0, num)));
			this.Left = (target.Left + target.Right) / 2.0 - point.X;
			this.Top = (target.Top + target.Bottom) / 2.0 - point.Y;
		}
		private static Rect GetScreenRect(FrameworkElement element)
		{
			Point p = element.PointToScreen(new Point(0.0, 0.0));
			// PointToScreen returns device pixels. TransformFromDevice turns them into
			// device-independent units, which match Window.Left/Top and ActualWidth/ActualHeight.
			// This needs the element to be connected to a PresentationSource.
			Matrix matrix = PresentationSource.FromVisual(element).CompositionTarget.TransformFromDevice;
			Point topLeft = matrix.Transform(p);
			return new Rect(topLeft, new Size(element.ActualWidth, element.ActualHeight));
		}
		private void Window_Deactivated(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.Close));
		}
		private void Window_Closed(object sender, EventArgs e)
		{
			// A UIElement can have only one parent, so the hint content is detached here so that
			// the next popup can add the same element again.
			this.HintPanel.Children.Clear();
			if (HintPopup.Current() == this)
			{
				HintPopup.SetCurrent(null);
			}
		}
		private void Window_PreviewKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e)
		{
			this.Close();
			e.Handled = true;
		}
	}
}
