/*
 * A WPF timeline control whose frame strip sits in a horizontally scrolling panel, plus a frame
 * slider bound to an AnimationSource taken from DataContext. Zoom changes the panel's width
 * between MinWidth and a cap of 5 px per frame, and scrolling keeps the point under the cursor or
 * centre fixed. FrameAtX and FrameToX convert between viewport pixels and frames using the scroll
 * offset and panel width. Slider drags and jumps stop playback and restart it at the new frame,
 * keeping the play region only if the frame is still inside it. Connect wires the named XAML parts
 * and their event handlers when InitializeComponent loads the markup.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using evveTix.CharacterAnimation;
using System.ComponentModel;
namespace App.Timeline
{
    public sealed class TimelineEditor : UserControl, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Null until DataContext holds an AnimationSource; every reader checks it first.
        /// </summary>
        private AnimationSource source;
        private ScrollViewer scrollViewer;
        private StackPanel framesPanel;
        private Slider frameSlider;
        private TimelineClipMenu clipMenu;
        private bool contentLoaded;
        private AnimationSource GetSource()
        {
            return this.source;
        }
        private void SetSource(AnimationSource a)
        {
            this.source = a;
        }
        /// <summary>
        /// Runs when the source reports a change to its frames. It resizes the zoom cap and ticks
        /// to the new frame count and tells bindings the visible range may have moved.
        /// </summary>
        private void OnSourceFramesChanged(object el, EventArgs ea)
        {
            this.UpdateMaxWidth();
            this.UpdateTicks();
            this.OnPropertyChanged("MinVisibleFrame");
            this.OnPropertyChanged("MaxVisibleFrame");
        }

        /// <summary>
        /// Passes through the clip menu's extra items so a host can place them in its own export
        /// menu.
        /// </summary>
        public IList ExportMenuItems
        {
            get
            {
                return this.clipMenu.GetExtraItems();
            }
        }
        /// <summary>
        /// Gives the clip returned by Project.edl() the same begin time and duration as the clicked
        /// clip, when the click came from a clip control whose DataContext is a TimelineClip.
        /// </summary>
        private void OnCopyClipClick(object sender, RoutedEventArgs e)
        {
            if (this.GetSource() != null)
            {
                if (e.OriginalSource is TimelineClipControl tvi)
                {
                    if (tvi.DataContext is TimelineClip c)
                    {
                        TimelineClip copy = this.GetSource().Project.edl();
                        copy.BeginTime = c.BeginTime;
                        copy.Duration = c.Duration;
                    }
                }
            }
        }

        private void OnAddTakeClick(object a, RoutedEventArgs e)
        {
            if (this.GetSource() != null)
            {
                TimelineTrack tt = this.GetSource().Takes;
                if (tt != null)
                {
                    // New takes are numbered after the current count, start at zero and last a
                    // fifth of the track. Example: a 60 s track holding 2 clips gets "Take 3"
                    // lasting 12 s.
                    int takeNum = tt.Count + 1;
                    tt.Add(new TimelineClip() { BeginTime = TimeSpan.Zero, Duration = TimeSpan.FromSeconds(tt.Duration.TotalSeconds / 5), Description = ("Take " + takeNum.ToString()) });
                }
            }
        }
        /// <summary>
        /// These four pairs let outside code attach to the slider's thumb drag events and value
        /// changes without reaching the slider itself.
        /// </summary>
        public void AddDragStartedHandler(DragStartedEventHandler a)
        {
            this.frameSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, a);
        }
        public void RemoveDragStartedHandler(DragStartedEventHandler a)
        {
            this.frameSlider.RemoveHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, a);
        }
        public void AddDragCompletedHandler(DragCompletedEventHandler a)
        {
            this.frameSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, a);
        }
        public void RemoveDragCompletedHandler(DragCompletedEventHandler a)
        {
            this.frameSlider.RemoveHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, a);
        }
        public void AddValueChangedHandler(RoutedPropertyChangedEventHandler<double> a)
        {
            this.frameSlider.ValueChanged += a;
        }
        public void RemoveValueChangedHandler(RoutedPropertyChangedEventHandler<double> a)
        {
            this.frameSlider.ValueChanged -= a;
        }
        /// <summary>
        /// Playback state captured when a thumb drag starts, so the drag can stop playback and
        /// OnSliderDragCompleted can resume it.
        /// </summary>
        private bool wasPlaying;
        private TimelineClip playRegion;
        /// <summary>
        /// Calls cyz, records whether the source was playing and in which region, then stops it so
        /// scrubbing does not fight the player.
        /// </summary>
        private void OnSliderDragStarted(object sender, DragStartedEventArgs e)
        {
            if (this.GetSource() != null)
            {
                this.GetSource().cyz();
                this.wasPlaying = this.GetSource().IsPlaying;
                this.playRegion = this.GetSource().RegionOfPlaying;
                this.GetSource().Stop();
            }
        }

        /// <summary>
        /// Resumes only if playback was running before the drag. If the thumb ended outside the
        /// saved region, the region is dropped and Play gets null.
        /// </summary>
        private void OnSliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.GetSource() != null && this.wasPlaying)
            {
                if (this.playRegion != null)
                {
                    if (this.playRegion.BeginFrame > this.GetSource().CurrentFrame || this.playRegion.EndFrame < this.GetSource().CurrentFrame)
                        this.playRegion = null;
                }
                this.GetSource().Play(this.playRegion);
            }
        }
        /// <summary>
        /// Ticks depend on both frame count and panel width, so this runs on source, frame and
        /// panel-size changes. With no frames the ticks are hidden.
        /// </summary>
        private void UpdateTicks()
        {
            if (this.GetSource() != null && this.GetSource().FramesCount > 0)
            {
                this.frameSlider.TickFrequency = this.GetTickFrequency();
                this.frameSlider.TickPlacement = TickPlacement.BottomRight;
            }
            else
                this.frameSlider.TickPlacement = TickPlacement.None;
        }
        /// <summary>
        /// maxD is the number of frames covered by 30 px. The result is the smallest step from 10,
        /// or 2, 2.5, 5 or 10 times a power of ten, that is at least maxD, so ticks stay about 30
        /// px or more apart. Example: 1000 frames on 600 px gives maxD 50, pow10 10 and ratio 5,
        /// which returns 100. 300 frames gives maxD 15 and ratio 1.5, which returns 20.
        /// </summary>
        private int GetTickFrequency()
        {
            double maxD = (30) * this.GetSource().FramesCount / this.framesPanel.ActualWidth;
            double logMax = Math.Log10(maxD);
            if (logMax < 1)
            {
                return 10;
            }
            double pow10 = Math.Pow(10, Math.Floor(logMax));
            var ratio = (maxD / pow10);
            if (ratio < 2)
            {
                return (int)(Math.Round(2 * pow10));
            }
            else if (ratio < 2.5)
            {
                return (int)Math.Round(2.5 * pow10);
            }
            else if (ratio < 5)
            {
                return (int)Math.Round(5 * pow10);
            }
            else
            {
                return (int)Math.Round(10 * pow10);
            }
        }
        /// <summary>
        /// Frame at the viewport's left edge, or 0 when there is no source or no frames. The scroll
        /// handler in Connect and OnSourceFramesChanged raise change notifications for it.
        /// </summary>
        public int MinVisibleFrame
        {
            get
            {
                if (this.GetSource() != null)
                {
                    if (this.GetSource().FramesCount > 0)
                        return this.FrameAtX(0);
                    return 0;
                }
                return 0;
            }
        }
        /// <summary>
        /// Frame at the viewport's right edge, clamped by FrameAtX to FramesCount - 1.
        /// </summary>
        public int MaxVisibleFrame
        {
            get
            {
                if (this.GetSource() != null)
                {
                    if (this.GetSource().FramesCount > 0)
                        return this.FrameAtX(this.scrollViewer.ActualWidth);
                    return 0;
                }
                return 0;
            }
        }
        public void ScrollToStart()
        {
            this.scrollViewer.ScrollToLeftEnd();
        }
        public void ScrollToEnd()
        {
            this.scrollViewer.ScrollToRightEnd();
        }
        /// <summary>
        /// FrameToX gives the frame's position in viewport pixels. Adding it to the offset minus
        /// half the viewport centres the frame. Example: offset 200, dx 100 and a 400 px viewport
        /// scroll to 100, putting the frame at x 200.
        /// </summary>
        public void ScrollToFrame(int frameNum)
        {
            if (this.GetSource() != null)
            {
                if (this.GetSource().FramesCount > 0)
                {
                    double dx = this.FrameToX(frameNum);
                    this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset + dx - 0.5 * this.scrollViewer.ActualWidth);
                }
            }
        }
        /// <summary>
        /// One notch changes the panel width by 10 px per Delta unit around the pointer. Delta 120
        /// on a 1200 px panel doubles it. Delta -120 gives a factor of 0, which Zoom clamps to
        /// MinWidth. The event is marked handled so the ScrollViewer does not also scroll.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            var ppt = e.GetPosition(this.scrollViewer);
            var du = ppt.X;
            var ff = (this.framesPanel.ActualWidth + 10 * e.Delta) / this.framesPanel.ActualWidth;
            this.Zoom(du, ff);
            e.Handled = true;
        }
        private void OnZoomInClick(object sender, RoutedEventArgs e)
        {
            if (this.GetSource() != null)
            {
                if (this.GetSource().FramesCount > 0)
                {
                    // Zooms around the viewport centre. 1.5 and 1/1.5 undo each other unless a
                    // width limit clamped one of the steps.
                    this.Zoom(0.5 * this.scrollViewer.ActualWidth, 1.5);
                }
            }
        }
        private void OnZoomOutClick(object sender, RoutedEventArgs e)
        {
            if (this.GetSource() != null)
            {
                if (this.GetSource().FramesCount > 0)
                {
                    this.Zoom(0.5 * this.scrollViewer.ActualWidth, 1.0 / 1.5);
                }
            }
        }
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateMaxWidth();
        }
        /// <summary>
        /// Pan state set by the framesPanel left-button handler in Connect: the pointer X and
        /// scroll offset at the press.
        /// </summary>
        private bool isPanning;
        private double panStartX;
        private double panStartOffset;
        /// <summary>
        /// The panel captures the mouse while panning, and its MouseMove bubbles here. The offset
        /// moves opposite to the pointer and is clamped to 0..ExtentWidth - ViewportWidth. Example:
        /// a start X of 300 with offset 100, then a pointer at 350, scrolls to 50.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.isPanning)
            {
                var prevPos = this.panStartX + this.panStartOffset;
                var r = Math.Min(Math.Max(prevPos - e.GetPosition(this).X, 0), this.scrollViewer.ExtentWidth - this.scrollViewer.ViewportWidth);
                this.scrollViewer.ScrollToHorizontalOffset(r);
            }
            base.OnMouseMove(e);
        }
        private void OnScrollLeftClick(object el, RoutedEventArgs ea)
        {
            // Moves 20 px per click. The right-hand button in Connect uses the same step, and the
            // ScrollViewer is left to handle going past either end.
            this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset - 20);
        }
        private void OnCenterCurrentFrameClick(object el, RoutedEventArgs ea)
        {
            if (this.GetSource() != null)
            {
                if (this.GetSource().FramesCount > 0)
                    this.ScrollToFrame(this.GetSource().CurrentFrame);
            }
        }
        /// <summary>
        /// w is the fraction of the panel under origin before resizing. The new width is clamped to
        /// MinWidth..MaxWidth, then the offset is set so the same fraction stays under origin.
        /// Example: offset 200, origin 100 and width 1200 give w 0.25. A factor of 1.5 makes the
        /// width 1800 and the offset 350.
        /// </summary>
        private void Zoom(double origin, double scaleFactor)
        {
            var w = (this.scrollViewer.HorizontalOffset + origin) / this.framesPanel.ActualWidth;
            this.framesPanel.Width = Math.Min(Math.Max(this.framesPanel.ActualWidth * scaleFactor, this.framesPanel.MinWidth), this.framesPanel.MaxWidth);
            this.scrollViewer.ScrollToHorizontalOffset(w * this.framesPanel.Width - origin);
        }

        /// <summary>
        /// frameX is in viewport pixels. Example: offset 200, x 100, width 1200 and 600 frames give
        /// r 0.25 and frame 150. Returns -1 without frames.
        /// </summary>
        private int FrameAtX(double frameX)
        {
            if (this.GetSource() == null || this.GetSource().FramesCount <= 0)
                return -1;
            var r = (this.scrollViewer.HorizontalOffset + frameX) / this.framesPanel.ActualWidth;
            var q = Math.Min((int)Math.Floor(this.GetSource().FramesCount * r), this.GetSource().FramesCount - 1);
            return q;
        }
        /// <summary>
        /// Inverse of FrameAtX. It returns the frame's left edge in viewport pixels, which is
        /// negative when that edge is scrolled off to the left, and NaN without frames.
        /// </summary>
        private double FrameToX(int frame)
        {
            if (this.GetSource() == null || this.GetSource().FramesCount <= 0)
                return double.NaN;
            var df = (double)frame / (double)(this.GetSource().FramesCount);
            var roff = this.framesPanel.ActualWidth * df - this.scrollViewer.HorizontalOffset;
            return roff;
        }
        /// <summary>
        /// Caps zoom at 5 px per frame, never below MinWidth. Example: 600 frames allow 3000 px.
        /// </summary>
        private void UpdateMaxWidth()
        {
            var framesCount = this.GetSource() != null ? 5 * this.GetSource().FramesCount : 0;
            this.framesPanel.MaxWidth = Math.Max(this.framesPanel.MinWidth, framesCount);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String a)
        {
            PropertyChangedEventHandler tmp = this.PropertyChanged;
            if (tmp != null) { tmp(this, new PropertyChangedEventArgs(a)); };
        }
        /// <summary>
        /// Loaded once when the type is initialised from embedded resources via LoadCursor. The
        /// closed hand is shown while panning and the open hand after release.
        /// </summary>
        private static readonly Cursor closedHandCursor = LoadCursor(TextLookup.ijl(2146510455));
        private static readonly Cursor openHandCursor = LoadCursor(TextLookup.ijl(2146510406));

        /// <summary>
        /// Builds the manifest resource name from a format string and the cursor name, then creates
        /// the Cursor from that stream inside a using block.
        /// </summary>
        private static Cursor LoadCursor(String cursorName)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var cursorUri = String.Format(TextLookup.ijl(2146510396), cursorName);

            using (var cursorSource = assembly.GetManifestResourceStream(cursorUri))
            {
                return new Cursor(cursorSource);
            }
        }

        /// <summary>
        /// Loads the XAML at most once. contentLoaded guards against repeat calls, and loading
        /// triggers Connect for each named part.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(TextLookup.ijl(2146509277), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Builds a delegate of the given type bound to this instance from a method name.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler)

        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);

        }

        /// <summary>
        /// The XAML loader calls this once per connection id, and cases 7 to 10 store the parts the
        /// rest of the class uses. Cases 8 and 9 read scrollViewer, so case 7 must connect before
        /// their events fire.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)

        {
            switch (connectionId)
            {
                case 1:
                    ((TimelineEditor)(target)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
                    ((TimelineEditor)(target)).DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(
                    (object cond, DependencyPropertyChangedEventArgs ev) =>
                    {
                        // Runs on each DataContext change. The old source, if any, gets cxb with
                        // OnSourceFramesChanged, and the new one is stored and gets cxa. A context
                        // that is not an AnimationSource leaves source null. Width cap and ticks
                        // are then recomputed.
                        var oldSource = ev.OldValue as AnimationSource;
                        if (oldSource != null)
                            oldSource.cxb(new EventHandler(this.OnSourceFramesChanged));
                        this.SetSource(ev.NewValue as AnimationSource);
                        this.GetSource()?.cxa(new EventHandler(this.OnSourceFramesChanged));
                        this.UpdateMaxWidth();
                        this.UpdateTicks();
                    });
                    break;
                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnZoomInClick);
                    break;
                case 3:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnZoomOutClick);
                    break;
                case 4:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCenterCurrentFrameClick);
                    break;
                case 5:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnScrollLeftClick);
                    break;
                case 6:
                    ((System.Windows.Controls.Primitives.RepeatButton)(target)).Click += new System.Windows.RoutedEventHandler(
                    (object el, RoutedEventArgs ea) =>
                    {
                        this.scrollViewer.ScrollToHorizontalOffset(this.scrollViewer.HorizontalOffset + 20);
                    });
                    break;
                case 7:
                    // Any scroll can change which frames are at the edges, so both visible-frame
                    // properties are re-announced.
                    this.scrollViewer = (System.Windows.Controls.ScrollViewer)(target);
                    this.scrollViewer.ScrollChanged += new System.Windows.Controls.ScrollChangedEventHandler(
                    (object _, ScrollChangedEventArgs __) =>
                    {
                        this.OnPropertyChanged("MinVisibleFrame");
                        this.OnPropertyChanged("MaxVisibleFrame");
                    });
                    break;
                case 8:
                    this.framesPanel = (System.Windows.Controls.StackPanel)(target);
                    this.framesPanel.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(
                    (object _, MouseButtonEventArgs mbea) =>
                    {
                        // Clicks already handled by child controls, such as clips, do not start a
                        // pan.
                        if (!mbea.Handled)
                        {
                            this.isPanning = true;
                            this.panStartX = mbea.GetPosition(this).X;
                            this.panStartOffset = this.scrollViewer.HorizontalOffset;
                            this.framesPanel.CaptureMouse();
                            this.framesPanel.Cursor = closedHandCursor;
                            mbea.Handled = true;
                        }
                    });
                    this.framesPanel.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(
                    (object _, MouseButtonEventArgs __) =>
                    {
                        if (this.isPanning)
                        {
                            this.isPanning = false;
                            this.framesPanel.Cursor = openHandCursor;
                            this.framesPanel.ReleaseMouseCapture();
                            __.Handled = true;
                        }
                    });
                    // Tick spacing is computed from the panel's ActualWidth, so every resize,
                    // including zooming, recomputes it.
                    this.framesPanel.SizeChanged += new System.Windows.SizeChangedEventHandler(
                    (object _, SizeChangedEventArgs __) =>
                    {
                        this.UpdateTicks();
                    });
                    break;
                case 9:
                    this.frameSlider = (System.Windows.Controls.Slider)(target);
                    this.frameSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(
                    (object sender, RoutedPropertyChangedEventArgs<double> args) =>
                    {
                        // Ignores changes that only mirror the source's current frame. If playing,
                        // the source is stopped, moved and restarted, keeping its region only when
                        // the new frame lies inside it. Thumb drags are resumed separately by
                        // OnSliderDragCompleted.
                        if (this.GetSource() != null && args.NewValue != this.GetSource().CurrentFrame)
                        {
                            this.GetSource().cyz();
                            if (this.GetSource().IsPlaying)
                            {
                                var toFrame = (int)args.NewValue;
                                var prevRegion = this.GetSource().RegionOfPlaying;
                                if (prevRegion != null)
                                {
                                    if (toFrame < prevRegion.BeginFrame || toFrame > prevRegion.EndFrame)
                                        prevRegion = null;
                                }
                                this.GetSource().Stop();
                                this.GetSource().CurrentFrame = toFrame;
                                this.GetSource().Play(prevRegion);
                            }
                        }
                    });
                    this.frameSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, new System.Windows.Controls.Primitives.DragStartedEventHandler(this.OnSliderDragStarted));
                    this.frameSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.OnSliderDragCompleted));
                    break;
                case 10:
                    this.clipMenu = (App.Timeline.TimelineClipMenu)(target);
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
