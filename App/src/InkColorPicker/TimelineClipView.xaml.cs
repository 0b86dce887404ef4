/*
 * Draws one timeline clip as a bar plus a drag handle, scaled so that MaxDuration spans the
 * control's full width. The three time properties are bound to the same-named properties of
 * whatever DataContext is set, and a change to any of them or to the control's size repositions
 * the bar. Dragging the handle writes a new Duration straight to the TimelineClip in DataContext,
 * which flows back through the binding and redraws the bar. The drag start values recorded on
 * mouse down hold only until release or loss of capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using evveTix.CharacterAnimation;

namespace InkColorPicker
{
    /// <summary>
    /// Interaction logic for TimelineClipView.xaml
    /// </summary>
    public sealed partial class TimelineClipView : UserControl
    {
        /// <summary>
        /// Pointer position and clip duration at mouse down; each move computes the new duration
        /// from these, not from the previous move.
        /// </summary>
        private Point _cursorPosition;
        private TimeSpan _originalDuration;

        public static readonly DependencyProperty BeginTimeProperty =
            DependencyProperty.Register("BeginTime", typeof(TimeSpan), typeof(TimelineClipView),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnPropertyChanged));
                
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(TimelineClipView),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnPropertyChanged));
        
        /// <summary>
        /// The control's whole width stands for this span; it is one second until a binding
        /// supplies a value.
        /// </summary>
        public static readonly DependencyProperty MaxDurationProperty =
            DependencyProperty.Register("MaxDuration", typeof(TimeSpan), typeof(TimelineClipView),
                new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1), 
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure | 
                    FrameworkPropertyMetadataOptions.AffectsParentArrange, OnPropertyChanged));
        
        public TimeSpan BeginTime
        {
            get
            {
                return (TimeSpan)GetValue(BeginTimeProperty);
            }
            set
            {
                SetValue(BeginTimeProperty, value);
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return (TimeSpan)GetValue(DurationProperty);
            }
            set
            {
                SetValue(DurationProperty, value);
            }
        }

        public TimeSpan MaxDuration
        {
            get
            {
                return (TimeSpan)GetValue(MaxDurationProperty);
            }
            set
            {
                SetValue(MaxDurationProperty, value);
            }
        }

        private void Track_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Taken relative to this control, the same frame GetTimeShift uses later.
            _cursorPosition = Mouse.GetPosition(this);
            _originalDuration = ((TimelineClip)DataContext).Duration;
            // Capture keeps move events arriving even when the pointer leaves the handle.
            DragHandle.CaptureMouse();
            DragHandle.LostMouseCapture += Track_LostMouseCapture;
            // The move handler is attached only for the length of one drag and is removed again on
            // release or when the capture is lost.
            DragHandle.PreviewMouseMove += Track_MouseMove;
        }

        private void Track_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unsubscribing first matters because ReleaseMouseCapture itself raises
            // LostMouseCapture.
            DragHandle.LostMouseCapture -= Track_LostMouseCapture;
            DragHandle.ReleaseMouseCapture();
            DragHandle.PreviewMouseMove -= Track_MouseMove;
        }

        /// <summary>
        /// Handles capture taken away by something else, ending the drag without a mouse-up.
        /// </summary>
        private void Track_LostMouseCapture(object sender, MouseEventArgs e)
        {
            DragHandle.LostMouseCapture -= Track_LostMouseCapture;
            DragHandle.PreviewMouseMove -= Track_MouseMove;
        }

        private void Track_MouseMove(object sender, MouseEventArgs e)
        {
            var shift = GetTimeShift();
            var duration = _originalDuration + shift;

            // Clamps to 0..MaxDuration: with MaxDuration 10 s and a start of 2 s, a shift of -3 s
            // gives 0 and a shift of +9 s gives 10 s.
            if (duration.Ticks < 0) duration = TimeSpan.Zero;
            if (duration > MaxDuration) duration = MaxDuration;

            var clip = (TimelineClip)DataContext;
            clip.Duration = duration;
        }

        /// <summary>
        /// Turns horizontal pointer travel into time on the same scale as UpdatePosition, e.g. in a
        /// 200-pixel-wide control with MaxDuration 10 s, moving 40 pixels right gives +2 s.
        /// </summary>
        private TimeSpan GetTimeShift()
        {
            var p = Mouse.GetPosition(this);
            var offset = p.X - _cursorPosition.X;
            var shift = TimeSpan.FromSeconds(MaxDuration.TotalSeconds * offset / ActualWidth);
            return shift;
        }

        private void UpdatePosition()
        {
            // Position and width are proportional to MaxDuration: with width 300, BeginTime 2 s,
            // Duration 3 s and MaxDuration 10 s, the bar starts at 60 and is 90 wide, and the
            // handle sits at its right end, 150.
            double left = ActualWidth * (BeginTime.TotalSeconds/MaxDuration.TotalSeconds);
			double width = ActualWidth * (Duration.TotalSeconds/MaxDuration.TotalSeconds);

            Canvas.SetLeft(DurationBar, left);
            this.DurationBar.Width = width;
            Canvas.SetLeft(DragHandle, left + width);
        }

        /// <summary>
        /// Shared change callback for all three time properties.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = d as TimelineClipView;
            parent.UpdatePosition();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The bindings are rebuilt against each new DataContext, and SetBinding replaces the
            // earlier binding on each property.
            var binding = new Binding("BeginTime");
            binding.Source = e.NewValue;
            SetBinding(BeginTimeProperty, binding);

            binding = new Binding("Duration");
            binding.Source = e.NewValue;
            SetBinding(DurationProperty, binding);

            binding = new Binding("MaxDuration");
            binding.Source = e.NewValue;
            SetBinding(MaxDurationProperty, binding);

        }

        /// <summary>
        /// Positions are computed from ActualWidth, so a resize must recompute them.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePosition();
        }
    }
}
