using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cytaRia;
using evveTix.CharacterAnimation;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for TimelineStrobeEditor.xaml
    /// </summary>
    public sealed partial class TimelineStrobeEditor : UserControl
    {
        #region Dependency properties / Public properties

        public TimelineStrobeEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>Identifies the <see cref="ShowStrobe"/> dependency property.</summary>
        public static readonly DependencyProperty ShowStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194529134), typeof(bool), typeof(TimelineStrobeEditor));

        /// <summary>Identifies the <see cref="ShowExtraStrobe"/> dependency property.</summary>
        public static readonly DependencyProperty ShowExtraStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194529117), typeof(bool), typeof(TimelineStrobeEditor));

        /// <summary>Identifies the <see cref="StrobeStep"/> dependency property.</summary>
        public static readonly DependencyProperty StrobeStepProperty = DependencyProperty.Register(ResourceStrings4.GetString(-194529079), typeof(int), typeof(TimelineStrobeEditor));

        /// <summary>
        /// Gets or sets a value indicating whether to show or hide the strobe indicator.
        /// </summary>
        public bool ShowStrobe
        {
            get { return (bool)GetValue(ShowStrobeProperty); }
            set { SetValue(ShowStrobeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show or hide the secondary strobe indicator.
        /// </summary>
        public bool ShowExtraStrobe
        {
            get { return (bool)GetValue(ShowExtraStrobeProperty); }
            set { SetValue(ShowExtraStrobeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the number of samples between strobes.
        /// </summary>
        public int StrobeStep
        {
            get { return (int)GetValue(StrobeStepProperty); }
            set { SetValue(StrobeStepProperty, value); }
        }

        #endregion
        #region Private methods

        private TimelineClip GetClip()
        {
            return this.DataContext as TimelineClip;
        }

        /// <summary>
        /// Called when the user starts dragging the drag handle.
        /// </summary>
        private void ResizerMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both values are snapshots taken at press time, so every move computes the new
            // duration from this origin and drag error does not accumulate across moves.
            mouseDownPosition = Mouse.GetPosition(this);
            // Assumes the DataContext is a TimelineClip; any other DataContext makes GetClip
            // return null and this line throws.
            originalDuration = GetClip().Duration;

            // Capture the mouse.
            DragHandle.CaptureMouse();
            DragHandle.LostMouseCapture += ResizerLostMouseCapture;

            // Add the Resizing event handler.
            DragHandle.PreviewMouseMove += ResizerMouseMove;

            // Mark the event as handled
            e.Handled = true;
        }

        /// <summary>
        /// Called when the user stops dragging the drag handle.
        /// </summary>
        private void ResizerMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Release the mouse capture and stop tracking it.
            DragHandle.LostMouseCapture -= ResizerLostMouseCapture;
            DragHandle.ReleaseMouseCapture();
            // Unhooking here means later moves no longer change the duration after the button is
            // released.
            DragHandle.PreviewMouseMove -= ResizerMouseMove;

            // Mark the event as handled
            e.Handled = true;
        }

        /// <summary>
        /// Called when the drag handle loses the capture without a release.
        /// </summary>
        private void ResizerLostMouseCapture(object sender, MouseEventArgs e)
        {
            DragHandle.LostMouseCapture -= ResizerLostMouseCapture;
            DragHandle.PreviewMouseMove -= ResizerMouseMove;
        }

        /// <summary>
        /// Called when the user is dragging the drag handle.
        /// </summary>
        private void ResizerMouseMove(object sender, MouseEventArgs e)
        {
            // Calculate the length of the operation, then set the duration.
            TimeSpan delta = MouseOffsetFloat();
            // The result is clamped to the range zero to ParentDuration, so dragging left past the
            // start gives an empty clip rather than a negative one.
            TimeSpan newDuration = originalDuration + delta;
            if (newDuration.Ticks < 0)
                newDuration = TimeSpan.Zero;
            // A clip never outlasts its parent, however far right the handle is dragged.
            if (newDuration > GetClip().ParentDuration)
                newDuration = GetClip().ParentDuration;
            GetClip().Duration = newDuration;
        }

        /// <summary>
        /// Returns the offset of the mouse during the dragging operation.
        /// </summary>
        /// <returns>Time span corresponding to the mouse offset</returns>
        private TimeSpan MouseOffsetFloat()
        {
            Point currentPosition = Mouse.GetPosition(this);
            // Only horizontal movement counts; vertical drift is ignored.
            double value = currentPosition.X - mouseDownPosition.X;

            // The full control width maps to the parent's duration. Example: with ActualWidth 400
            // and ParentDuration 20 s, a 100-pixel drag gives 20 * 100 / 400 = 5 s.
            return TimeSpanHelper.FromSecondsPrecise(GetClip().ParentDuration.TotalSeconds * value / ActualWidth);
        }

        #endregion
        #region Fields (2)

        /// <summary>
        /// Valid only between mouse down and mouse up on the drag handle.
        /// </summary>
        private Point mouseDownPosition;
        private TimeSpan originalDuration;

        #endregion
    }
}
