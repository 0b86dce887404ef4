/*
 * A WPF control that draws one timeline clip as a strip along a track and lets the user move it,
 * or trim either end, by dragging with the mouse. The strip's left edge and width come from
 * BeginTime and Duration as a share of MaxDuration, scaled to ActualWidth. They are recomputed
 * whenever those properties or the control's size change. When the data context changes, the three
 * properties are rebound to the new clip object. Each drag clones the clip at mouse-down, captures
 * the mouse on one handle and attaches a move handler that computes new times from the cloned
 * values plus the mouse offset, all wrapped in a StartEditing/FinishEditing pair on the clip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CharacterAnimation = evveTix.CharacterAnimation;

namespace App.Timeline
{
  /// <summary>
  /// Interaction logic for TimelineClipControl.xaml
  /// </summary>
  public sealed partial class TimelineClipControl
  {
    /// <summary>
    /// Mouse position, relative to this control, at the start of the current drag; GetMouseOffset
    /// measures travel from here.
    /// </summary>
    private Point mouseStartPos = new Point();
    /// <summary>
    /// Snapshot of the clip taken at mouse-down, so each move computes from the original times
    /// instead of adding onto values already moved.
    /// </summary>
    private CharacterAnimation.TimelineClip startClip = new CharacterAnimation.TimelineClip();

    /// <summary>
    /// Initializes a new instance of the TimelineClipControl class.
    /// </summary>
    public TimelineClipControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// A change re-lays out the control and its parent; the callback repositions the strip.
    /// </summary>
    public static readonly DependencyProperty BeginTimeProperty =
        DependencyProperty.Register("BeginTime",
        typeof(TimeSpan),
        typeof(TimelineClipControl),
        new FrameworkPropertyMetadata(TimeSpan.Zero,
            FrameworkPropertyMetadataOptions.AffectsArrange |
            FrameworkPropertyMetadataOptions.AffectsParentMeasure,
             new PropertyChangedCallback(OnBeginTimeChanged)));

    public static readonly DependencyProperty DurationProperty =
        DependencyProperty.Register("Duration",
        typeof(TimeSpan),
        typeof(TimelineClipControl),
        new FrameworkPropertyMetadata(TimeSpan.Zero,
            FrameworkPropertyMetadataOptions.AffectsArrange |
            FrameworkPropertyMetadataOptions.AffectsParentMeasure,
             new PropertyChangedCallback(OnDurationChanged)));

    /// <summary>
    /// One second is the timeline length until the data context binding supplies a value.
    /// </summary>
    public static readonly DependencyProperty MaxDurationProperty =
        DependencyProperty.Register("MaxDuration",
        typeof(TimeSpan),
        typeof(TimelineClipControl),
        new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1),
             FrameworkPropertyMetadataOptions.AffectsParentMeasure |
             FrameworkPropertyMetadataOptions.AffectsParentArrange,
             new PropertyChangedCallback(OnMaxDurationChanged)
             ));

    /// <summary>
    /// The callback copies the menu onto ClipGrid rather than this control, so it opens over the
    /// strip only.
    /// </summary>
    public static readonly DependencyProperty ClipContextMenuProperty =
        DependencyProperty.Register("ClipContextMenu",
        typeof(ContextMenu),
        typeof(TimelineClipControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnClipContextMenuChanged)));

    /// <summary>
    /// Direct routing: the event is raised only on this control and does not bubble to its parents.
    /// </summary>
    public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent(
    "DoubleClickEvent",
    RoutingStrategy.Direct,
    typeof(RoutedEventHandler),
    typeof(TimelineClipControl));

    public Brush GetClipPanelBrush()
    {
      return ClipPanel.Background;
    }

    public void SetClipPanelBrush(Brush brush)
    {
      ClipPanel.Background = brush;
    }

    public TimeSpan BeginTime
    {
      get { return (TimeSpan)GetValue(BeginTimeProperty); }
      set { SetValue(BeginTimeProperty, value); }
    }

    public TimeSpan Duration
    {
      get { return (TimeSpan)GetValue(DurationProperty); }
      set { SetValue(DurationProperty, value); }
    }

    public TimeSpan MaxDuration
    {
      get { return (TimeSpan)GetValue(MaxDurationProperty); }
      set { SetValue(MaxDurationProperty, value); }
    }

    public ContextMenu ClipContextMenu
    {
      get { return (ContextMenu)GetValue(ClipContextMenuProperty); }
      set { SetValue(ClipContextMenuProperty, value); }
    }

    private static void OnClipContextMenuChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TimelineClipControl c = d as TimelineClipControl;
      c.ClipGrid.ContextMenu = c.ClipContextMenu;
    }

    /// <summary>
    /// Opens an edit on the bound clip for the length of a drag; EndClipEdit closes it on mouse-up
    /// or lost capture. Nothing happens without a data context.
    /// </summary>
    protected void BeginClipEdit()
    {
      if (DataContext != null)
      {
        (DataContext as CharacterAnimation.TimelineClip).StartEditing();
      }
    }

    protected void EndClipEdit()
    {
      if (DataContext != null)
      {
        (DataContext as CharacterAnimation.TimelineClip).FinishEditing();
      }
    }

    /// <summary>
    /// Converts horizontal mouse travel since mouseStartPos into time by scaling pixels by
    /// MaxDuration over ActualWidth; holding either Shift key divides the travel by ten for fine
    /// steps. Example: MaxDuration 10 s, width 500 px, 50 px of travel gives 1 s, or 0.1 s with
    /// Shift.
    /// </summary>
    private TimeSpan GetMouseOffset()
    {
      var mousePosition = Mouse.GetPosition(this);
      var xdiff = mousePosition.X - mouseStartPos.X;
      if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
        xdiff /= 10.0;
      var duration = MaxDuration;
      var mouseOffset = TimeSpan.FromSeconds(duration.TotalSeconds * xdiff / ActualWidth);
      return mouseOffset;
    }

    /// <summary>
    /// A double-click raises DoubleClick; a single press starts a move drag.
    /// </summary>
    private void MainDragGlyphMouseDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      if (e.ClickCount == 2)
      {
        RaiseDoubleClickEvent();
      }
      else
      {
        mouseStartPos = Mouse.GetPosition(this);
        startClip = (DataContext as CharacterAnimation.TimelineClip).Clone();
        // Capture keeps move and up events coming to the handle after the pointer leaves it;
        // LostMouseCapture ends the drag if capture is taken away.
        DragHandle.CaptureMouse();
        DragHandle.LostMouseCapture += HandleLostMouseCapture;
        DragHandle.PreviewMouseMove += new MouseEventHandler(MainDragGlyphMouseMove);
        BeginClipEdit();
      }
    }

    private void MainDragGlyphMouseUp(object sender, MouseButtonEventArgs e)
    {
      // A release with no drag in progress is ignored. The lost-capture handler is removed before
      // releasing, so releasing does not also run HandleLostMouseCapture and end the edit a second
      // time.
      if (!DragHandle.IsMouseCaptured) return;
      DragHandle.LostMouseCapture -= HandleLostMouseCapture;
      DragHandle.ReleaseMouseCapture();
      DragHandle.PreviewMouseMove -= new MouseEventHandler(MainDragGlyphMouseMove);
      EndClipEdit();

      e.Handled = true;
    }

    /// <summary>
    /// Ends a drag whose capture is lost without a release: the move handler is removed from the
    /// handle that lost it and the edit is ended.
    /// </summary>
    private void HandleLostMouseCapture(object sender, MouseEventArgs e)
    {
      // All three move handlers are removed because this handler serves every handle and the
      // sender alone does not say which drag was running.
      UIElement handle = (UIElement)sender;
      handle.LostMouseCapture -= HandleLostMouseCapture;
      handle.PreviewMouseMove -= new MouseEventHandler(MainDragGlyphMouseMove);
      handle.PreviewMouseMove -= new MouseEventHandler(DurationGlyphMouseMove);
      handle.PreviewMouseMove -= new MouseEventHandler(StartTimeGlyphMouseMove);
      EndClipEdit();
    }

    /// <summary>
    /// Shifts the whole clip without changing its length, clamping the begin at zero. If the end
    /// would reach the parent's duration, the begin is placed so the clip ends exactly there.
    /// Example: parent 10 s, length 2 s, start 7 s, offset +2 s gives end 11 s, so the begin
    /// becomes 8 s.
    /// </summary>
    private void MainDragGlyphMouseMove(object sender, MouseEventArgs e)
    {
      TimeSpan mouseOffset = GetMouseOffset();
      TimeSpan newBeginTime = startClip.BeginTime + mouseOffset;
      TimeSpan newEndTime = startClip.EndTime + mouseOffset;
      var clipData = DataContext as CharacterAnimation.TimelineClip;
      if (newBeginTime < TimeSpan.Zero)
        newBeginTime = TimeSpan.Zero;
      if (newEndTime >= clipData.ParentDuration)
        newBeginTime = clipData.ParentDuration - clipData.Duration;
      clipData.BeginTime = newBeginTime;
    }

    /// <summary>
    /// Places the strip at BeginTime's share of the timeline. The divisor is at least one frame, so
    /// a zero MaxDuration cannot divide by zero. Example: width 600, MaxDuration 12 s, begin 3 s
    /// gives a left offset of 150.
    /// </summary>
    private void UpdateMainGlyphPosition()
    {
      CharacterAnimation.TimelineClip timelineClip = DataContext as CharacterAnimation.TimelineClip;
      var duration = Math.Max(MaxDuration.TotalSeconds, GetFrameDuration().TotalSeconds);
      var newOffset = ActualWidth * BeginTime.TotalSeconds / duration;
      Canvas.SetLeft(ClipGrid, newOffset);
    }

    private static void OnBeginTimeChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
      TimelineClipControl c = d as TimelineClipControl;
      c.UpdateMainGlyphPosition();
    }

    /// <summary>
    /// Sets the strip width the same way, treating a negative Duration as zero. Example: width 600,
    /// MaxDuration 12 s, duration 2 s gives 100 px.
    /// </summary>
    private void UpdateDurationGlyph()
    {
      CharacterAnimation.TimelineClip timelineClip = DataContext as CharacterAnimation.TimelineClip;
      var actualTimelineDuration = Math.Max(MaxDuration.TotalSeconds, GetFrameDuration().TotalSeconds);
      var actualTimelineClipDuration = Math.Max(Duration.TotalSeconds, 0);
      var newWidth = ActualWidth * actualTimelineClipDuration / actualTimelineDuration;
      ClipGrid.Width = newWidth;
    }

    private static void OnDurationChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
      TimelineClipControl c = d as TimelineClipControl;
      c.UpdateDurationGlyph();
    }

    /// <summary>
    /// Position and width both depend on MaxDuration, so both are recomputed.
    /// </summary>
    private static void OnMaxDurationChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
      TimelineClipControl c = d as TimelineClipControl;
      c.UpdateMainGlyphPosition();
      c.UpdateDurationGlyph();
    }

    /// <summary>
    /// Rebinds the three properties to each new context; their change callbacks then redraw the
    /// strip.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      Binding beginTimeBinding = new Binding("BeginTime");
      beginTimeBinding.Source = e.NewValue;
      SetBinding(BeginTimeProperty, beginTimeBinding);
      Binding durationBinding = new Binding("Duration");
      durationBinding.Source = e.NewValue;
      SetBinding(DurationProperty, durationBinding);
      // This path comes from a lookup rather than a literal; otherwise the binding follows the two
      // above.
      Binding maxDurationBinding = new Binding(TextLookup.ijl(2146511493));
      maxDurationBinding.Source = e.NewValue;
      SetBinding(MaxDurationProperty, maxDurationBinding);
    }

    /// <summary>
    /// Position and width are proportional to ActualWidth, so a resize recomputes both.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateMainGlyphPosition();
      UpdateDurationGlyph();
    }

    /// <summary>
    /// Right trim: the proposed end goes through the clip's OnSnap, with false for the end edge,
    /// and the offset is recomputed from the snapped end. Duration is kept at least one frame long
    /// and, if the end reaches the parent's duration, cut to end there before NotifyAboutRightMoved
    /// receives it.
    /// </summary>
    private void DurationGlyphMouseMove(object sender, MouseEventArgs e)
    {
      TimeSpan mouseOffset = GetMouseOffset();
      TimeSpan newDurationTime = startClip.Duration + mouseOffset;
      TimeSpan newEndTime = startClip.EndTime + mouseOffset;
      var clipData = DataContext as CharacterAnimation.TimelineClip;
      newEndTime = clipData.OnSnap(clipData, false, newEndTime);
      mouseOffset = newEndTime - startClip.EndTime;
      newDurationTime = startClip.Duration + mouseOffset;
      if (newDurationTime < GetFrameDuration())
        newDurationTime = GetFrameDuration();
      if (newEndTime >= clipData.ParentDuration)
        newDurationTime = clipData.ParentDuration - clipData.BeginTime;
      clipData.NotifyAboutRightMoved(newDurationTime);
    }

    /// <summary>
    /// Falls back to one frame at 30 frames per second when no clip is bound.
    /// </summary>
    protected TimeSpan GetFrameDuration()
    {
      CharacterAnimation.TimelineClip clipData = DataContext as CharacterAnimation.TimelineClip;
      if (clipData != null)
        return clipData.TimePerFrame;
      else
        return TimeSpan.FromSeconds(1.0 / 30.0);
    }

    /// <summary>
    /// A double-click sets the clip's end frame to the frame the callback returns; negative results
    /// and a missing callback are ignored. A single press starts a right-trim drag.
    /// </summary>
    private void DurationGlyphMouseDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      if (e.ClickCount == 2)
      {
        CharacterAnimation.TimelineClip timelineClip = (CharacterAnimation.TimelineClip)this.DataContext;
        if (timelineClip.CallbackForCurrentFrame != null)
        {
          int endFrame = timelineClip.CallbackForCurrentFrame.Invoke();
          if (endFrame >= 0)
          {
            timelineClip.SetEndFrame(endFrame);
          }
        }
      }
      else
      {
        mouseStartPos = Mouse.GetPosition(this);
        startClip = (DataContext as CharacterAnimation.TimelineClip).Clone();
        RightTrimHandle.CaptureMouse();
        RightTrimHandle.LostMouseCapture += HandleLostMouseCapture;
        RightTrimHandle.PreviewMouseMove += new MouseEventHandler(DurationGlyphMouseMove);
        BeginClipEdit();
      }
    }

    private void DurationGlyphMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (!RightTrimHandle.IsMouseCaptured) return;
      RightTrimHandle.LostMouseCapture -= HandleLostMouseCapture;
      RightTrimHandle.ReleaseMouseCapture();
      RightTrimHandle.PreviewMouseMove -= new MouseEventHandler(DurationGlyphMouseMove);
      EndClipEdit();

      e.Handled = true;
    }

    /// <summary>
    /// Left trim keeps the end fixed, so begin and duration change by the same snapped offset. Past
    /// one frame before the end, the offset becomes the original duration less one frame; below
    /// zero, it becomes minus the original begin. Example: begin 2 s, duration 3 s, offset -3 s
    /// gives begin 0 s and duration 5 s.
    /// </summary>
    private void StartTimeGlyphMouseMove(object sender, MouseEventArgs e)
    {
      TimeSpan mouseOffset = GetMouseOffset();
      TimeSpan newBeginTime = startClip.BeginTime + mouseOffset;
      CharacterAnimation.TimelineClip clipData = DataContext as CharacterAnimation.TimelineClip;
      newBeginTime = clipData.OnSnap(clipData, true, newBeginTime);
      mouseOffset = newBeginTime - startClip.BeginTime;
      if (newBeginTime > clipData.EndTime - GetFrameDuration())
        mouseOffset = startClip.Duration - GetFrameDuration();
      if (newBeginTime < TimeSpan.Zero)
        mouseOffset = -startClip.BeginTime;
      clipData.NotifyAboutLeftMoved(startClip.BeginTime + mouseOffset, startClip.Duration - mouseOffset);
    }

    /// <summary>
    /// Mirrors the right handle, but the double-click sets the begin frame from the callback.
    /// </summary>
    private void StartTimeGlyphMouseDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
      if (e.ClickCount == 2)
      {
        CharacterAnimation.TimelineClip timelineClip = (CharacterAnimation.TimelineClip)this.DataContext;
        if (timelineClip.CallbackForCurrentFrame != null)
        {
          int beginFrame = timelineClip.CallbackForCurrentFrame.Invoke();
          if (beginFrame >= 0)
          {
            timelineClip.SetBeginFrame(beginFrame);
          }
        }
      }
      else
      {
        mouseStartPos = Mouse.GetPosition(this);
        startClip = (DataContext as CharacterAnimation.TimelineClip).Clone();
        LeftTrimHandle.CaptureMouse();
        LeftTrimHandle.LostMouseCapture += HandleLostMouseCapture;
        LeftTrimHandle.PreviewMouseMove += new MouseEventHandler(StartTimeGlyphMouseMove);
        BeginClipEdit();
      }
    }

    private void StartTimeGlyphMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (!LeftTrimHandle.IsMouseCaptured) return;
      LeftTrimHandle.LostMouseCapture -= HandleLostMouseCapture;
      LeftTrimHandle.ReleaseMouseCapture();
      LeftTrimHandle.PreviewMouseMove -= new MouseEventHandler(StartTimeGlyphMouseMove);
      EndClipEdit();

      e.Handled = true;
    }

    /// <summary>
    /// CLR wrapper so handlers can attach to the routed event from code or XAML.
    /// </summary>
    public event RoutedEventHandler DoubleClick
    {
      add { AddHandler(DoubleClickEvent, value); }
      remove { RemoveHandler(DoubleClickEvent, value); }
    }

    /// <summary>
    /// Raised with this control as the source on a double-click of the main drag handle.
    /// </summary>
    private void RaiseDoubleClickEvent()
    {
      RoutedEventArgs args = new RoutedEventArgs(DoubleClickEvent, this);
      this.RaiseEvent(args);
    }
  }

}
