/*
 * Hosts a zoomable, scrollable animation timeline whose slider sets the current frame of an
 * AnimationDocument, and keeps the track menus, tick marks, clip snapping and playback state in
 * step with that document. When the document changes, UpdateUi recomputes whether a usable model
 * exists, resets zoom and ticks, and installs ValidatePosition as the project's position
 * validator. Zooming and panning change the width of the Tracks element and the ScrollViewer
 * offset. FrameAt, PointerPositionFromFrame and RelativePositionAt convert between viewport pixels
 * and frame numbers using those two values and the left margin. Slider drags pause playback and
 * resume it on release, keeping the playing region only if the new frame still lies inside it.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using evveTix.CharacterAnimation;


namespace App.Ui
{
    public sealed partial class TimelineEditorControl : UserControl, INotifyPropertyChanged
    {
        public IList ExportMenuItems { get { return ExportMi.GetMenuItems(); } }

        /// <summary>
        /// Right and left hand pose sources are stored in and read from the two position track
        /// controls rather than in a field of this class.
        /// </summary>
        public HandPoseSource RHandCustomPosesSource { get { return RTracksPosition.GetTimeline(); } set { RTracksPosition.SetTimeline(value); } }
        public HandPoseSource LHandCustomPosesSource { get { return LTracksPosition.GetTimeline(); } set { LTracksPosition.SetTimeline(value); } }

        /// <summary>
        /// Document being edited; set only in HandleModelChange and may be null.
        /// </summary>
        private AnimationDocument model;
        /// <summary>
        /// True only when a model exists and it has at least one frame; most members check this
        /// before touching model or doing frame arithmetic.
        /// </summary>
        private bool hasModel;
        /// <summary>
        /// Playback state captured when a slider drag starts, so it can be restored when the drag
        /// completes.
        /// </summary>
        private bool playingWhenScrubbing;
        private TimelineClip clipToPlay;
        /// <summary>
        /// Panning state: panStartX is the pointer X and panStartOffset the scroll offset when the
        /// button went down, so each move can recompute the offset from the start instead of adding
        /// deltas.
        /// </summary>
        private bool isPanning;
        private double panStartX;
        private double panStartOffset;

        /// <summary>
        /// Static, so each cursor resource is loaded once for the type and shared by every
        /// instance.
        /// </summary>
        private static readonly Cursor sliderCursor = LoadCursor("OpenHand");
        private static readonly Cursor dragCursor = LoadCursor("ClosedHand");

        public TimelineEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pads the tracks by half the slider thumb width on each side, so the centre of the thumb
        /// at either end lines up with the first and last frames. For example, a 12 pixel thumb
        /// gives 6 pixel margins. Margins must be set before ComputeMetrics, because MinWidth
        /// subtracts them.
        /// </summary>
        private void InsertEmptySpaceAndComputeMetrics(object sender, RoutedEventArgs e)
        {
            var smallChange = (Track)Slider.Template.FindName("PART_Track", Slider);
            var thumbWidth = smallChange.Thumb.ActualWidth;
            var emptySpaceWidth = thumbWidth / 2.0;
            
            Tracks.Margin = new Thickness(emptySpaceWidth, 0, emptySpaceWidth, 0);
            
            ComputeMetrics();
        }

        private void HandleSizeChange(object sender, SizeChangedEventArgs e)
        {
            ComputeMetrics();
        }
        
        /// <summary>
        /// Unsubscribes from the old document before subscribing to the new one, so a replaced
        /// document no longer triggers UpdateUi on this control.
        /// </summary>
        private void HandleModelChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = e.OldValue as AnimationDocument;
            if (oldModel != null)
            {
                oldModel.DataChanged -= HandleModelDataChange;
                oldModel.PropertyChanged -= HandleModelPropertyChange;
            }

            model = e.NewValue as AnimationDocument;
            if (model != null)
            {
                model.DataChanged += HandleModelDataChange;
                model.PropertyChanged += HandleModelPropertyChange;
            }

            UpdateUi();
        }

        private void HandleModelDataChange(object sender, EventArgs e)
        {
            UpdateUi();
        }
        
        /// <summary>
        /// The order matters. hasModel must be current before the ticks and validator are set.
        /// Width is reset to MinWidth (fully zoomed out) before MaxWidth is recomputed for the new
        /// frame count. The key frame names are raised so bindings re-read them.
        /// </summary>
        private void UpdateUi()
        {
            UpdateHasModel();
            Tracks.Width = Tracks.MinWidth;
            UpdateMaxTracksWidth();
            UpdateTicks();
            RaisePropertyChanged("RHandKeyFrames");
            RaisePropertyChanged("LHandKeyFrames");
            
            if (hasModel)
            {
                model.Project.PositionValidator = ValidatePosition;
            }

            UpdatePositions();
            TracksMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With more than one character, the position track titles bind to CurrentFrame through the
        /// converter. The format pads a numeric result to three digits, so 7 would show as R007.
        /// Otherwise the titles are fixed text. The menu items follow the project descriptor's
        /// strobe and other-track flags.
        /// </summary>
        private void UpdatePositions()
        {
            if (model != null)
            {
                if (model.CharacterCount > 1)
                {
                    var converter = (IValueConverter)FindResource("LetterToIntConverter");
                    RTracksPosition.SetBinding(ClipMenuControl.TitleProperty,
                        new Binding("CurrentFrame")
                        {
                            Source = this,
                            StringFormat = "R{0:000}",
                            Converter = converter
                        });
                    LTracksPosition.SetBinding(ClipMenuControl.TitleProperty,
                        new Binding("CurrentFrame")
                        {
                            Source = this,
                            StringFormat = "L{0:000}",
                            Converter = converter
                        });
                }
                else
                {
                    RTracksPosition.Title = "Position R";
                    LTracksPosition.Title = "Position L";
                }

                StrobeTrackMi.Visibility = model.ProjectDescriptor.EnableStrobeTrack ? Visibility.Visible : Visibility.Collapsed;
                StrobeTrackMi.IsChecked = model.ProjectDescriptor.IsStrobeTrackShown();

                var visible = model.ProjectDescriptor.EnableOtherTracks ? Visibility.Visible : Visibility.Collapsed;
                TakesMi.Visibility = RTextMi.Visibility = LTextMi.Visibility = visible;
                TakesMi.IsChecked = RTextMi.IsChecked = LTextMi.IsChecked = model.ProjectDescriptor.EnableOtherTracks;
            }
        }
        
        /// <summary>
        /// Hides the whole tracks menu when none of its items is visible. Every item must be a
        /// FrameworkElement, or the Cast throws.
        /// </summary>
        private void UpdateMenuItems()
        {
            TracksMenu.Visibility = TracksMenu.Items.Cast<FrameworkElement>().Any(a => a.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only ever checks the strobe menu item when either strobe becomes shown; hiding a strobe
        /// leaves the check state as it is.
        /// </summary>
        private void HandleModelPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (propertyName == "ShowStrobe")
            {
                if (hasModel && model.ShowStrobe)
                {
                    StrobeTrackMi.IsChecked = true;
                }
            }
            else if (propertyName == "ShowExtraStrobe")
            {
                if (hasModel && model.ShowExtraStrobe)
                {
                    StrobeTrackMi.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Runs when the menu opens, so the hand items are enabled only if a current clip exists
        /// for that hand at that moment.
        /// </summary>
        private void UpdateMenu(object sender, RoutedEventArgs e)
        {
            UpdateMenuItems();
            RHandMi.IsEnabled = hasModel && model.GetCurrentRHandClip().IsSome();
            LHandMi.IsEnabled = hasModel && model.GetCurrentLHandClip().IsSome();
        }

        /// <summary>
        /// Copies the clicked clip's begin time and duration onto the project's selection clip;
        /// clicks that did not originate on a clip control are ignored.
        /// </summary>
        private void SetSelectionToClip(object sender, RoutedEventArgs e)
        {
            if (hasModel)
            {
                var clipControl = e.OriginalSource as TimelineClipControl2;
                if (clipControl != null)
                {
                    var clip = clipControl.DataContext as TimelineClip;
                    if (clip != null)
                    {
                        var selection = model.Project.GetSelectionClip();
                        selection.BeginTime = clip.BeginTime;
                        selection.Duration = clip.Duration;
                    }
                }
            }
        }

        /// <summary>
        /// A new take starts at zero and lasts a fifth of the takes' total duration, e.g. 60 s
        /// gives 12 s. It is numbered one past the current count, so three takes produce "Take 4".
        /// </summary>
        private void AddTake(object sender, RoutedEventArgs e)
        {
            if (hasModel)
            {
                var takes = model.Takes;
                if (takes != null)
                {
                    var takeNumber = takes.Count + 1;
                    var clip = new TimelineClip();
                    clip.BeginTime = TimeSpan.Zero;
                    clip.Duration = TimeSpan.FromSeconds(takes.Duration.TotalSeconds / 5);
                    clip.Description = "Take " + takeNumber;
                    takes.Add(clip);
                    EnsureFrameVisible(clip.BeginFrame);

                    TakesMi.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// The menu item's Tag holds the target track, and the same object is matched against the
        /// Tag of the right or left text item. Single throws unless exactly one of them matches.
        /// </summary>
        private void AddOtherTrack(object sender, RoutedEventArgs e)
        {
            if (hasModel)
            {
                var track = (TimelineTrack)((MenuItem)sender).Tag;
                var optTrackClip = GetTimelineClip(track);

                if (optTrackClip.IsSome())
                {
                    var trackClip = optTrackClip.GetValue();
                    var textMi = new[] { RTextMi, LTextMi }.Single(m => m.Tag == (object)track);
                    textMi.IsChecked = true;
                    EnsureFrameVisible(trackClip.EndFrame);
                }
            }
        }
        
        private void AddTimelineToRepeat(object sender, ClipMenuControl.ClipEventArgs e)
        {
            if (hasModel)
            {
                model.CurrentFrame = e.GetClip().EndFrame;
            }
        }

        /// <summary>
        /// Adds the tagged timeline to the current clip of the clip's parent track and then moves
        /// the current frame to that clip's end.
        /// </summary>
        private void RepeatTimeline(object sender, ClipMenuControl.ClipTaggedEventArgs e)
        {
            if (hasModel)
            {
                var track = GetTimelineClip(e.GetClip().Parent);
                track.AddTimeline(e.GetClip(), e.GetTag());
                model.CurrentFrame = e.GetClip().EndFrame;
            }
        }
        
        /// <summary>
        /// Maps a track to the document's current clip for that hand. It throws when there is no
        /// usable model or the track is neither the right nor the left key frame track.
        /// </summary>
        private ClipLookup GetTimelineClip(TimelineTrack track)
        {
            if (!hasModel)
            {
                throw new InvalidOperationException();
            }

            if (ReferenceEquals(track, model.RHandKeyFrames))
            {
                return model.GetCurrentRHandClip();
            }
            else if (ReferenceEquals(track, model.LHandKeyFrames))
            {
                return model.GetCurrentLHandClip();
            }
            else
            {
                throw new ArgumentOutOfRangeException("Illegal track.");
            }
        }

        /// <summary>
        /// Starts from the playhead position and lets every clip in the selection and snap tracks
        /// offer a closer candidate. The nearest point is used only if it lies within 10 pixels'
        /// worth of time. For example, 10 s shown across 1000 pixels gives a 0.1 s radius, so a
        /// proposal 0.05 s away snaps and one 0.2 s away stays put.
        /// </summary>
        private TimeSpan ValidatePosition(TimelineClip proposedClip, bool right, TimeSpan position)
        {
            if (!hasModel)
            {
                return position;
            }
            
            var result = model.Position;

            result = FinSnappingFrame(right, proposedClip, position, result, model.Project.GetSelectionClip());
            result = FinSnappingFrame(right, proposedClip, position, result, model.Project.GetSnapTrack());
            
            var clipDuration = model.Duration;
            var xSnapRadius = clipDuration.TotalSeconds * 10 / Tracks.ActualWidth;
            var snappingDistance = Math.Abs((position - result).TotalSeconds);

            return snappingDistance < xSnapRadius ? result : position;
        }
        
        /// <summary>
        /// Folds every clip of a track into the running best candidate; a null track leaves the
        /// candidate unchanged.
        /// </summary>
        private TimeSpan FinSnappingFrame(bool right, TimelineClip proposedClip, TimeSpan position, TimeSpan result, TimelineTrack clips)
        {
            if (clips != null)
            {
                foreach (TimelineClip clip in clips)
                {
                    result = FinSnappingFrame(right, proposedClip, position, result, clip);
                }
            }

            return result;
        }

        /// <summary>
        /// The proposed clip is skipped so it never snaps to itself. When right is true the
        /// candidates are the other clip's begin and the point one frame after its end; otherwise
        /// they are one frame before its begin and its end.
        /// </summary>
        private TimeSpan FinSnappingFrame(bool right, TimelineClip proposedClip, TimeSpan currentPosition, TimeSpan snappingPosition, TimelineClip currentClip)
        {
            if (currentClip != null && !ReferenceEquals(currentClip, proposedClip))
            {
                if (right)
                {
                    snappingPosition = ComapreAndSnapIfShould(currentPosition, snappingPosition, currentClip.BeginTime);
                    snappingPosition = ComapreAndSnapIfShould(currentPosition, snappingPosition, currentClip.EndTime + currentClip.TimePerFrame);
                }
                else
                {
                    snappingPosition = ComapreAndSnapIfShould(currentPosition, snappingPosition, currentClip.BeginTime - currentClip.TimePerFrame);
                    snappingPosition = ComapreAndSnapIfShould(currentPosition, snappingPosition, currentClip.EndTime);
                }
            }

            return snappingPosition;
        }

        /// <summary>
        /// Returns the new candidate only when it is strictly closer in ticks; on a tie the earlier
        /// candidate is kept.
        /// </summary>
        private TimeSpan ComapreAndSnapIfShould(TimeSpan currentPosition, TimeSpan snappingPosition, TimeSpan snappingPositionCandidate)
        {
            var candidateDistance = Math.Abs(currentPosition.Ticks - snappingPosition.Ticks);
            var currentPointDistance = Math.Abs(currentPosition.Ticks - snappingPositionCandidate.Ticks);

            return candidateDistance > currentPointDistance ? snappingPositionCandidate : snappingPosition;
        }

        /// <summary>
        /// Thumb drag events are routed events raised inside the slider's template, so AddHandler
        /// on the slider receives them.
        /// </summary>
        public void AddDragStartedHandler(DragStartedEventHandler handler)
        {
            Slider.AddHandler(Thumb.DragStartedEvent, handler);
        }

        public void RemoveDragStartedHandler(DragStartedEventHandler handler)
        {
            Slider.RemoveHandler(Thumb.DragStartedEvent, handler);
        }

        public void AddDragCompletedHandler(DragCompletedEventHandler handler)
        {
            Slider.AddHandler(Thumb.DragCompletedEvent, handler);
        }

        public void RemoveDragCompletedHandler(DragCompletedEventHandler handler)
        {
            Slider.RemoveHandler(Thumb.DragCompletedEvent, handler);
        }

        public void AddFrameChangedHandler(RoutedPropertyChangedEventHandler<double> handler)
        {
            Slider.ValueChanged += handler;
        }

        public void RemoveFrameChangedHandler(RoutedPropertyChangedEventHandler<double> handler)
        {
            Slider.ValueChanged -= handler;
        }

        /// <summary>
        /// Stops the timer, records whether playback was running and which region was playing, then
        /// pauses so scrubbing does not fight playback.
        /// </summary>
        private void HandleDragStart(object sender, DragStartedEventArgs e)
        {
            if (hasModel)
            {
                model.StopTimer();
                playingWhenScrubbing = model.IsPlaying;
                clipToPlay = model.RegionOfPlaying;
                model.Pause();
            }
        }
        
        /// <summary>
        /// Resumes only if playback was running when the drag began. The recorded region is dropped
        /// when the final frame lies outside it, so playback then continues without a region.
        /// </summary>
        private void DragPropertyChanged(object sender, DragCompletedEventArgs e)
        {
            if (hasModel && playingWhenScrubbing)
            {
                if (clipToPlay != null)
                {
                    if ((clipToPlay.BeginFrame > model.CurrentFrame) || (clipToPlay.EndFrame < model.CurrentFrame))
                    {
                        clipToPlay = null;
                    }
                }
                model.ResumePlaying(clipToPlay);
            }
        }

        /// <summary>
        /// Reacts only to values that differ from the model's frame. While playing, it pauses,
        /// moves to the truncated frame and resumes, keeping the region only if the frame is inside
        /// it. When not playing, it only stops the timer.
        /// </summary>
        private void PositionSliderPropertyChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (hasModel && e.NewValue != model.CurrentFrame)
            {
                model.StopTimer();

                if (model.IsPlaying)
                {
                    var newFrame = (int)e.NewValue;
                    var region = model.RegionOfPlaying;

                    if (region != null)
                    {
                        if ((newFrame < region.BeginFrame) || (newFrame > region.EndFrame))
                        {
                            region = null;
                        }
                    }

                    model.Pause();
                    model.CurrentFrame = newFrame;
                    model.ResumePlaying(region);
                }
            }
        }
        
        /// <summary>
        /// A document with zero frames counts as no model, which keeps FrameAt and TickFreq away
        /// from dividing by a zero frame count.
        /// </summary>
        private void UpdateHasModel()
        {
            hasModel = model != null && model.FramesCount > 0;
        }
        
        // Computes the arrangement of ticks along the track
        private void UpdateTicks()
        {
            if (hasModel)
            {
                Slider.TickFrequency = TickFreq;
                Slider.TickPlacement = TickPlacement.BottomRight;
            }
            else
            {
                Slider.TickPlacement = TickPlacement.None;
            }
        }

        // Computes the frequency of the ticks in the track
        private int TickFreq
        {
            #region Code
            // Computes the frames spanned by 30 pixels and rounds it up to a 1, 2, 2.5, 5 sequence
            // scaled by a power of ten, with a floor of 10. For example, 3000 frames over 600
            // pixels gives 150; log10 is 2.18, so the scale is 100, the ratio 1.5 is below 2, and
            // the result is 200.
            get
            {
                var desiredTickDistanceInPixels = 30.0 * model.FramesCount / Tracks.ActualWidth;
                var power = Math.Log10(desiredTickDistanceInPixels);
                if (power < 1)
                {
                    return 10;
                }
  
                var displayDistancePower = Math.Pow(10, Math.Floor(power));
                var relation = desiredTickDistanceInPixels / displayDistancePower;
                if (relation < 2)
                {
                    return (int) Math.Round(2.0 * displayDistancePower);
                }
                else if (relation < 2.5)
                {
                    return (int) Math.Round(2.5 * displayDistancePower);
                }
                else if (relation < 5.0)
                {
                    return (int) Math.Round(5.0 * displayDistancePower);
                }
                else
                {
                    return (int) Math.Round(10.0 * displayDistancePower);
                }
            }
            #endregion
        }
        /// <summary>
        /// Frame under the left edge of the viewport, or 0 without a model.
        /// </summary>
        public int MinVisibleFrame
        {
            get
            {
                if (!hasModel)
                {
                    return 0;
                }

                return FrameAt(0);
            }
        }

        /// <summary>
        /// Frame under the right edge of the viewport, clamped by FrameAt to the last frame.
        /// </summary>
        public int MaxVisibleFrame
        {
            #region Code
            get
            {
                if (!hasModel)
                {
                    return 0;
                }

                return FrameAt(ScrollViewer.ActualWidth);
            }
            #endregion
        }

        public void ScrollToStart()
        {
            ScrollViewer.ScrollToLeftEnd();
        }

        public void ScrollToEnd()
        {
            ScrollViewer.ScrollToRightEnd();
        }

        /// <summary>
        /// Scrolls so that the frame's pixel position lands in the middle of the viewport.
        /// </summary>
        public void ScrollToFrame(int frame)
        {
            if (hasModel)
            {
                var pointerPosition = PointerPositionFromFrame(frame);
                ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + pointerPosition - 0.5 * ScrollViewer.ActualWidth);
            }
        }
        
        /// <summary>
        /// Scrolls only when the frame lies outside the visible range, so visible frames do not
        /// cause a jump.
        /// </summary>
        public void EnsureFrameVisible(int frame)
        {
            if (hasModel)
            {
                if ((frame < MinVisibleFrame) || (MaxVisibleFrame < frame))
                {
                    ScrollToFrame(frame);
                }
            }
        }
        
        /// <summary>
        /// Zooms about the viewport centre by a factor of 1.5; ZoomIn widens and ZoomOut narrows.
        /// </summary>
        public void ZoomOut()
        {
            if (hasModel)
            {
                var center = 0.5 * ScrollViewer.ActualWidth;
                const double factor = 1.0 / 1.5;
                Zoom(center, factor);
            }
        }

        public void ZoomIn()
        {
            if (hasModel)
            {
                var center = 0.5 * ScrollViewer.ActualWidth;
                const double factor = 1.5;
                Zoom(center, factor);
            }
        }
        
        /// <summary>
        /// Each wheel notch changes the width by ten times the delta around the pointer. For
        /// example, a width of 1000 with a delta of 120 gives factor 2.2. Results below MinWidth
        /// are clamped in Zoom. The event is marked handled so the ScrollViewer does not also
        /// scroll.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            var pointerPosition = e.GetPosition(ScrollViewer);
            var pointerX = pointerPosition.X;

            var factor = (Tracks.ActualWidth + 10.0 * e.Delta) / Tracks.ActualWidth;

            Zoom(pointerX, factor);
            e.Handled = true;
        }

        /// <summary>
        /// Raises change notifications for the key frame names after every scroll, so listeners
        /// bound to them re-evaluate.
        /// </summary>
        private void HandleScrollChange(object sender, ScrollChangedEventArgs e)
        {
            RaisePropertyChanged("RHandKeyFrames");
            RaisePropertyChanged("LHandKeyFrames");
        }

        /// <summary>
        /// Ignores presses already handled by a child. A double click centres the current frame;
        /// any other press starts panning and captures the mouse so that moves outside the tracks
        /// still arrive.
        /// </summary>
        private void StartPanning(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                if (model != null && model.FramesCount > 0)
                {
                    ScrollToFrame(model.CurrentFrame);
                    e.Handled = true;
                }
            }
            else
            {
                isPanning = true;
                panStartX = e.GetPosition(this).X;
                panStartOffset = ScrollViewer.HorizontalOffset;
                Tracks.CaptureMouse();
                Tracks.Cursor = dragCursor;
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Ends panning on button release and gives up the capture taken in StartPanning.
        /// </summary>
        private void Click(object sender, MouseButtonEventArgs e)
        {
            if (isPanning)
            {
                isPanning = false;
                Tracks.Cursor = sliderCursor;
                Tracks.ReleaseMouseCapture();

                e.Handled = true;
            }
        }

        private void HandleTracksSizeChange(object sender, SizeChangedEventArgs e)
        {
            UpdateTicks();
        }

        /// <summary>
        /// The offset is the start offset plus how far the pointer moved left, clamped between 0
        /// and the extent minus the viewport. Dragging 50 pixels to the right therefore scrolls 50
        /// pixels toward the start.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (isPanning)
            {
                var pointerX = e.GetPosition(this).X;
                var newOffset = Math.Min(Math.Max(panStartOffset + panStartX - pointerX, 0), ScrollViewer.ExtentWidth - ScrollViewer.ViewportWidth);

                var x = newOffset;
                ScrollViewer.ScrollToHorizontalOffset(x);
            }

            base.OnMouseMove(e);
        }

        private void ScrollLeft(object sender, RoutedEventArgs e)
        {
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset - 20);
        }

        private void ScrollRight(object sender, RoutedEventArgs e)
        {
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + 20);
        }

        /// <summary>
        /// Keeps the point under x fixed while zooming. It records the relative track position
        /// before the resize, clamps the new width between MinWidth and MaxWidth, then chooses the
        /// offset that puts that relative position back at x.
        /// </summary>
        private void Zoom(double x, double factor)
        {
            var relativePosition = RelativePositionAt(x);
            Tracks.Width = Math.Min(Math.Max(Tracks.ActualWidth * factor, Tracks.MinWidth), Tracks.MaxWidth);
            ScrollViewer.ScrollToHorizontalOffset(relativePosition * Tracks.Width - x + Tracks.Margin.Left);
        }

        /// <summary>
        /// Truncates the relative position times the frame count and clamps it to 0 through
        /// FramesCount - 1. For example, 100 frames at 0.255 gives frame 25, and positions past
        /// either end give 0 or 99.
        /// </summary>
        private int FrameAt(double x)
        {
            if (!hasModel)
            {
                return -1;
            }

            var relativePosition = RelativePositionAt(x);
            return Math.Min(Math.Max((int)Math.Floor(model.FramesCount * relativePosition), 0), model.FramesCount - 1);
        }

        /// <summary>
        /// Inverse of FrameAt: the frame's fraction of the track width, shifted by the scroll
        /// offset and the left margin, giving an X coordinate in the viewport.
        /// </summary>
        private double PointerPositionFromFrame(int frame)
        {
            if (!hasModel)
            {
                return double.NaN;
            }

            var relativePosition = (double)frame / model.FramesCount;
            return relativePosition * Tracks.ActualWidth - ScrollViewer.HorizontalOffset + Tracks.Margin.Left;
        }

        /// <summary>
        /// Turns a viewport X into a fraction of the track width. It can fall below 0 or above 1
        /// inside the margins.
        /// </summary>
        private double RelativePositionAt(double x)
        {
            var offset = ScrollViewer.HorizontalOffset + x;
            return (offset - Tracks.Margin.Left) / Tracks.ActualWidth;
        }

        /// <summary>
        /// MinWidth is the viewport width without the margins, so fully zoomed out the tracks
        /// exactly fill the view.
        /// </summary>
        private void ComputeMetrics()
        {
            Tracks.MinWidth = ScrollViewer.ActualWidth - Tracks.Margin.Left - Tracks.Margin.Right;
            UpdateMaxTracksWidth();
        }
        
        /// <summary>
        /// Caps zoom at 10 pixels per frame, but never below MinWidth. Without a model, MaxWidth
        /// equals MinWidth and zooming has no effect.
        /// </summary>
        private void UpdateMaxTracksWidth()
        {
            var dataWidth = model != null ? 10.0 * model.FramesCount : 0.0;
            Tracks.MaxWidth = Math.Max(Tracks.MinWidth, dataWidth);
        }

        /// <summary>
        /// Reads a .cur resource of the given name and builds the cursor from the stream before the
        /// stream is disposed.
        /// </summary>
        private static Cursor LoadCursor(string name)
        {
            using (var stream = EmbeddedResources.Load(name + ".cur"))
            {
                var cursor = new Cursor(stream);
                stream.Close();
                return cursor;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                handler(this, args);
            }
        }
    }
}
