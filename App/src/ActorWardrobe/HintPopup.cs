using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using zensaNix;
using evveTix.Hint; 

namespace ActorWardrobe
{
	public sealed partial class HintPopup : Window
	{
		static HintPopup currentHintPopup;

		public HintPopup()
		{
			this.InitializeComponent();
		}

		public static HintPopup Current()
		{
			return currentHintPopup;
		}

		private static void SetCurrent( HintPopup hintPopup )
		{
			currentHintPopup = hintPopup;
		}

		public static HintPopup Show( HintProvider hintProvider )
		{
			return Show( (Control)hintProvider, hintProvider.Hint, hintProvider.HintPosition, hintProvider.HintWidth, true );
		}

		public static HintPopup Show( Control targetControl, object hint, HintPosition hintPosition, double width, bool addShadow )
		{
			if (Current() != null)
				Current().Close();

			Rect rect = GetAbsoluteRect(targetControl);

			if (hintPosition == HintPosition.Auto)
				hintPosition = GetRecommendedHintPosition( rect, GetRootRect(targetControl) ); 

			var hint_wnd = new HintPopup { Width = width };

			hint_wnd.contendP.Content = hint;

			hint_wnd.shadowBorder.Visibility = hint_wnd.borderingLine.Visibility = addShadow ? Visibility.Visible : Visibility.Collapsed;

			// Zero opacity is set to prevent a flicker which is caused by a change of the window's position
			// Original opacity will be restored at the moment when the hint window starts to be shown
			double opacity = hint_wnd.Opacity;
			hint_wnd.Opacity = 0.0;
			hint_wnd.Show();
			hint_wnd.PlaceRelativeToRect( rect, hintPosition );
			hint_wnd.Opacity = opacity;

			SetCurrent( hint_wnd );

			return hint_wnd;
		}

		/// <summary>
		/// Returns the hint position to fit to window (so as it is not cut on screen edges).
		/// </summary>
		/// <param name="rect">Contains the bounds of the input that is required to show a hint.</param>
		/// <param name="rootRect">Bounds of the window.</param>
		static private HintPosition GetRecommendedHintPosition( Rect rect, Rect rootRect )
		{
			bool isHintBelow = rootRect.Bottom - rect.Bottom > rect.Top - rootRect.Top;
			bool isHintRight = rootRect.Right - rect.Right > rect.Left - rootRect.Left;

			if (isHintBelow)
			{
				return isHintRight ? HintPosition.RightBottom : HintPosition.LeftBottom;
			}
			else
			{
				return isHintRight ? HintPosition.RightTop : HintPosition.LeftTop;
			}
		}

		/// <summary>
		/// Returns the bounds of the window that holds the element, or the work area if there is no such window.
		/// </summary>
		static private Rect GetRootRect( DependencyObject element )
		{
			var wnd = Window.GetWindow( element );

			return wnd == null ? SystemParameters.WorkArea : GetAbsoluteRect( wnd );
		}

		/// <summary>
		/// Moves a hint window to the best position near the rect
		/// </summary>
		private void PlaceRelativeToRect( Rect rect, HintPosition hintPosition )
		{
			double triangleVOffset = -rect.Height / 4;

			Polygon triangle;

			switch (hintPosition)
			{
				case HintPosition.LeftTop: triangle = TopLeftArrow; triangleVOffset = triangle.ActualHeight - triangleVOffset; break;
				case HintPosition.RightTop: triangle = TopRightArrow; triangleVOffset = triangle.ActualHeight - triangleVOffset; break;
				case HintPosition.LeftBottom: triangle = BottomLeftArrow; break;
				case HintPosition.RightBottom: triangle = BottomRightArrow; break;
				default: throw new NotSupportedException();
			}

			triangle.Visibility = System.Windows.Visibility.Visible;

			// Calculate triangle position in a window coordinate system
			var triT = PointFromScreen( triangle.PointToScreen( new Point( triangle.ActualWidth / 2, triangleVOffset ) ) );

			// Place a window to align a target rect with a triangle
			Left = (rect.Left + rect.Right) / 2 - triT.X;
			Top = (rect.Top + rect.Bottom) / 2 - triT.Y;
		}

		/// <summary>
		/// Returns the control bounds as it's in its frame.
		/// </summary>
		static private Rect GetAbsoluteRect( FrameworkElement element )
		{
			var pos = element.PointToScreen(new Point(0, 0));

			return new Rect( DpiHelper.PointFromDevice( pos ), new Size(element.ActualWidth, element.ActualHeight) );
		}

		private void hintWindow_Deactivated( object sender, EventArgs e )
		{
			Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( Close ) );
		}

		private void hintWindow_Closed( object sender, EventArgs e )
		{
			contendP.Content = null;

			if (Current() == this)
				SetCurrent( null );
		}

		private void hintWindow_PreviewKeyDown( object sender, KeyEventArgs e )
		{
			Close();
			e.Handled = true;
		}

		private void MoreInfoButton_Click( object sender, RoutedEventArgs e )
		{
			this.Close();
		}
	}
}
