/*
 * Lets the user drag a timeline clip, bound as the DataContext, with the mouse. The Grid handle
 * trims the clip's end, and the Border moves the whole clip by its begin time. Mouse down captures
 * the mouse and records the pointer position and the starting time in shared fields, then calls
 * StartEditing. Each move turns the horizontal pixel offset into a time offset, may snap it, and
 * passes it to KeyFrameHandler. The edit ends with FinishEditing when the handler for lost capture
 * sees its own flag set, so the fields are valid only between a captured mouse down and that
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for TimelineClipEditor.xaml
    /// </summary>
    public sealed partial class TimelineClipEditor : UserControl
    {
        /// <summary>
        /// Window-relative pointer position at mouse down, and the origin for every offset in the
        /// drag.
        /// </summary>
        private Point _MouseDownPosition;
        /// <summary>
        /// True while the pointer is still inside the drag dead zone. It is reset at each
        /// BeginEdit.
        /// </summary>
        private bool _SnapEnabled;
        private TimeSpan _StartEditingTimelineClipTime;
        private bool _StartEditingTimelineClipIsTrim;
        private TimeSpan _StartEditingTimelineClipDuration;
        private bool _IsEditTimelineClipLocal;

        public TimelineClipEditor()
        {
            InitializeComponent();

            if(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // NaN means Auto, so outside the designer the control sizes itself from layout
                // rather than from fixed XAML dimensions.
                Width = Double.NaN;
                Height = Double.NaN;
            }
        }

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(TimelineClipEditor), new PropertyMetadata(Brushes.Silver));
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        private evveTix.CharacterAnimation.TimelineClip GetTimelineClip()
        {
            // Returns null when DataContext isn't a TimelineClip, and callers use the result
            // directly, so a clip must be bound.
            return (DataContext as evveTix.CharacterAnimation.TimelineClip);
        }
        private TimeSpan DetermineTimespanPerPixel()
        {
            // Gives the clip ticks per pixel of width. For example, a 10 s clip (100,000,000
            // ticks) that is 200 px wide gives 500,000 ticks (50 ms) per pixel. The value is
            // recomputed on each call from the current Duration and ActualWidth.
            return new TimeSpan((long)Math.Round(GetTimelineClip().Duration.Ticks / ActualWidth));
        }
        private TimeSpan GetTimelineClipTimeSpan(MouseEventArgs e)
        {
            var p = GetMouseCoord(e);
            double diff = p.X - _MouseDownPosition.X;
            // Holding Shift scales the offset to a tenth for fine control. At 50 ms/px, a 30 px
            // drag moves 1.5 s, or 0.15 s with Shift.
            if(TimelineClipControl2.IsShiftPressed())
            {
                diff *= 0.1;
            }
            return _StartEditingTimelineClipTime + new TimeSpan((long)Math.Round(DetermineTimespanPerPixel().Ticks * diff));
        }
        private Point GetMouseCoord(MouseEventArgs e)
        {
            // Measuring against the window gives a fixed reference while the control itself moves
            // or resizes during the drag.
            return e.GetPosition(Window.GetWindow(this));
        }
        private void BeginEdit(MouseEventArgs e)
        {
            _MouseDownPosition = GetMouseCoord(e);
            _SnapEnabled = true;
            GetTimelineClip().StartEditing();
        }
        private bool UseSnap(MouseEventArgs e)
        {
            var p = GetMouseCoord(e);
            double diff = Math.Abs(p.X - _MouseDownPosition.X);
            // Once the pointer moves beyond the system drag distance, the flag stays false for the
            // rest of the drag. Returning near the start doesn't restore the dead zone.
            _SnapEnabled = _SnapEnabled && diff <= SystemParameters.MinimumHorizontalDragDistance;
            // Snapping applies only after the dead zone is left and while Shift is not held.
            return (!TimelineClipControl2.IsShiftPressed() && !_SnapEnabled);
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Double clicks don't start a drag.
            if(e.ClickCount > 1) return;

            if(!((Grid)sender).CaptureMouse()) return;

            // A trim measures offsets from the end time. The duration snapshot is passed to
            // MoveClipTimeToSpan on each move.
            _StartEditingTimelineClipTime = GetTimelineClip().EndTime;
            _StartEditingTimelineClipDuration = GetTimelineClip().Duration;
            _StartEditingTimelineClipIsTrim = true;
            BeginEdit(e);
            e.Handled = true;
        }
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only releases capture. The edit itself is ended in Grid_MouseLost.
            if (_StartEditingTimelineClipIsTrim)
            {
                ((Grid)sender).ReleaseMouseCapture();
                e.Handled = true;
            }
        }
        private void Grid_MouseLost(object sender, MouseEventArgs e)
        {
            if (_StartEditingTimelineClipIsTrim)
            {
                _StartEditingTimelineClipIsTrim = false;
                GetTimelineClip().FinishEditing();
            }
        }
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if(_StartEditingTimelineClipIsTrim)
            {
                TimeSpan span = GetTimelineClipTimeSpan(e);
                if (UseSnap(e))
                    span = GetTimelineClip().OnSnap(false, span);
                KeyFrameHandler.MoveClipTimeToSpan(GetTimelineClip(), span, _StartEditingTimelineClipDuration);
                e.Handled = true;
            }
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ClickCount > 1) return;

            if(!((Border)sender).CaptureMouse()) return;

            // A move measures offsets from the begin time, with no duration snapshot.
            _StartEditingTimelineClipTime = GetTimelineClip().BeginTime;
            _IsEditTimelineClipLocal = true;
            BeginEdit(e);
            e.Handled = true;
        }
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_IsEditTimelineClipLocal)
            {
                ((Border)sender).ReleaseMouseCapture();
                e.Handled = true;
            }
        }
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (_IsEditTimelineClipLocal)
            {
                TimeSpan span = GetTimelineClipTimeSpan(e);
                if (UseSnap(e))
                    span = GetTimelineClip().OnSnap(true, span);
                KeyFrameHandler.MoveClipSpanToTime(GetTimelineClip(), span);
                e.Handled = true;
            }
        }
        private void Border_MouseLost(object sender, MouseEventArgs e)
        {
            if (_IsEditTimelineClipLocal)
            {
                _IsEditTimelineClipLocal = false;
                GetTimelineClip().FinishEditing();

                // Clears any tooltip left on the control after the move ends.
                ToolTip = null;
            }
        }
    }
}
