/*
 * Draws one clip as a rectangle on a timeline and lets the user drag a handle to change the clip's
 * duration. BeginTime, Duration and MaxDuration are dependency properties that are bound to the
 * same-named properties of whatever DataContext is set. Any change to them, or a resize,
 * recomputes pixel positions by scaling seconds against ActualWidth over MaxDuration. Pressing on
 * the handle records a start point and captures the mouse. Each move converts the horizontal pixel
 * offset back to time and writes a clamped duration to the TimelineClip in DataContext. Releasing
 * the button or losing capture unsubscribes the move handler.
 */
namespace ClipEditor.Views
{
    
    
    /// <summary>
    /// Interaction logic for ClipTimelineControl.xaml
    /// </summary>
    public sealed partial class ClipTimelineControl : System.Windows.Controls.UserControl
    {
        
        /// <summary>
        /// Mouse position relative to this control at the moment of the press; GetDragDelta
        /// measures the drag from here.
        /// </summary>
        private System.Windows.Point dragStartPoint;
        
        /// <summary>
        /// Clip duration at the press, so each move sets an absolute value of start plus total
        /// delta instead of adding up per-move increments.
        /// </summary>
        private System.TimeSpan dragStartDuration;
        
        public static readonly System.Windows.DependencyProperty BeginTimeProperty = System.Windows.DependencyProperty.Register("BeginTime", typeof(System.TimeSpan), typeof(ClipTimelineControl), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.Zero, System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure, new System.Windows.PropertyChangedCallback(OnBeginTimeChanged)));
        
