/*
 * Draws one timeline clip with begin and end handles that are dragged to change its times. A left
 * press on a handle captures the mouse, records the starting time and window point, and calls
 * StartEditing. Moves turn the horizontal pixel delta into time using the clip's duration per
 * pixel, optionally snap, and write the result through ClipLookup. Release frees the capture and
 * calls FinishEditing. Holding Shift slows the drag tenfold and turns snapping off.
 */
namespace App.Ui
{
	public sealed partial class TimelineClipView : System.Windows.Controls.UserControl
	{
		public static readonly System.Windows.DependencyProperty FillProperty = System.Windows.DependencyProperty.Register(
				"Fill", typeof(System.Windows.Media.Brush), typeof(TimelineClipView),
				new System.Windows.PropertyMetadata(System.Windows.Media.Brushes.Silver));

		public System.Windows.Media.Brush Fill { get { return (System.Windows.Media.Brush)GetValue(TimelineClipView.FillProperty); } set { SetValue(TimelineClipView.FillProperty, value); } }

		/// <summary>
		/// Drag state shared by both handles; only one of the two dragging flags is expected to be
		/// true at a time.
		/// </summary>
		System.Windows.Point _dragStartPoint;
		System.TimeSpan _dragStartTime;
		bool _isClick;
		System.TimeSpan _initialDuration;
		bool _isDraggingEnd;
		bool _isDraggingBegin;

		private evveTix.CharacterAnimation.TimelineClip GetClip ()
		{
			return this.DataContext as evveTix.CharacterAnimation.TimelineClip;
		}

		private System.TimeSpan GetTimePerPixel ()
		{
			// This is recomputed on every call from the clip's current duration and width; for
			// example, a 10 s clip drawn 200 px wide gives 0.05 s per pixel.
			return new System.TimeSpan((long)System.Math.Round((double)this.GetClip().Duration.Ticks/this.ActualWidth));
		}

		private System.TimeSpan GetDraggedTime(System.Windows.Input.MouseEventArgs args)
		{
			var dragPosition = this.GetMousePosition(args);
			var delta = dragPosition.X-this._dragStartPoint.X;
			// Shift scales the delta to a tenth for fine moves, so 50 px counts as 5 px.
			if (TimelineClipControl2.IsShiftPressed())
				delta *= 0.1;

			// The result is relative to the time at press: starting at 2 s with 0.05 s per pixel,
			// a move of 40 px right gives 4 s.
			return this._dragStartTime +
					  new System.TimeSpan((long) System.Math.Round(
						  this.GetTimePerPixel().Ticks
						  * delta ));
		}

		private System.Windows.Point GetMousePosition(System.Windows.Input.MouseEventArgs args)
		{
			// The position is measured against the window, not this control, because the clip view
			// itself moves or resizes while it is dragged.
			var wnd = System.Windows.Window.GetWindow(this);
			return args.GetPosition(wnd);
		}

		private void StartDrag(System.Windows.Input.MouseEventArgs args)
		{
			this._dragStartPoint = this.GetMousePosition(args);
			this._isClick = true;
			// Each StartEditing is paired with FinishEditing in the matching button-up handler.
			this.GetClip().StartEditing();   
		}

		private bool ShouldSnap(System.Windows.Input.MouseEventArgs args)
		{
			var pos = this.GetMousePosition(args);
			var delta = System.Math.Abs(pos.X - this._dragStartPoint.X);
			// Once the pointer passes the system minimum drag distance, _isClick stays false for
			// the rest of the drag.
			this._isClick = this._isClick &&
                 delta <= System.Windows.SystemParameters.MinimumHorizontalDragDistance;
			// Snapping applies only without Shift and only after the press has turned into a real
			// drag.
			return !TimelineClipControl2.IsShiftPressed() && !this._isClick;
		}

		private void EndHandle_OnMouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs args )
		{
			// Double-clicks pass through without starting a drag.
			if (args.ClickCount > 1)
				return;

			var fe = (System.Windows.FrameworkElement)sender;
			fe.CaptureMouse();

			this._dragStartTime = this.GetClip().EndTime;
			// Only the end handle records the starting duration, which SetEndTime receives.
			this._initialDuration = this.GetClip().Duration;
			this._isDraggingEnd = true;
			this.StartDrag(args);

			args.Handled = true;
		}

		private void EndHandle_OnMouseLeftButtonUp( object sender, System.Windows.Input.MouseButtonEventArgs args )
		{
			// A release without a matching press on this handle is ignored.
			if (!this._isDraggingEnd)
				return;

			var fe = (System.Windows.FrameworkElement)sender;
			fe.ReleaseMouseCapture();
			this._isDraggingEnd = false;
			this.GetClip().FinishEditing();

			args.Handled = true;
		}

		private void BeginHandle_OnMouseLeftButtonUp( object sender, System.Windows.Input.MouseButtonEventArgs args )
		{
			if (!this._isDraggingBegin)
				return;

			var fe = (System.Windows.FrameworkElement)sender;
			fe.ReleaseMouseCapture();
			this._isDraggingBegin = false;
			this.GetClip().FinishEditing();

			this.ToolTip = null;
			args.Handled = true;
		}

		private void BeginHandle_OnMouseMove( object sender, System.Windows.Input.MouseEventArgs args )
		{
			if (!this._isDraggingBegin)
				return;

			var start = this.GetDraggedTime(args);
			if (this.ShouldSnap(args))
				start = this.GetClip().OnSnap(true, start);

			ClipLookup.SetBeginTime(this.GetClip(), start);
			args.Handled = true;
		}

		private void EndHandle_OnMouseMove( object sender, System.Windows.Input.MouseEventArgs args )
		{
			if (!this._isDraggingEnd)
				return;

			var end = this.GetDraggedTime(args);
			if (this.ShouldSnap(args))
				end = this.GetClip().OnSnap(false, end);

			ClipLookup.SetEndTime(this.GetClip(), end, this._initialDuration);
			args.Handled = true;
		}

		private void BeginHandle_OnMouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs args )
		{
			if (args.ClickCount > 1)
				return;

			var fe = (System.Windows.FrameworkElement)sender;
			fe.CaptureMouse();

			this._dragStartTime = this.GetClip().BeginTime;
			this._isDraggingBegin = true;

			this.StartDrag(args);
			args.Handled = true;
		}
	}
}
