/*
 * A WPF control that draws one timeline clip and lets the user move it or trim its edges by
 * dragging, with the TimelineClip taken from DataContext. Each of the three handles starts a drag
 * on left button down. It captures the mouse, records the window-relative start point and a clone
 * of the clip, attaches move and lost-capture handlers, raises the item's z-order and calls
 * StartEditing. Each move turns the pixel offset into time from the items host panel's width and
 * ParentDuration, applies it to the snapshot, clamps it, and pushes it through
 * EditAndNotifyAboutLeftMoved or EditAndNotifyAboutRightMoved. Button up or capture loss detaches
 * the handlers, calls FinishEditing and restores the z-order. A double-click on the body raises
 * DoubleClick, while one on an edge handle sets that edge to the frame given by the clip's
 * callback.
 */
namespace App.Views
{
    using cytaRia;
    using evveTix.CharacterAnimation;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public sealed partial class TimelineClipControl2 : UserControl
    {
        /// <summary>
        /// Defaults to null, so the clip has no context menu until one is assigned.
        /// </summary>
        public static readonly DependencyProperty ClipContextMenuProperty = DependencyProperty.Register(
            "ClipContextMenu", 
            typeof (ContextMenu), 
            typeof (TimelineClipControl2), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill",
            typeof(Brush),
            typeof(TimelineClipControl2),
            new PropertyMetadata(Brushes.Silver));

        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event; it does
        /// not bubble.
        /// </summary>
        public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent(
            "DoubleClick", 
            RoutingStrategy.Direct, 
            typeof (RoutedEventHandler), 
            typeof (TimelineClipControl2));

        /// <summary>
        /// Every move is measured from this point rather than from the previous move, so small
        /// offsets do not build up during a drag.
        /// </summary>
        Point dragPoint;

        /// <summary>
        /// Moves compute from this snapshot because the live clip in DataContext changes on every
        /// move.
        /// </summary>
        TimelineClip dragStartClip = new TimelineClip();

        public TimelineClipControl2()
        {
            this.InitializeComponent();
        }

        internal static bool IsShiftPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        public Brush GetPanelBackground()
        {
            return this.clipPanel.Background;
        }

        public void SetPanelBackground(Brush brush)
        {
            this.clipPanel.Background = brush;
        }

        public ContextMenu ClipContextMenu
        {
            get
            {
                return (ContextMenu) this.GetValue(ClipContextMenuProperty);
            }
            set
            {
                this.SetValue(ClipContextMenuProperty, value);
            }
        }

        public Brush Fill
        {
            get
            {
                return (Brush) this.GetValue(FillProperty);
            }
            set
            {
                this.SetValue(FillProperty, value);
            }
        }

        /// <summary>
        /// The z-index of 1000 keeps the dragged clip drawn above its sibling items while editing.
        /// </summary>
        protected void BeginClipEdit()
        {
            this.SetZIndex(1000);
            if (this.DataContext != null)
            {
                (this.DataContext as TimelineClip).StartEditing();
            }
        }

        protected void EndClipEdit()
        {
            TimelineClip dataC = this.DataContext as TimelineClip;
            if(dataC != null)
            dataC.FinishEditing();
            this.SetZIndex(0);
        }

        /// <summary>
        /// The z-index goes on the child directly under the items host panel, because ZIndex only
        /// orders a panel's direct children.
        /// </summary>
        void SetZIndex(int zIndex)
        {
            Panel parent;
            UIElement child;
            if (this.FindParentPanel(out parent, out child))
            {
                Panel.SetZIndex(child, zIndex);
            }
        }

        /// <summary>
        /// Example: ParentDuration 60 s, panel width 600 px, mouse 50 px right of the drag start
        /// gives 60 / 600 * 50 = 5 s; with Shift held the offset is scaled by 0.1, giving 0.5 s.
        /// </summary>
        TimeSpan CalcTotalDragTime()
        {
            TimelineClip clip = this.DataContext as TimelineClip;
            if(clip == null) throw new InvalidOperationException();
                    Panel parent;
                    UIElement child;
                    if (!this.FindParentPanel(out parent, out child))
                    {
                        throw new InvalidOperationException();
                    }

                    Point curpoint = Mouse.GetPosition(Window.GetWindow(this));
                    double actualdist = curpoint.X - dragPoint.X;

                    if (IsShiftPressed())
                    actualdist *= 0.1;

                    return TimeSpanHelper.FromSecondsPrecise(clip.ParentDuration.TotalSeconds / parent.ActualWidth * actualdist);
                }

        /// <summary>
        /// Walks up visual parents until it meets a Panel that hosts items; child is the element
        /// just below it. If the root is passed, parent ends null and the method returns false.
        /// </summary>
        bool FindParentPanel(out Panel parent, out UIElement child)
        {
            DependencyObject currentPanel = this;
            DependencyObject prevPanel = null;
            do
            {
                prevPanel = currentPanel;
                currentPanel = VisualTreeHelper.GetParent(prevPanel);

                parent = currentPanel as Panel;
                if (parent != null && parent.IsItemsHost)
                {
                    break;
                }
            }while (currentPanel != null);

            child = prevPanel as UIElement;
            return !(parent == null || child == null);
        }

        void BodyHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press is marked handled before anything else so ancestors do not react, and a
            // double-click starts no drag.
            e.Handled = true;
            if (e.ClickCount == 2)
            {
                this.OnDoubleClicked();
                return;
            }

            // If capture cannot be taken, no handlers are attached and no edit begins.
            if (!bodyHandle.CaptureMouse())
            {
                return;
            }

            this.dragPoint = Mouse.GetPosition(Window.GetWindow(this));
            this.dragStartClip = (this.DataContext as TimelineClip).Clone();

            // The move handler is attached only while the mouse is captured and is detached in the
            // button-up handler or when the capture is lost.
            bodyHandle.LostMouseCapture += this.Handle_LostMouseCapture;
            bodyHandle.PreviewMouseMove += this.BodyHandle_MouseLeftDownMove;
            this.BeginClipEdit();
        }
        void BodyHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (bodyHandle.IsMouseCaptured)
            {
                // The lost-capture handler is detached before releasing, because releasing capture
                // raises LostMouseCapture and would otherwise end the edit a second time.
                bodyHandle.LostMouseCapture -= this.Handle_LostMouseCapture;
                bodyHandle.ReleaseMouseCapture();
                bodyHandle.PreviewMouseMove -= this.BodyHandle_MouseLeftDownMove;
                this.EndClipEdit();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends a drag whose capture is lost without a button-up: the move handler is detached from
        /// the handle that lost it and the edit is ended.
        /// </summary>
        void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // This handler is shared by all three handles, so every move handler is removed from
            // the sender; removing one that was never attached has no effect.
            UIElement handle = (UIElement)sender;
            handle.LostMouseCapture -= this.Handle_LostMouseCapture;
            handle.PreviewMouseMove -= this.BodyHandle_MouseLeftDownMove;
            handle.PreviewMouseMove -= this.LeftHandle_MouseLeftDownMove;
            handle.PreviewMouseMove -= this.RightHandle_MouseLeftDownMove;
            this.EndClipEdit();
        }
        /// <summary>
        /// The whole clip shifts and its duration is kept; begin is clamped at zero and, if the end
        /// would reach ParentDuration, the clip is pinned to end exactly there.
        /// </summary>
        void BodyHandle_MouseLeftDownMove(object sender, MouseEventArgs e)
        {
            TimeSpan total = this.CalcTotalDragTime();

            TimeSpan pBegin = this.dragStartClip.BeginTime + total;

            TimeSpan pEnd = this.dragStartClip.EndTime + total;

            TimelineClip thisDC = this.DataContext as TimelineClip;
            if (pBegin < TimeSpan.Zero)
            {
                pBegin = TimeSpan.Zero;
            }

            // Example: ParentDuration 60 s and a 10–20 s clip dragged +45 s gives end 65 s, so
            // begin becomes 60 − 10 = 50 s.
            if (pEnd >= thisDC.ParentDuration)
                pBegin = thisDC.ParentDuration - thisDC.Duration;

            thisDC.EditAndNotifyAboutLeftMoved(pBegin, thisDC.Duration);
        }