        public static readonly System.Windows.DependencyProperty DurationProperty = System.Windows.DependencyProperty.Register("Duration", typeof(System.TimeSpan), typeof(ClipTimelineControl), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.Zero, System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure, new System.Windows.PropertyChangedCallback(OnDurationChanged)));
        
        /// <summary>
        /// MaxDuration is the divisor in UpdatePositions and the multiplier in GetDragDelta; the
        /// one-second default keeps the divisor nonzero until a binding supplies a value.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MaxDurationProperty = System.Windows.DependencyProperty.Register("MaxDuration", typeof(System.TimeSpan), typeof(ClipTimelineControl), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.FromSeconds(1), System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure
                            | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentArrange, new System.Windows.PropertyChangedCallback(OnMaxDurationChanged)));
        
        public System.TimeSpan BeginTime
        {
            get
            {
                return ((System.TimeSpan)(this.GetValue(BeginTimeProperty)));
            }
            set
            {
                this.SetValue(BeginTimeProperty, value);
            }
        }

        public System.TimeSpan Duration
        {
            get
            {
                return ((System.TimeSpan)(this.GetValue(DurationProperty)));
            }
            set
            {
                this.SetValue(DurationProperty, value);
            }
        }

        public System.TimeSpan MaxDuration
        {
            get
            {
                return ((System.TimeSpan)(this.GetValue(MaxDurationProperty)));
            }
            set
            {
                this.SetValue(MaxDurationProperty, value);
            }
        }

        /// <summary>
        /// Captures the mouse so moves outside the small handle still arrive, and subscribes the
        /// move and capture-lost handlers only for the length of the drag.
        /// </summary>
        private void OnDragHandleMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.dragStartPoint = System.Windows.Input.Mouse.GetPosition(this);
            this.dragStartDuration = (this.DataContext as evveTix.CharacterAnimation.TimelineClip).Duration;
            this.DragHandle.CaptureMouse();
            this.DragHandle.LostMouseCapture += new System.Windows.Input.MouseEventHandler(this.OnDragHandleLostMouseCapture);
            this.DragHandle.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.OnDragHandlePreviewMouseMove);
        }
        
        /// <summary>
        /// Unsubscribes LostMouseCapture before releasing capture, so the release does not also run
        /// OnDragHandleLostMouseCapture; removing with a new delegate works because delegate
        /// equality compares target and method.
        /// </summary>
        private void OnDragHandleMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragHandle.LostMouseCapture -= new System.Windows.Input.MouseEventHandler(this.OnDragHandleLostMouseCapture);
            this.DragHandle.ReleaseMouseCapture();
            this.DragHandle.PreviewMouseMove -= new System.Windows.Input.MouseEventHandler(this.OnDragHandlePreviewMouseMove);
        }
        
        /// <summary>
        /// Ends the drag when capture is taken away without a button-up, for example by another
        /// element or window.
        /// </summary>
        private void OnDragHandleLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.DragHandle.LostMouseCapture -= new System.Windows.Input.MouseEventHandler(this.OnDragHandleLostMouseCapture);
            this.DragHandle.PreviewMouseMove -= new System.Windows.Input.MouseEventHandler(this.OnDragHandlePreviewMouseMove);
        }
        
        /// <summary>
        /// The new duration is start duration plus delta, clamped to the range zero to MaxDuration.
        /// Example: MaxDuration 10 s, width 500 px, start 4 s; dragging 100 px right gives +2 s, so
        /// 6 s; dragging 300 px left gives -6 s, so -2 s, clamped to 0.
        /// </summary>
        private void OnDragHandlePreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.TimeSpan delta = this.GetDragDelta();
            System.TimeSpan newDuration = (this.dragStartDuration + delta);
            if ((newDuration.Ticks < 0))
            {
                newDuration = System.TimeSpan.Zero;
            }
            if ((newDuration > this.MaxDuration))
            {
                newDuration = this.MaxDuration;
            }
            evveTix.CharacterAnimation.TimelineClip clip = (this.DataContext as evveTix.CharacterAnimation.TimelineClip);
            clip.Duration = newDuration;
        }
        
        /// <summary>
        /// Converts the pixel offset to time with the same scale UpdatePositions uses: seconds =
        /// MaxDuration seconds × pixels / ActualWidth, negative when dragging left. With 10 s over
        /// 500 px, 100 px is 2 s.
        /// </summary>
        private System.TimeSpan GetDragDelta()
        {
            System.Windows.Point mouseNow = System.Windows.Input.Mouse.GetPosition(this);
            double mouseDelta = (mouseNow.X - this.dragStartPoint.X);
            return System.TimeSpan.FromSeconds((((this.MaxDuration.TotalSeconds * mouseDelta)) / this.ActualWidth));
        }
        
        /// <summary>
        /// Left edge and width are proportional to BeginTime and Duration, and the handle sits at
        /// the rectangle's right end. Example: width 500, MaxDuration 10 s, BeginTime 2 s, Duration
        /// 3 s gives left 100, width 150 and the handle at 250.
        /// </summary>
        private void UpdatePositions()
        {
            double left = ((this.ActualWidth * this.BeginTime.TotalSeconds) / this.MaxDuration.TotalSeconds);
            System.Windows.Controls.Canvas.SetLeft(this.DurationRectangle, left);
            double width = ((this.ActualWidth * this.Duration.TotalSeconds) / this.MaxDuration.TotalSeconds);
            this.DurationRectangle.Width = width;
            System.Windows.Controls.Canvas.SetLeft(this.DragHandle, (left + width));
        }
        
        /// <summary>
        /// All three property callbacks just redraw, because each of these values enters the
        /// position formulas.
        /// </summary>
        private static void OnBeginTimeChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            ClipTimelineControl logControl = (obj as ClipTimelineControl);
            logControl.UpdatePositions();
        }
        
        private static void OnDurationChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            ClipTimelineControl logControl = (obj as ClipTimelineControl);
            logControl.UpdatePositions();
        }
        
        private static void OnMaxDurationChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            ClipTimelineControl logControl = (obj as ClipTimelineControl);
            logControl.UpdatePositions();
        }
        
        /// <summary>
        /// Rebinds the three properties to the new context object by setting each binding's Source
        /// explicitly to e.NewValue.
        /// </summary>
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Data.Binding beginTimeBinding = new System.Windows.Data.Binding("BeginTime");
            beginTimeBinding.Source = e.NewValue;
            this.SetBinding(BeginTimeProperty, beginTimeBinding);
            System.Windows.Data.Binding durationBinding = new System.Windows.Data.Binding("Duration");
            durationBinding.Source = e.NewValue;
            this.SetBinding(DurationProperty, durationBinding);
            System.Windows.Data.Binding maxDurationBinding = new System.Windows.Data.Binding("MaxDuration");
            maxDurationBinding.Source = e.NewValue;
            this.SetBinding(MaxDurationProperty, maxDurationBinding);
        }
        
        /// <summary>
        /// Pixel positions depend on ActualWidth, so a resize must rescale them.
        /// </summary>
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.UpdatePositions();
        }
    }
}
