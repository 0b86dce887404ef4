/*
 * Draws one clip on a timeline and lets the user move it by dragging its body or resize it by
 * dragging either end. BeginTime, Duration and MaxDuration are dependency properties, and their
 * change callbacks turn times into ClipGrid's left offset and width. They scale each time by
 * ActualWidth over MaxDuration, or over one frame if that is larger. Pressing a handle stores the
 * mouse position and a clone of the DataContext TimelineClip, captures the mouse, hooks a move
 * handler and starts an edit. Each move turns the horizontal offset since the press into a time,
 * limits it to the timeline and writes it to the clip. Release or capture loss unhooks the handler
 * and finishes the edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using evveTix.CharacterAnimation;

namespace App.Ui
{
    /// <summary>
    /// Interaction logic for TimelineClipControl2.xaml
    /// </summary>
    public sealed partial class TimelineClipControl2 : UserControl
    {
        /// <summary>
        /// Mouse position at the press that began the current drag; getTimeDelta measures from it,
        /// so each move yields the total offset since the press rather than the step since the
        /// previous move.
        /// </summary>
        private Point lastMousePosition;
        /// <summary>
        /// Snapshot of the clip taken at the press; move handlers add the total delta to these
        /// stored values instead of to the live clip, so repeated moves do not compound. It is
        /// initialised so it is never null before the first drag.
        /// </summary>
        private TimelineClip _prevClipState = new TimelineClip();

        public TimelineClipControl2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read at each call, so holding or releasing Shift mid-drag takes effect at once: it slows
        /// drags tenfold in getTimeDelta and turns off snapping for head and tail drags.
        /// </summary>
        internal static bool IsShiftPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        #region Dependency Properties

        /// <summary>
        /// A change moves ClipGrid through BeginTimePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty BeginTimeProperty = DependencyProperty.Register(
              "BeginTime", typeof(TimeSpan), typeof(TimelineClipControl2),
              new FrameworkPropertyMetadata(TimeSpan.Zero,
                                            FrameworkPropertyMetadataOptions.AffectsArrange |
                                            FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                                            BeginTimePropertyChanged));

        /// <summary>
        /// A change resizes ClipGrid through DurationPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
              "Duration", typeof(TimeSpan), typeof(TimelineClipControl2),
              new FrameworkPropertyMetadata(TimeSpan.Zero,
                                            FrameworkPropertyMetadataOptions.AffectsArrange |
                                            FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                                            DurationPropertyChanged));

        /// <summary>
        /// Time span that ActualWidth represents, one second by default; a change rescales both
        /// position and width.
        /// </summary>
        public static readonly DependencyProperty MaxDurationProperty = DependencyProperty.Register(
              "MaxDuration", typeof(TimeSpan), typeof(TimelineClipControl2),
              new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1),
                                            FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                            FrameworkPropertyMetadataOptions.AffectsParentArrange,
                                            MaxDurationPropertyChanged));
        /// <summary>
        /// The callback copies the menu onto ClipGrid, so it opens over the clip area rather than
        /// over the whole control.
        /// </summary>
        public static readonly DependencyProperty ClipContextMenuProperty = DependencyProperty.Register(
              "ClipContextMenu", typeof(ContextMenu), typeof(TimelineClipControl2),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                                            ContextMenuChanged));
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
              "Fill", typeof(Brush), typeof(TimelineClipControl2),
              new PropertyMetadata(Brushes.Silver));

        private static void ContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineClipControl2 t = d as TimelineClipControl2;
            t.ClipGrid.ContextMenu = t.ClipContextMenu;
        }

        #endregion

        /// <summary>
        /// Reads ContentPanel's background directly; this is separate from the Fill property.
        /// </summary>
        public Brush GetPanelBrush()
        {
            return ContentPanel.Background;
        }

        public void SetPanelBrush(Brush value)
        {
            ContentPanel.Background = value;
        }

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

        public ContextMenu ClipContextMenu
        {
            get
            {
                return (ContextMenu)GetValue(ClipContextMenuProperty);
            }

            set
            {
                SetValue(ClipContextMenuProperty, value);
            }
        }

        public Brush Fill
        {
            get
            {
                return (Brush)GetValue(FillProperty);
            }

            set
            {
                SetValue(FillProperty, value);
            }
        }

        /// <summary>
        /// Each drag start calls this, and the matching release or capture loss calls
        /// OnEditFinished, so the clip sees one start and one finish per drag. Nothing happens
        /// without a DataContext.
        /// </summary>
        protected void OnEditStarted()
        {
            TimelineClip clip;
            if (DataContext != null)
            {
                clip = DataContext as TimelineClip;
                clip.StartEditing();
            }
        }

        protected void OnEditFinished()
        {
            TimelineClip clip;
            if (DataContext != null)
            {
                clip = DataContext as TimelineClip;
                clip.FinishEditing();
            }
        }

        /// <summary>
        /// Example: with MaxDuration 10 s and ActualWidth 500, a 50 px move right gives 10 × 50 /
        /// 500 = 1 s; with Shift held it gives 0.1 s. Leftward moves give negative deltas.
        /// </summary>
        private TimeSpan getTimeDelta()
        {
            Point curMousePosition = Mouse.GetPosition(this);
            TimeSpan clipTimeDelta = TimeSpan.Zero;
            double coordinateDelta = curMousePosition.X - lastMousePosition.X;
            if (IsShiftPressed())
            {
                coordinateDelta *= 0.1;
            }
            clipTimeDelta = TimeSpan.FromSeconds(MaxDuration.TotalSeconds * coordinateDelta / ActualWidth);
            return clipTimeDelta;
        }

        /// <summary>
        /// Shifts both ends by the same delta from the snapshot. Example: ParentDuration 20 s,
        /// Duration 4 s, stored begin 15 s, delta 2 s: the end would be 21 s, which is at least 20,
        /// so the begin becomes 16 s and the clip ends exactly at the timeline's end.
        /// </summary>
        void pBodyElement_MouseMove(object sender, MouseEventArgs e)
        {
            TimeSpan clipTimeDelta = getTimeDelta();
            TimeSpan newBeginTime = _prevClipState.BeginTime + clipTimeDelta;
            TimeSpan potentialNewEnd = _prevClipState.EndTime + clipTimeDelta;
            TimelineClip clip = DataContext as TimelineClip;
            if (newBeginTime < TimeSpan.Zero) // don't let clip be moved beyond timeline's beginning
            {
                newBeginTime = TimeSpan.Zero;
            }
            if (potentialNewEnd >= clip.ParentDuration) // don't let clip be moved beyond timeline's end
            {
                newBeginTime = clip.ParentDuration - clip.Duration;
            }

            clip.BeginTime = newBeginTime;
        }
        
        /// <summary>
        /// Example: ActualWidth 500, MaxDuration 10 s, BeginTime 2 s gives a left offset of 500 × 2
        /// / 10 = 100 px. Using at least one frame as the divisor keeps a zero MaxDuration from
        /// dividing by zero.
        /// </summary>
        private void UpdateControlPosition()
        {
            TimelineClip clip;
            TimeSpan timePerFrame;
            clip = DataContext as TimelineClip;
            timePerFrame = GetFrameDuration();
            double normalizeBy = Math.Max(MaxDuration.TotalSeconds,
                                          timePerFrame.TotalSeconds);
            double correspondingWidth = ActualWidth * BeginTime.TotalSeconds / normalizeBy;
            Canvas.SetLeft(ClipGrid, correspondingWidth);
        }

        private static void BeginTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineClipControl2 t = d as TimelineClipControl2;
            t.UpdateControlPosition();
        }

        /// <summary>
        /// Example: Duration 3 s on a 500 px, 10 s scale gives a width of 150 px. A negative
        /// Duration yields zero width.
        /// </summary>
        private void UpdateControlDuration()
        {
            TimelineClip clip;
            TimeSpan timePerFrame;
            clip = DataContext as TimelineClip;
            timePerFrame = GetFrameDuration();

            double normalizeBy = Math.Max(MaxDuration.TotalSeconds,
                                          timePerFrame.TotalSeconds);

            double seconds = Math.Max(Duration.TotalSeconds, 0);
            double allignWidth = ActualWidth * seconds / normalizeBy;

            ClipGrid.Width = allignWidth;
        }

        private static void DurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineClipControl2 t = d as TimelineClipControl2;
            t.UpdateControlDuration();
        }

        /// <summary>
        /// MaxDuration sets the pixels-per-second scale, so both the offset and the width are
        /// recomputed.
        /// </summary>
        private static void MaxDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineClipControl2 t = d as TimelineClipControl2;
            t.UpdateControlPosition();
            t.UpdateControlDuration();
        }

        /// <summary>
        /// A new ActualWidth changes the scale just as MaxDuration does.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateControlPosition();
            UpdateControlDuration();
        }

        #region Mouse handling

        //Tail resizing
        void pTailElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // A double-click starts no drag. It sets the end to the frame returned by the clip's
            // callback, and a negative result means no frame, so nothing changes.
            if (e.ClickCount == 2)
            {
                TimelineClip c = (TimelineClip)DataContext;
                if (c.CallbackForCurrentFrame != null)
                {
                    int newFrame = c.CallbackForCurrentFrame();
                    if (newFrame >= 0)
                    {
                        c.SetEndFrame(newFrame);
                    }
                }
            }
            else
            {
                lastMousePosition = Mouse.GetPosition(this);
                _prevClipState = (DataContext as TimelineClip).Clone();
                RightHandle.CaptureMouse();
                RightHandle.LostMouseCapture += Handle_LostMouseCapture;
                // Subscribed only while dragging and removed on release or capture loss, so plain
                // hovering edits nothing.
                RightHandle.PreviewMouseMove += new MouseEventHandler(pTailElement_MouseMove);
                // Paired with OnEditFinished on release or capture loss.
                OnEditStarted();
            }
        }

        /// <summary>
        /// Acts only while this handle holds the capture, so a release with no drag in progress
        /// does nothing. The capture-loss handler is removed before the capture is released, so
        /// releasing does not also run Handle_LostMouseCapture and finish the edit twice.
        /// </summary>
        void pTailElement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (RightHandle.IsMouseCaptured)
            {
                RightHandle.LostMouseCapture -= Handle_LostMouseCapture;
                RightHandle.ReleaseMouseCapture();
                RightHandle.PreviewMouseMove -= new MouseEventHandler(pTailElement_MouseMove);
                OnEditFinished();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends a drag whose capture is lost without a release: the move handler is removed from
        /// the handle that lost it and the edit is finished.
        /// </summary>
        private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // All three move handlers are removed because this handler serves every handle;
            // removing a handler that was never added has no effect.
            UIElement handle = (UIElement)sender;
            handle.LostMouseCapture -= Handle_LostMouseCapture;
            handle.PreviewMouseMove -= new MouseEventHandler(pTailElement_MouseMove);
            handle.PreviewMouseMove -= new MouseEventHandler(pHeadElement_MouseMove);
            handle.PreviewMouseMove -= new MouseEventHandler(pBodyElement_MouseMove);
            OnEditFinished();
        }

        /// <summary>
        /// Moves only the end while the begin stays fixed. Unless Shift is held, the end is snapped
        /// first, and the delta is recomputed from the snapped end. Example: stored begin 2 s, end
        /// 5 s, duration 3 s, ParentDuration 5.2 s, snapped end 5.5 s: the delta is 0.5 s, and
        /// since 5.5 ≥ 5.2 the duration becomes 5.2 − 2 = 3.2 s.
        /// </summary>
        private void pTailElement_MouseMove(object sender, MouseEventArgs e)
        {
            TimeSpan clipTimeDelta = getTimeDelta();
            TimeSpan newDuration = _prevClipState.Duration + clipTimeDelta;
            TimeSpan potentialNewWidth = _prevClipState.EndTime + clipTimeDelta;
            TimelineClip clip = DataContext as TimelineClip;

            if (!IsShiftPressed())
            {
                potentialNewWidth = clip.OnSnap(false, potentialNewWidth);
            }
            
            // Refine new delta after snapping.
            clipTimeDelta = potentialNewWidth - _prevClipState.EndTime;
            newDuration = _prevClipState.Duration + clipTimeDelta;

            // The one-frame minimum is applied before the timeline-end limit, so at the end of the
            // timeline the end limit wins.
            if (newDuration < GetFrameDuration())        // minimum length of a duration
            {
                newDuration = GetFrameDuration();
            }

            if (potentialNewWidth >= clip.ParentDuration)         // don't let the clip width go past end of the timeline
            {
                newDuration = clip.ParentDuration - clip.BeginTime;
            }
            
            clip.NotifyAboutRightMoved(newDuration);
        }

        // Head resizing

        void pHeadElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click starts no drag. It sets the begin to the frame returned by the clip's
            // callback, and negative results are ignored.
            e.Handled = true;
            if (e.ClickCount == 2)
            {
                TimelineClip c = (TimelineClip)this.DataContext;
                
                if (c.CallbackForCurrentFrame != null)
                {
                    int newFrame = c.CallbackForCurrentFrame();
                    if (newFrame >= 0)
                    {
                        c.SetBeginFrame(newFrame);
                    }
                }
            }
            else
            {
                lastMousePosition = Mouse.GetPosition(this);
                _prevClipState = (DataContext as TimelineClip).Clone();
                MoveHandle.CaptureMouse();
                MoveHandle.LostMouseCapture += Handle_LostMouseCapture;
                MoveHandle.PreviewMouseMove += new MouseEventHandler(pHeadElement_MouseMove);
                OnEditStarted();
            }
        }

        void pHeadElement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MoveHandle.IsMouseCaptured)
            {
                MoveHandle.LostMouseCapture -= Handle_LostMouseCapture;
                MoveHandle.ReleaseMouseCapture();
                MoveHandle.PreviewMouseMove -= new MouseEventHandler(pHeadElement_MouseMove);
                OnEditFinished();
                e.Handled = true;
            }

        }
        /// <summary>
        /// Moves the begin while the end stays at the stored end: the clip gets stored begin +
        /// delta and stored duration − delta. A begin later than one frame before the live end is
        /// limited to leave a one-frame clip. Example: stored begin 1 s, duration 3 s, delta −2 s:
        /// the begin would be −1 s, so the delta becomes −1 s, giving begin 0 s and duration 4 s.
        /// </summary>
        void pHeadElement_MouseMove(object sender, MouseEventArgs e)
        {
            TimeSpan clipTimeDelta = getTimeDelta();
            TimeSpan newBeginTime = _prevClipState.BeginTime + clipTimeDelta;
            TimelineClip clip = DataContext as TimelineClip;

            if (!IsShiftPressed())
            {
                newBeginTime = clip.OnSnap(true, newBeginTime);
            }

            // Refine new delta after snapping.
            clipTimeDelta = newBeginTime - _prevClipState.BeginTime;

            if (newBeginTime > (clip.EndTime - GetFrameDuration()))
            {
                clipTimeDelta = _prevClipState.Duration - GetFrameDuration();
            }
            // This check runs after the one-frame limit, so when both apply the begin goes to
            // zero.
            if (newBeginTime < TimeSpan.Zero)
            {
                clipTimeDelta = -_prevClipState.BeginTime;
            }
            clip.NotifyAboutLeftMoved(_prevClipState.BeginTime + clipTimeDelta,
                _prevClipState.Duration - clipTimeDelta);
        }

        // Entire clip moving

        void pBodyElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the body starts no drag and raises DoubleClick instead.
            e.Handled = true;
            if (e.ClickCount == 2)
            {
                RaiseDoubleClickEvent();
            }
            else
            {
                lastMousePosition = Mouse.GetPosition(this);
                _prevClipState = (DataContext as TimelineClip).Clone();
                LeftHandle.CaptureMouse();
                LeftHandle.LostMouseCapture += Handle_LostMouseCapture;
                LeftHandle.PreviewMouseMove += new MouseEventHandler(pBodyElement_MouseMove);
                OnEditStarted();
            }
        }

        /// <summary>
        /// Ends a body drag the same way the tail and head releases end theirs.
        /// </summary>
        void cBodyRightThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (LeftHandle.IsMouseCaptured)
            {
                LeftHandle.LostMouseCapture -= Handle_LostMouseCapture;
                LeftHandle.ReleaseMouseCapture();
                LeftHandle.PreviewMouseMove -= new MouseEventHandler(pBodyElement_MouseMove);
                OnEditFinished();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Used as the smallest clip length and as the lower bound of the scale divisor. Without a
        /// TimelineClip DataContext it falls back to one thirtieth of a second.
        /// </summary>
        protected TimeSpan GetFrameDuration()
        {
            TimelineClip clip = DataContext as TimelineClip;
            if (clip != null)
            {
                return clip.TimePerFrame;
            }
            return TimeSpan.FromSeconds(1.0 / 30.0);
        }
        #endregion

        #region Notifications from parent DataContext
        /// <summary>
        /// Binds BeginTime, Duration and MaxDuration to the same-named properties of the new value,
        /// replacing earlier bindings, so the control follows the object it was given.
        /// </summary>
        private void HandlePropertiesChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            BindingOperations.SetBinding(
      this, BeginTimeProperty,
      new Binding("BeginTime") { Source = e.NewValue });

            BindingOperations.SetBinding(
                    this, DurationProperty,
                    new Binding("Duration") { Source = e.NewValue });
            BindingOperations.SetBinding(
                    this, MaxDurationProperty,
                    new Binding("MaxDuration") { Source = e.NewValue });
        }
        #endregion

		/// <summary>
		/// The event is registered with the Direct strategy, so only handlers attached to this
		/// control receive it.
		/// </summary>
		public event RoutedEventHandler DoubleClick
		{
			add { AddHandler(DoubleClickEvent, value); }
			remove { RemoveHandler(DoubleClickEvent, value); }
		}

		private void RaiseDoubleClickEvent()
		{
			RaiseEvent(new RoutedEventArgs(DoubleClickEvent, this));
		}
		
		public static readonly RoutedEvent DoubleClickEvent =
		    EventManager.RegisterRoutedEvent("DoubleClick",
		                                     RoutingStrategy.Direct,
		                                     typeof(RoutedEventHandler),
		                                     typeof(TimelineClipControl2));
    }
}
