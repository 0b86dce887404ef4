/*
 * A WPF timeline control for the CaptureSession found in its DataContext. It shows a frame slider
 * above a horizontally scrollable panel of tracks: strobe, takes, and right- and left-hand key
 * frames. Zooming changes the panel width, which stays between MinWidth (the viewport less the
 * margins) and MaxWidth (10 px per frame), and the scroll offset is adjusted so the point under
 * the mouse or the centre stays in place. Session events lead to Refresh or to frame syncing.
 * Slider moves are pushed to the session later at Background priority, and frame changes from the
 * session are written back to the slider with its handler detached. Commands for editing takes and
 * key frames act on the session's takes track and its hand key-frame handlers, and most of them do
 * nothing when there are no frames.
 */
namespace ActorSetupWizard {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using cytaRia;
    using evveTix.CharacterAnimation;
    using evveTix.MotionCapture.Persistence;
    using zensaNix;

    public sealed partial class TimelineEditor : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// Loaded once per type through LoadCursor. handCursor is shown over the tracks when idle
        /// and grabCursor while a pan drag is in progress.
        /// </summary>
        private static readonly Cursor handCursor = LoadCursor(StringLookup.GetString(-1721253321));
        private static readonly Cursor grabCursor = LoadCursor(StringLookup.GetString(-1721252922));

        /// <summary>
        /// The session bound through DataContext, or null when DataContext is not a CaptureSession.
        /// It is replaced only in OnDataContextChanged.
        /// </summary>
        private CaptureSession session;
        /// <summary>
        /// Recomputed only by UpdateHasFrames from Refresh, so between refreshes it can lag behind
        /// session.FramesCount. Most members check it before touching session, so a missing session
        /// or zero frames turns them into no-ops.
        /// </summary>
        private bool hasFrames;
        private bool showStrobeTrack;
        private bool showTakesTrack;
        private bool showRHandTrack;
        private bool showLHandTrack;
        /// <summary>
        /// The hand tracks whose CollectionChanged is currently subscribed, kept so the next
        /// SubscribeHandTracks can detach exactly these.
        /// </summary>
        private readonly List<TimelineTrack> handTracks = new List<TimelineTrack>();
        /// <summary>
        /// The latest slider frame not yet pushed to the session. Several ValueChanged events
        /// before the dispatcher runs overwrite it, so only the last value is applied.
        /// </summary>
        private int? pendingSliderFrame;
        /// <summary>
        /// Set by a single left click on the tracks and cleared on button up. While true,
        /// OnMouseMove scrolls by the distance moved from panStartX, relative to panStartOffset.
        /// </summary>
        private bool isPanning;
        private double panStartX;
        private double panStartOffset;
        private readonly DelegateCommand zoomInCommand;
        private readonly DelegateCommand zoomOutCommand;
        private readonly DelegateCommand scrollToFrameCommand;
        private TimelineClip selectedTake;
        private readonly DelegateCommand setBeginFrameCommand;
        private readonly DelegateCommand setEndFrameCommand;
        private readonly DelegateCommand setRoiCommand;
        private readonly DelegateCommand addNewTakeCommand;
        private readonly DelegateCommand renameTakeCommand;
        private readonly DelegateCommand deleteTakeCommand;
        private TimelineClip selectedRHandKeyFrame;
        private TimelineClip selectedLHandKeyFrame;
        private readonly DelegateCommand insertRHandKeyFrameCommand;
        private readonly DelegateCommand insertLHandKeyFrameCommand;
        private readonly DelegateCommand deleteKeyFrameCommand;
        private Style scrollButtonsStyle;

        public TimelineEditor() {
            InitializeComponent();
            tracksPanel.Cursor = handCursor;
            // The context menu opens in its own popup outside this control's tree. Giving it this
            // control's name scope lets names used inside the menu resolve against the control's
            // named elements.
            NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            // The take commands get the clip as the command parameter and are enabled only when
            // one is passed.
            setBeginFrameCommand = new DelegateCommand(SetBeginFrameToCurrent, take => take != null);
            setEndFrameCommand = new DelegateCommand(SetEndFrameToCurrent, take => take != null);
            setRoiCommand = new DelegateCommand(SetRoiToTake, take => take != null);
            // The && stops before session is dereferenced when there are no frames, and without
            // frames session can be null.
            addNewTakeCommand = new DelegateCommand(AddNewTake, () => hasFrames && session.ProjectDescriptor.EnableOtherTracks);
            renameTakeCommand = new DelegateCommand(RenameTake, take => take != null);
            deleteTakeCommand = new DelegateCommand(DeleteTake, take => take != null);
            // The right-hand insert is written inline here, while the left-hand insert uses
            // InsertLHandKeyFrame. Both reach InsertKeyFrame in the same way.
            insertRHandKeyFrameCommand = new DelegateCommand(() => {
                if (hasFrames) {
                    InsertKeyFrame(session.RHandKeyFrameHandler, OnRHandKeyFrameInserted);
                }
            }, CanInsertRHandKeyFrame);
            insertLHandKeyFrameCommand = new DelegateCommand(InsertLHandKeyFrame, CanInsertLHandKeyFrame);
            deleteKeyFrameCommand = new DelegateCommand(DeleteKeyFrame, keyFrame => keyFrame != null);
            zoomInCommand = new DelegateCommand(ZoomIn, null);
            zoomOutCommand = new DelegateCommand(ZoomOut, null);
            // Only boxed int parameters scroll, so a parameter of any other type, such as a string
            // from markup, is ignored.
            scrollToFrameCommand = new DelegateCommand(frame => {
                if (frame is int) {
                    ScrollToFrame((int)frame);
                }
            }, null);
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // The slider's Track template part is looked up by name, which works only after the
            // template is applied, hence Loaded. The tracks panel gets half the thumb width as its
            // left and right margin so that frame 0 and the last frame line up with the thumb's
            // centre at either end. For example, an 11 px thumb gives 5.5 px on each side.
            double thumbWidth = ((Track)frameSlider.Template.FindName(StringLookup.GetString(-1721252911), frameSlider)).Thumb.ActualWidth;
            tracksPanel.Margin = new Thickness(thumbWidth / 2d, 0d, thumbWidth / 2d, 0d);
            // The margins just changed, and MinWidth is derived from them.
            UpdateMinWidth();
        }

