/*
 * Hosts a scrollable, zoomable timeline for an AnimationDocument taken from the DataContext, with
 * a frame slider, key-frame tracks for both hands and a context menu for track visibility. Each
 * DataContext change or document change runs Refresh, which re-caches whether frames exist, resets
 * the zoom and width limits and ticks, installs a snapping delegate on the document's project and
 * rebuilds the track menus. Horizontal position is mapped to frames through ToRelativeX, XToFrame
 * and FrameToX, which all depend on StackPanel's ActualWidth, its left margin and the ScrollViewer
 * offset. The cached _hasFrames flag gates almost every handler, so it must be refreshed before
 * any of them relies on _project.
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

namespace App.Timeline
{
    public sealed partial class TimelineEditor : UserControl, INotifyPropertyChanged
    {
        private AnimationDocument _project;
        /// <summary>
        /// Cached by UpdateHasFrames during Refresh only; true means _project is non-null and has
        /// at least one frame, which handlers use instead of null-checking _project.
        /// </summary>
        private bool _hasFrames;
        /// <summary>
        /// Playback state captured when a slider drag starts and read when it completes, so
        /// playback can resume with the region it had.
        /// </summary>
        private bool _wasPlaying;
        private TimelineClip _playingRegion;
        /// <summary>
        /// Panning state: the mouse X in this control's coordinates and the ScrollViewer offset
        /// when the left button went down on the StackPanel.
        /// </summary>
        private bool _dragging;
        private double _dragStartX;
        private double _dragStartOffset;

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Loaded once per type; the highlighted cursor shows while panning and the plain one after
        /// the button is released.
        /// </summary>
        private readonly static Cursor _draggingCursor = LoadCursor("TimelineControl/Dragging");
        private readonly static Cursor _draggingCursorHighlighted = LoadCursor("TimelineControl/DraggingHighlighted");

        private void TimelineEditor_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler pair is detached from the previous document before the new one is
            // stored, so a replaced document no longer triggers Refresh on this control; a
            // non-AnimationDocument DataContext leaves _project null.
            AnimationDocument oldProject = e.OldValue as AnimationDocument;
            if (oldProject != null)
            {
                oldProject.bxk(this.Project_OnChanged);
                oldProject.PropertyChanged -= this.Project_OnPropertyChanged;
            }

            _project = e.NewValue as AnimationDocument;
            if (_project != null)
            {
                _project.bxj(this.Project_OnChanged);
                _project.PropertyChanged += this.Project_OnPropertyChanged;
            }

            this.Refresh();
        }

        private void Project_OnChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void Refresh()
        {
            this.UpdateHasFrames();

            // Resets any zoom to the narrowest width; ticks and visible-frame values are
            // recomputed from the new layout afterwards.
            this.StackPanel.Width = this.StackPanel.MinWidth;

            this.UpdateMaxWidth();
            this.UpdateTicks();

            this.NotifyPropertyChanged("MinVisibleFrame");
            this.NotifyPropertyChanged("MaxVisibleFrame");

            if (_hasFrames)
            {
                // The delegate reads _project and _hasFrames at call time, so it re-checks
                // _hasFrames in case the document has lost its frames since it was installed.
                _project.Project.fyc =
                    (clip, dragNotResize, time) =>
                    {
                        if (!_hasFrames)
                            return time;

                        // The playhead position is the first candidate; each clip edge on the two
                        // tracks replaces it only when closer to the requested time.
                        TimeSpan position = _project.Position;
                        position = snap(dragNotResize, clip, time, position, _project.Project.fyx());
                        position = snap(dragNotResize, clip, time, position, _project.Project.fyy());
                        // The snap threshold is the time covered by ten pixels: with a 60 second
                        // duration and a 600 pixel wide panel, px is 1 second, so a time 0.4
                        // seconds from the winning candidate is pulled onto it.
                        double px = _project.Duration.TotalSeconds * 10 / StackPanel.ActualWidth;
                        double delta = Math.Abs((time - position).TotalSeconds);
                        if (delta < px)
                            return position;

                        return time;
                    };
            }

            this.UpdateTrackMenus();

            this.TimelineMenu.Visibility = Visibility.Visible;
        }

        private void UpdateTrackMenus()
        {
            if (_project == null)
                return;

            // With several characters, each hand title is bound to this control's DataContext
            // through the converter and format string, so the title follows the document;
            // otherwise fixed titles are used.
            if (_project.CharacterCount > 1)
            {
                IValueConverter converter = (IValueConverter)this.FindResource("CharacterNameConverter");

                Binding rHandTitleBinding = new Binding();
                rHandTitleBinding.Path = new PropertyPath("DataContext");
                rHandTitleBinding.Source = this;
                rHandTitleBinding.StringFormat = "Right Hand ({0})";
                rHandTitleBinding.Converter = converter;
                this.RHandClipControl.SetBinding(KeyFrameTrackControl.mzq, rHandTitleBinding);

                Binding lHandTitleBinding = new Binding();
                lHandTitleBinding.Path = new PropertyPath("DataContext");
                lHandTitleBinding.Source = this;
                lHandTitleBinding.StringFormat = "Left Hand ({0})";
                lHandTitleBinding.Converter = converter;
                this.LHandClipControl.SetBinding(KeyFrameTrackControl.mzq, lHandTitleBinding);
            }
            else
            {
                this.RHandClipControl.Title = "Right Hand";
                this.LHandClipControl.Title = "Left Hand";
            }

            this.StrobeTrackMenuItem.Visibility = _project.ProjectDescriptor.EnableStrobeTrack ? Visibility.Visible : Visibility.Collapsed;
            this.StrobeTrackMenuItem.IsChecked = _project.ProjectDescriptor.__n0b4452359606a434a351705d();

            // Right hand, left hand and takes items share one setting for both visibility and
            // checked state, while the strobe item has its own visibility setting.
            Visibility otherTracksVisibility = _project.ProjectDescriptor.EnableOtherTracks ? Visibility.Visible : Visibility.Collapsed;
            this.LHandTrackMenuItem.Visibility = otherTracksVisibility;
            this.TakesTrackMenuItem.Visibility = this.RHandTrackMenuItem.Visibility = otherTracksVisibility;
            this.TakesTrackMenuItem.IsChecked = this.RHandTrackMenuItem.IsChecked = this.LHandTrackMenuItem.IsChecked =
                _project.ProjectDescriptor.EnableOtherTracks;
        }

        private void UpdateContextMenuVisibility()
        {
            // The menu collapses when every item is hidden, such as when both the strobe and the
            // other tracks are disabled.
            bool anyVisible = this.TimelineMenu.Items.Cast<FrameworkElement>().Any(item => item.Visibility == Visibility.Visible);
            this.TimelineMenu.Visibility = anyVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Project_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only turning a strobe on forces its menu item checked; turning it off leaves the
                // item as it was.
                case "ShowStrobe":
                    if (_hasFrames && _project.ShowStrobe)
                        this.StrobeTrackMenuItem.IsChecked = true;
                    break;
                case "ShowExtraStrobe":
                    if (_hasFrames && _project.ShowExtraStrobe)
                        this.StrobeTrackMenuItem.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        private void UpdateHasFrames()
        {
            _hasFrames = _project != null && _project.FramesCount > 0;
        }

        public IList ExportMenuItems
        {
            get { return this.ExportMenu.nay(); }
        }

        #region RHandCustomPosesSource

        /// <summary>
        /// Gets or sets a custom poses source for the right hand clip.
        /// </summary>
        public CustomPoseSource RHandCustomPosesSource
        {
            get { return this.RHandClipControl.mzw(); }
            set { this.RHandClipControl.mzx(value); }
        }

        #endregion RHandCustomPosesSource

        #region LHandCustomPosesSource

        /// <summary>
        /// Gets or sets a custom poses source for the left hand clip.
        /// </summary>        
        public CustomPoseSource LHandCustomPosesSource
        {
            get { return this.LHandClipControl.mzw(); }
            set { this.LHandClipControl.mzx(value); }
        }

        #endregion LHandCustomPosesSource
      
        private void TimelineMenu_Opened(object sender, RoutedEventArgs e)
        {
            UpdateContextMenuVisibility();

            // Each hand's selection item is enabled only when there are frames and that hand's
            // selection passes atj.
            this.RHandSelectionMenuItem.IsEnabled = _hasFrames && _project.bxc().atj();
            this.LHandSelectionMenuItem.IsEnabled = _hasFrames && _project.bxe().atj();
        }

        private void ClipItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_hasFrames)
                return;

            ClipItemControl clipItem = e.OriginalSource as ClipItemControl;
            if (clipItem == null)
                return;

            TimelineClip originalClip = clipItem.DataContext as TimelineClip;
            if (originalClip != null)
            {
                TimelineClip newClip = _project.Project.fyx();
                
                newClip.BeginTime = originalClip.BeginTime;
                newClip.Duration = originalClip.Duration;
            }
        }

        private void SelectionMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_hasFrames)
                return;

            // The menu item's Tag holds the track; Single throws unless exactly one of the two
            // hand track items carries that same track instance.
            TimelineTrack track = (TimelineTrack)((MenuItem)sender).Tag;
            ClipSelection selection = this.GetSelection(track);
            if (selection.atj())
            {
                TimelineClip clip = selection.atk();
                MenuItem menuItem =
                    new[] { this.RHandTrackMenuItem, this.LHandTrackMenuItem }
                        .Single(m => ReferenceEquals(m.Tag, track));
                menuItem.IsChecked = true;
                this.EnsureFrameVisible(clip.EndFrame);
            }
        }

        private void KeyFrameTrack_OnKeyFrameSelected(object sender, KeyFrameTrackControl.KeyFrameSelectedArgs e)
        {
            if (!_hasFrames)
                return;

            // Selecting a key frame moves the playhead to that key frame's end frame.
            _project.CurrentFrame = e.nak().EndFrame;
        }

        private void KeyFrameTrack_OnKeyFrameMoved(object sender, KeyFrameTrackControl.KeyFrameMovedArgs e)
        {
            if (!_hasFrames)
                return;

            // The move is applied to the selection of the track that owns the key frame, then the
            // playhead follows it.
            ClipSelection selection = this.GetSelection(e.nak().Parent);
            selection.atq(e.nak(), e.nam());
            _project.CurrentFrame = e.nak().EndFrame;
        }

        /// <summary>
        /// Maps a track to its selection by reference identity; it throws when there are no frames
        /// or when the track is neither hand's key-frame track.
        /// </summary>
        private ClipSelection GetSelection(TimelineTrack track)
        {
            if (!_hasFrames)
                throw new InvalidOperationException();

            if (ReferenceEquals(track, _project.RHandKeyFrames))
                return _project.bxc();

            if (ReferenceEquals(track, _project.LHandKeyFrames))
                return _project.bxe();

            throw new ArgumentOutOfRangeException("track");
        }
        
        /// <summary>
        /// Folds every clip of a track into the running best candidate; a null track leaves the
        /// candidate unchanged.
        /// </summary>
        private TimeSpan snap(bool dragNotResize, TimelineClip movingClip, TimeSpan time, TimeSpan position, TimelineTrack track)
        {
            if (track != null)
            {
                foreach (
                    TimelineClip clip in track)
                {
                    position = snap(dragNotResize, movingClip, time, position, clip);
                }
            }
            return position;
        }

        /// <summary>
        /// The moving clip itself is skipped. When dragging, the candidates are the other clip's
        /// begin and one frame past its end; when resizing, one frame before its begin and its end.
        /// For a clip spanning 2s to 4s at 1/30s per frame, dragging offers 2s and about 4.033s.
        /// </summary>
        private TimeSpan snap(bool dragNotResize, TimelineClip movingClip, TimeSpan time, TimeSpan position, TimelineClip snappingClip)
        {
            if (snappingClip != null && snappingClip != movingClip)
            {
                if(dragNotResize)
                {
                    position = snap(time, position, snappingClip.BeginTime);
                    position = snap(time, position, snappingClip.EndTime + snappingClip.TimePerFrame);
                }
                else
                {
                    position = snap(time, position, snappingClip.BeginTime - snappingClip.TimePerFrame);
                    position = snap(time, position, snappingClip.EndTime);
                }
            }
            return position;
        }

        /// <summary>
        /// Returns the candidate only when strictly closer to time than the current best; on a tie
        /// the current best is kept. With time 100 ticks, best 130 and candidate 90, the distances
        /// 30 and 10 select 90.
        /// </summary>
        private TimeSpan snap(TimeSpan time, TimeSpan position, TimeSpan beginTime)
        {
            long deltaToOriginal = Math.Abs(time.Ticks - position.Ticks);
            long deltaToBegin = Math.Abs(time.Ticks - beginTime.Ticks);
            return deltaToOriginal > deltaToBegin ? beginTime : position;
        }

        /// <summary>
        /// Adds an event handler that will be called when the user starts dragging the slider.
        /// The handler can retrieve the value that is about to change by checking slider.Value.
        /// </summary>
        public void AddDragStartedHandler(DragStartedEventHandler dragStartedEventHandler)
        {
            this.Slider.AddHandler(Thumb.DragStartedEvent, dragStartedEventHandler);
        }

        /// <summary>
        /// Removes an event handler that was added using AddDragStartedHandler.
        /// </summary>
        public void RemoveDragStartedHandler(DragStartedEventHandler dragStartedEventHandler)
        {
            this.Slider.RemoveHandler(Thumb.DragStartedEvent, dragStartedEventHandler);
        }

        /// <summary>
        /// Adds an event handler that will be called when the user stops dragging the slider.
        /// The handler can retrieve the final value by checking slider.Value.
        /// </summary>
        public void AddDragCompletedHandler(DragCompletedEventHandler dragCompletedEventHandler)
        {
            this.Slider.AddHandler(Thumb.DragCompletedEvent, dragCompletedEventHandler);
        }

        /// <summary>
        /// Removes an event handler that was added using AddDragCompletedHandler.
        /// </summary>
        public void RemoveDragCompletedHandler(DragCompletedEventHandler dragCompletedEventHandler)
        {
            this.Slider.RemoveHandler(Thumb.DragCompletedEvent, dragCompletedEventHandler);
        }

        /// <summary>
        /// Adds an event handler that will be called when the slider value changes.
        /// The handler can retrieve the new value by checking slider.Value.
        /// </summary>
        public void AddValueChangedHandler(RoutedPropertyChangedEventHandler<double> valueChangedHandler)
        {
            this.Slider.ValueChanged += valueChangedHandler;
        }

        /// <summary>
        /// Removes an event handler that was added using AddValueChangedHandler.
        /// </summary>
        public void RemoveValueChangedHandler(RoutedPropertyChangedEventHandler<double> valueChangedHandler)
        {
            this.Slider.ValueChanged -= valueChangedHandler;
        }        

        /// <summary>
        /// The check against CurrentFrame stops re-entry when the value changes because the
        /// document moved the frame itself. CurrentFrame is only set here while playing.
        /// </summary>
        private void Slider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_hasFrames || e.NewValue == _project.CurrentFrame)
                return;

            _project.bzs();

            if (_project.IsPlaying)
            {
                int newValue = (int) e.NewValue;

                // A playing region is kept only if the new frame lies within its begin and end
                // frames inclusive; otherwise null is passed to the call that follows setting the
                // frame.
                var playingRegion = _project.RegionOfPlaying;
                if (playingRegion != null)
                {
                    if (newValue < playingRegion.BeginFrame || newValue > playingRegion.EndFrame)
                        playingRegion = null;
                }

                _project.__na9b871401cbe191c2ac1593d();
                _project.CurrentFrame = newValue;
                _project.__n9547afe4286adc6cab1bf00e(playingRegion);
            }
        }

        private void Slider_OnDragStarted(object sender, DragStartedEventArgs e)
        {
            if (!_hasFrames)
                return;

            _project.bzs();
            // The playing flag and region are captured before the call that follows, because the
            // completed handler needs the state as it was when the drag began.
            _wasPlaying = _project.IsPlaying;
            _playingRegion = _project.RegionOfPlaying;
            _project.__na9b871401cbe191c2ac1593d();
        }

        private void Slider_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Nothing is resumed if playback was not running when the drag started.
            if (!_hasFrames || !_wasPlaying)
                return;

            if (_playingRegion != null)
            {
                // The stored region is dropped when the frame reached by the drag lies outside it.
                if (_playingRegion.BeginFrame > _project.CurrentFrame || _playingRegion.EndFrame < _project.CurrentFrame)
                    _playingRegion = null;
            }

            _project.__n9547afe4286adc6cab1bf00e(_playingRegion);
        }

        private void UpdateTicks()
        {
            if (!_hasFrames)
            {
                this.Slider.TickPlacement = TickPlacement.None;
                return;
            }

            Slider.TickFrequency = this.ComputeTickFrequency();
            Slider.TickPlacement = TickPlacement.BottomRight;
        }

        /// <summary>
        /// Picks a tick spacing in frames from a 1, 2, 2.5, 5 sequence so that ticks are at least
        /// about 30 pixels apart.
        /// </summary>
        private int ComputeTickFrequency()
        {
            const double minTickInterval = 30;
            // Despite its name this is the number of frames covered by 30 pixels: 800 frames on a
            // 600 pixel panel give 40.
            var ticksPerSecond = minTickInterval*this._project.FramesCount/this.StackPanel.ActualWidth;

            // Find the order of magnitude of the ticksPerSecond
            var logTps = Math.Log10(ticksPerSecond);

            // Below ten frames per 30 pixels, a fixed spacing of 10 frames is used.
            if (logTps < 1)
                return 10;

            var magnitude = Math.Pow(10, Math.Floor(logTps));
            // For 40, magnitude is 10 and rest is 4, which is below 5, so the spacing is 50
            // frames.
            var rest = ticksPerSecond/magnitude;

            if (rest < 2)
                return (int) Math.Round(2*magnitude);

            if (rest < 2.5)
                return (int) Math.Round(2.5*magnitude);

            if (rest < 5)
                return (int) Math.Round(5*magnitude);

            return (int) Math.Round(10*magnitude);
        }

        /// <summary>
        /// Frame under the left edge of the ScrollViewer; it is raised as changed on scroll and on
        /// Refresh because it depends on layout rather than stored state.
        /// </summary>
        public int MinVisibleFrame
        {
            get
            {
                if (!_hasFrames)
                    return 0;

                return this.XToFrame(0);
            }
        }

        public int MaxVisibleFrame
        {
            get
            {
                if (!_hasFrames)
                    return 0;

                return this.XToFrame(ScrollViewer.ActualWidth);
            }
        }

        public void ScrollToStart()
        {
            this.ScrollViewer.ScrollToLeftEnd();
        }

        public void ScrollToEnd()
        {
            this.ScrollViewer.ScrollToRightEnd();
        }

        /// <summary>
        /// Scrolls so that the frame's position lands at the middle of the ScrollViewer viewport.
        /// </summary>
        public void ScrollToFrame(int frame)
        {
            if (!_hasFrames)
                return;

            double oldX = this.FrameToX(frame);
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + oldX - ScrollViewer.ActualWidth / 2);
        }

        public void EnsureFrameVisible(int frame)
        {
            if (!_hasFrames)
                return;

            // Scrolls only when the frame is outside the visible range, then centres it.
            if (frame < MinVisibleFrame || MaxVisibleFrame < frame)
                this.ScrollToFrame(frame);
        }

        public void ZoomIn()
        {
            if (!_hasFrames)
                return;

            const double center = 0.5;
            // Zooms by a factor of 1.5 around the middle of the viewport; ZoomOut applies the
            // inverse factor.
            this.Zoom(center*ScrollViewer.ActualWidth, 1.5);
        }

        public void ZoomOut()
        {
            if (!_hasFrames)
                return;

            const double center = 0.5;
            this.Zoom(center*ScrollViewer.ActualWidth, 1.0/1.5);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs args)
        {
            base.OnPreviewMouseWheel(args);

            Point pos = args.GetPosition(this.ScrollViewer);
            double x = pos.X;
            // Each wheel unit adds ten pixels of width: a Delta of 120 on a 1200 pixel panel gives
            // a ratio of 2, while -120 gives 0, which Zoom clamps to MinWidth.
            double ratio = (this.StackPanel.ActualWidth + 10*args.Delta) / this.StackPanel.ActualWidth;
            this.Zoom(x, ratio);

            // Marking the event handled stops the ScrollViewer from also scrolling on the wheel.
            args.Handled = true;
        }

        private void TimelineEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A slider moves the thumb centre between half a thumb width from each end, so margins
            // of that size line the frame area up with the thumb positions.
            Track track = (Track)this.Slider.Template.FindName("PART_Track", this.Slider);
            double thumbWidth = track.Thumb.ActualWidth;
            this.StackPanel.Margin = new Thickness(thumbWidth / 2, 0, thumbWidth / 2, 0);
            this.UpdateMinWidthAndMargins();
        }

        private void TimelineEditor_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateMinWidthAndMargins();
        }

        private void LeftRepeatButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The repeat buttons scroll by a fixed 20 pixels per repeat.
            this.ScrollViewer.ScrollToHorizontalOffset(this.ScrollViewer.HorizontalOffset - 20);
        }

        private void RightRepeatButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.ScrollViewer.ScrollToHorizontalOffset(this.ScrollViewer.HorizontalOffset + 20);
        }

        private void AddTakeMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_hasFrames)
                return;

            TimelineTrack takes = _project.Takes;
            if (takes == null)
                return;

            // The description number follows the current count: with three takes the new one is
            // "Take 4".
            int takeNumber = takes.Count + 1;
            TimelineClip take = new TimelineClip();
            take.BeginTime = TimeSpan.Zero;
            // A new take starts at zero and lasts one fifth of the takes track's duration.
            take.Duration = TimeSpan.FromSeconds(takes.Duration.TotalSeconds / 5);
            take.Description = "Take " + takeNumber;
            takes.Add(take);
            this.EnsureFrameVisible(take.BeginFrame);
            this.TakesTrackMenuItem.IsChecked = true;
        }

        private void StackPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateTicks();
        }

        private void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.NotifyPropertyChanged("MinVisibleFrame");
            this.NotifyPropertyChanged("MaxVisibleFrame");
        }

        private void StackPanel_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                // A double click centres the current frame; a single click begins panning, with
                // mouse capture so moves and the release still arrive outside the panel.
                if (e.ClickCount == 2)
                {
                    if (_project != null && _project.FramesCount > 0)
                    {
                        this.ScrollToFrame(_project.CurrentFrame);
                        e.Handled = true;
                    }
                }
                else
                {
                    _dragging = true;
                    _dragStartX = e.GetPosition(this).X;
                    _dragStartOffset = ScrollViewer.HorizontalOffset;
                    this.StackPanel.CaptureMouse();
                    this.StackPanel.Cursor = _draggingCursorHighlighted;
                    e.Handled = true;
                }
            }
        }

        private void StackPanel_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragging)
            {
                _dragging = false;
                this.StackPanel.Cursor = _draggingCursor;
                this.StackPanel.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs args)
        {
            if (_dragging)
            {
                Point pos = args.GetPosition(this);
                // Dragging left increases the offset by the distance moved: from offset 200, a 50
                // pixel move left gives 250, clamped between 0 and the maximum scroll offset.
                double x = Math.Min(Math.Max(_dragStartX + _dragStartOffset - pos.X, 0), ScrollViewer.ExtentWidth - ScrollViewer.ViewportWidth);
                ScrollViewer.ScrollToHorizontalOffset(x);
            }
            base.OnMouseMove(args);
        }

        /// <summary>
        /// Keeps the content point under center at the same screen position while the width
        /// changes.
        /// </summary>
        private void Zoom(double center, double ratio)
        {
            double oldRelativeX = ToRelativeX(center);

            // Force widths between minimum and maximum
            this.StackPanel.Width = Math.Min(Math.Max(this.StackPanel.ActualWidth * ratio, this.StackPanel.MinWidth), this.StackPanel.MaxWidth);

            ScrollViewer.ScrollToHorizontalOffset(oldRelativeX * this.StackPanel.Width - center + this.StackPanel.Margin.Left);
        }

        /// <summary>
        /// Converts a viewport X to a frame by flooring the fraction of the panel width and
        /// clamping to 0 through FramesCount - 1: 100 frames at 0.255 give frame 25, and points
        /// beyond the panel ends clamp. Returns -1 when there are no frames.
        /// </summary>
        private int XToFrame(double x)
        {
            if (!_hasFrames)
                return -1;

            double relativeX = ToRelativeX(x);
            int frameIndex = Math.Min(Math.Max((int) Math.Floor(_project.FramesCount * relativeX), 0),
                                          _project.FramesCount - 1);
            return frameIndex;
        }

        /// <summary>
        /// Inverse of XToFrame, giving the frame's start position in viewport coordinates; NaN when
        /// there are no frames.
        /// </summary>
        private double FrameToX(int frame)
        {
            if (!_hasFrames)
                return double.NaN;

            double relativeX = (double) frame/_project.FramesCount;
            double x = relativeX*this.StackPanel.ActualWidth - this.ScrollViewer.HorizontalOffset + this.StackPanel.Margin.Left;
            
            return x;
        }

        /// <summary>
        /// Fraction of the panel width at a viewport X, after adding the scroll offset and removing
        /// the left margin; it falls outside 0 to 1 over the margins.
        /// </summary>
        private double ToRelativeX(double x)
        {
            double absoluteX = ScrollViewer.HorizontalOffset + x;
            return (absoluteX - StackPanel.Margin.Left) / StackPanel.ActualWidth;
        }

        private void UpdateMinWidthAndMargins()
        {
            // The minimum width makes the panel fill the viewport between its margins, so zooming
            // out never leaves empty space.
            double minX = ScrollViewer.ActualWidth - StackPanel.Margin.Left - StackPanel.Margin.Right;
            this.StackPanel.MinWidth = minX;
            UpdateMaxWidth();
        }

        private void UpdateMaxWidth()
        {
            // At full zoom each frame gets ten pixels; the maximum is never below the minimum, so
            // short documents cannot be zoomed past the viewport width.
            double maxWidth = this._project != null ? 10 * _project.FramesCount : 0;

            this.StackPanel.MaxWidth = Math.Max(this.StackPanel.MinWidth, maxWidth);
        }        

        private static Cursor LoadCursor(string name)
        {
            using (Stream stream = ResourceLoader.jrj(name + ".cur"))
            {
                var cursor = new Cursor(stream);
                stream.Close();
                return cursor;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
    }
}
