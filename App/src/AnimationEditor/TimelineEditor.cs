/*
 * A WPF control that shows a session's frames on a horizontally scrolling panel, with a slider for
 * the current frame, zoom by wheel or buttons, and panning by dragging. It follows the
 * TimelineSession set as its DataContext: each change moves its handlers from the old session to
 * the new one and calls Refresh, which recomputes hasFrames, the panel width limits, the slider
 * ticks and the hand-track menu, and installs a snapping function on the project. Pixel and frame
 * conversions all go through RelativePosition, which turns a viewport x into a fraction of the
 * panel width using the scroll offset and left margin. Most handlers do nothing unless hasFrames
 * is set, and only Refresh updates that flag.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using evveTix.CharacterAnimation;

namespace AnimationEditor {
    
    
    public sealed partial class TimelineEditor : UserControl, INotifyPropertyChanged {
        
        /// <summary>
        /// Both cursors are loaded once for the type by LoadCursor, so a missing resource surfaces
        /// as a TypeInitializationException the first time the type is used.
        /// </summary>
        private static readonly Cursor handCursor = LoadCursor(ResourceStrings4.GetString(1718376468));
        
        private static readonly Cursor grabCursor = LoadCursor(ResourceStrings4.GetString(1718376547));
        
        /// <summary>
        /// The DataContext cast to TimelineSession, or null when the DataContext is anything else.
        /// </summary>
        private TimelineSession session;
        
        /// <summary>
        /// Cached flag, true only when session is non-null and has at least one frame; handlers
        /// check it instead of the session.
        /// </summary>
        private bool hasFrames;
        
        /// <summary>
        /// Captured when a slider drag starts and read when it completes.
        /// </summary>
        private bool wasPlaying;
        
        private TimelineClip playRegion;
        
        /// <summary>
        /// Panning state: the pointer x relative to this control and the scroll offset at the
        /// moment the left button went down.
        /// </summary>
        private bool isDragging;
        
        private double dragStartX;
        
        private double dragStartOffset;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        public IList ExportMenuItems {
            get {
                return strobeTrack.nju();
            }
        }
        
        public PoseSource RHandCustomPosesSource {
            get {
                return rightHandKeyTrack.mrh();
            }
            set {
                rightHandKeyTrack.mri(value);
            }
        }
        
        public PoseSource LHandCustomPosesSource {
            get {
                return leftHandKeyTrack.mrh();
            }
            set {
                leftHandKeyTrack.mri(value);
            }
        }
        
        /// <summary>
        /// The frame under the viewport's left edge, or 0 without frames.
        /// </summary>
        public int MinVisibleFrame {
            get {
                if (!hasFrames) {
                    return 0;
                }
                return FrameAt(0);
            }
        }
        
        /// <summary>
        /// The frame under the viewport's right edge, which FrameAt clamps to the last frame.
        /// </summary>
        public int MaxVisibleFrame {
            get {
                if (!hasFrames) {
                    return 0;
                }
                return FrameAt(scrollViewer.ActualWidth);
            }
        }
        
        /// <summary>
        /// Insets the panel by half the slider thumb's width on each side, so frame positions line
        /// up with the range the thumb's centre travels; UpdateMinWidth reads these margins and so
        /// must run afterwards.
        /// </summary>
        private void timelineControl_Loaded(object sender, RoutedEventArgs e) {
            Track track = (Track)progressSlider.Template.FindName(ResourceStrings4.GetString(1718376566), progressSlider);
            double thumbWidth = track.Thumb.ActualWidth;
            stackPanel.Margin = new Thickness(thumbWidth / 2, 0, thumbWidth / 2, 0);
            UpdateMinWidth();
        }
        
        private void timelineControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateMinWidth();
        }
        
        /// <summary>
        /// Unhooks the old session before hooking the new one, so only the current session can
        /// trigger Refresh; Refresh also runs when the new value is null, which clears hasFrames
        /// and the ticks.
        /// </summary>
        private void timelineControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            TimelineSession oldSession = e.OldValue as TimelineSession;
            if (oldSession != null) {
                oldSession.ccx(new EventHandler(session_Changed));
                oldSession.PropertyChanged -= new PropertyChangedEventHandler(session_PropertyChanged);
            }
            session = e.NewValue as TimelineSession;
            if (session != null) {
                session.ccw(new EventHandler(session_Changed));
                session.PropertyChanged += new PropertyChangedEventHandler(session_PropertyChanged);
            }
            Refresh();
        }
        
        private void repeatButton1_Click(object sender, RoutedEventArgs e) {
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 20);
        }
        
        private void repeatButton2_Click(object sender, RoutedEventArgs e) {
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 20);
        }
        
        private void session_Changed(object sender, EventArgs e) {
            Refresh();
        }
        
        /// <summary>
        /// UpdateHasFrames must come first because every later step reads hasFrames; resetting
        /// Width to MinWidth undoes any zoom so the whole timeline fits the viewport.
        /// </summary>
        private void Refresh() {
            UpdateHasFrames();
            stackPanel.Width = stackPanel.MinWidth;
            UpdateMaxWidth();
            UpdateTicks();
            OnPropertyChanged(ResourceStrings4.GetString(1718376519));
            OnPropertyChanged(ResourceStrings4.GetString(1718376541));
            if (hasFrames) {
                // Snapping function: the session position is the first candidate, then the edges
                // of the lzq clip and of every clip in the lzr track, keeping whichever is closest
                // to time. The threshold is 10 pixels expressed in seconds: a 60 s session on a
                // 1200 px panel gives 0.5 s, so a candidate 0.3 s away snaps and one 0.6 s away
                // does not.
                session.Project.lyv = new Func<TimelineClip, bool, TimeSpan, TimeSpan>((TimelineClip clip, bool isBegin, TimeSpan time) => {
                    // Checked again at call time because the lambda outlives this Refresh and the
                    // session may have lost its frames since.
                    if (hasFrames) {
                        TimeSpan snapped = session.Position;
                        snapped = SnapToClip(isBegin, clip, time, snapped, session.Project.lzq());
                        snapped = SnapToTrack(isBegin, clip, time, snapped, session.Project.lzr());
                        double threshold = session.Duration.TotalSeconds * 10 / stackPanel.ActualWidth;
                        double distance = Math.Abs((time - snapped).TotalSeconds);
                        if (distance < threshold) {
                            return snapped;
                        }
                        return time;
                    }
                    return time;
                });
            }
            UpdateTrackMenu();
            contextMenu.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// With more than one character, the hand-track titles are bound to a property of this
        /// control through a converter and two format strings; otherwise they get fixed titles. The
        /// takes and both hand-track items share one visibility and checked state taken from
        /// EnableOtherTracks.
        /// </summary>
        private void UpdateTrackMenu() {
            if (session != null) {
                if (session.CharacterCount > 1) {
                    IValueConverter converter = (IValueConverter)FindResource(ResourceStrings4.GetString(1718376627));
                    Binding rightBinding = new Binding();
                    rightBinding.Path = new PropertyPath(ResourceStrings4.GetString(1718376639), new object[0]);
                    rightBinding.Source = this;
                    rightBinding.StringFormat = ResourceStrings4.GetString(1718376680);
                    rightBinding.Converter = converter;
                    rightHandKeyTrack.SetBinding(PoseSourceView.mrb, rightBinding);
                    Binding leftBinding = new Binding();
                    leftBinding.Path = new PropertyPath(ResourceStrings4.GetString(1718376639), new object[0]);
                    leftBinding.Source = this;
                    leftBinding.StringFormat = ResourceStrings4.GetString(1718376645);
                    leftBinding.Converter = converter;
                    leftHandKeyTrack.SetBinding(PoseSourceView.mrb, leftBinding);
                } else {
                    rightHandKeyTrack.Title = ResourceStrings4.GetString(1718376737);
                    leftHandKeyTrack.Title = ResourceStrings4.GetString(1718376754);
                }
                showStrobeTrack.Visibility = session.ProjectDescriptor.EnableStrobeTrack ? Visibility.Visible : Visibility.Collapsed;
                showStrobeTrack.IsChecked = session.ProjectDescriptor.__n9848a966e450136031d7eb8d();
                Visibility otherTracksVisibility = session.ProjectDescriptor.EnableOtherTracks ? Visibility.Visible : Visibility.Collapsed;
                showTakesTrack.Visibility = showRightHandTrack.Visibility = showLeftHandTrack.Visibility = otherTracksVisibility;
                showTakesTrack.IsChecked = showRightHandTrack.IsChecked = showLeftHandTrack.IsChecked = session.ProjectDescriptor.EnableOtherTracks;
            }
        }
        
        private void UpdateContextMenuVisibility() {
            // Cast throws InvalidCastException if any menu item is not a FrameworkElement.
            bool anyVisible = contextMenu.Items.Cast<FrameworkElement>().Any(item => item.Visibility == Visibility.Visible);
            contextMenu.Visibility = anyVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        
        /// <summary>
        /// Only ever checks the strobe item when a strobe flag turns on; turning it off leaves the
        /// item as it was.
        /// </summary>
        private void session_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            string propertyName = e.PropertyName;
            if (propertyName == ResourceStrings4.GetString(1718378167)) {
                if (hasFrames && session.ShowStrobe) {
                    showStrobeTrack.IsChecked = true;
                }
            } else if (propertyName == ResourceStrings4.GetString(1718378120)) {
                if (hasFrames && session.ShowExtraStrobe) {
                    showStrobeTrack.IsChecked = true;
                }
            }
        }
        
        private void UpdateHasFrames() {
            hasFrames = session != null && session.FramesCount > 0;
        }
        
        private void contextMenu_Opened(object sender, RoutedEventArgs e) {
            UpdateContextMenuVisibility();
            // Uses the same jot() test that addClipForTrack_Click makes before it calls jou().
            addRightHandClipMenuItem.IsEnabled = hasFrames && session.ccp().jot();
            addLeftHandClipMenuItem.IsEnabled = hasFrames && session.ccr().jot();
        }
        
        /// <summary>
        /// Copies the begin time and duration of the clip whose element raised the routed event
        /// onto the lzq clip, the same clip the snapping function reads.
        /// </summary>
        private void clip_SetPlayRegion(object sender, RoutedEventArgs e) {
            if (hasFrames) {
                ClipElement element = e.OriginalSource as ClipElement;
                if (element != null) {
                    TimelineClip clip = element.DataContext as TimelineClip;
                    if (clip != null) {
                        TimelineClip region = session.Project.lzq();
                        region.BeginTime = clip.BeginTime;
                        region.Duration = clip.Duration;
                    }
                }
            }
        }
        
        private void addTakeMenuItem_Click(object sender, RoutedEventArgs e) {
            if (hasFrames) {
                TimelineTrack takes = session.Takes;
                if (takes != null) {
                    // Numbered from the current count: with two takes in a 50 s track the new take
                    // gets number 3 and lasts 10 s.
                    int number = takes.Count + 1;
                    TimelineClip take = new TimelineClip();
                    take.BeginTime = TimeSpan.Zero;
                    take.Duration = TimeSpan.FromSeconds(takes.Duration.TotalSeconds / 5);
                    take.Description = ResourceStrings4.GetString(1718376706) + number;
                    takes.Add(take);
                    EnsureFrameVisible(take.BeginFrame);
                    showTakesTrack.IsChecked = true;
                }
            }
        }
        
        private void addClipForTrack_Click(object sender, RoutedEventArgs e) {
            if (hasFrames) {
                // The menu item's Tag holds the target track; Single throws unless exactly one of
                // the two show items carries that same track instance.
                TimelineTrack track = (TimelineTrack)((MenuItem)sender).Tag;
                TrackClipSource source = GetClipSource(track);
                if (source.jot()) {
                    TimelineClip clip = source.jou();
                    MenuItem trackMenuItem = new MenuItem[] { showRightHandTrack, showLeftHandTrack }.Where(item => item.Tag == (object)track).Single();
                    trackMenuItem.IsChecked = true;
                    EnsureFrameVisible(clip.EndFrame);
                }
            }
        }
        
        private void keyTrack_ClipSelected(object sender, PoseSourceView.alv e) {
            if (hasFrames) {
                session.CurrentFrame = e.mrv().EndFrame;
            }
        }
        
        /// <summary>
        /// Hands the changed clip and mrx() to the owning track's source via jpa, then moves the
        /// current frame to the clip's end.
        /// </summary>
        private void keyTrack_ClipChanged(object sender, PoseSourceView.alw e) {
            if (hasFrames) {
                TrackClipSource source = GetClipSource(e.mrv().Parent);
                source.jpa(e.mrv(), e.mrx());
                session.CurrentFrame = e.mrv().EndFrame;
            }
        }
        
        /// <summary>
        /// Maps a track to its clip source by reference identity; throws InvalidOperationException
        /// without frames and ArgumentOutOfRangeException for any other track.
        /// </summary>
        private TrackClipSource GetClipSource(TimelineTrack track) {
            if (!hasFrames) {
                throw new InvalidOperationException();
            }
            if (object.ReferenceEquals(track, session.RHandKeyFrames)) {
                return session.ccp();
            }
            if (object.ReferenceEquals(track, session.LHandKeyFrames)) {
                return session.ccr();
            }
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(1718376718));
        }
        
        /// <summary>
        /// A null track leaves the best candidate unchanged.
        /// </summary>
        private TimeSpan SnapToTrack(bool isBegin, TimelineClip movingClip, TimeSpan time, TimeSpan snapped, TimelineTrack track) {
            if (track != null) {
                foreach (TimelineClip clip in track) {
                    snapped = SnapToClip(isBegin, movingClip, time, snapped, clip);
                }
            }
            return snapped;
        }
        
        /// <summary>
        /// Skips the moving clip itself. A begin edge may snap to the other clip's begin or to the
        /// frame after its end; an end edge to the frame before its begin or to its end, so edges
        /// can land one frame outside a neighbour.
        /// </summary>
        private TimeSpan SnapToClip(bool isBegin, TimelineClip movingClip, TimeSpan time, TimeSpan snapped, TimelineClip clip) {
            if (clip != null && !object.ReferenceEquals(clip, movingClip)) {
                if (isBegin) {
                    snapped = Nearest(time, snapped, clip.BeginTime);
                    snapped = Nearest(time, snapped, clip.EndTime + clip.TimePerFrame);
                } else {
                    snapped = Nearest(time, snapped, clip.BeginTime - clip.TimePerFrame);
                    snapped = Nearest(time, snapped, clip.EndTime);
                }
            }
            return snapped;
        }
        
        /// <summary>
        /// Ties keep the current candidate: with time at 100 ticks, current at 90 and candidate at
        /// 110, both are 10 away and 90 is kept.
        /// </summary>
        private TimeSpan Nearest(TimeSpan time, TimeSpan current, TimeSpan candidate) {
            long currentDistance = Math.Abs(time.Ticks - current.Ticks);
            long candidateDistance = Math.Abs(time.Ticks - candidate.Ticks);
            if (currentDistance > candidateDistance) {
                return candidate;
            }
            return current;
        }
        
        public void AddDragStartedHandler(DragStartedEventHandler handler) {
            progressSlider.AddHandler(Thumb.DragStartedEvent, handler);
        }
        
        public void RemoveDragStartedHandler(DragStartedEventHandler handler) {
            progressSlider.RemoveHandler(Thumb.DragStartedEvent, handler);
        }
        
        public void AddDragCompletedHandler(DragCompletedEventHandler handler) {
            progressSlider.AddHandler(Thumb.DragCompletedEvent, handler);
        }
        
        public void RemoveDragCompletedHandler(DragCompletedEventHandler handler) {
            progressSlider.RemoveHandler(Thumb.DragCompletedEvent, handler);
        }
        
        public void AddValueChangedHandler(RoutedPropertyChangedEventHandler<double> handler) {
            progressSlider.ValueChanged += handler;
        }
        
        public void RemoveValueChangedHandler(RoutedPropertyChangedEventHandler<double> handler) {
            progressSlider.ValueChanged -= handler;
        }
        
        private void progressSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Values equal to the current frame are ignored, so setting CurrentFrame from the
            // session does not loop back here.
            if (hasFrames && e.NewValue != session.CurrentFrame) {
                session.cff();
                if (session.IsPlaying) {
                    // The slider value is truncated to a whole frame, and the playing region is
                    // kept only if that frame lies inside it, ends inclusive.
                    int frame = (int)e.NewValue;
                    TimelineClip region = session.RegionOfPlaying;
                    if (region != null) {
                        if (frame < region.BeginFrame || frame > region.EndFrame) {
                            region = null;
                        }
                    }
                    session.__n161a19b93e1f58b3a4864ba9();
                    session.CurrentFrame = frame;
                    session.__n7a4d2a03df5b4db1c45f1ea7(region);
                }
            }
        }
        
        private void progressSlider_DragStarted(object sender, DragStartedEventArgs e) {
            if (hasFrames) {
                session.cff();
                // IsPlaying and RegionOfPlaying are saved before the session call that follows, so
                // they reflect the state before the drag.
                wasPlaying = session.IsPlaying;
                playRegion = session.RegionOfPlaying;
                session.__n161a19b93e1f58b3a4864ba9();
            }
        }
        
        private void progressSlider_DragCompleted(object sender, DragCompletedEventArgs e) {
            // Nothing is passed to __n7a4d2a03df5b4db1c45f1ea7 unless the session was playing when
            // the drag began; the saved region is dropped if the final frame lies outside it.
            if (hasFrames && wasPlaying) {
                if (playRegion != null) {
                    if (playRegion.BeginFrame > session.CurrentFrame || playRegion.EndFrame < session.CurrentFrame) {
                        playRegion = null;
                    }
                }
                session.__n7a4d2a03df5b4db1c45f1ea7(playRegion);
            }
        }
        
        private void UpdateTicks() {
            if (hasFrames) {
                progressSlider.TickFrequency = GetTickFrequency();
                progressSlider.TickPlacement = TickPlacement.BottomRight;
                return;
            }
            progressSlider.TickPlacement = TickPlacement.None;
        }
        
        /// <summary>
        /// Aims for one tick about every 30 pixels, rounded up to 2, 2.5, 5 or 10 times a power of
        /// ten, with 10 as the minimum. 3000 frames on 1500 px gives 60 frames per tick, mantissa 6
        /// and frequency 100; 600 frames on 1200 px gives 15, mantissa 1.5 and frequency 20.
        /// </summary>
        private int GetTickFrequency() {
            double framesPerTick = 30.0 * session.FramesCount / stackPanel.ActualWidth;
            double order = Math.Log10(framesPerTick);
            if (order < 1) {
                return 10;
            }
            double scale = Math.Pow(10, Math.Floor(order));
            double mantissa = framesPerTick / scale;
            if (mantissa < 2) {
                return (int)Math.Round(2 * scale);
            }
            if (mantissa < 2.5) {
                return (int)Math.Round(2.5 * scale);
            }
            if (mantissa < 5) {
                return (int)Math.Round(5 * scale);
            }
            return (int)Math.Round(10 * scale);
        }
        
        public void ScrollToStart() {
            scrollViewer.ScrollToLeftEnd();
        }
        
        public void ScrollToEnd() {
            scrollViewer.ScrollToRightEnd();
        }
        
        /// <summary>
        /// PositionOfFrame gives the frame's x inside the viewport, so shifting by that minus half
        /// the viewport width centres the frame.
        /// </summary>
        public void ScrollToFrame(int frame) {
            if (hasFrames) {
                double position = PositionOfFrame(frame);
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + position - 0.5 * scrollViewer.ActualWidth);
            }
        }
        
        /// <summary>
        /// Scrolls only when the frame is outside the visible range, so frames already on screen do
        /// not jump.
        /// </summary>
        public void EnsureFrameVisible(int frame) {
            if (hasFrames && (frame < MinVisibleFrame || MaxVisibleFrame < frame)) {
                ScrollToFrame(frame);
            }
        }
        
        public void ZoomIn() {
            if (hasFrames) {
                // The factors 1.5 and 2/3 are inverses, so zooming in then out restores the width
                // unless a clamp was hit.
                Zoom(0.5 * scrollViewer.ActualWidth, 1.5);
            }
        }
        
        public void ZoomOut() {
            if (hasFrames) {
                Zoom(0.5 * scrollViewer.ActualWidth, 2.0 / 3.0);
            }
        }
        
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            base.OnPreviewMouseWheel(e);
            double x = e.GetPosition(scrollViewer).X;
            // The factor grows with the wheel delta relative to the panel width: a delta of 120 on
            // a 1200 px panel gives 2.0, and -120 gives 0, which Zoom clamps to MinWidth.
            double factor = (stackPanel.ActualWidth + 10.0 * e.Delta) / stackPanel.ActualWidth;
            Zoom(x, factor);
            // Marked handled so the scroll viewer does not also scroll on the wheel.
            e.Handled = true;
        }
        
        /// <summary>
        /// The visible frame range depends on the offset, so both property notifications are raised
        /// again on every scroll.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            OnPropertyChanged(ResourceStrings4.GetString(1718376519));
            OnPropertyChanged(ResourceStrings4.GetString(1718376541));
        }
        
        private void stackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (!e.Handled) {
                if (e.ClickCount == 2) {
                    if (session != null && session.FramesCount > 0) {
                        ScrollToFrame(session.CurrentFrame);
                        e.Handled = true;
                    }
                } else {
                    // Capturing the mouse keeps move and release events arriving while the pointer
                    // is outside the panel.
                    isDragging = true;
                    dragStartX = e.GetPosition(this).X;
                    dragStartOffset = scrollViewer.HorizontalOffset;
                    stackPanel.CaptureMouse();
                    stackPanel.Cursor = grabCursor;
                    e.Handled = true;
                }
            }
        }
        
        private void stackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (isDragging) {
                isDragging = false;
                stackPanel.Cursor = handCursor;
                stackPanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }
        
        private void stackPanel_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateTicks();
        }
        
        protected override void OnMouseMove(MouseEventArgs e) {
            if (isDragging) {
                // Position is measured against this control rather than the panel, because the
                // panel moves as it scrolls. Dragging right lowers the offset, and the result is
                // clamped between 0 and the extent minus the viewport.
                double offset = Math.Min(Math.Max(dragStartOffset + dragStartX - e.GetPosition(this).X, 0), scrollViewer.ExtentWidth - scrollViewer.ViewportWidth);
                scrollViewer.ScrollToHorizontalOffset(offset);
            }
            base.OnMouseMove(e);
        }
        
        /// <summary>
        /// Keeps the point under x fixed: records its fraction, resizes within MinWidth and
        /// MaxWidth, then scrolls so the same fraction sits under x again. Width is used after
        /// resizing because ActualWidth only updates on the next layout pass.
        /// </summary>
        private void Zoom(double x, double factor) {
            double relative = RelativePosition(x);
            stackPanel.Width = Math.Min(Math.Max(stackPanel.ActualWidth * factor, stackPanel.MinWidth), stackPanel.MaxWidth);
            scrollViewer.ScrollToHorizontalOffset(relative * stackPanel.Width - x + stackPanel.Margin.Left);
        }
        
        private int FrameAt(double x) {
            if (!hasFrames) {
                return -1;
            }
            double relative = RelativePosition(x);
            // Floors count times fraction and clamps to valid frames: with 100 frames, 0.257 gives
            // 25 and 1.0 gives 100, clamped to 99.
            int frame = Math.Min(Math.Max((int)Math.Floor(session.FramesCount * relative), 0), session.FramesCount - 1);
            return frame;
        }
        
        /// <summary>
        /// The inverse of FrameAt, giving the frame's left edge in viewport coordinates; NaN
        /// without frames.
        /// </summary>
        private double PositionOfFrame(int frame) {
            if (!hasFrames) {
                return double.NaN;
            }
            double relative = (double)frame / (double)session.FramesCount;
            double position = relative * stackPanel.ActualWidth - scrollViewer.HorizontalOffset + stackPanel.Margin.Left;
            return position;
        }
        
        /// <summary>
        /// 0 at the panel's left content edge and 1 at its right; positions inside the margins fall
        /// below 0 or above 1.
        /// </summary>
        private double RelativePosition(double x) {
            double position = scrollViewer.HorizontalOffset + x;
            return (position - stackPanel.Margin.Left) / stackPanel.ActualWidth;
        }
        
        private void UpdateMinWidth() {
            // At minimum zoom the panel exactly fills the viewport between the margins.
            double minWidth = scrollViewer.ActualWidth - stackPanel.Margin.Left - stackPanel.Margin.Right;
            stackPanel.MinWidth = minWidth;
            UpdateMaxWidth();
        }
        
        private void UpdateMaxWidth() {
            // At most 10 pixels per frame, but never below MinWidth, so MinWidth never exceeds
            // MaxWidth; without a session the two are equal and zoom has no effect.
            double maxWidth = session != null ? 10.0 * session.FramesCount : 0;
            stackPanel.MaxWidth = Math.Max(stackPanel.MinWidth, maxWidth);
        }
        
        private static Cursor LoadCursor(string name) {
            // The stream is disposed after the Cursor has been built from it.
            using (Stream stream = ResourceStreams.bof(name + ResourceStrings4.GetString(1718376729))) {
                return new Cursor(stream);
            }
        }
        
        private void OnPropertyChanged(string propertyName) {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