        private void OnControlSizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateMinWidth();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            CaptureSession oldSession = e.OldValue as CaptureSession;
            // The old session is detached first so it no longer calls Refresh on this control
            // after the switch.
            if (oldSession != null) {
                oldSession.RemoveProjectChangedHandler(OnSessionProjectChanged);
                oldSession.PropertyChanged -= OnSessionPropertyChanged;
            }
            session = e.NewValue as CaptureSession;
            if (session != null) {
                session.AddProjectChangedHandler(OnSessionProjectChanged);
                session.PropertyChanged += OnSessionPropertyChanged;
            }
            // Runs even when the new session is null, so the ticks, widths and command states drop
            // to their empty state.
            Refresh();
        }

        private void OnSessionProjectChanged(object sender, EventArgs e) {
            Refresh();
        }

        private void Refresh() {
            UpdateHasFrames();
            // Resets the zoom to fit: the panel goes back to its minimum width before MaxWidth is
            // recomputed for the new frame count.
            tracksPanel.Width = tracksPanel.MinWidth;
            UpdateMaxWidth();
            UpdateTicks();
            // The same two notifications that OnScrollChanged raises, since resetting the width
            // changes what they report.
            OnPropertyChanged(StringLookup.GetString(-1721252894));
            OnPropertyChanged(StringLookup.GetString(-1721252872));
            if (hasFrames) {
                // The project calls this delegate while a clip edge is dragged. The candidate
                // starts at the playhead (session.Position), then region-of-interest edges and
                // snap targets compete, and the nearest wins. The snapped time is used only within
                // a threshold; otherwise the raw time is returned. hasFrames is checked again
                // because the delegate outlives this call.
                session.Project.SnapTimeFunc = (clip, isBegin, time) => {
                    if (hasFrames) {
                        TimeSpan snapped = session.Position;
                        snapped = SnapTime(isBegin, clip, time, snapped, session.Project.RegionOfInterest);
                        snapped = SnapTime(isBegin, clip, time, snapped, session.Project.GetSnapTargets());
                        // The threshold is the time covered by 10 pixels at the current zoom. For
                        // example, a 60 s session on a 1200 px panel gives 60 × 10 / 1200 = 0.5 s.
                        double threshold = session.Duration.TotalSeconds * 10d / tracksPanel.ActualWidth;
                        if (Math.Abs((time - snapped).TotalSeconds) < threshold) {
                            return snapped;
                        }
                        return time;
                    }
                    return time;
                };
            }
            // This must run after UpdateHasFrames, because it attaches tracks only when there are
            // frames.
            SubscribeHandTracks();
            UpdateTracks();
            // Frame availability and the project may have changed, so each enabled state is
            // re-evaluated.
            setBeginFrameCommand.InvalidateCanExecute();
            setEndFrameCommand.InvalidateCanExecute();
            setRoiCommand.InvalidateCanExecute();
            addNewTakeCommand.InvalidateCanExecute();
            renameTakeCommand.InvalidateCanExecute();
            deleteTakeCommand.InvalidateCanExecute();
            insertRHandKeyFrameCommand.InvalidateCanExecute();
            insertLHandKeyFrameCommand.InvalidateCanExecute();
            // Made visible again here. UpdateContextMenuVisibility collapses it when it opens with
            // nothing to show.
            contextMenu.Visibility = Visibility.Visible;
        }

        private void SubscribeHandTracks() {
            // Detaching every earlier track first stops handlers from stacking up when Refresh
            // runs again for the same project.
            foreach (TimelineTrack track in handTracks) {
                track.CollectionChanged -= OnHandTrackCollectionChanged;
            }
            handTracks.Clear();
            if (hasFrames) {
                // For each character, the right and left tracks that are not null are attached and
                // remembered.
                foreach (CharacterHeader character in session.Project.GetCharacters()) {
                    if (character.RHandTrack != null) {
                        character.RHandTrack.CollectionChanged += OnHandTrackCollectionChanged;
                        handTracks.Add(character.RHandTrack);
                    }
                    if (character.LHandTrack != null) {
                        character.LHandTrack.CollectionChanged += OnHandTrackCollectionChanged;
                        handTracks.Add(character.LHandTrack);
                    }
                }
            }
        }

        private void UpdateTracks() {
            if (session != null) {
                IValueConverter converter;
                // With more than one character, the titles are bound to a property of this control
                // through a shared converter, using a different format for each hand. With a
                // single character, fixed titles are used.
                if (session.CharacterCount > 1) {
                    converter = (IValueConverter)FindResource(StringLookup.GetString(-1721252970));
                    rHandTrack.SetBinding(HandTrackControl.TitleProperty, new Binding {
                        Path = new PropertyPath(StringLookup.GetString(-1721252966)),
                        Source = this,
                        StringFormat = StringLookup.GetString(-1721253053),
                        Converter = converter
                    });
                    lHandTrack.SetBinding(HandTrackControl.TitleProperty, new Binding {
                        Path = new PropertyPath(StringLookup.GetString(-1721252966)),
                        Source = this,
                        StringFormat = StringLookup.GetString(-1721253023),
                        Converter = converter
                    });
                } else {
                    rHandTrack.Title = StringLookup.GetString(-1721253114);
                    lHandTrack.Title = StringLookup.GetString(-1721253097);
                }
                ShowStrobeTrack = session.ProjectDescriptor.IsStrobeTrackEnabled();
                ShowTakesTrack = session.ProjectDescriptor.EnableOtherTracks;
                // Both hand tracks are shown together whenever other tracks are enabled and either
                // hand has a key frame. For example, right-hand key frames alone still show the
                // left track.
                bool showHandTracks = session.ProjectDescriptor.EnableOtherTracks && (session.RHandKeyFrames.Any() || session.LHandKeyFrames.Any());
                ShowRHandTrack = ShowLHandTrack = showHandTracks;
                OnPropertyChanged(StringLookup.GetString(-1721253081));
            }
        }

        private void UpdateContextMenuVisibility() {
            // If every item is hidden, the menu is collapsed so that a right-click does not open
            // an empty menu.
            bool anyItemVisible = contextMenu.Items.Cast<FrameworkElement>().Any(item => item.Visibility == Visibility.Visible);
            contextMenu.Visibility = anyItemVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // The session may raise this off the UI thread. The call is then re-posted to the
            // dispatcher and returned from, so the body below always runs on the UI thread.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(() => OnSessionPropertyChanged(sender, e)));
                return;
            }
            string propertyName = e.PropertyName;
            if (propertyName == StringLookup.GetString(-1721253486)) {
                // The strobe flags can only turn the strobe track on here. Nothing in this handler
                // hides it.
                if (hasFrames && session.ShowStrobe) {
                    ShowStrobeTrack = true;
                }
            } else if (propertyName == StringLookup.GetString(-1721253469)) {
                if (hasFrames && session.ShowExtraStrobe) {
                    ShowStrobeTrack = true;
                }
            } else if (propertyName == StringLookup.GetString(-1721253061) || propertyName == StringLookup.GetString(-1721250605)) {
                UpdateSliderValue();
                SelectTakeAtCurrentFrame();
                UpdateSelectedKeyFrames();
                InvalidateKeyFrameCommands();
            } else if (propertyName == StringLookup.GetString(-1721250569)) {
                // Only the key-frame selection and command state are refreshed. The slider and
                // take selection are left alone.
                UpdateSelectedKeyFrames();
                InvalidateKeyFrameCommands();
            }
        }

        private void UpdateHasFrames() {
            hasFrames = session != null && session.FramesCount > 0;
        }

        public bool ShowStrobeTrack {
            get { return showStrobeTrack; }
            set {
                // Like the other visibility properties, this notifies only on a real change, so
                // repeated assignments from UpdateTracks raise nothing.
                if (value != showStrobeTrack) {
                    showStrobeTrack = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250668));
                }
            }
        }

        public bool ShowTakesTrack {
            get { return showTakesTrack; }
            set {
                if (value != showTakesTrack) {
                    showTakesTrack = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250654));
                }
            }
        }

        public bool ShowRHandTrack {
            get { return showRHandTrack; }
            set {
                if (value != showRHandTrack) {
                    showRHandTrack = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250625));
                }
            }
        }

        public int FramesCount {
            get {
                // Reads the session directly rather than hasFrames, so the value is current even
                // before the next Refresh.
                if (session == null) {
                    return 0;
                }
                return session.FramesCount;
            }
        }

        public bool ShowLHandTrack {
            get { return showLHandTrack; }
            set {
                if (value != showLHandTrack) {
                    showLHandTrack = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250732));
                }
            }
        }

        public bool ShowGroundPointsTrack {
            get {
                // False when there are no frames or no descriptor. Otherwise true only when the
                // descriptor's marker-calibration tab is Visible.
                if (!hasFrames) {
                    return false;
                }
                if (session.ProjectDescriptor == null) {
                    return false;
                }
                return session.ProjectDescriptor.MarkerCalibrationTabVisibility == Visibility.Visible;
            }
        }

        private void OnContextMenuOpened(object sender, RoutedEventArgs e) {
            UpdateContextMenuVisibility();
        }

        /// <summary>
        /// Runs each clip of the track through the clip overload, carrying the best candidate
        /// forward. A null track leaves best unchanged.
        /// </summary>
        private TimeSpan SnapTime(bool isBegin, TimelineClip movingClip, TimeSpan time, TimeSpan best, TimelineTrack track) {
            if (track != null) {
                foreach (TimelineClip clip in track) {
                    best = SnapTime(isBegin, movingClip, time, best, clip);
                }
            }
            return best;
        }

        /// <summary>
        /// The moving clip is skipped so it never snaps to its own edges. A begin edge targets the
        /// other clip's begin and the frame after its end; an end edge targets the frame before its
        /// begin and its end. This way clips abut without overlapping. For example, with 1/30 s
        /// frames and another clip starting at 2.0 s, an end edge can snap to about 1.967 s.
        /// </summary>
        private TimeSpan SnapTime(bool isBegin, TimelineClip movingClip, TimeSpan time, TimeSpan best, TimelineClip clip) {
            if (clip != null && clip != movingClip) {
                if (isBegin) {
                    best = GetCloser(time, best, clip.BeginTime);
                    best = GetCloser(time, best, clip.EndTime + clip.TimePerFrame);
                } else {
                    best = GetCloser(time, best, clip.BeginTime - clip.TimePerFrame);
                    best = GetCloser(time, best, clip.EndTime);
                }
            }
            return best;
        }

        private TimeSpan GetCloser(TimeSpan time, TimeSpan first, TimeSpan second) {
            long firstDistance = Math.Abs(time.Ticks - first.Ticks);
            long secondDistance = Math.Abs(time.Ticks - second.Ticks);
            // On equal distances the existing best (first) is kept, so candidates checked earlier
            // win ties.
            if (firstDistance <= secondDistance) {
                return first;
            }
            return second;
        }

        public void AddDragStartedHandler(DragStartedEventHandler handler) {
            // The drag events are raised by the slider's thumb and reach the slider as routed
            // events, so callers can observe drags without access to the template.
            frameSlider.AddHandler(Thumb.DragStartedEvent, handler);
        }

        public void RemoveDragStartedHandler(DragStartedEventHandler handler) {
            frameSlider.RemoveHandler(Thumb.DragStartedEvent, handler);
        }

        public void AddDragCompletedHandler(DragCompletedEventHandler handler) {
            frameSlider.AddHandler(Thumb.DragCompletedEvent, handler);
        }

        public void RemoveDragCompletedHandler(DragCompletedEventHandler handler) {
            frameSlider.RemoveHandler(Thumb.DragCompletedEvent, handler);
        }

        public void AddValueChangedHandler(RoutedPropertyChangedEventHandler<double> handler) {
            frameSlider.ValueChanged += handler;
        }

        public void RemoveValueChangedHandler(RoutedPropertyChangedEventHandler<double> handler) {
            frameSlider.ValueChanged -= handler;
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // The double value is truncated to a frame. The session is updated later at Background
            // priority, after pending input and rendering work, so a fast drag does not push every
            // intermediate frame.
            pendingSliderFrame = (int)frameSlider.Value;
            Dispatcher.BeginInvoke(new Action(ApplyPendingSliderFrame), DispatcherPriority.Background);
        }

        private void OnSliderDragStarted(object sender, DragStartedEventArgs e) {
            if (hasFrames) {
                session.BeginFrameDrag();
            }
        }

        /// <summary>
        /// Each queued call clears the pending frame, so when several calls are queued during a
        /// burst, the first applies the latest value and the rest find null and do nothing.
        /// PrepareFrameChange runs only when the frame actually differs.
        /// </summary>
        private void ApplyPendingSliderFrame() {
            if (hasFrames && pendingSliderFrame.HasValue) {
                if (session.FixedCurrentFrame != pendingSliderFrame) {
                    session.PrepareFrameChange();
                    session.FixedCurrentFrame = pendingSliderFrame.Value;
                }
            }
            pendingSliderFrame = null;
        }

        private void UpdateSliderValue() {
            if (hasFrames) {
                // The handler is detached while the value is written so a session-driven change
                // does not loop back into ApplyPendingSliderFrame.
                frameSlider.ValueChanged -= OnSliderValueChanged;
                frameSlider.Value = session.FixedCurrentFrame;
                frameSlider.ValueChanged += OnSliderValueChanged;
            }
        }

        private void UpdateTicks() {
            if (hasFrames) {
                frameSlider.TickFrequency = GetTickFrequency();
                frameSlider.TickPlacement = TickPlacement.BottomRight;
                return;
            }
            frameSlider.TickPlacement = TickPlacement.None;
        }

        private int GetTickFrequency() {
            // Aims for about one tick every 30 px and rounds up to 2, 2.5, 5 or 10 times a power
            // of ten, with a minimum of 10 frames. For example, 9000 frames on 900 px gives 300
            // frames per tick: the order is 2.48, the scale is 100 and the mantissa is 3, so the
            // result is 500.
            double framesPerTick = 30d * session.FramesCount / tracksPanel.ActualWidth;
            double order = Math.Log10(framesPerTick);
            if (order < 1d) {
                return 10;
            }
            double scale = Math.Pow(10d, Math.Floor(order));
            double mantissa = framesPerTick / scale;
            if (mantissa < 2d) {
                return (int)Math.Round(2d * scale);
            }
            if (mantissa < 2.5) {
                return (int)Math.Round(2.5 * scale);
            }
            if (mantissa < 5d) {
                return (int)Math.Round(5d * scale);
            }
            return (int)Math.Round(10d * scale);
        }

        /// <summary>
        /// The frame under the viewport's left edge, clamped to a valid frame, or 0 without frames.
        /// MaxVisibleFrame does the same for the right edge.
        /// </summary>
        public int MinVisibleFrame {
            get {
                if (!hasFrames) {
                    return 0;
                }
                return GetFrameAt(0d);
            }
        }

        public int MaxVisibleFrame {
            get {
                if (!hasFrames) {
                    return 0;
                }
                return GetFrameAt(scrollViewer.ActualWidth);
            }
        }

        public ICommand ZoomInCommand {
            get { return zoomInCommand; }
        }

        public ICommand ZoomOutCommand {
            get { return zoomOutCommand; }
        }

        public ICommand ScrollToFrameCommand {
            get { return scrollToFrameCommand; }
        }

        public void ScrollToStart() {
            scrollViewer.ScrollToLeftEnd();
        }

        public void ScrollToEnd() {
            scrollViewer.ScrollToRightEnd();
        }

        public void ScrollToFrame(int frame) {
            if (hasFrames && frame >= 0 && frame < session.FramesCount) {
                // GetFramePosition is relative to the viewport, so adding it to the current offset
                // and subtracting half the viewport centres the frame. For example, offset 400, a
                // frame at x = 100 and a 600 px viewport give 400 + 100 − 300 = 200. Frames
                // outside 0..FramesCount−1 are ignored.
                double position = GetFramePosition(frame);
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + position - 0.5 * scrollViewer.ActualWidth);
            }
        }

        public void EnsureFrameVisible(int frame) {
            if (hasFrames) {
                // Scrolls only when the frame is outside the visible range, so a frame already on
                // screen does not jump to the centre.
                if (frame < MinVisibleFrame || MaxVisibleFrame < frame) {
                    ScrollToFrame(frame);
                }
            }
        }

        public void ZoomIn() {
            if (hasFrames) {
                // Zooms about the viewport centre. ZoomOut's factor of 2/3 undoes this 1.5
                // exactly, unless MinWidth or MaxWidth clamped the width.
                ZoomAt(0.5 * scrollViewer.ActualWidth, 1.5);
            }
        }

        public void ZoomOut() {
            if (hasFrames) {
                ZoomAt(0.5 * scrollViewer.ActualWidth, 0.6666666666666666);
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            base.OnPreviewMouseWheel(e);
            double x = e.GetPosition(scrollViewer).X;
            // Each wheel unit adds 10 px of width. For example, a 1000 px panel and a delta of 120
            // give (1000 + 1200) / 1000 = 2.2. A delta of −120 gives −0.2, and ZoomAt clamps the
            // resulting negative width to MinWidth.
            double factor = (tracksPanel.ActualWidth + 10d * e.Delta) / tracksPanel.ActualWidth;
            ZoomAt(x, factor);
            // Marking the event handled stops the scroll viewer from also scrolling on the same
            // wheel turn.
            e.Handled = true;
        }

        private void OnTracksSizeChanged(object sender, SizeChangedEventArgs e) {
            // The tick spacing depends on the panel's actual width, so it is recomputed after
            // every resize or zoom.
            UpdateTicks();
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e) {
            // Scrolling shifts the visible range, so the same two notifications as in Refresh are
            // raised.
            OnPropertyChanged(StringLookup.GetString(-1721252894));
            OnPropertyChanged(StringLookup.GetString(-1721252872));
        }

        private void OnTracksMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Clicks already handled lower down are ignored. A double click centres the current
            // frame, and a single click starts a pan.
            if (!e.Handled) {
                if (e.ClickCount == 2) {
                    if (session != null && session.FramesCount > 0) {
                        ScrollToFrame(session.CurrentFrame);
                        e.Handled = true;
                    }
                } else {
                    isPanning = true;
                    panStartX = e.GetPosition(this).X;
                    panStartOffset = scrollViewer.HorizontalOffset;
                    // Capturing the mouse keeps move and button-up events arriving even when the
                    // pointer leaves the panel, so panning always ends in
                    // OnTracksMouseLeftButtonUp.
                    tracksPanel.CaptureMouse();
                    tracksPanel.Cursor = grabCursor;
                    e.Handled = true;
                }
            }
        }

        private void OnTracksMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (isPanning) {
                isPanning = false;
                tracksPanel.Cursor = handCursor;
                tracksPanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            if (isPanning) {
                // Dragging left scrolls right: the new offset is the start offset plus the
                // distance moved left, kept between 0 and the extent less the viewport. For
                // example, from offset 100, moving 30 px left gives 130.
                double offset = Math.Min(Math.Max(panStartOffset + panStartX - e.GetPosition(this).X, 0d), scrollViewer.ExtentWidth - scrollViewer.ViewportWidth);
                scrollViewer.ScrollToHorizontalOffset(offset);
            }
            base.OnMouseMove(e);
        }

        private void OnScrollLeftClick(object sender, RoutedEventArgs e) {
            // Scrolls by a fixed 20 px per click. The right button does the same in the other
            // direction.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 20d);
        }

        private void OnScrollRightClick(object sender, RoutedEventArgs e) {
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 20d);
        }

        private void ZoomAt(double x, double factor) {
            // The content fraction under x is taken before the width changes, and the new offset
            // puts that fraction back under x. Width is used rather than ActualWidth because the
            // new size is not laid out yet. For example, offset 0, margin 5, x = 305 and width 600
            // give 0.5; at 900 px the offset becomes 450 − 305 + 5 = 150.
            double relativePosition = GetRelativePosition(x);
            tracksPanel.Width = Math.Min(Math.Max(tracksPanel.ActualWidth * factor, tracksPanel.MinWidth), tracksPanel.MaxWidth);
            scrollViewer.ScrollToHorizontalOffset(relativePosition * tracksPanel.Width - x + tracksPanel.Margin.Left);
        }

        private int GetFrameAt(double x) {
            if (!hasFrames) {
                return -1;
            }
            double relativePosition = GetRelativePosition(x);
            // Floors the relative position times the frame count and clamps it to 0..count−1. For
            // example, 100 frames at 0.255 gives frame 25. Returns −1 without frames.
            return Math.Min(Math.Max((int)Math.Floor(session.FramesCount * relativePosition), 0), session.FramesCount - 1);
        }

        private double GetFramePosition(int frame) {
            if (!hasFrames) {
                return double.NaN;
            }
            // The inverse of GetFrameAt: the left edge of the frame's slot in viewport
            // coordinates, or NaN without frames.
            return (double)frame / session.FramesCount * tracksPanel.ActualWidth - scrollViewer.HorizontalOffset + tracksPanel.Margin.Left;
        }

        private double GetRelativePosition(double x) {
            // Gives 0 at the panel content's left edge and 1 at its right edge, and falls outside
            // that range for points beyond the content.
            return (scrollViewer.HorizontalOffset + x - tracksPanel.Margin.Left) / tracksPanel.ActualWidth;
        }

        private void UpdateMinWidth() {
            // Fully zoomed out, the panel exactly fills the viewport between its margins.
            double minWidth = scrollViewer.ActualWidth - tracksPanel.Margin.Left - tracksPanel.Margin.Right;
            tracksPanel.MinWidth = minWidth;
            UpdateMaxWidth();
        }

        private void UpdateMaxWidth() {
            // Allows 10 px per frame at most, so 500 frames allow 5000 px. Without a session it
            // falls back to MinWidth, so zooming cannot grow the panel.
            double maxWidth = session != null ? 10d * session.FramesCount : 0d;
            tracksPanel.MaxWidth = Math.Max(tracksPanel.MinWidth, maxWidth);
            OnPropertyChanged(StringLookup.GetString(-1721245701));
        }

        private static Cursor LoadCursor(string name) {
            // Appends a fixed suffix to the name and creates the cursor from the embedded resource
            // stream, which is disposed once the cursor exists.
            using (Stream stream = ResourceLoader2.GetResourceStream(name + StringLookup.GetString(-1721250719))) {
                Cursor cursor = new Cursor(stream);
                stream.Close();
                return cursor;
            }
        }

        public IList ExportMenuItems {
            get { return takeListControl.GetExportMenuItems(); }
        }

        public TimelineClip SelectedTake {
            get { return selectedTake; }
            set {
                // Setting a different take re-evaluates every command that depends on the selected
                // take.
                if (value != selectedTake) {
                    selectedTake = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250700));
                    setBeginFrameCommand.InvalidateCanExecute();
                    setEndFrameCommand.InvalidateCanExecute();
                    setRoiCommand.InvalidateCanExecute();
                    renameTakeCommand.InvalidateCanExecute();
                    deleteTakeCommand.InvalidateCanExecute();
                }
            }
        }

        public ICommand SetBeginFrameToCurrentCommand {
            get { return setBeginFrameCommand; }
        }

        public ICommand SetEndFrameToCurrentCommand {
            get { return setEndFrameCommand; }
        }

        public ICommand SetRoiToTakeCommand {
            get { return setRoiCommand; }
        }

        public ICommand AddNewTakeCommand {
            get { return addNewTakeCommand; }
        }

        public ICommand RenameTakeCommand {
            get { return renameTakeCommand; }
        }

        public ICommand DeleteTakeCommand {
            get { return deleteTakeCommand; }
        }

        private void SetBeginFrameToCurrent(object parameter) {
            if (hasFrames) {
                TimelineClip take = (TimelineClip)parameter;
                if (take != null) {
                    // Uses CurrentFrame rather than FixedCurrentFrame, the frame that take
                    // selection and key-frame selection use.
                    take.SetBeginFrame(session.CurrentFrame);
                }
            }
        }

        private void SetEndFrameToCurrent(object parameter) {
            if (hasFrames) {
                TimelineClip take = (TimelineClip)parameter;
                if (take != null) {
                    take.SetEndFrame(session.CurrentFrame);
                }
            }
        }

        private void OnTakeDoubleClick(object sender, RoutedEventArgs e) {
            if (hasFrames) {
                TimelineClip take = e.OriginalSource as TimelineClip;
                if (take != null) {
                    // Double-clicking a take does the same as the Set ROI command.
                    SetRoiToTake(take);
                }
            }
        }

        private void SetRoiToTake(object parameter) {
            TimelineClip take = (TimelineClip)parameter;
            if (hasFrames) {
                if (take != null) {
                    // The region of interest is edited in place: its begin and duration are copied
                    // from the take, and the playhead then jumps to its new begin frame.
                    TimelineClip regionOfInterest = session.Project.RegionOfInterest;
                    regionOfInterest.BeginTime = take.BeginTime;
                    regionOfInterest.Duration = take.Duration;
                    session.JumpToFrame(regionOfInterest.BeginFrame);
                }
            }
        }

        private void AddNewTake() {
            // The new take starts at zero, lasts a fifth of the takes track's duration, and its
            // name ends with count + 1. For example, 4 takes over 100 s give take 5, lasting 20 s.
            // The takes track is then scrolled into view and shown.
            if (hasFrames && session.ProjectDescriptor.EnableOtherTracks) {
                TimelineTrack takes = session.Takes;
                if (takes != null) {
                    int takeNumber = takes.Count + 1;
                    TimelineClip take = new TimelineClip { BeginTime = TimeSpan.Zero };
                    take.Duration = TimeSpanHelper.FromSecondsPrecise(takes.Duration.TotalSeconds / 5d);
                    take.Description = StringLookup.GetString(-1721250809) + takeNumber.ToString();
                    takes.Add(take);
                    EnsureFrameVisible(take.BeginFrame);
                    ShowTakesTrack = true;
                }
            }
        }

        private void RenameTake(object parameter) {
            TimelineClip take = (TimelineClip)parameter;
            if (take != null) {
                // The description is replaced with whatever TakeNameFormatter.EditName returns.
                // There is no frame check here.
                take.Description = TakeNameFormatter.EditName(take.Description);
            }
        }

        private void DeleteTake(object parameter) {
            TimelineClip take = (TimelineClip)parameter;
            if (hasFrames) {
                if (take != null) {
                    session.Takes.Remove(take);
                }
            }
        }

        private void SelectTakeAtCurrentFrame() {
            // Skipped during playback or processing. The first take whose inclusive frame range
            // contains the frame is selected. If no take matches, the previous selection is kept
            // rather than cleared.
            if (hasFrames && session.Project != null && session.Takes != null && !session.IsPlayingOrProcessing) {
                int frame = session.FixedCurrentFrame;
                TimelineClip take = session.Takes.FirstOrDefault(t => t.BeginFrame <= frame && frame <= t.EndFrame);
                if (take != null) {
                    SelectedTake = take;
                }
            }
        }

        private void OnStrobeFrameClicked(object sender, PlaybackControl.PlaybackEventArgs e) {
            if (hasFrames) {
                session.CurrentFrame = e.GetFrame();
            }
        }

        private void OnStrobeFrameToggled(object sender, PlaybackControl.PlaybackEventArgs e) {
            if (hasFrames) {
                // A reset event clears the strobe frame. Any other event sets it to the event's
                // frame.
                if (e.IsReset()) {
                    session.ResetStrobeFrame();
                    return;
                }
                session.SetStrobeFrame(e.GetFrame());
            }
        }

        /// <summary>
        /// Stored on the hand track controls themselves, not in this class.
        /// </summary>
        public CustomPoseSource RHandCustomPosesSource {
            get { return rHandTrack.GetCustomPosesSource(); }
            set { rHandTrack.SetCustomPosesSource(value); }
        }

        public CustomPoseSource LHandCustomPosesSource {
            get { return lHandTrack.GetCustomPosesSource(); }
            set { lHandTrack.SetCustomPosesSource(value); }
        }

        public IEnumerable<FrameworkElement> MenuItemsForPredefinedRHand {
            // A lazy iterator, so every enumeration builds new menu items and attaches new click
            // handlers. It yields the predefined poses, then, only when the custom source has
            // items, a separator and the custom items tagged with the selected key frame. It
            // yields nothing without frames, a handler or a selected key frame.
            get {
                if (!hasFrames || session.RHandKeyFrameHandler == null || SelectedRHandKeyFrame == null) {
                    yield break;
                }
                foreach (string poseName in session.RHandKeyFrameHandler.GetPredefinedPoseNames()) {
                    MenuItem menuItem = new MenuItem { Header = poseName, DataContext = poseName };
                    menuItem.Click += OnRHandPoseMenuItemClick;
                    yield return menuItem;
                }
                if (RHandCustomPosesSource == null) {
                    yield break;
                }
                MenuItem[] customItems = RHandCustomPosesSource.GetMenuItems().ToArray();
                if (!ArrayHelper.HasItems(customItems)) {
                    yield break;
                }
                yield return new Separator();
                foreach (MenuItem customItem in customItems) {
                    customItem.Tag = SelectedRHandKeyFrame;
                    yield return customItem;
                }
            }
        }

        public IEnumerable<FrameworkElement> MenuItemsForPredefinedLHand {
            // Mirrors MenuItemsForPredefinedRHand for the left hand, using its own handler, custom
            // source and selected key frame.
            get {
                if (!hasFrames || session.LHandKeyFrameHandler == null || SelectedLHandKeyFrame == null) {
                    yield break;
                }
                foreach (string poseName in session.LHandKeyFrameHandler.GetPredefinedPoseNames()) {
                    MenuItem menuItem = new MenuItem { Header = poseName, DataContext = poseName };
                    menuItem.Click += OnLHandPoseMenuItemClick;
                    yield return menuItem;
                }
                if (LHandCustomPosesSource == null) {
                    yield break;
                }
                MenuItem[] customItems = LHandCustomPosesSource.GetMenuItems().ToArray();
                if (!ArrayHelper.HasItems(customItems)) {
                    yield break;
                }
                yield return new Separator();
                foreach (MenuItem customItem in customItems) {
                    customItem.Tag = SelectedLHandKeyFrame;
                    yield return customItem;
                }
            }
        }

        public TimelineClip SelectedRHandKeyFrame {
            get { return selectedRHandKeyFrame; }
            // Set only from UpdateSelectedKeyFrames. A change re-evaluates the insert and delete
            // key-frame commands.
            private set {
                if (value != selectedRHandKeyFrame) {
                    selectedRHandKeyFrame = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250805));
                    InvalidateKeyFrameCommands();
                }
            }
        }

        public TimelineClip SelectedLHandKeyFrame {
            get { return selectedLHandKeyFrame; }
            private set {
                if (value != selectedLHandKeyFrame) {
                    selectedLHandKeyFrame = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250769));
                    InvalidateKeyFrameCommands();
                }
            }
        }

        public ICommand InsertRHandKeyFrameCommand {
            get { return insertRHandKeyFrameCommand; }
        }

        public ICommand InsertLHandKeyFrameCommand {
            get { return insertLHandKeyFrameCommand; }
        }

        public ICommand DeleteKeyFrameCommand {
            get { return deleteKeyFrameCommand; }
        }

        private bool CanInsertRHandKeyFrame() {
            // False without frames or without a right-hand handler. Otherwise the handler decides.
            if (!hasFrames || session.RHandKeyFrameHandler == null) {
                return false;
            }
            return session.RHandKeyFrameHandler.CanInsertKeyFrame();
        }

        private void InsertLHandKeyFrame() {
            if (hasFrames) {
                InsertKeyFrame(session.LHandKeyFrameHandler, OnLHandKeyFrameInserted);
            }
        }

        private bool CanInsertLHandKeyFrame() {
            if (!hasFrames || session.LHandKeyFrameHandler == null) {
                return false;
            }
            return session.LHandKeyFrameHandler.CanInsertKeyFrame();
        }

        private void InsertKeyFrame(KeyFrameHandler handler, Action onInserted) {
            // EnableOtherTracks and the handler are checked again here, because Execute can run
            // without a prior CanExecute check. After inserting, the view scrolls to the key
            // frame's end frame and the callback shows that hand's track.
            if (session.ProjectDescriptor.EnableOtherTracks && handler.CanInsertKeyFrame()) {
                TimelineClip keyFrame = handler.InsertKeyFrame();
                EnsureFrameVisible(keyFrame.EndFrame);
                onInserted();
            }
        }

        private void DeleteKeyFrame(object parameter) {
            TimelineClip keyFrame = (TimelineClip)parameter;
            if (keyFrame != null) {
                // Removing the key frame from its parent track raises that track's
                // CollectionChanged, which reselects key frames through
                // OnHandTrackCollectionChanged.
                keyFrame.Parent.Remove(keyFrame);
            }
        }

        private void OnHandTrackCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            UpdateSelectedKeyFrames();
        }

        private void OnHandKeyFrameClicked(object sender, HandTrackControl.KeyFrameEventArgs e) {
            if (hasFrames) {
                // Clicking a key frame moves the current frame to the key frame's end frame.
                session.CurrentFrame = e.GetKeyFrame().EndFrame;
            }
        }

        private void OnHandKeyFrameMoved(object sender, HandTrackControl.KeyFrameMoveEventArgs e) {
            if (hasFrames) {
                // Each hand track control carries its KeyFrameHandler in Tag. The dropped pose is
                // applied to the key frame, and then the key frame's end frame becomes current.
                KeyFrameHandler handler = (KeyFrameHandler)((HandTrackControl)sender).Tag;
                handler.ApplyPose(e.GetKeyFrame(), e.GetPoseName());
                session.CurrentFrame = e.GetKeyFrame().EndFrame;
            }
        }

        private void ApplyPoseFromMenuItem(MenuItem menuItem, TimelineClip keyFrame, KeyFrameHandler handler) {
            // The pose name is the menu item's DataContext, as set up in the
            // MenuItemsForPredefined properties.
            string poseName = (string)menuItem.DataContext;
            handler.ApplyPose(keyFrame, poseName);
        }

        private void InvalidateKeyFrameCommands() {
            insertRHandKeyFrameCommand.InvalidateCanExecute();
            insertLHandKeyFrameCommand.InvalidateCanExecute();
            deleteKeyFrameCommand.InvalidateCanExecute();
        }

        private void UpdateSelectedKeyFrames() {
            // During playback or processing, or without a project, both selections are cleared.
            if (hasFrames && session.Project != null && !session.IsPlayingOrProcessing) {
                SelectedRHandKeyFrame = FindKeyFrame(session.RHandKeyFrames, session.FixedCurrentFrame);
                SelectedLHandKeyFrame = FindKeyFrame(session.LHandKeyFrames, session.FixedCurrentFrame);
                return;
            }
            SelectedRHandKeyFrame = null;
            SelectedLHandKeyFrame = null;
        }

        private static TimelineClip FindKeyFrame(TimelineTrack keyFrames, int frame) {
            if (keyFrames == null) {
                return null;
            }
            // Unlike take selection, the range excludes the begin frame: a key frame spanning
            // 10..20 matches frames 11 to 20. SingleOrDefault throws if more than one key frame
            // contains the frame.
            return keyFrames.SingleOrDefault(keyFrame => keyFrame.BeginFrame < frame && frame <= keyFrame.EndFrame);
        }

        public Style ScrollButtonsStyle {
            get { return scrollButtonsStyle; }
            set {
                if (value != scrollButtonsStyle) {
                    scrollButtonsStyle = value;
                    OnPropertyChanged(StringLookup.GetString(-1721250365));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) {
            // Raises PropertyChanged for this control through DelegateHelper.
            DelegateHelper.RaiseEvent(this, PropertyChanged, propertyName);
        }

        private void OnRHandPoseMenuItemClick(object sender, RoutedEventArgs e) {
            // Applies the clicked pose to the right-hand key frame selected at the moment of the
            // click, not the one selected when the menu was built.
            ApplyPoseFromMenuItem((MenuItem)sender, SelectedRHandKeyFrame, session.RHandKeyFrameHandler);
        }

        private void OnLHandPoseMenuItemClick(object sender, RoutedEventArgs e) {
            ApplyPoseFromMenuItem((MenuItem)sender, SelectedLHandKeyFrame, session.LHandKeyFrameHandler);
        }

        private void OnRHandKeyFrameInserted() {
            // Called after an insert so that a track hidden for lack of key frames becomes
            // visible.
            ShowRHandTrack = true;
        }

        private void OnLHandKeyFrameInserted() {
            ShowLHandTrack = true;
        }
    }
}