        void LeftHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimelineClip thisDC = this.DataContext as TimelineClip;    
            
            e.Handled = true;
            if (e.ClickCount == 2)
            {
                // A double-click asks the callback for a frame and moves the begin there; a
                // negative result leaves the clip unchanged.
                if(thisDC.CallbackForCurrentFrame != null){
                int res = thisDC.CallbackForCurrentFrame();
                if (res >= 0)
                thisDC.SetBeginFrame(res);
                }
                return;
            }

            if (!leftHandle.CaptureMouse())
            {
                return;
            }

            this.dragPoint = Mouse.GetPosition(Window.GetWindow(this));
            this.dragStartClip = (this.DataContext as TimelineClip).Clone();

            leftHandle.LostMouseCapture += this.Handle_LostMouseCapture;
                leftHandle.PreviewMouseMove += this.LeftHandle_MouseLeftDownMove;
            this.BeginClipEdit();
        }

        void LeftHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (leftHandle.IsMouseCaptured)
            {
                leftHandle.LostMouseCapture -= this.Handle_LostMouseCapture;
                leftHandle.ReleaseMouseCapture();
                leftHandle.PreviewMouseMove -= this.LeftHandle_MouseLeftDownMove;
                this.EndClipEdit();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The end stays fixed, so begin and duration change by opposite amounts; begin snaps
        /// unless Shift is held.
        /// </summary>
        void LeftHandle_MouseLeftDownMove(object sender, MouseEventArgs e)
        {
            TimeSpan total = this.CalcTotalDragTime();

            TimeSpan pBegin = this.dragStartClip.BeginTime + total;

            TimelineClip thisDC = this.DataContext as TimelineClip;
            if (!IsShiftPressed())
            {
                pBegin = thisDC.OnSnap(true, pBegin);
            }

            total = pBegin - this.dragStartClip.BeginTime;

            // Begin may come no closer than one frame to the end, so the clip always keeps at
            // least one frame.
            if (pBegin > thisDC.EndTime - GetFrameDuration())
            {
                total = this.dragStartClip.Duration - this.GetFrameDuration();
            }

            // Example: a 2–5 s clip dragged −3 s gives pBegin −1 s, so total becomes −2 s and the
            // clip is set to begin 0 with duration 5 s.
            if (pBegin < TimeSpan.Zero)
            {
                total = -this.dragStartClip.BeginTime;
            }

            thisDC.EditAndNotifyAboutLeftMoved(this.dragStartClip.BeginTime + total, this.dragStartClip.Duration - total);
        }


        void RightHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimelineClip thisDC = this.DataContext as TimelineClip;             

            e.Handled = true;
            if (e.ClickCount == 2)
            {
                if (thisDC.CallbackForCurrentFrame != null)
                {
                    int res = thisDC.CallbackForCurrentFrame();
                    if (res >= 0)
                    thisDC.SetEndFrame(res);
                }
                return;
            }

            if (!rightHandle.CaptureMouse())
            {
                return;
            }

            this.dragPoint = Mouse.GetPosition(Window.GetWindow(this));
            this.dragStartClip = (this.DataContext as TimelineClip).Clone();

            rightHandle.LostMouseCapture += this.Handle_LostMouseCapture;
            rightHandle.PreviewMouseMove += this.RightHandle_MouseLeftDownMove;
            this.BeginClipEdit();
        }

        void RightHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (rightHandle.IsMouseCaptured)
            {
                rightHandle.LostMouseCapture -= this.Handle_LostMouseCapture;
                rightHandle.ReleaseMouseCapture();
                rightHandle.PreviewMouseMove -= this.RightHandle_MouseLeftDownMove;
                this.EndClipEdit();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Begin stays fixed and only the end moves; the end snaps unless Shift is held.
        /// </summary>
        void RightHandle_MouseLeftDownMove(object sender, MouseEventArgs e)
        {
            TimeSpan total = this.CalcTotalDragTime();

            TimeSpan pDuration = this.dragStartClip.Duration + total;

            TimeSpan pEnd = this.dragStartClip.EndTime + total;

            TimelineClip thisDC = this.DataContext as TimelineClip;
            if (!IsShiftPressed())
            {
                pEnd = thisDC.OnSnap(false, pEnd);
            }

            total = pEnd - this.dragStartClip.EndTime;
            pDuration = this.dragStartClip.Duration + total;

            // Duration is held to at least one frame so the clip cannot collapse or invert.
            if (pDuration < GetFrameDuration())
            {
                pDuration = GetFrameDuration();
            }

            // Example: begin 50 s, ParentDuration 60 s and the end dragged to 62 s gives duration
            // 60 − 50 = 10 s.
            if (pEnd >= thisDC.ParentDuration)
            pDuration = thisDC.ParentDuration - thisDC.BeginTime;

            thisDC.EditAndNotifyAboutRightMoved(thisDC.BeginTime, pDuration);
        }

 /// <summary>
 /// Without a clip in DataContext, one frame at 30 fps, about 33.3 ms, is used.
 /// </summary>
 protected TimeSpan GetFrameDuration()
        {
            TimelineClip dc = this.DataContext as TimelineClip;
            if (dc != null)
            {
                return dc.TimePerFrame;
            }
            return TimeSpanHelper.FromSecondsPrecise(1.0 / 30.0);
        }

        #region Event DoubleClick

        public event RoutedEventHandler DoubleClick
        {
            add
            {
                this.AddHandler(DoubleClickEvent, value);
            }
            remove
            {
                this.RemoveHandler(DoubleClickEvent, value);
            }
        }

        /// <summary>
        /// This control is the event source, and because routing is Direct only handlers on this
        /// control see it.
        /// </summary>
        void OnDoubleClicked()
        {
            RoutedEventArgs args = new RoutedEventArgs(DoubleClickEvent, this);
            
            this.RaiseEvent(args);
        }
        #endregion
    }
}
