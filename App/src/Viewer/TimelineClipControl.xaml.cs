/*
 * Draws one timeline clip as a rectangle on a canvas and lets the user resize its length by
 * dragging a handle at its right end. BeginTime, Duration and MaxDuration are bound to the
 * DataContext clip whenever the DataContext changes. A change to any of them, to the control's
 * size or to its visibility reruns UpdateClipPosition, which maps times to pixels across
 * ActualWidth. A drag starts on button-down, which records the start point and duration and
 * captures the mouse; each move writes a clamped duration to the clip, and the drag ends on
 * button-up or capture loss.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using evveTix.CharacterAnimation;

namespace Viewer
{
	/// <summary>
	/// <para>Логика взаимодействия для TimelineClipControl.xaml</para>
	/// </summary>
	public sealed partial class TimelineClipControl : UserControl
	{
		// Using a DependencyProperty as the backing store for BeginTime.
		// This enables animation, styling, binding, etc...
		public static readonly DependencyProperty BeginTimeProperty = DependencyProperty.Register(ResourceStrings4.GetString(1188186348), typeof (System.TimeSpan), typeof (TimelineClipControl), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.Zero, System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure, new PropertyChangedCallback(OnBeginTimeChanged)));

		public System.TimeSpan BeginTime
		{
			get
			{
				return (System.TimeSpan)GetValue(BeginTimeProperty);
			}

			set
			{
				SetValue(BeginTimeProperty, value);
			}
		}

		/// <summary>
		/// AffectsArrange and AffectsParentMeasure make a new value trigger layout passes, while
		/// the change callback repositions the rectangle directly.
		/// </summary>
		public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(ResourceStrings4.GetString(1188187946), typeof (System.TimeSpan), typeof (TimelineClipControl), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.Zero, System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure, new PropertyChangedCallback(OnDurationChanged)));

		public System.TimeSpan Duration
		{
			get
			{
				return (System.TimeSpan)GetValue(DurationProperty);
			}

			set
			{
				SetValue(DurationProperty, value);
			}
		}

		/// <summary>
		/// Defaults to one second, which gives UpdateClipPosition and GetDragOffset a nonzero span
		/// before any binding supplies one; its layout flags differ from those of the other two
		/// time properties.
		/// </summary>
		public static readonly DependencyProperty MaxDurationProperty = DependencyProperty.Register(ResourceStrings4.GetString(1188184520), typeof (System.TimeSpan), typeof (TimelineClipControl), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.FromSeconds(1.0), System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentArrange, new PropertyChangedCallback(OnMaxDurationChanged)));

		public System.TimeSpan MaxDuration
		{
			get
			{
				return (System.TimeSpan)GetValue(MaxDurationProperty);
			}

			set
			{
				SetValue(MaxDurationProperty, value);
			}
		}

		/// <summary>
		/// Registered without metadata, so ShowStrobe, ShowExtraStrobe and StrobeStep start at
		/// false, false and 0 and have no change callback here.
		/// </summary>
		public static readonly DependencyProperty ShowStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(1188184538), typeof (bool), typeof (TimelineClipControl));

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

		public static readonly DependencyProperty ShowExtraStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(1188184555), typeof (bool), typeof (TimelineClipControl));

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

		public static readonly DependencyProperty StrobeStepProperty = DependencyProperty.Register(ResourceStrings4.GetString(1188184065), typeof (int), typeof (TimelineClipControl));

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

		/// <summary>
		/// Mouse position and clip duration recorded at button-down. Every move measures from
		/// these, so the offset is absolute rather than accumulated step by step.
		/// </summary>
		private System.Windows.Point _dragStartPoint;
		private System.TimeSpan _dragStartDuration;

		private void DragHandle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			_dragStartPoint = System.Windows.Input.Mouse.GetPosition(this);
			// Reads the clip's own Duration, not the control's bound copy.
			_dragStartDuration = ((evveTix.CharacterAnimation.TimelineClip)DataContext).Duration;
			// Capturing keeps move and button-up events arriving at the handle when the pointer
			// leaves it during a drag.
			DragHandle.CaptureMouse();
			DragHandle.LostMouseCapture += new MouseEventHandler(DragHandle_LostMouseCapture);
			// The move handler is attached only for the length of a drag. Button-up or a capture
			// loss removes it, which works because delegates to the same method on the same
			// instance compare equal.
			DragHandle.PreviewMouseMove += new MouseEventHandler(DragHandle_PreviewMouseMove);
			e.Handled = true;
		}

		private void DragHandle_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Removed before ReleaseMouseCapture, which raises LostMouseCapture itself, so only
			// this path does the cleanup.
			DragHandle.LostMouseCapture -= new MouseEventHandler(DragHandle_LostMouseCapture);
			DragHandle.ReleaseMouseCapture();
			DragHandle.PreviewMouseMove -= new MouseEventHandler(DragHandle_PreviewMouseMove);
			e.Handled = true;
		}

		/// <summary>
		/// Ends the drag when capture is lost without a button-up, so no move handler stays
		/// attached.
		/// </summary>
		private void DragHandle_LostMouseCapture(object sender, MouseEventArgs e)
		{
			DragHandle.LostMouseCapture -= new MouseEventHandler(DragHandle_LostMouseCapture);
			DragHandle.PreviewMouseMove -= new MouseEventHandler(DragHandle_PreviewMouseMove);
		}

		private void DragHandle_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			System.TimeSpan offset = GetDragOffset();
			// Example: a start duration of 2 s and an offset of -3 s give -1 s, which is clamped
			// to zero; an offset of +20 s with MaxDuration 10 s gives 10 s.
			System.TimeSpan newDuration = _dragStartDuration + offset;
			if (newDuration.Ticks < 0)
			{
				newDuration = System.TimeSpan.Zero;
			}

			if (newDuration > MaxDuration)
			{
				newDuration = MaxDuration;
			}

			// The result goes to the clip. The control's Duration follows through the binding made
			// in OnDataContextChanged when the clip reports the change, and that property's
			// callback redraws.
			TimelineClip clip = DataContext as TimelineClip;
			clip.Duration = newDuration;
		}

		System.TimeSpan GetDragOffset()
		{
			Point position = Mouse.GetPosition(this);
			double deltaX = (position.X - _dragStartPoint.X);
			System.TimeSpan maxDuration = MaxDuration;
			// Converts horizontal pixels to time at MaxDuration per ActualWidth: with MaxDuration
			// 10 s and width 500, a 50-pixel move to the right is +1 s, and the same move to the
			// left is -1 s.
			System.TimeSpan offset = System.TimeSpan.FromSeconds(maxDuration.TotalSeconds * deltaX / this.ActualWidth);
			return offset;
		}

		private void UpdateClipPosition()
		{
			// Skipped while hidden; OnIsVisibleChanged reruns it when the control is shown again,
			// so changes made in the meantime are applied.
			if (this.IsVisible)
			{
				// Example: width 500, MaxDuration 10 s, BeginTime 2 s and Duration 3 s give left
				// 100 and width 150, which places the handle at 250, the rectangle's right edge.
				double left = this.ActualWidth * BeginTime.TotalSeconds / MaxDuration.TotalSeconds;
				Canvas.SetLeft(ClipRectangle, left);
				double width = this.ActualWidth * Duration.TotalSeconds / MaxDuration.TotalSeconds;
				ClipRectangle.Width = width;
				Canvas.SetLeft(DragHandle, left + width);
			}
		}

		private static void OnBeginTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The three callbacks are static, as registration requires, and each forwards to the
			// same instance method.
			TimelineClipControl control = d as TimelineClipControl;
			control.UpdateClipPosition();
		}

		private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TimelineClipControl control = d as TimelineClipControl;
			control.UpdateClipPosition();
		}

		private static void OnMaxDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TimelineClipControl control = d as TimelineClipControl;
			control.UpdateClipPosition();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Bindings are rebuilt for each new DataContext with their Source set to it
			// explicitly; the begin-time and duration paths reuse the keys that named those
			// properties.
			Binding beginTimeBinding = new Binding(ResourceStrings4.GetString(1188186348));
			beginTimeBinding.Source = e.NewValue;
			SetBinding(BeginTimeProperty, beginTimeBinding);
			Binding durationBinding = new Binding(ResourceStrings4.GetString(1188187946));
			durationBinding.Source = e.NewValue;
			this.SetBinding(TimelineClipControl.DurationProperty, durationBinding);
			Binding maxDurationBinding = new Binding(ResourceStrings4.GetString(1188188115));
			maxDurationBinding.Source = e.NewValue;
			this.SetBinding(TimelineClipControl.MaxDurationProperty, maxDurationBinding);
		}

		private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			UpdateClipPosition();
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				UpdateClipPosition();
			}
		}
	}
}
