/*
 * Lets the user resize a timeline clip by dragging a handle. Mouse down records the pointer
 * position and the clip's duration, captures the mouse, and subscribes to move and capture-loss
 * events. Each move turns the horizontal pixel offset into time relative to the clip's parent
 * duration and writes a clamped duration back to the bound clip. Mouse up or lost capture
 * unsubscribes, which ends the drag. The control also exposes three strobe-related dependency
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evveTix.CharacterAnimation;

namespace App.Views {
    public sealed partial class TimelineClipControl : System.Windows.Controls.UserControl
    {
        public TimelineClipControl()
        {
            InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for ShowStrobe.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowStrobeProperty =
            DependencyProperty.Register("ShowStrobe", typeof(bool), typeof(TimelineClipControl));

        public static readonly DependencyProperty ShowExtraStrobeProperty =
    DependencyProperty.Register("ShowExtraStrobe", typeof(bool), typeof(TimelineClipControl));

        public static readonly DependencyProperty StrobeStepProperty =
DependencyProperty.Register("StrobeStep", typeof(int), typeof(TimelineClipControl));



        public bool ShowStrobe
        {
            get { return (bool)GetValue(ShowStrobeProperty); }
            set { SetValue(ShowStrobeProperty, value); }
        }


        public bool ShowExtraStrobe
        {
            get { return (bool)GetValue(ShowExtraStrobeProperty); }
            set { SetValue(ShowExtraStrobeProperty, value); }
        }
        

        public int StrobeStep
        {
            get { return (int)GetValue(StrobeStepProperty); }
            set { SetValue(StrobeStepProperty, value); }
        }
        

        private TimelineClip
            GetClip()
        {
            // Returns null when the DataContext is not a TimelineClip.
            return this.DataContext as TimelineClip;
        }

        /// <summary>
        /// Drag state captured on mouse down. Moves are computed against these values, so each new
        /// duration is relative to the drag start rather than accumulated over move events.
        /// </summary>
        Point dragStartPoint;
        TimeSpan dragStartDuration;

        void OnResizeHandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = Mouse.GetPosition(this);
            dragStartDuration = this.GetClip().Duration;
            this.resizeHandle.CaptureMouse();
            // The handlers are attached only for the drag's lifetime, so mouse moves outside a
            // drag never resize the clip.
            this.resizeHandle.LostMouseCapture += OnResizeHandleLostMouseCapture;
            this.resizeHandle.PreviewMouseMove += OnResizeHandleMouseMove;

            e.Handled = true;
        }

        void OnResizeHandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Unsubscribing LostMouseCapture before releasing keeps the release, which raises that
            // event, from re-entering the capture-loss handler.
            this.resizeHandle.LostMouseCapture -= OnResizeHandleLostMouseCapture;
            this.resizeHandle.ReleaseMouseCapture();
            this.resizeHandle.PreviewMouseMove -= OnResizeHandleMouseMove;

            e.Handled = true;
        }

        void OnResizeHandleLostMouseCapture(object sender, MouseEventArgs e)
        {
            this.resizeHandle.LostMouseCapture -= OnResizeHandleLostMouseCapture;
            this.resizeHandle.PreviewMouseMove -= OnResizeHandleMouseMove;
        }

        void OnResizeHandleMouseMove(object sender, MouseEventArgs e)
        {
            TimeSpan diff = GetDragOffset();
            var newDuration = this.dragStartDuration + diff;
            // Clamps the result to the range from zero to ParentDuration; for example, a 2 s start
            // dragged by -3 s becomes 0.
            if (newDuration.Ticks < 0)
            {
                newDuration = TimeSpan.Zero;
            }

            if (newDuration > this.GetClip().ParentDuration)
            {
                newDuration = this.GetClip().ParentDuration;
            }

            this.GetClip().Duration = newDuration;
        }

        TimeSpan GetDragOffset()
        {
            Point current = Mouse.GetPosition(this);

            double xDiff = current.X - dragStartPoint.X;
            var parent = this.GetClip().ParentDuration;
            // The pixel offset is scaled by the parent duration over the control width; with a 10
            // s parent and a 500 px width, a 50 px drag gives 1 s.
            return cytaRia.TimeSpanHelper.FromSecondsPrecise(parent.TotalSeconds * xDiff / this.ActualWidth);
        }
    }
}
