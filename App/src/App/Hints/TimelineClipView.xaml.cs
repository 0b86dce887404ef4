/*
 * Draws one timeline clip as a bar and a drag handle on a canvas, placed in proportion to the
 * clip's time range. Whenever the DataContext changes, BeginTime, Duration and MaxDuration are
 * bound to it. Any change to those three properties, to the control's size or to its visibility
 * reruns ArrangeBar. Dragging the handle captures the mouse and turns horizontal movement into a
 * time offset, scaled as MaxDuration over the control's width. The clamped result is written to
 * the TimelineClip's Duration.
 */
namespace App.Hints {

/// <summary>
/// Interaction logic for TimelineClipView.xaml
/// </summary>
public sealed partial class TimelineClipView : System.Windows.Controls.UserControl {

    /// <summary>
    /// Each of the three time properties invalidates layout and reruns ArrangeBar when it changes.
    /// </summary>
    public static readonly System.Windows.DependencyProperty BeginTimeProperty = System.Windows.DependencyProperty.Register(LookupStrings.kbz(-912041104), typeof(System.TimeSpan), typeof(TimelineClipView), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.Zero, System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnBeginTimeChanged));
    public static readonly System.Windows.DependencyProperty DurationProperty = System.Windows.DependencyProperty.Register(LookupStrings.kbz(-912041026), typeof(System.TimeSpan), typeof(TimelineClipView), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.Zero, System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnDurationChanged));
    /// <summary>
    /// Defaults to one second, so a new control scales by a nonzero range.
    /// </summary>
    public static readonly System.Windows.DependencyProperty MaxDurationProperty = System.Windows.DependencyProperty.Register(LookupStrings.kbz(-912022084), typeof(System.TimeSpan), typeof(TimelineClipView), new System.Windows.FrameworkPropertyMetadata(System.TimeSpan.FromSeconds(1), System.Windows.FrameworkPropertyMetadataOptions.AffectsParentMeasure | System.Windows.FrameworkPropertyMetadataOptions.AffectsParentArrange, OnMaxDurationChanged));
    /// <summary>
    /// The strobe properties use plain metadata: they default to false or zero and have no change
    /// callback, so they never move the bar.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ShowStrobeProperty = System.Windows.DependencyProperty.Register(LookupStrings.kbz(-912022098), typeof(bool), typeof(TimelineClipView));
    public static readonly System.Windows.DependencyProperty ShowExtraStrobeProperty = System.Windows.DependencyProperty.Register(LookupStrings.kbz(-912022127), typeof(bool), typeof(TimelineClipView));
    public static readonly System.Windows.DependencyProperty StrobeStepProperty = System.Windows.DependencyProperty.Register(LookupStrings.kbz(-912022137), typeof(int), typeof(TimelineClipView));

    /// <summary>
    /// Mouse position relative to this control, and the clip's Duration, both captured when a drag
    /// starts. Every move measures from these values rather than from the previous move, so
    /// rounding does not accumulate.
    /// </summary>
    private System.Windows.Point dragStart;
    private System.TimeSpan dragStartDuration;

    public System.TimeSpan BeginTime {
        get {
            return (System.TimeSpan)GetValue(BeginTimeProperty);
        }
        set {
            SetValue(BeginTimeProperty, value);
        }
    }

    public System.TimeSpan Duration {
        get {
            return (System.TimeSpan)GetValue(DurationProperty);
        }
        set {
            SetValue(DurationProperty, value);
        }
    }

    public System.TimeSpan MaxDuration {
        get {
            return (System.TimeSpan)GetValue(MaxDurationProperty);
        }
        set {
            SetValue(MaxDurationProperty, value);
        }
    }

    public bool ShowStrobe {
        get {
            return (bool)GetValue(ShowStrobeProperty);
        }
        set {
            SetValue(ShowStrobeProperty, value);
        }
    }

    public bool ShowExtraStrobe {
        get {
            return (bool)GetValue(ShowExtraStrobeProperty);
        }
        set {
            SetValue(ShowExtraStrobeProperty, value);
        }
    }

    public int StrobeStep {
        get {
            return (int)GetValue(StrobeStepProperty);
        }
        set {
            SetValue(StrobeStepProperty, value);
        }
    }

    void OnHandleMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        dragStart = System.Windows.Input.Mouse.GetPosition(this);
        dragStartDuration = ((evveTix.CharacterAnimation.TimelineClip)DataContext).Duration;
        // Capturing the mouse keeps move and up events coming to the handle even when the pointer
        // leaves it.
        Handle.CaptureMouse();
        Handle.LostMouseCapture += OnHandleLostMouseCapture;
        // The move handler is attached only for the length of a drag and is removed on release or
        // when the capture is lost.
        Handle.PreviewMouseMove += OnHandleMouseMove;
        e.Handled = true;
    }

    void OnHandleMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        // The capture-lost handler is removed first, because releasing the capture raises
        // LostMouseCapture itself.
        Handle.LostMouseCapture -= OnHandleLostMouseCapture;
        Handle.ReleaseMouseCapture();
        Handle.PreviewMouseMove -= OnHandleMouseMove;
        e.Handled = true;
    }

    /// <summary>
    /// If something else takes the capture away, the drag ends and the last Duration written stays
    /// in place.
    /// </summary>
    void OnHandleLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e) {
        Handle.LostMouseCapture -= OnHandleLostMouseCapture;
        Handle.PreviewMouseMove -= OnHandleMouseMove;
    }

    void OnHandleMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
        var d = GetDragOffset();
        // Example: starting at 3 s, a 50 px drag on a 200 px wide control with MaxDuration 10 s
        // adds 2.5 s, giving 5.5 s. The result is then held between zero and MaxDuration.
        var v = dragStartDuration + d;
        if (v.Ticks < 0) {
            v = System.TimeSpan.Zero;
        }
        if (v > MaxDuration) {
            v = MaxDuration;
        }
        // The bar is not moved here. Only the clip's Duration is written, and the view's own
        // Duration is bound to it in OnDataContextChanged.
        var vm = DataContext as evveTix.CharacterAnimation.TimelineClip;
        vm.Duration = v;
    }

    System.TimeSpan GetDragOffset() {
        var h = System.Windows.Input.Mouse.GetPosition(this);
        var d = h.X - dragStart.X;
        var dt = MaxDuration;
        // Pixels map linearly to time: the full width equals MaxDuration, and a leftward drag
        // gives a negative offset.
        return System.TimeSpan.FromSeconds(dt.TotalSeconds * d / ActualWidth);
    }

    void ArrangeBar() {
        // A hidden control skips layout; OnIsVisibleChanged reruns it once the control is shown.
        if (IsVisible) {
            // Example: width 200, MaxDuration 4 s, BeginTime 1 s and Duration 2 s give the bar x =
            // 50 and width 100, with the handle at 150, the bar's right end. A MaxDuration of zero
            // or less sets both to zero instead of dividing by it.
            double x = MaxDuration.TotalSeconds > 0 ? ActualWidth * BeginTime.TotalSeconds / MaxDuration.TotalSeconds : 0d;
            System.Windows.Controls.Canvas.SetLeft(Bar, x);
            double width = MaxDuration.TotalSeconds > 0 ? ActualWidth * Duration.TotalSeconds / MaxDuration.TotalSeconds : 0d;
            Bar.Width = width;
            System.Windows.Controls.Canvas.SetLeft(Handle, x + width);
        }
    }

    /// <summary>
    /// The change callbacks for all three time properties lead to ArrangeBar.
    /// </summary>
    static void OnBeginTimeChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        (sender as TimelineClipView).ArrangeBar();
    }

    static void OnDurationChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        (sender as TimelineClipView).ArrangeBar();
    }

    static void OnMaxDurationChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        (sender as TimelineClipView).ArrangeBar();
    }

    void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        // On every DataContext change, the three time properties are rebound with the new context
        // as their explicit source, which replaces the earlier bindings.
        var bindingBeginTime = new System.Windows.Data.Binding(LookupStrings.kbz(-912041104));
        bindingBeginTime.Source = e.NewValue;
        SetBinding(BeginTimeProperty, bindingBeginTime);
        var bindingDuration = new System.Windows.Data.Binding(LookupStrings.kbz(-912041026));
        bindingDuration.Source = e.NewValue;
        SetBinding(DurationProperty, bindingDuration);
        var bindingMaxDuration = new System.Windows.Data.Binding(LookupStrings.kbz(-912041463));
        bindingMaxDuration.Source = e.NewValue;
        SetBinding(MaxDurationProperty, bindingMaxDuration);
    }

    /// <summary>
    /// Positions are pixel values derived from ActualWidth, so a resize must recompute them.
    /// </summary>
    void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
        ArrangeBar();
    }

    void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        if (IsVisible) {
            ArrangeBar();
        }
    }
}
}
