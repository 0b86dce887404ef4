/*
 * A WPF control that shows a motion-capture session as a zoomable, scrollable strip with a frame
 * slider and tracks for strobe, takes, ground points and right and left hand key frames. The
 * session arrives as DataContext: OnDataContextChanged moves event subscriptions to it, and
 * RefreshFromSession rebuilds widths, ticks, hand-track subscriptions, track visibility and
 * command states. Slider moves are written back to the session on a later dispatcher pass. Session
 * property changes flow back to move the slider and reselect the take and key frames under the
 * current frame. Zoom changes timelinePanel.Width between MinWidth and MaxWidth, panning moves the
 * ScrollViewer offset, and the frame/screen conversions read both; the hasFrames flag guards most
 * access to the session.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using zensaNix;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Markup;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Persistence;
using cytaRia;

namespace App.Views
{
    /// <summary>
    /// Implements INotifyPropertyChanged through a hand-written event over a private delegate, and
    /// IComponentConnector so the markup loader can hand named elements and their events to
    /// Connect.
    /// </summary>
    public sealed class TimelineView : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Holds the DataContext when it is a MotionCaptureSession and null otherwise; it is
        /// assigned only in OnDataContextChanged.
        /// </summary>
        private MotionCaptureSession session;
        /// <summary>
        /// Cached by UpdateHasFrames: true only when a session exists with FramesCount above zero.
        /// Most members test it before touching session, so it must be refreshed whenever the
        /// session or its project changes.
        /// </summary>
        private bool hasFrames;
        private bool showStrobeTrack;
        private bool showTakesTrack;
        private bool showRHandTrack;
        private bool showLHandTrack;
        /// <summary>
        /// The tracks that currently carry OnHandTrackChanged, kept so the next
        /// SubscribeToHandTracks can detach them.
        /// </summary>
        private readonly List<TimelineTrack> handTracks = new List<TimelineTrack>();
        /// <summary>
        /// The latest slider frame not yet written to the session. Later ValueChanged events
        /// overwrite it, so only the newest value is applied; calls queued after it see null and do
        /// nothing.
        /// </summary>
        private int? pendingFrame;
        /// <summary>
        /// Panning state: the flag is set on left button down, and the mouse X and scroll offset
        /// captured then are the reference for every OnMouseMove.
        /// </summary>
        private bool isPanning;
        private double panStartMouseX;
        private double panStartOffset;
        private readonly DelegateCommand zoomInCommand;
        private readonly DelegateCommand zoomOutCommand;
        private readonly DelegateCommand scrollToFrameCommand;
        private TimelineClip selectedTake;
        private readonly DelegateCommand setBeginFrameToCurrentCommand;
        private readonly DelegateCommand setEndFrameToCurrentCommand;
        private readonly DelegateCommand setRoiToTakeCommand;
        private readonly DelegateCommand addNewTakeCommand;
        private readonly DelegateCommand renameTakeCommand;
        private readonly DelegateCommand deleteTakeCommand;
        private TimelineClip selectedRHandKeyFrame;
        private TimelineClip selectedLHandKeyFrame;
        private readonly DelegateCommand insertRHandKeyFrameCommand;
        private readonly DelegateCommand insertLHandKeyFrameCommand;
        private readonly DelegateCommand deleteKeyFrameCommand;
        private Style scrollButtonsStyle;
        /// <summary>
        /// Backing delegate for the explicit PropertyChanged event accessors.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;
        internal DockPanel rootPanel;
        private ScrollViewer scrollViewer;
        private ContextMenu contextMenu;
        private MenuItem firstMenuItem;
        private MenuItem secondMenuItem;
        private Slider frameSlider;
        private StackPanel timelinePanel;
        private SelectionMenu groundMarkersMenu;
        private TimelineClipMenu clipMenu;
        private TimelineClipControl rHandClipControl;
        private TimelineClipControl lHandClipControl;
        /// <summary>
        /// Set once markup is loaded so InitializeComponent loads it only one time.
        /// </summary>
        private bool contentLoaded;

        public TimelineView()
        {
            // Must run first, because Connect assigns timelinePanel, contextMenu and the other
            // element fields used below.
            InitializeComponent();

            timelinePanel.Cursor = panIdleCursor;

            // A ContextMenu has its own element tree. Giving it this view's name scope lets names
            // inside the menu resolve against the view's elements.
            NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));

            // The take commands receive the clip as their parameter and are enabled only for a
            // non-null parameter.
            setBeginFrameToCurrentCommand = new DelegateCommand(SetBeginFrameToCurrent, take => take != null);
            setEndFrameToCurrentCommand = new DelegateCommand(SetEndFrameToCurrent, take => take != null);
            setRoiToTakeCommand = new DelegateCommand(SetRoiToTake, take => take != null);
            // These predicates read hasFrames and session, so their CanExecute state is refreshed
            // by InvalidateCanExecute after each refresh or selection change.
            addNewTakeCommand = new DelegateCommand(AddNewTake, CanAddNewTake);
            renameTakeCommand = new DelegateCommand(RenameTake, take => take != null);
            deleteTakeCommand = new DelegateCommand(DeleteTake, take => take != null);
            insertRHandKeyFrameCommand = new DelegateCommand(InsertRHandKeyFrame, CanInsertRHandKeyFrame);
            insertLHandKeyFrameCommand = new DelegateCommand(InsertLHandKeyFrame, CanInsertLHandKeyFrame);
            deleteKeyFrameCommand = new DelegateCommand(DeleteKeyFrame, keyFrame => keyFrame != null);
            // The zoom and scroll commands have no predicate and are always enabled; their
            // handlers check hasFrames themselves.
            zoomInCommand = new DelegateCommand(ZoomIn);
            zoomOutCommand = new DelegateCommand(ZoomOut);
            scrollToFrameCommand = new DelegateCommand(ScrollToFrame);
        }

        /// <summary>
        /// Loaded once per type from embedded .cur resources. The idle cursor is shown over the
        /// panel, and the drag cursor is shown while panning.
        /// </summary>
        static readonly Cursor panIdleCursor = LoadCursor("cursor-hand-roll-jam-256");
        static readonly Cursor panDragCursor = LoadCursor("cursor-hand-roll-256");

        /// <summary>
        /// The slider thumb's centre cannot reach the track ends. Insetting the panel by half the
        /// thumb width on both sides lines frame 0 and the last frame up with the thumb centre. The
        /// template part is only reachable after Loaded.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            var thumb = ((Track)frameSlider.Template.FindName("PART_Track", frameSlider)).Thumb;
            timelinePanel.Margin = new Thickness(thumb.ActualWidth / 2, 0, thumb.ActualWidth / 2, 0);
            // The margin just changed, so the width available to the panel is recomputed.
            UpdateMinWidth();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous session so it no longer drives this view.
            if (e.OldValue is MotionCaptureSession oldData)
            {
                oldData.RemoveProjectChanged(OnProjectChanged);
                oldData.PropertyChanged -= OnSessionPropertyChanged;
            }
            session = e.NewValue as MotionCaptureSession;
            if (session != null)
            {
                session.AddProjectChanged(OnProjectChanged);
                session.PropertyChanged += OnSessionPropertyChanged;
            }
            // Also runs when the new value is null or not a session, which clears hasFrames, hides
            // ticks and empties the hand-track list.
            RefreshFromSession();
        }

        void OnProjectChanged(object sender, EventArgs e)
        {
            RefreshFromSession();
        }

        /// <summary>
        /// Rebuilds the view for the current session or project. UpdateHasFrames comes first
        /// because every later step reads hasFrames.
        /// </summary>
        void RefreshFromSession()
        {
            UpdateHasFrames();
            // Resets the panel to its minimum width, which zooms fully out before the maximum
            // width and ticks are recomputed.
            timelinePanel.Width = timelinePanel.MinWidth;
            UpdateMaxWidth();
            UpdateTicks();
            RaisePropertyChanged(nameof(MinVisibleFrame));
            RaisePropertyChanged(nameof(MaxVisibleFrame));

            if (hasFrames)
            {
                // The project calls SnapTime while clip edges are dragged; SnapTime checks
                // hasFrames again on its own.
                session.Project.SnappingCallback = SnapTime;
            }
            SubscribeToHandTracks();
            UpdateTrackVisibility();
            // Commands whose predicates depend on session state re-query CanExecute now that the
            // session may have changed.
            setBeginFrameToCurrentCommand.InvalidateCanExecute();
            setEndFrameToCurrentCommand.InvalidateCanExecute();
            setRoiToTakeCommand.InvalidateCanExecute();
            addNewTakeCommand.InvalidateCanExecute();
            renameTakeCommand.InvalidateCanExecute();
            deleteTakeCommand.InvalidateCanExecute();
            insertRHandKeyFrameCommand.InvalidateCanExecute();
            insertLHandKeyFrameCommand.InvalidateCanExecute();
            // Shows the menu again; its Opened handler collapses it if no item is visible.
            contextMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The handlers added on the previous refresh are removed first, so each hand track of the
        /// current project has OnHandTrackChanged once and an earlier project's tracks have none.
        /// </summary>
        void SubscribeToHandTracks()
        {
            foreach (var track in handTracks)
            {
                track.CollectionChanged -= OnHandTrackChanged;
            }
            handTracks.Clear();
            if (hasFrames)
            {
                // Only the non-null hand tracks of each character are subscribed and remembered.
                foreach (var ch in session.Project.GetCharacters())
                {
                    if (ch.RHandTrack != null)
                    {
                        ch.RHandTrack.CollectionChanged += OnHandTrackChanged;
                        handTracks.Add(ch.RHandTrack);
                    }
                    if (ch.LHandTrack != null)
                    {
                        ch.LHandTrack.CollectionChanged += OnHandTrackChanged;
                        handTracks.Add(ch.LHandTrack);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a session. Hand-track titles and the strobe, takes and hand tracks'
        /// visibility are set from the project descriptor and the session.
        /// </summary>
        void UpdateTrackVisibility()
        {
            if (session != null)
            {
                // With more than one character, each hand title is bound to a "Title" path on this
                // view through a converter resource, followed by a hand suffix. With one
                // character, fixed palm titles are used instead.
                if (session.CharacterCount > 1)
                {
                    var valueConverter = (IValueConverter)FindResource("dje_zZII40D8HL13HCHE02TPWSMZAU2P5C6BA5KFI");
                    rHandClipControl.SetBinding(TimelineClipControl.TitleProperty,
                       new Binding { Path = new PropertyPath("Title"), Source = this, StringFormat = "{0}, R-hand", Converter = valueConverter });
                    lHandClipControl.SetBinding(TimelineClipControl.TitleProperty,
                        new Binding { Path = new PropertyPath("Title"), Source = this, StringFormat = "{0}, L-hand", Converter = valueConverter });
                }
                else
                {
                    rHandClipControl.Title = "R-palm";
                    lHandClipControl.Title = "L-palm";
                }
                ShowStrobeTrack = session.ProjectDescriptor.EnableStrobeTrack;
                ShowTakesTrack = session.ProjectDescriptor.EnableOtherTracks;
                // Hand tracks are shown only when other tracks are enabled and at least one key
                // frame exists on either hand. Both tracks are switched together.
                var showHandsTrack = session.ProjectDescriptor.EnableOtherTracks
                    && (session.RHandKeyFrames.Any() || session.LHandKeyFrames.Any());
                ShowRHandTrack = ShowLHandTrack = showHandsTrack;
                // ShowGroundPointsTrack is computed and has no setter, so its change is announced
                // here.
                RaisePropertyChanged(nameof(ShowGroundPointsTrack));
            }
        }

        /// <summary>
        /// Runs each time the menu opens and collapses it when every item is collapsed, so no empty
        /// menu is shown.
        /// </summary>
        void UpdateContextMenuVisibility()
        {
            var anyVisibleMenuItems = contextMenu.Items.Cast<FrameworkElement>().Any(a => a.Visibility == Visibility.Visible);
            contextMenu.Visibility = anyVisibleMenuItems ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The session may raise PropertyChanged off the UI thread. The call is re-posted to the
        /// dispatcher with the same arguments, and the return keeps the body on the UI thread only.
        /// </summary>
        void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnSessionPropertyChanged(sender, e)));
                return;
            }
            var propertyName = e.PropertyName;
            // Property names are compared with looked-up strings. These first two branches can
            // only switch the strobe track on and never hide it.
            if (propertyName == ResourceStrings4.GetString(-194529134))
            {
                if (hasFrames && session.ShowStrobe)
                {
                    ShowStrobeTrack = true;
                }
            }
            else if (propertyName == ResourceStrings4.GetString(-194529117))
            {
                if (hasFrames && session.ShowExtraStrobe)
                {
                    ShowStrobeTrack = true;
                }
            }
            else if (propertyName == ResourceStrings4.GetString(-194529973) || propertyName == ResourceStrings4.GetString(-194529965))
            {
                // This pair of names triggers a full resync: the slider position, the take and key
                // frames under the frame, and the key-frame command states.
                SyncSliderToCurrentFrame();
                SelectTakeAtCurrentFrame();
                UpdateSelectedKeyFrames();
                InvalidateKeyFrameCommands();
            }
            else if (propertyName == ResourceStrings4.GetString(-194529921))
            {
                // This name updates only the key-frame selection and its commands, leaving the
                // slider and take untouched.
                UpdateSelectedKeyFrames();
                InvalidateKeyFrameCommands();
            }
        }

        void UpdateHasFrames()
        {
            hasFrames = session != null && session.FramesCount > 0;
        }

        public bool ShowStrobeTrack
        {
            get => showStrobeTrack;
            set
            {
                // As with the other Show setters, a notification is raised only on an actual
                // change, under a name taken from the lookup table.
                if (value != showStrobeTrack)
                {
                    showStrobeTrack = value;
                    RaisePropertyChanged(ResourceStrings4.GetString(-194529892));
                }
            }
        }

        public bool ShowTakesTrack
        {
            get => showTakesTrack;
            set
            {
                if (value != showTakesTrack)
                {
                    showTakesTrack = value;
                    RaisePropertyChanged(ResourceStrings4.GetString(-194529886));
                }
            }
        }

        public bool ShowRHandTrack
        {
            get => showRHandTrack;
            set
            {
                if (value != showRHandTrack)
                {
                    showRHandTrack = value;
                    RaisePropertyChanged(ResourceStrings4.GetString(-194529865));
                }
            }
        }

        /// <summary>
        /// Reports zero when no session is attached.
        /// </summary>
        public int FramesCount => session != null ? session.FramesCount : 0;

        public bool ShowLHandTrack
        {
            get => showLHandTrack;
            set
            {
                if (value != showLHandTrack)
                {
                    showLHandTrack = value;
                    RaisePropertyChanged(ResourceStrings4.GetString(-194529828));
                }
            }
        }

        /// <summary>
        /// True only with frames, a project descriptor, and a visible marker-calibration tab.
        /// </summary>
        public bool ShowGroundPointsTrack =>
            hasFrames
            && session.ProjectDescriptor != null
            && session.ProjectDescriptor.MarkerCalibrationTabVisibility == Visibility.Visible;

        /// <summary>
        /// Serves as the project's SnappingCallback for a dragged clip edge. The candidates are the
        /// session position, then the region-of-interest edges, then each take's edges, and the
        /// closest one wins. It is used only within ten panel pixels expressed in seconds. Example:
        /// 60 s over 600 px gives a 1 s tolerance, so 12.4 s snaps to a 12.0 s candidate but 13.5 s
        /// stays put.
        /// </summary>
        TimeSpan SnapTime(TimelineClip clip, bool isBeginEdge, TimeSpan time)
        {
            if (hasFrames)
            {
                var nearest = session.Position;
                nearest = SnapToClip(isBeginEdge, clip, time, nearest, session.Project.RegionOfInterest);
                nearest = SnapToTrack(isBeginEdge, clip, time, nearest, session.Project.GetTakesTrack());
                // The tolerance is seconds per pixel times ten. With no panel width yet it becomes
                // infinite and the nearest candidate is always taken.
                var tolerance = session.Duration.TotalSeconds * 10 / timelinePanel.ActualWidth;
                if (Math.Abs((time - nearest).TotalSeconds) < tolerance)
                {
                    return nearest;
                }
                return time;
            }
            return time;
        }

        /// <summary>
        /// A null track leaves the nearest candidate unchanged. Otherwise every clip of the track
        /// is offered in turn.
        /// </summary>
        TimeSpan SnapToTrack(bool isBeginEdge, TimelineClip clip, TimeSpan time, TimeSpan nearest, TimelineTrack track)
        {
            if (track != null)
            {
                foreach (var other in track)
                {
                    nearest = SnapToClip(isBeginEdge, clip, time, nearest, other);
                }
            }
            return nearest;
        }

        /// <summary>
        /// Skips the dragged clip itself. A begin edge may land on another clip's begin or one
        /// frame past its end, so the clips abut. An end edge may land one frame before another
        /// clip's begin or on its end.
        /// </summary>
        TimeSpan SnapToClip(bool isBeginEdge, TimelineClip clip, TimeSpan time, TimeSpan nearest, TimelineClip other)
        {
            if (other != null && !ReferenceEquals(other, clip))
            {
                if (isBeginEdge)
                {
                    nearest = Closer(time, nearest, other.BeginTime);
                    nearest = Closer(time, nearest, other.EndTime + other.TimePerFrame);
                }
                else
                {
                    nearest = Closer(time, nearest, other.BeginTime - other.TimePerFrame);
                    nearest = Closer(time, nearest, other.EndTime);
                }
            }
            return nearest;
        }

        /// <summary>
        /// Compares tick distances to the target. On a tie the current value is kept, so the
        /// earlier candidate wins, for example the session position.
        /// </summary>
        static TimeSpan Closer(TimeSpan target, TimeSpan current, TimeSpan candidate)
        {
            var currentDistance = Math.Abs(target.Ticks - current.Ticks);
            var candidateDistance = Math.Abs(target.Ticks - candidate.Ticks);
            return currentDistance <= candidateDistance ? current : candidate;
        }

        /// <summary>
        /// Lets outside code attach routed handlers for the slider thumb's drag start and end, and
        /// ValueChanged handlers, without reaching into the template.
        /// </summary>
        public void AddDragStartedHandler(DragStartedEventHandler handler)
        {
            frameSlider.AddHandler(Thumb.DragStartedEvent, handler);
        }

        public void RemoveDragStartedHandler(DragStartedEventHandler handler)
        {
            frameSlider.RemoveHandler(Thumb.DragStartedEvent, handler);
        }

        public void AddDragCompletedHandler(DragCompletedEventHandler handler)
        {
            frameSlider.AddHandler(Thumb.DragCompletedEvent, handler);
        }

        public void RemoveDragCompletedHandler(DragCompletedEventHandler handler)
        {
            frameSlider.RemoveHandler(Thumb.DragCompletedEvent, handler);
        }

        public void AddValueChangedHandler(RoutedPropertyChangedEventHandler<double> handler)
        {
            frameSlider.ValueChanged += handler;
        }

        public void RemoveValueChangedHandler(RoutedPropertyChangedEventHandler<double> handler)
        {
            frameSlider.ValueChanged -= handler;
        }

        /// <summary>
        /// Only records the frame. Applying it at Background priority lets a burst of slider moves
        /// collapse into one session update after input and rendering.
        /// </summary>
        void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            pendingFrame = (int)frameSlider.Value;
            Dispatcher.BeginInvoke(new Action(ApplyPendingFrame), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Skips the write when the session already shows that frame, so an unchanged frame does
        /// not reset tracking jobs. Clearing pendingFrame makes later queued calls no-ops.
        /// </summary>
        void ApplyPendingFrame()
        {
            if (hasFrames && pendingFrame.HasValue && session.FixedCurrentFrame != pendingFrame.Value)
            {
                // Tracking jobs are reset before the frame moves.
                session.ResetTrackingJobs();
                session.FixedCurrentFrame = pendingFrame.Value;
            }
            pendingFrame = null;
        }

        /// <summary>
        /// Unhooks the slider handler while setting Value. Otherwise the programmatic change would
        /// queue a write-back of the same frame to the session.
        /// </summary>
        void SyncSliderToCurrentFrame()
        {
            if (hasFrames)
            {
                frameSlider.ValueChanged -= OnSliderValueChanged;
                frameSlider.Value = session.FixedCurrentFrame;
                frameSlider.ValueChanged += OnSliderValueChanged;
            }
        }

        /// <summary>
        /// Ticks are shown only with frames. Their spacing follows the current panel width, so
        /// OnPanelSizeChanged calls this again after every zoom.
        /// </summary>
        void UpdateTicks()
        {
            if (hasFrames)
            {
                frameSlider.TickFrequency = ComputeTickFrequency();
                frameSlider.TickPlacement = TickPlacement.BottomRight;
            }
            else
            {
                frameSlider.TickPlacement = TickPlacement.None;
            }
        }

        /// <summary>
        /// Aims for about one tick per 30 px. It takes frames per 30 px and raises that to 2, 2.5,
        /// 5 or 10 times a power of ten, with at least 10. Example: 9000 frames over 900 px gives
        /// 300, a power of 100 and a ratio of 3, so 500. 1000 frames over 1000 px gives 30, so 50.
        /// </summary>
        int ComputeTickFrequency()
        {
            var frequency = 30.0 * session.FramesCount / timelinePanel.ActualWidth;
            var log10Frequency = Math.Log10(frequency);
            if (log10Frequency < 1)
            {
                return 10;
            }
            var frequency0 = Math.Pow(10, Math.Floor(log10Frequency));
            var relativeFrequency = frequency / frequency0;
            if (relativeFrequency < 2)
            {
                return (int)Math.Round(2 * frequency0);
            }
            if (relativeFrequency < 2.5)
            {
                return (int)Math.Round(2.5 * frequency0);
            }
            if (relativeFrequency < 5)
            {
                return (int)Math.Round(5 * frequency0);
            }
            return (int)Math.Round(10 * frequency0);
        }

        /// <summary>
        /// The frames under the left and right edges of the viewport. Both are 0 without frames.
        /// </summary>
        public int MinVisibleFrame => hasFrames ? FrameAtScreenX(0) : 0;
        public int MaxVisibleFrame => hasFrames ? FrameAtScreenX(scrollViewer.ActualWidth) : 0;

        public ICommand ZoomInCommand => zoomInCommand;
        public ICommand ZoomOutCommand => zoomOutCommand;
        public ICommand ScrollToFrameCommand => scrollToFrameCommand;

        public void ScrollToLeftEnd()
        {
            scrollViewer.ScrollToLeftEnd();
        }

        public void ScrollToRightEnd()
        {
            scrollViewer.ScrollToRightEnd();
        }

        /// <summary>
        /// Centres the frame: the offset moves by the frame's screen X minus half the viewport
        /// width. Frames outside 0..FramesCount-1 are ignored.
        /// </summary>
        public void ScrollToFrame(int frame)
        {
            if (hasFrames && frame >= 0 && frame < session.FramesCount)
            {
                var xFrame = ScreenXOfFrame(frame);
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + xFrame - 0.5 * scrollViewer.ActualWidth);
            }
        }

        /// <summary>
        /// The command form acts only on a boxed int parameter. Any other parameter is ignored.
        /// </summary>
        void ScrollToFrame(object frame)
        {
            if (frame is int i)
            {
                ScrollToFrame(i);
            }
        }

        /// <summary>
        /// Scrolls only when the frame lies outside the current visible range, then centres it.
        /// </summary>
        public void EnsureFrameVisible(int frame)
        {
            if (hasFrames && (frame < MinVisibleFrame || MaxVisibleFrame < frame))
            {
                ScrollToFrame(frame);
            }
        }

        /// <summary>
        /// Zooms about the viewport centre. In uses 1.5 and out uses 1/1.5, so one of each restores
        /// the width unless a clamp intervened.
        /// </summary>
        public void ZoomIn()
        {
            if (hasFrames)
            {
                Zoom(0.5 * scrollViewer.ActualWidth, 1.5);
            }
        }

        public void ZoomOut()
        {
            if (hasFrames)
            {
                Zoom(0.5 * scrollViewer.ActualWidth, 1 / 1.5);
            }
        }

        /// <summary>
        /// The wheel zooms about the pointer instead of scrolling. The factor is 1 +
        /// 10·Delta/width, so Delta 120 at width 1200 doubles the width, and -120 gives 0, which
        /// the clamp turns into MinWidth. Marking the event handled stops the ScrollViewer from
        /// scrolling as well.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            var mouse = e.GetPosition(scrollViewer);
            var xMouse = mouse.X;
            var factor = (timelinePanel.ActualWidth + 10.0 * e.Delta) / timelinePanel.ActualWidth;
            Zoom(xMouse, factor);
            e.Handled = true;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMinWidth();
        }

        void OnPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateTicks();
        }

        /// <summary>
        /// Ignores presses that a child has already handled. A double-click scrolls to the
        /// session's CurrentFrame. A single press starts panning and captures the mouse, so moves
        /// and the release are still seen outside the panel.
        /// </summary>
        void OnPanelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                if (e.ClickCount == 2)
                {
                    if (session != null && session.FramesCount > 0)
                    {
                        ScrollToFrame(session.CurrentFrame);
                        e.Handled = true;
                    }
                }
                else
                {
                    isPanning = true;
                    panStartMouseX = e.GetPosition(this).X;
                    panStartOffset = scrollViewer.HorizontalOffset;
                    timelinePanel.CaptureMouse();
                    timelinePanel.Cursor = panDragCursor;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Ends a pan: restores the idle cursor and releases the capture taken on button down.
        /// </summary>
        void OnPanelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isPanning)
            {
                isPanning = false;
                timelinePanel.Cursor = panIdleCursor;
                timelinePanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the content under the pointer: offset = start offset + start X − current X,
        /// clamped between 0 and extent minus viewport. Example: start offset 200 and start X 300,
        /// with the pointer now at 250, gives 250, so dragging left scrolls right.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (isPanning)
            {
                var newOffset = panStartOffset + panStartMouseX;
                var xMouse = e.GetPosition(this).X;
                var newOffsetClamped = Math.Min(Math.Max(newOffset - xMouse, 0), scrollViewer.ExtentWidth - scrollViewer.ViewportWidth);
                scrollViewer.ScrollToHorizontalOffset(newOffsetClamped);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Keeps the point under xMouse fixed. Its relative position is read before the width
        /// change, and the offset is chosen so the same position maps back to xMouse. Width is used
        /// rather than ActualWidth because layout has not run yet.
        /// </summary>
        void Zoom(double xMouse, double factor)
        {
            var xFrame = RelativePositionAtScreenX(xMouse);
            timelinePanel.Width = Math.Min(Math.Max(timelinePanel.ActualWidth * factor, timelinePanel.MinWidth), timelinePanel.MaxWidth);
            // Example: margin 5, offset 0, width 1000 and xMouse 505 give a relative 0.5. Doubling
            // to 2000 gives an offset of 0.5·2000 − 505 + 5 = 500, and (500 + 505 − 5)/2000 is 0.5
            // again.
            scrollViewer.ScrollToHorizontalOffset(xFrame * timelinePanel.Width - xMouse + timelinePanel.Margin.Left);
        }

        /// <summary>
        /// Returns -1 without frames. Otherwise the result is clamped to 0..FramesCount-1; with 100
        /// frames, a relative 0.257 gives floor(25.7) = 25.
        /// </summary>
        int FrameAtScreenX(double xScreen)
        {
            if (!hasFrames)
            {
                return -1;
            }
            var xFrame = RelativePositionAtScreenX(xScreen);
            return Math.Min(Math.Max((int)Math.Floor(session.FramesCount * xFrame), 0), session.FramesCount - 1);
        }

        /// <summary>
        /// Inverse of RelativePositionAtScreenX for the frame's left edge. It gives NaN without
        /// frames.
        /// </summary>
        double ScreenXOfFrame(int frame)
        {
            if (!hasFrames)
            {
                return double.NaN ;
            }
            return frame / (double)session.FramesCount * timelinePanel.ActualWidth - scrollViewer.HorizontalOffset + timelinePanel.Margin.Left;
        }

        /// <summary>
        /// The result is 0 at the panel's left edge and 1 at its right edge, and it goes beyond
        /// that range outside the panel.
        /// </summary>
        double RelativePositionAtScreenX(double xScreen)
        {
            var xContent = scrollViewer.HorizontalOffset + xScreen;
            return (xContent - timelinePanel.Margin.Left) / timelinePanel.ActualWidth;
        }

        /// <summary>
        /// The fully zoomed-out panel fills the viewport minus the margins, so the minimum follows
        /// the control's size.
        /// </summary>
        void UpdateMinWidth()
        {
            var actualWidth = scrollViewer.ActualWidth - timelinePanel.Margin.Left - timelinePanel.Margin.Right;
            timelinePanel.MinWidth = actualWidth;
            UpdateMaxWidth();
        }

        /// <summary>
        /// Allows at most 10 px per frame, but never less than MinWidth. For example, 50 frames
        /// gives 500 px, so with an 800 px minimum there is no room to zoom.
        /// </summary>
        void UpdateMaxWidth()
        {
            var newMaxWidth = session != null ? 10.0 * session.FramesCount : 0;
            var maxWidthClamped = Math.Max(timelinePanel.MinWidth, newMaxWidth);
            timelinePanel.MaxWidth = maxWidthClamped;
            RaisePropertyChanged(nameof(MaxVisibleFrame));
        }

        /// <summary>
        /// Opens the named resource with a ".cur" suffix and builds the cursor from the stream.
        /// </summary>
        static Cursor LoadCursor(string name)
        {
            using (var stream = EmbeddedResourceLoader.OpenStream($"{name}.cur"))
            {
                var cursor = new Cursor(stream);
                stream.Close();
                return cursor;
            }
        }

        public IList ExportMenuItems => clipMenu.GetContextItems();

        /// <summary>
        /// On a change it notifies, refreshes the take commands' CanExecute, and resets the
        /// session's movement direction to the current frame.
        /// </summary>
        public TimelineClip SelectedTake
        {
            get => selectedTake;
            set
            {
                if (value != selectedTake)
                {
                    selectedTake = value;
                    RaisePropertyChanged(nameof(SelectedTake));
                    setBeginFrameToCurrentCommand.InvalidateCanExecute();
                    setEndFrameToCurrentCommand.InvalidateCanExecute();
                    setRoiToTakeCommand.InvalidateCanExecute();
                    renameTakeCommand.InvalidateCanExecute();
                    deleteTakeCommand.InvalidateCanExecute();
                    session?.ResetMovementDirectionToCurrentFrame();
                }
            }
        }

        public ICommand SetBeginFrameToCurrentCommand => setBeginFrameToCurrentCommand;
        public ICommand SetEndFrameToCurrentCommand => setEndFrameToCurrentCommand;
        public ICommand SetRoiToTakeCommand => setRoiToTakeCommand;
        public ICommand AddNewTakeCommand => addNewTakeCommand;
        public ICommand RenameTakeCommand => renameTakeCommand;
        public ICommand DeleteTakeCommand => deleteTakeCommand;

        /// <summary>
        /// Moves the take's first frame to the session's CurrentFrame, then resets the movement
        /// direction. It does nothing without frames or with a null take.
        /// </summary>
        void SetBeginFrameToCurrent(object obj)
        {
            if (hasFrames)
            {
                var take = (TimelineClip)obj;
                if (take != null)
                {
                    take.SetBeginFrame(session.CurrentFrame);
                    session.ResetMovementDirectionToCurrentFrame();
                }
            }
        }

        void SetEndFrameToCurrent(object obj)
        {
            if (hasFrames)
            {
                var take = (TimelineClip)obj;
                if (take != null)
                {
                    take.SetEndFrame(session.CurrentFrame);
                    session.ResetMovementDirectionToCurrentFrame();
                }
            }
        }

        /// <summary>
        /// Raised by the clip menu's set-as-ROI action. Only a TimelineClip original source is
        /// acted on.
        /// </summary>
        void OnTakeActivated(object sender, RoutedEventArgs e)
        {
            if (hasFrames)
            {
                if (e.OriginalSource is TimelineClip clip)
                {
                    SetRoiToTake(clip);
                }
            }
        }

        /// <summary>
        /// Copies the take's begin time and duration into the region of interest and refreshes
        /// poses at the region's new first frame. The movement direction is copied only when the
        /// take has one; otherwise the region keeps its own.
        /// </summary>
        void SetRoiToTake(object obj)
        {
            var take = (TimelineClip)obj;
            if (hasFrames)
            {
                if (take != null)
                {
                    var roi = session.Project.RegionOfInterest;
                    roi.BeginTime = take.BeginTime;
                    roi.Duration = take.Duration;
                    session.RefreshSkeletonPoses(roi.BeginFrame);
                    if (take.MovementDirection.HasValue)
                    {
                        roi.MovementDirection = take.MovementDirection;
                        session.ResetMovementDirectionToCurrentFrame();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a take at time zero lasting a fifth of the takes track's duration, named with the
        /// count plus one (three takes give "NEW TAKE 4"). The number can repeat after deletions.
        /// </summary>
        void AddNewTake()
        {
            if (hasFrames && session.ProjectDescriptor.EnableOtherTracks)
            {
                var takes = session.Takes;
                if (takes != null)
                {
                    var count = takes.Count + 1;
                    var clip = new TimelineClip
                    {
                        BeginTime = TimeSpan.Zero,
                        Duration = TimeSpanHelper.FromSecondsPrecise(takes.Duration.TotalSeconds / 5),
                        Description = "NEW TAKE " + count,
                    };
                    // The new take inherits the region of interest's movement direction when there
                    // is one.
                    if (session?.Project?.RegionOfInterest?.MovementDirection != null)
                    {
                        clip.MovementDirection = session.Project.RegionOfInterest.MovementDirection;
                    }
                    takes.Add(clip);
                    // Brings the new take into view and shows the takes track even if it was
                    // hidden.
                    EnsureFrameVisible(clip.BeginFrame);
                    ShowTakesTrack = true;
                    session.ResetMovementDirectionToCurrentFrame();
                }
            }
        }

        /// <summary>
        /// Replaces the description with the dialog's result. Unlike the other take commands, it
        /// does not check hasFrames.
        /// </summary>
        void RenameTake(object obj)
        {
            var take = (TimelineClip)obj;
            if (take != null)
            {
                take.Description = TextInputDialog.EditText(take.Description);
                session.ResetMovementDirectionToCurrentFrame();
            }
        }

        void DeleteTake(object obj)
        {
            var take = (TimelineClip)obj;
            if (hasFrames)
            {
                if (take != null)
                {
                    session.Takes.Remove(take);
                    session.ResetMovementDirectionToCurrentFrame();
                }
            }
        }

        /// <summary>
        /// Not done while playing or processing. The first take whose inclusive begin..end range
        /// holds the frame is selected; with no match the previous selection stays.
        /// </summary>
        void SelectTakeAtCurrentFrame()
        {
            if (hasFrames && session.Project != null && session.Takes != null && !session.IsPlayingOrProcessing)
            {
                var current = session.FixedCurrentFrame;
                var take = session.Takes.FirstOrDefault(a => a.BeginFrame <= current && current <= a.EndFrame);
                if (take != null)
                {
                    SelectedTake = take;
                }
            }
        }

        /// <summary>
        /// The item index is used both as the frame to show and as the ground-marker index.
        /// </summary>
        void OnGroundMarkerSelected(object sender, SelectionMenu.ItemSelectedEventArgs e)
        {
            if (hasFrames)
            {
                session.CurrentFrame = e.GetItemIndex();
                session.SelectFirstGroundMarker(e.GetItemIndex());
            }
        }

        /// <summary>
        /// A request clears every ground plane. Otherwise only the ground in the given item's frame
        /// is cleared.
        /// </summary>
        void OnGroundMarkerDeleteRequested(object sender, SelectionMenu.ItemSelectedEventArgs e)
        {
            if (hasFrames)
            {
                if (e.GetIsRequest())
                {
                    session.ClearGroundPlanes();
                }
                else
                {
                    session.ClearGroundInFrame(e.GetItemIndex());
                }
            }
        }

        /// <summary>
        /// The custom-pose sources are stored on the hand clip controls, not in this view.
        /// </summary>
        public IClipMenuSource RHandCustomPosesSource
        {
            get => rHandClipControl.GetMenuSource();
            set => rHandClipControl.SetMenuSource(value);
        }

        public IClipMenuSource LHandCustomPosesSource
        {
            get => lHandClipControl.GetMenuSource();
            set => lHandClipControl.SetMenuSource(value);
        }

        /// <summary>
        /// A lazy iterator that builds new MenuItems on every enumeration. Predefined section names
        /// come first; then, if the custom source yields items, a separator and those items tagged
        /// with the selected key frame. It is empty without frames, a handler or a selection.
        /// </summary>
        public IEnumerable<FrameworkElement> MenuItemsForPredefinedRHand
        {
            get
            {
                if (hasFrames && session.RHandKeyFrameHandler != null && SelectedRHandKeyFrame != null)
                {
                    foreach (var pn in session.RHandKeyFrameHandler.GetSectionNames())
                    {
                        // DataContext carries the section name that ApplyPredefinedPose reads back
                        // on click.
                        var item = new MenuItem { Header = pn, DataContext = pn };
                        item.Click += OnRHandPoseMenuItemClick;
                        yield return item;
                    }
                    if (RHandCustomPosesSource != null)
                    {
                        var items = RHandCustomPosesSource.GetMenuItems().ToArray();
                        if (items.Any())
                        {
                            yield return new Separator();
                            foreach (var item in items)
                            {
                                item.Tag = SelectedRHandKeyFrame;
                                yield return item;
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<FrameworkElement> MenuItemsForPredefinedLHand
        {
            get
            {
                if (hasFrames && session.LHandKeyFrameHandler != null && SelectedLHandKeyFrame != null)
                {
                    foreach (var pn in session.LHandKeyFrameHandler.GetSectionNames())
                    {
                        var item = new MenuItem { Header = pn, DataContext = pn };
                        item.Click += OnLHandPoseMenuItemClick;
                        yield return item;
                    }
                    if (LHandCustomPosesSource != null)
                    {
                        var items = LHandCustomPosesSource.GetMenuItems().ToArray();
                        if (items.Any())
                        {
                            yield return new Separator();
                            foreach (var item in items)
                            {
                                item.Tag = SelectedLHandKeyFrame;
                                yield return item;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Its setter is private; it changes only through UpdateSelectedKeyFrames and refreshes the
        /// key-frame commands on change.
        /// </summary>
        public TimelineClip SelectedRHandKeyFrame
        {
            get => selectedRHandKeyFrame;
            private set
            {
                if (value != selectedRHandKeyFrame)
                {
                    selectedRHandKeyFrame = value;
                    RaisePropertyChanged(nameof(SelectedRHandKeyFrame));
                    InvalidateKeyFrameCommands();
                }
            }
        }

        public TimelineClip SelectedLHandKeyFrame
        {
            get => selectedLHandKeyFrame;
            private set
            {
                if (value != selectedLHandKeyFrame)
                {
                    selectedLHandKeyFrame = value;
                    RaisePropertyChanged(nameof(SelectedLHandKeyFrame));
                    InvalidateKeyFrameCommands();
                }
            }
        }

        public ICommand InsertRHandKeyFrameCommand => insertRHandKeyFrameCommand;
        public ICommand InsertLHandKeyFrameCommand => insertLHandKeyFrameCommand;
        public ICommand DeleteKeyFrameCommand => deleteKeyFrameCommand;

        /// <summary>
        /// Creates a right-hand key frame at the current frame and makes the right-hand track
        /// visible.
        /// </summary>
        void InsertRHandKeyFrame()
        {
            if (hasFrames)
            {
                InsertHandKeyFrame(session.RHandKeyFrameHandler, ShowRHandTrackNow);
            }
        }

        bool CanInsertRHandKeyFrame()
        {
            return hasFrames && session.RHandKeyFrameHandler != null && session.RHandKeyFrameHandler.CanCreateClipAtCurrentFrame();
        }

        void InsertLHandKeyFrame()
        {
            if (hasFrames)
            {
                InsertHandKeyFrame(session.LHandKeyFrameHandler, () => { ShowLHandTrack = true; });
            }
        }

        bool CanInsertLHandKeyFrame()
        {
            return hasFrames && session.LHandKeyFrameHandler != null && session.LHandKeyFrameHandler.CanCreateClipAtCurrentFrame();
        }

        /// <summary>
        /// Checks the enable flag and the handler again, scrolls the new key frame's end frame into
        /// view, then runs the follow-up that shows the matching track.
        /// </summary>
        void InsertHandKeyFrame(KeyFrameHandler handler, Action followUp)
        {
            if (session.ProjectDescriptor.EnableOtherTracks && handler.CanCreateClipAtCurrentFrame())
            {
                var keyFrame = handler.CreateClipAtCurrentFrame();
                EnsureFrameVisible(keyFrame.EndFrame);
                followUp.Invoke();
            }
        }

        /// <summary>
        /// Removes the clip from its own Parent, so the same command serves either hand.
        /// </summary>
        void DeleteKeyFrame(object obj)
        {
            var clip = (TimelineClip)obj;
            if (clip != null)
            {
                clip.Parent.Remove(clip);
            }
        }

        void OnHandTrackChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSelectedKeyFrames();
        }

        /// <summary>
        /// Key frames are addressed by their end frame, so selecting a clip moves the session to
        /// it.
        /// </summary>
        void OnHandClipSelected(object sender, TimelineClipControl.ClipEventArgs e)
        {
            if (hasFrames)
            {
                session.CurrentFrame = e.GetClip().EndFrame;
            }
        }

        /// <summary>
        /// The sender's Tag must hold the KeyFrameHandler for that hand. The chosen pose is loaded
        /// into the clip, and the session then moves to its end frame.
        /// </summary>
        void OnHandPoseChosen(object sender, TimelineClipControl.NamedClipEventArgs e)
        {
            if (hasFrames)
            {
                var handler = (KeyFrameHandler)((TimelineClipControl)sender).Tag;
                handler.LoadPoseFromFile(e.GetClip(), e.GetName());
                session.CurrentFrame = e.GetClip().EndFrame;
            }
        }

        /// <summary>
        /// The clicked item's DataContext holds the section name to load into the key frame.
        /// </summary>
        void ApplyPredefinedPose(MenuItem sender, TimelineClip kf, KeyFrameHandler handler)
        {
            string srcName = (string)sender.DataContext;
            handler.LoadPoseFromFile(kf, srcName);
        }

        void InvalidateKeyFrameCommands()
        {
            insertRHandKeyFrameCommand.InvalidateCanExecute();
            insertLHandKeyFrameCommand.InvalidateCanExecute();
            deleteKeyFrameCommand.InvalidateCanExecute();
        }

        /// <summary>
        /// Selections are cleared while playing or processing, or without frames or a project.
        /// </summary>
        void UpdateSelectedKeyFrames()
        {
            if (hasFrames && session.Project != null && !session.IsPlayingOrProcessing)
            {
                SelectedRHandKeyFrame = FindKeyFrameAt(session.RHandKeyFrames, session.FixedCurrentFrame);
                SelectedLHandKeyFrame = FindKeyFrameAt(session.LHandKeyFrames, session.FixedCurrentFrame);
            }
            else
            {
                SelectedRHandKeyFrame = null;
                SelectedLHandKeyFrame = null;
            }
        }

        /// <summary>
        /// A key frame matches when the frame is after its begin and at or before its end: begin 10
        /// and end 20 match frames 11..20 but not 10. More than one match makes SingleOrDefault
        /// throw, and a null track gives null.
        /// </summary>
        static TimelineClip FindKeyFrameAt(TimelineTrack track, int currentFrame)
        {
            return track?.SingleOrDefault(a => a.BeginFrame < currentFrame && currentFrame <= a.EndFrame);
        }

        public Style ScrollButtonsStyle
        {
            get => scrollButtonsStyle;
            set
            {
                if (value != scrollButtonsStyle)
                {
                    scrollButtonsStyle = value;
                    RaisePropertyChanged(nameof(ScrollButtonsStyle));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add => propertyChanged += value;
            remove => propertyChanged -= value;
        }

        /// <summary>
        /// Every notification in this view goes through DelegateHelper with this view as sender.
        /// </summary>
        void RaisePropertyChanged(string propertyName) => DelegateHelper.RaiseEvent(this, propertyChanged, propertyName);

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/App;component/src/app/views/timelineview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Builds a delegate of the requested type bound to this instance for the named handler
        /// method.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal global::System.Delegate CreateEventDelegate(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Called by the markup loader for each connection id as it creates elements. It stores
        /// element fields and attaches the handlers the rest of the class relies on.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                // The view itself: load, resize and DataContext changes drive layout and session
                // refresh.
                case 1:
                    ((TimelineView)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);

                    ((TimelineView)(target)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);

                    ((TimelineView)(target)).DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnDataContextChanged);

                    return;


                case 2:
                    this.rootPanel = ((System.Windows.Controls.DockPanel)(target));
                    return;


                // The two repeat buttons scroll 20 px left or right on each click or repeat.
                case 3:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += (sender, e) =>
                    {
                        this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset - 20);
                    };
                    return;


                case 4:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += (sender, e) =>
                    {
                        this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset + 20);
                    };
                    return;


                case 5:
                    this.scrollViewer = ((System.Windows.Controls.ScrollViewer)(target));

                    // Any scroll changes which frames are visible, so both bounds are announced.
                    this.scrollViewer.ScrollChanged += (sender, e) => { RaisePropertyChanged(nameof(MinVisibleFrame)); RaisePropertyChanged(nameof(MaxVisibleFrame)); };
                    return;


                case 6:
                    this.contextMenu = ((System.Windows.Controls.ContextMenu)(target));

                    // Visibility of the menu is decided on each opening.
                    this.contextMenu.Opened += (sender, e) => { UpdateContextMenuVisibility(); };
                    return;


                case 7:
                    this.firstMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    return;


                case 8:
                    this.secondMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    return;


                case 9:
                    this.frameSlider = ((System.Windows.Controls.Slider)(target));

                    this.frameSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(OnSliderValueChanged);

                    // Starting a thumb drag stops tracking on the session when frames exist.
                    this.frameSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, (System.Windows.Controls.Primitives.DragStartedEventHandler)((o, e) =>
                    {
                        if (hasFrames)
                        {
                            session.StopTracking();
                        }
                    }));

                    return;


                case 10:
                    this.timelinePanel = ((System.Windows.Controls.StackPanel)(target));

                    // The pan handlers sit on the panel, while the move handling is in this
                    // control's OnMouseMove override.
                    this.timelinePanel.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnPanelMouseLeftButtonDown);

                    this.timelinePanel.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnPanelMouseLeftButtonUp);

                    this.timelinePanel.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnPanelSizeChanged);

                    return;


                case 11:
                    this.groundMarkersMenu = ((SelectionMenu)(target));
                    // Selection jumps to a ground marker, and a request deletes ground data.
                    this.groundMarkersMenu.ItemSelected += OnGroundMarkerSelected;
                    this.groundMarkersMenu.ItemRequested += OnGroundMarkerDeleteRequested;
                    return;


                case 12:
                    this.clipMenu = ((TimelineClipMenu)(target));
                    this.clipMenu.SetAsROI += OnTakeActivated;
                    return;


                case 13:
                    this.rHandClipControl = ((TimelineClipControl)(target));

                    return;


                case 14:
                    this.lHandClipControl = ((TimelineClipControl)(target));

                    return;


                // Any other id only marks the content as loaded.
                default:
                    this.contentLoaded = true;
                    return;
            }
        }

        /// <summary>
        /// Mirrors the guard inside AddNewTake, so the command is disabled exactly when it would do
        /// nothing.
        /// </summary>
        bool CanAddNewTake()
        {
            return hasFrames && session.ProjectDescriptor.EnableOtherTracks;
        }

        /// <summary>
        /// Applies the clicked predefined pose to the selected right-hand key frame; the next
        /// handler does the same for the left hand.
        /// </summary>
        void OnRHandPoseMenuItemClick(object sender, RoutedEventArgs e)
        {
            ApplyPredefinedPose((MenuItem)sender, SelectedRHandKeyFrame, session.RHandKeyFrameHandler);
        }

        void OnLHandPoseMenuItemClick(object sender, RoutedEventArgs e)
        {
            ApplyPredefinedPose((MenuItem)sender, SelectedLHandKeyFrame, session.LHandKeyFrameHandler);
        }

        /// <summary>
        /// Follow-up for a right-hand insert; the left-hand insert uses an inline lambda instead.
        /// </summary>
        void ShowRHandTrackNow()
        {
            ShowRHandTrack = true;
        }
    }
}
