/*
 * A timeline strip whose duration handle is dragged to resize the TimelineClip held in
 * DataContext. Mouse down records the start point and the start duration, captures the mouse, and
 * attaches the move and capture-loss handlers. Each move converts the horizontal offset into time
 * and writes a clamped Duration. Releasing the button or losing capture detaches those handlers
 * again.
 */
namespace ActorSetupWizard;

using System;
using System.Windows;
using System.Windows.Input;

using cytaRia;

using evveTix.CharacterAnimation;

public sealed partial class StrobeTimelineControl : System.Windows.Controls.UserControl
	{

		/// <summary>
		/// Mouse position relative to this control at mouse down. Every drag offset is measured
		/// from this point.
		/// </summary>
		private Point _dragStart;

		private TimeSpan _dragStartDuration;

		/// <summary>
		/// These are registered without metadata, so ShowStrobe and ShowExtraStrobe default to
		/// false and StrobeStep defaults to 0.
		/// </summary>
		public static readonly DependencyProperty ShowStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1721253486), typeof(bool), typeof(StrobeTimelineControl));

		public static readonly DependencyProperty ShowExtraStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1721253469), typeof(bool), typeof(StrobeTimelineControl));

		public static readonly DependencyProperty StrobeStepProperty = DependencyProperty.Register(ResourceStrings4.GetString(-1721253447), typeof(int), typeof(StrobeTimelineControl));

		public bool ShowStrobe
		{
			get
			{
				return (bool)GetValue(ShowStrobeProperty);
			}

			set
			{
				SetValue(ShowStrobeProperty, value);
			}
		}

		public bool ShowExtraStrobe
		{
			get
			{
				return (bool)GetValue(ShowExtraStrobeProperty);
			}

			set
			{
				SetValue(ShowExtraStrobeProperty, value);
			}
		}

		public int StrobeStep
		{
			get
			{
				return (int)GetValue(StrobeStepProperty);
			}

			set
			{
				SetValue(StrobeStepProperty, value);
			}
		}

		public StrobeTimelineControl() => InitializeComponent();

		private TimelineClip GetClip()
		{
			return this.DataContext as TimelineClip;
		}

		private void OnHandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_dragStart = Mouse.GetPosition(this);

			_dragStartDuration = GetClip().Duration;
			durationHandle.CaptureMouse();
			durationHandle.LostMouseCapture += OnHandleLostMouseCapture;

			// The move handler is attached only for the duration of a drag and removed on button
			// up or when the capture is lost.
			durationHandle.PreviewMouseMove += OnHandlePreviewMouseMove;

			e.Handled = true;
		}

		private void OnHandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Unsubscribing from capture loss before the release keeps ReleaseMouseCapture from
			// also running OnHandleLostMouseCapture.
			durationHandle.LostMouseCapture -= OnHandleLostMouseCapture;
			durationHandle.ReleaseMouseCapture();
			var polygon = durationHandle;
			polygon.PreviewMouseMove -= OnHandlePreviewMouseMove;

			e.Handled = true;
		}

		private void OnHandleLostMouseCapture(object sender, MouseEventArgs e)
		{
			durationHandle.LostMouseCapture -= OnHandleLostMouseCapture;
			durationHandle.PreviewMouseMove -= OnHandlePreviewMouseMove;
		}

		private void OnHandlePreviewMouseMove(object sender, MouseEventArgs e)
		{
			var timeSpan = GetDragOffset();
			var timeSpan2 = _dragStartDuration + timeSpan;

			// The new duration is clamped to zero at the low end and to the parent's duration at
			// the high end.
			if (timeSpan2.Ticks < 0)
			{
				timeSpan2 = TimeSpan.Zero;
			}
			if (timeSpan2 > GetClip().ParentDuration)
			{
				timeSpan2 = GetClip().ParentDuration;
			}

			GetClip().Duration = timeSpan2;
		}

		private TimeSpan GetDragOffset()
		{
			var point = Mouse.GetPosition(this);

			var num = point.X - _dragStart.X;
			// The control's full width stands for ParentDuration. With a 10 s parent, an
			// ActualWidth of 200 and a 50 px drag to the right, the offset is 10*50/200 = 2.5 s,
			// so a 3 s start duration becomes 5.5 s.
			return TimeSpanHelper.FromSecondsPrecise(GetClip().ParentDuration.TotalSeconds * num / ActualWidth);
		}
	}
