/*
 * Draws one timeline clip as a duration bar on a canvas, plus an end marker that can be dragged to
 * resize the clip. BeginTime, Duration and MaxDuration are bound to properties of the same name on
 * the DataContext. A change to any of the three, or a resize or visibility change, recomputes the
 * bar's position and width in proportion to the control's width. Dragging the end marker converts
 * horizontal mouse travel into time and writes the clamped result to the TimelineClip model. The
 * bar then moves through the Duration binding rather than through a direct set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evveTix.CharacterAnimation;
using System;

namespace App.Ui
{
    public sealed partial class TimelineControl : UserControl
    {
        public static readonly DependencyProperty BeginTimeProperty =
            DependencyProperty.Register("BeginTime", typeof(TimeSpan),
                typeof(TimelineControl), new FrameworkPropertyMetadata(TimeSpan.Zero,
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                           FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    OnBeginTimeChanged));

        public TimeSpan BeginTime
        {
            get { return (TimeSpan)GetValue(BeginTimeProperty); }
            set { SetValue(BeginTimeProperty, value); }
        }

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan),
                typeof(TimelineControl), new FrameworkPropertyMetadata(TimeSpan.Zero,
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                           FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    OnDurationChanged));

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// The default of one second keeps the proportional layout defined before any binding
        /// supplies a value.
        /// </summary>
        public static readonly DependencyProperty MaxDurationProperty =
            DependencyProperty.Register("MaxDuration", typeof(TimeSpan),
                typeof(TimelineControl), new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1.0),
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                           FrameworkPropertyMetadataOptions.AffectsParentArrange,
                    OnMaxDurationChanged));

        public TimeSpan MaxDuration
        {
            get { return (TimeSpan)GetValue(MaxDurationProperty); }
            set { SetValue(MaxDurationProperty, value); }
        }

        public static readonly DependencyProperty ShowStrobeProperty =
            DependencyProperty.Register("ShowStrobe", typeof(bool),
                typeof(TimelineControl));

        public bool ShowStrobe
        {
            get { return (bool)GetValue(ShowStrobeProperty); }
            set { SetValue(ShowStrobeProperty, value); }
        }

        public static readonly DependencyProperty ShowExtraStrobeProperty =
            DependencyProperty.Register("ShowExtraStrobe", typeof(bool),
                typeof(TimelineControl));

        public bool ShowExtraStrobe
        {
            get { return (bool)GetValue(ShowExtraStrobeProperty); }
            set { SetValue(ShowExtraStrobeProperty, value); }
        }

        public static readonly DependencyProperty StrobeStepProperty =
            DependencyProperty.Register("StrobeStep", typeof(int), typeof(TimelineControl));

        public int StrobeStep
        {
            get { return (int)GetValue(StrobeStepProperty); }
            set { SetValue(StrobeStepProperty, value); }
        }

        /// <summary>
        /// The pointer position and the model's duration, both recorded at mouse-down, so each move
        /// computes from the drag's origin rather than adding up small steps.
        /// </summary>
        Point _dragStartPoint;
        TimeSpan _durationAtStart;
        public TimelineControl()
        {
            InitializeComponent();
            this.DataContextChanged += Trackers_DataContextChanged;
            this.SizeChanged += (o, e) => { UpdateInnerSizeAndPosition(); };
            // Layout is skipped while the control is hidden, so becoming visible must trigger a
            // catch-up with any changes made meanwhile.
            this.IsVisibleChanged += (o, e) =>
            {
                if((bool)e.NewValue == true)
                    UpdateInnerSizeAndPosition();
            };

            this.endMarker.MouseLeftButtonDown += (o, e) =>
            {
                _dragStartPoint = Mouse.GetPosition(this);
                // The cast fails if the DataContext is not a TimelineClip.
                _durationAtStart = ((TimelineClip)this.DataContext).Duration;

                // Capture keeps moves arriving after the cursor leaves the small marker. The move
                // handler is attached only for the drag and removed on release or capture loss.
                endMarker.CaptureMouse();
                endMarker.LostMouseCapture += EndMarker_LostMouseCapture;
                endMarker.PreviewMouseMove += CursorIndicator_MouseMove;
                e.Handled = true;
            };

            this.endMarker.MouseLeftButtonUp += (o, e) =>
            {
                // The capture-loss handler is detached before the release, so the release does not
                // run that handler as well.
                endMarker.LostMouseCapture -= EndMarker_LostMouseCapture;
                endMarker.ReleaseMouseCapture();
                endMarker.PreviewMouseMove -= CursorIndicator_MouseMove;
                e.Handled = true;
            };
        }

        /// <summary>
        /// Handles capture lost for reasons other than the button-up, such as focus moving
        /// elsewhere, so that moves stop changing the duration.
        /// </summary>
        void EndMarker_LostMouseCapture(object sender, MouseEventArgs ev)
        {
            endMarker.LostMouseCapture -= EndMarker_LostMouseCapture;
            endMarker.PreviewMouseMove -= CursorIndicator_MouseMove;
        }

        /// <summary>
        /// The new duration is the starting duration plus the drag converted to time, clamped to
        /// the range zero to MaxDuration. For example, with MaxDuration 10s and a width of 500 px,
        /// a drag of 50 px to the right adds 1s, so a starting duration of 2s becomes 3s. A drag
        /// far enough left stops at zero.
        /// </summary>
        void CursorIndicator_MouseMove(object sender, MouseEventArgs ev)
        {
            var cursorTime = GetCursorTime();
            var newDuration = _durationAtStart + cursorTime;
            if (newDuration.Ticks < 0) // ignore negative
                newDuration = TimeSpan.Zero;
            if (newDuration > MaxDuration) // max duration limit
                newDuration = MaxDuration;

            var model = this.DataContext as TimelineClip;
            // Only the model is written here, and the control's own Duration follows through its
            // binding.
            model.Duration = newDuration;
        }

        private TimeSpan GetCursorTime()
        {
            Point pos = Mouse.GetPosition(this);
            var deltaX = pos.X - _dragStartPoint.X;
            // Maps pixels to time by the ratio MaxDuration over the control's width. A drag to the
            // left gives a negative time.
            var cursorTime = TimeSpan.FromSeconds(MaxDuration.TotalSeconds * deltaX / this.ActualWidth);
            return cursorTime;
        }

        private void UpdateInnerSizeAndPosition()
        {
            if (this.IsVisible)
            {
                // Position and width are both fractions of MaxDuration scaled to the width. For
                // example, with a width of 400, BeginTime 2s, Duration 4s and MaxDuration 8s, the
                // bar starts at 100 and is 200 wide, and the marker sits at 300. A MaxDuration of
                // zero or less collapses both values to 0 and avoids dividing by zero.
                var left = (MaxDuration.TotalSeconds > 0.0) ? this.ActualWidth * BeginTime.TotalSeconds / MaxDuration.TotalSeconds : 0;
                Canvas.SetLeft(durationBar, left);
                double width = (MaxDuration.TotalSeconds > 0.0) ? this.ActualWidth * Duration.TotalSeconds / MaxDuration.TotalSeconds : 0;
                durationBar.Width = width;

                Canvas.SetLeft(endMarker, left + width);
            }
        }

        /// <summary>
        /// All three property callbacks run the same full recompute, because the bar's left edge
        /// and width depend on these values together.
        /// </summary>
        private static void OnBeginTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineControl)d).UpdateInnerSizeAndPosition();
        }

        private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineControl)d).UpdateInnerSizeAndPosition();
        }

        private static void OnMaxDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineControl)d).UpdateInnerSizeAndPosition();
        }

        private void Trackers_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each DataContext change replaces the earlier bindings with new ones that use the new
            // object as their source, so switching clips moves all three properties to the new
            // clip together.
            SetBinding(BeginTimeProperty, new System.Windows.Data.Binding("BeginTime") { Source = e.NewValue });
            SetBinding(DurationProperty, new System.Windows.Data.Binding("Duration") { Source = e.NewValue });
            SetBinding(MaxDurationProperty, new System.Windows.Data.Binding("MaxDuration") { Source = e.NewValue });
        }
    }
}
