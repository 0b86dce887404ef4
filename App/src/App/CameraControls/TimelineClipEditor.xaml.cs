/*
 * A clip bar control whose duration thumb can be dragged horizontally to change the bound
 * TimelineClip's Duration. Pressing the thumb records the start position and duration, captures
 * the mouse and hooks PreviewMouseMove. Each move recomputes the duration from those saved values
 * and clamps it between zero and the parent duration. Releasing the button or losing capture
 * unhooks the handlers. Three dependency properties expose strobe settings for XAML binding.
 */
namespace App.CameraControls
{
    using cytaRia;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public sealed partial class TimelineClipEditor : UserControl
    {
        private Point _initialMousePosition;
        private TimeSpan _initialDuration;
        public TimelineClipEditor()
        {
            InitializeComponent();
        }
        #region DependencyProperties

        /// <summary>
        /// Registered without metadata, so the defaults are false, false and 0.
        /// </summary>
        public static readonly DependencyProperty ShowStrobeProperty = DependencyProperty.Register(StringTable.Get(563230553), typeof(bool), typeof(TimelineClipEditor));
        public static readonly DependencyProperty ShowExtraStrobeProperty = DependencyProperty.Register(StringTable.Get(563230504), typeof(bool), typeof(TimelineClipEditor));
        public static readonly DependencyProperty StrobeStepProperty = DependencyProperty.Register(StringTable.Get(563230526), typeof(int), typeof(TimelineClipEditor));

        public bool ShowStrobe { get { return (bool)GetValue(ShowStrobeProperty); } set { SetValue(ShowStrobeProperty, value); } }
        public bool ShowExtraStrobe { get { return (bool)GetValue(ShowExtraStrobeProperty); } set { SetValue(ShowExtraStrobeProperty, value); } }
        public int StrobeStep { get { return (int)GetValue(StrobeStepProperty); } set { SetValue(StrobeStepProperty, value); } }

        #endregion

        /// <summary>
        /// The as-cast yields null when DataContext is not a TimelineClip.
        /// </summary>
        private evveTix.CharacterAnimation.TimelineClip ClipViewModel => DataContext as evveTix.CharacterAnimation.TimelineClip;

        private void DurationThumbMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _initialMousePosition = Mouse.GetPosition(this);
            _initialDuration = ClipViewModel.Duration;

            DurationThumb.CaptureMouse();
            DurationThumb.LostMouseCapture += DurationThumb_LostMouseCapture;

            DurationThumb.PreviewMouseMove += DurationThumb_PreviewMouseMove;

            e.Handled = true;
        }

        private void DurationThumbMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unhooking LostMouseCapture before ReleaseMouseCapture stops the release, which
            // raises LostMouseCapture in WPF, from running that handler.
            DurationThumb.LostMouseCapture -= DurationThumb_LostMouseCapture;
            DurationThumb.ReleaseMouseCapture();

            DurationThumb.PreviewMouseMove -= DurationThumb_PreviewMouseMove;

            e.Handled = true;
        }

        /// <summary>
        /// Covers capture taken away without a button-up, such as by another element, so the move
        /// handler does not stay attached.
        /// </summary>
        private void DurationThumb_LostMouseCapture(object sender, MouseEventArgs e)
        {
            DurationThumb.LostMouseCapture -= DurationThumb_LostMouseCapture;
            DurationThumb.PreviewMouseMove -= DurationThumb_PreviewMouseMove;
        }

        private void DurationThumb_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            TimeSpan delta = ComputeDiff(); // The time delta to be added to the duration
            // The delta is always measured from the press point, not from the previous move, so
            // small errors do not accumulate across moves.
            TimeSpan result = _initialDuration + delta;

            // Check to see if it falls out of bounds. If it does, set the duration to extreme ends
            // of the spectrum (Either Zero or ClipViewModel.ParentDuration).

            if (result.Ticks < 0)
            {
                result = TimeSpan.Zero;
            }

            if (result > ClipViewModel.ParentDuration)
            {
                result = ClipViewModel.ParentDuration;
            }

            ClipViewModel.Duration = result;
        }

        private TimeSpan ComputeDiff()
        {
            Point currentPosition = Mouse.GetPosition(this);

            double diffX = currentPosition.X - _initialMousePosition.X;

            // The full ActualWidth maps to ParentDuration. With a 10 s parent, width 200 and a
            // 50-pixel drag to the right, the delta is 2.5 s, so a 3 s clip becomes 5.5 s.
            // Dragging 80 pixels left from 3 s gives -1 s, which is clamped to zero.
            return TimeSpanHelper.FromSecondsPrecise(ClipViewModel.ParentDuration.TotalSeconds * diffX / ActualWidth);
        }
    }
}
