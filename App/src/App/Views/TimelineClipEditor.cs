/*
 * Renders one timeline clip and lets the user edit it with the mouse through three handles:
 * dragging CenterHandle shifts the whole clip, LeftHandle moves its begin while keeping its end,
 * and RightHandle moves its end. Each drag captures the mouse on its handle, then snapshots the
 * bound TimelineClip and the pointer position relative to the window. It attaches a
 * PreviewMouseMove handler that turns the pixel offset since drag start into time and writes a
 * clamped begin and duration back to the clip. Button up or loss of capture detaches that handler
 * and calls EndEditing, which follows the StartEditing made at drag start and resets the raised
 * ZIndex. Double clicks skip dragging: on the center handle they raise DoubleClick, and on the
 * edge handles they set that edge to the frame the clip's callback reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using evveTix.CharacterAnimation;
using cytaRia;

namespace App.Views
{
    /// <summary>
    /// A single clip visualization in the timeline.
    /// </summary>
    public sealed partial class TimelineClipEditor : UserControl
    {
        public static readonly DependencyProperty ClipContextMenuProperty =
            DependencyProperty.Register("ClipContextMenu", typeof(ContextMenu), typeof(TimelineClipEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Silver is the brush used until a Fill is set.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(TimelineClipEditor), new PropertyMetadata(Brushes.Silver));

        /// <summary>
        /// Pointer position relative to the window, taken when a drag starts; each move measures
        /// its offset from here.
        /// </summary>
        Point mousePosOnStart;
        /// <summary>
        /// Snapshot of the clip taken at drag start. Move handlers add each new delta to these
        /// original times, so offsets never accumulate between mouse moves.
        /// </summary>
        TimelineClip timelineClipClone = new TimelineClip();

        public TimelineClipEditor()
        {
            InitializeComponent();
        }

        internal static bool IsFineModifierPressed()
        {
            // Shift both disables snapping and scales pointer movement by 0.1 during drags.
            return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        public Brush GetBodyBrush()
        {
            // Reads the background of the element named stackpanel, not the Fill property.
            return this.stackpanel.Background;
        }
        public void SetBodyBrush(Brush value)
        {
            this.stackpanel.Background = value;
        }

        public ContextMenu ClipContextMenu
        {
            get { return (ContextMenu) GetValue(ClipContextMenuProperty); }
            set { SetValue(ClipContextMenuProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush) GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        protected void BeginEditing()
        {
            // This visualization is on top of other visualizations while dragging!
            SetZIndex(1000);

            // The cast to TimelineClip is not checked, so any other non-null DataContext ends here
            // with a null clip.
            if (this.DataContext != null)
            {
                var clip = this.DataContext as TimelineClip;
                clip.StartEditing();
            }
        }

        protected void EndEditing()
        {
            var timeline = this.DataContext as TimelineClip;
            if (timeline != null)
                timeline.FinishEditing();

            // Reset ZIndex to normal
            SetZIndex(0);
        }

        private void SetZIndex(int index)
        {
            Panel panel;
            UIElement clipVisualization;
            // The ZIndex goes on the items-host panel's direct child, because a panel orders only
            // its own children by ZIndex.
            if (TryFindItemsHostPanel(out panel, out clipVisualization))
            {
                Panel.SetZIndex(clipVisualization, index);
            }
        }

        private TimeSpan DeltaMousePositionInTime()
        {
            var timelineClip = DataContext as TimelineClip;
            if (timelineClip == null)
                throw new InvalidOperationException();

            Panel parent;
            UIElement clipVisualization;
            if (!TryFindItemsHostPanel(out parent, out clipVisualization))
                throw new InvalidOperationException();

            var mousePos = Mouse.GetPosition(Window.GetWindow(this));

            // Only horizontal movement counts; vertical pointer motion is ignored.
            double pxDelta = mousePos.X - mousePosOnStart.X;
            if (IsFineModifierPressed())
                pxDelta *= 0.1;
            var totalDuration = timelineClip.ParentDuration;
            // Pixels map to time by the parent duration over the panel width. For example, 10 s
            // over 500 px with a 50 px move gives 1 s, or 0.1 s with Shift held, since the offset
            // becomes 5 px.
            var timeDelta = TimeSpanHelper.FromSecondsPrecise(totalDuration.TotalSeconds / parent.ActualWidth * pxDelta);
            return timeDelta;
        }

        /// <summary>
        /// Walks up the visual tree from this control until it reaches a Panel that hosts items.
        /// The element just below that panel becomes clipVisualization. The result is false if the
        /// root is reached without finding one.
        /// </summary>
        private bool TryFindItemsHostPanel(out Panel panel, out UIElement clipVisualization)
        {
            DependencyObject parentOrSelf = this;
            DependencyObject previous = null;
            do
            {
                previous = parentOrSelf;
                parentOrSelf = VisualTreeHelper.GetParent(previous);
                panel = parentOrSelf as Panel;
            }
            while (!(panel != null && panel.IsItemsHost) && parentOrSelf != null);

            clipVisualization = previous as UIElement;
            return panel != null && clipVisualization != null;
        }


        #region Double mouse click in slider begin/end/move

        private void HandleBeginSliderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (e.ClickCount == 2)
            {
                Edit_DoubleClick();
                return; // return here! don't continue with capturing the cursor
            }

            if (!CenterHandle.CaptureMouse()) return;

            mousePosOnStart = Mouse.GetPosition(Window.GetWindow(this));
            // The clone keeps the times from drag start, so each move is measured from that
            // snapshot, not from the clip's current state.
            timelineClipClone = (this.DataContext as TimelineClip).Clone();
            // The move handler is attached only for this drag and removed on button up or capture
            // loss, which also restores the ZIndex.
            CenterHandle.LostMouseCapture += HandleLostMouseCapture;
            CenterHandle.PreviewMouseMove += HandleEditStartMouseMove;
            BeginEditing();
        }

        private void HandleEditStartMouseMove(object sender, MouseEventArgs e)
        {
            var delta = DeltaMousePositionInTime();
            var newBeginTime = timelineClipClone.BeginTime + delta;
            var newEndTime = timelineClipClone.EndTime + delta;
            var clip = (this.DataContext as TimelineClip);
            if (newBeginTime < TimeSpan.Zero)
                newBeginTime = TimeSpan.Zero;
            // The test uses the shifted end, but the fix pins the begin so the clip ends exactly
            // at the parent's end.
            if (newEndTime >= clip.ParentDuration)
                newBeginTime = clip.ParentDuration - clip.Duration;
            // The clip's current duration is passed unchanged, so this drag moves the clip without
            // resizing it.
            clip.EditAndNotifyAboutLeftMoved(newBeginTime, clip.Duration);
        }

        private void HandleMoveSliderMouseMove(object sender, MouseEventArgs e)
        {
            var delta = DeltaMousePositionInTime();
            var newBeginTime = timelineClipClone.BeginTime + delta;
            var clip = (this.DataContext as TimelineClip);
            if (!IsFineModifierPressed())
            {
                // Snapping is given the raw begin time, and the delta is then recomputed from the
                // snapped value.
                newBeginTime = clip.OnSnap(true, newBeginTime);
            }
            delta = newBeginTime - timelineClipClone.BeginTime;
            // This keeps the begin at least one frame before the end. For example, a clone at 2 s
            // lasting 3 s gives a begin of 5 s minus one frame and a duration of one frame.
            if (newBeginTime > clip.EndTime - GetFrameDuration())
            {
                delta = timelineClipClone.Duration - GetFrameDuration();
            }
            // This test runs last, so a negative begin wins over the frame clamp. The begin
            // becomes zero and the duration grows by the clone's former begin.
            if (newBeginTime < TimeSpan.Zero)
            {
                delta = -timelineClipClone.BeginTime;
            }
            // Begin and duration change by the same delta, so the clone's end time is kept.
            clip.EditAndNotifyAboutLeftMoved(timelineClipClone.BeginTime + delta, timelineClipClone.Duration - delta);
        }

        private void HandleMoveSliderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!LeftHandle.IsMouseCaptured) return;
            // The capture-loss handler is detached before release, because releasing capture
            // raises LostMouseCapture, which would otherwise call EndEditing a second time.
            LeftHandle.LostMouseCapture -= HandleLostMouseCapture;
            LeftHandle.ReleaseMouseCapture();
            LeftHandle.PreviewMouseMove -= HandleMoveSliderMouseMove;
            EndEditing();
            e.Handled = true;
        }

        private void HandleMoveSliderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (e.ClickCount == 2)
            {
                var timelineClip = ((TimelineClip)this.DataContext);
                if (timelineClip.CallbackForCurrentFrame != null)
                {
                    // A negative frame from the callback leaves the begin unchanged.
                    var beginFrame = timelineClip.CallbackForCurrentFrame();
                    if (beginFrame >= 0)
                    {
                        timelineClip.SetBeginFrame(beginFrame);
                    }
                }
                return; // return here! don't continue with capturing the cursor
            }

            // If capture fails, no handlers are attached and editing never starts.
            if (!LeftHandle.CaptureMouse()) return;

            mousePosOnStart = Mouse.GetPosition(Window.GetWindow(this));
            timelineClipClone = (this.DataContext as TimelineClip).Clone();
            LeftHandle.LostMouseCapture += HandleLostMouseCapture;
            LeftHandle.PreviewMouseMove += HandleMoveSliderMouseMove;
            BeginEditing();
        }

        private void HandleBeginSliderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!CenterHandle.IsMouseCaptured) return;
            CenterHandle.LostMouseCapture -= HandleLostMouseCapture;
            CenterHandle.ReleaseMouseCapture();
            CenterHandle.PreviewMouseMove -= HandleEditStartMouseMove;
            EndEditing();
            e.Handled = true;
        }

        /// <summary>
        /// Ends a drag whose capture is lost without a button up: the move handler is removed from
        /// the handle that lost it and the editing is ended.
        /// </summary>
        private void HandleLostMouseCapture(object sender, MouseEventArgs e)
        {
            var handle = (UIElement)sender;
            handle.LostMouseCapture -= HandleLostMouseCapture;
            // The handler is shared by all three handles and does not know which move handler is
            // attached, so it removes all three; removing one that is absent does nothing.
            handle.PreviewMouseMove -= HandleEditStartMouseMove;
            handle.PreviewMouseMove -= HandleMoveSliderMouseMove;
            handle.PreviewMouseMove -= HandleEndSliderMouseMove;
            EndEditing();
        }

        protected TimeSpan GetFrameDuration()
        {
            var timelineClip = DataContext as TimelineClip;
            if (timelineClip != null)
                return timelineClip.TimePerFrame;
            else
                return TimeSpanHelper.FromSecondsPrecise(1.0 / 30.0);
        }

        private void HandleEndSliderMouseMove(object sender, MouseEventArgs e)
        {
            var delta = DeltaMousePositionInTime();
            var newEndTime = timelineClipClone.EndTime + delta;
            var clip = (this.DataContext as TimelineClip);
            if (!IsFineModifierPressed())
                newEndTime = clip.OnSnap(false, newEndTime);

            delta = newEndTime - timelineClipClone.EndTime;
            var newDuration = (timelineClipClone.Duration + delta);
            // The duration never drops below one frame, so the end cannot pass the begin.
            if (newDuration < GetFrameDuration())
            {
                newDuration = GetFrameDuration();
            }
            // Past the parent's end, the duration is cut so the clip ends exactly at the parent
            // duration; this overrides the one-frame minimum.
            if (newEndTime >= clip.ParentDuration)
            {
                newDuration = clip.ParentDuration - clip.BeginTime;
            }

            // The current begin is passed unchanged, so only the end moves.
            clip.EditAndNotifyAboutRightMoved(clip.BeginTime, newDuration);
        }

        private void HandleEndSliderMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!RightHandle.IsMouseCaptured) return;
            RightHandle.LostMouseCapture -= HandleLostMouseCapture;
            RightHandle.ReleaseMouseCapture();
            RightHandle.PreviewMouseMove -= HandleEndSliderMouseMove;
            EndEditing();
            e.Handled = true;
        }

        private void HandleEndSliderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (e.ClickCount == 2)
            {
                var timelineClip = ((TimelineClip)this.DataContext);
                if (timelineClip.CallbackForCurrentFrame != null)
                {
                    var endFrame = timelineClip.CallbackForCurrentFrame();
                    if (endFrame >= 0)
                    {
                        // As with the begin edge, a negative frame leaves the end unchanged.
                        timelineClip.SetEndFrame(endFrame);
                    }
                }
                return; // return here! don't continue with capturing the cursor
            }

            if (!RightHandle.CaptureMouse()) return;

            mousePosOnStart = Mouse.GetPosition(Window.GetWindow(this));
            timelineClipClone = (this.DataContext as TimelineClip).Clone();
            RightHandle.LostMouseCapture += HandleLostMouseCapture;
            RightHandle.PreviewMouseMove += HandleEndSliderMouseMove;
            BeginEditing();
        }
        #endregion

        #region Double click event handling

        /// <summary>
        /// double click event for user clicking on timeline clip.
        /// </summary>
        public event RoutedEventHandler DoubleClick
        {
            add { AddHandler(DoubleClickEvent, value); }
            remove { RemoveHandler(DoubleClickEvent, value); }
        }
        /// <summary>
        /// Direct routing delivers the event only to handlers on this control; it does not bubble
        /// to ancestors.
        /// </summary>
        public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent("DoubleClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipEditor));
	    private void Edit_DoubleClick()
        {
            var newEventArgs = new RoutedEventArgs(TimelineClipEditor.DoubleClickEvent, this);
            RaiseEvent(newEventArgs);
        }
        #endregion
    }
}
