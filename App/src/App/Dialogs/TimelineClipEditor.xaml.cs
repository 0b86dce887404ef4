/*
 * Code-behind for a WPF control that draws one timeline clip as a bar inside a canvas and lets the
 * user drag its left edge, its right edge or its body to change the clip's begin time and
 * duration. The bar's left position and width come from BeginTime, Duration and MaxDuration, bound
 * to the current DataContext and scaled by ActualWidth. Every drag follows one order: mouse-down
 * captures the mouse on a handle, snapshots the clip with Clone, subscribes move and lost-capture
 * handlers and calls StartEditing; each move computes from the snapshot; mouse-up or lost capture
 * unsubscribes and calls FinishEditing. Holding Shift slows dragging to a tenth and skips
 * snapping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using evveTix.CharacterAnimation;

namespace App.Dialogs
{
	/// <summary>
	/// Interaction logic for TimelineClipEditor.xaml
	/// </summary>
	public sealed partial class TimelineClipEditor
	{
		#region Constructor
		public TimelineClipEditor()
		{
			InitializeComponent();

			// Each time the data context changes, the three time properties are rebound with the
			// new object as Source, so the bar follows whichever clip it now shows.
			DataContextChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
			{
				SetBinding(BeginTimeProperty, new Binding("BeginTime") { Source = e.NewValue });
				SetBinding(DurationProperty, new Binding("Duration") { Source = e.NewValue });
				SetBinding(MaxDurationProperty, new Binding("MaxDuration") { Source = e.NewValue });
			};

			// Pixel positions depend on ActualWidth, so a resize recomputes both left and width
			// even when no time value changed.
			SizeChanged += delegate { OnBeginFrameChanged(); OnDurationChanged(); };

		}
		#endregion




		#region Dependency Properties


		public static readonly DependencyProperty BeginTimeProperty = DependencyProperty.Register(
			"BeginTime", typeof(TimeSpan), typeof(TimelineClipEditor),
			new FrameworkPropertyMetadata(TimeSpan.Zero,
				 FrameworkPropertyMetadataOptions.AffectsArrange |
				 FrameworkPropertyMetadataOptions.AffectsParentMeasure,
				 OnBeginFrameChanged));

		public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
			"Duration", typeof(TimeSpan), typeof(TimelineClipEditor),
			new FrameworkPropertyMetadata(TimeSpan.Zero,
				 FrameworkPropertyMetadataOptions.AffectsArrange |
				 FrameworkPropertyMetadataOptions.AffectsParentMeasure,
				 OnDurationChanged));

		/// <summary>
		/// MaxDuration is the time span the full control width stands for; changing it re-lays out
		/// both the left edge and the width.
		/// </summary>
		public static readonly DependencyProperty MaxDurationProperty = DependencyProperty.Register(
			"MaxDuration", typeof(TimeSpan), typeof(TimelineClipEditor),
			new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1.0),
				 FrameworkPropertyMetadataOptions.AffectsParentMeasure |
				 FrameworkPropertyMetadataOptions.AffectsParentArrange,
				 OnTimeFrameChanged));

		/// <summary>
		/// The change callback copies the menu onto ClipGrid, so it opens on the bar itself rather
		/// than on the whole control.
		/// </summary>
		public static readonly DependencyProperty ClipContextMenuProperty = DependencyProperty.Register(
			"ClipContextMenu", typeof(ContextMenu), typeof(TimelineClipEditor),
			new FrameworkPropertyMetadata(null,
				 FrameworkPropertyMetadataOptions.None,
				 (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
				 { ((TimelineClipEditor)d).ClipGrid.ContextMenu = ((TimelineClipEditor)d).ClipContextMenu; }));

		public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
			"Fill", typeof(Brush), typeof(TimelineClipEditor),
			new PropertyMetadata(Brushes.Silver));

		/// <summary>
		/// Direct routing: the event is raised on this element only and does not bubble to its
		/// parents.
		/// </summary>
		public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent(
			"DoubleClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipEditor));
		
		#endregion

		#region Body Property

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

		/// <summary>
		/// The clip background lives on ClipPanel rather than in a dependency property, so it is
		/// read and written directly and cannot be bound.
		/// </summary>
		public Brush GetClipBackground()
		{
			return ClipPanel.Background;
		}

		public void SetClipBackground(Brush value)
		{
			ClipPanel.Background = value;
		}

		public Brush Fill
		{
			get { return (Brush)GetValue(FillProperty); }
			set { SetValue(FillProperty, value); }
		}
		#endregion

		#region Methods

		protected void StartClipEditing()
		{
			if (DataContext != null)
				(DataContext as TimelineClip).StartEditing();
		}

		protected void FinishClipEditing()
		{
			if (DataContext != null)
				(DataContext as TimelineClip).FinishEditing();
		}

		/// <summary>
		/// Converts horizontal mouse travel since originalPoint into time at MaxDuration per
		/// ActualWidth. Example: MaxDuration 10 s, ActualWidth 500 px, a 50 px move gives 1 s; with
		/// Shift the travel counts as 5 px and gives 0.1 s. Measuring against the control, not the
		/// moving handle, keeps the reference point fixed during the drag.
		/// </summary>
		TimeSpan CalculateOffset()
		{
			Point posIngrid = Mouse.GetPosition(this);
			var diff = posIngrid.X - originalPoint.X;
			if (IsShiftPressed())
				diff = diff * 0.1;
			var desiredOffset = TimeSpan.FromSeconds(MaxDuration.TotalSeconds * diff / ActualWidth);

			return desiredOffset;
		}

		#endregion

		#region MoveLeftPointer
		/// <summary>
		/// Double-click asks the clip's current-frame callback for a frame and, when it is zero or
		/// above, sets the begin frame there instead of starting a drag.
		/// </summary>
		void OnLeftPointerStart(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			var tmpClip = (TimelineClip)DataContext;

			if (e.ClickCount == 2)
			{
				if (tmpClip.CallbackForCurrentFrame != null)
				{
					int newBF = tmpClip.CallbackForCurrentFrame.Invoke();
					if (newBF >= 0)
						tmpClip.SetBeginFrame(newBF);
				}
				return;
			}

			originalPoint = Mouse.GetPosition(this);
			// The snapshot is the base for every move, so each move computes from the drag's start
			// rather than from the previous move's snapped result.
			copiedClip = (DataContext as TimelineClip).Clone();
			// Capture keeps move events arriving after the pointer leaves the narrow handle.
			LeftHandle.CaptureMouse();
			LeftHandle.LostMouseCapture += OnPointerLostCapture;
			LeftHandle.PreviewMouseMove += OnLeftPointerMove;
			StartClipEditing();
		}

		/// <summary>
		/// Keeps the clip's end fixed: begin shifts by the offset and duration shrinks by the same
		/// amount. Example: copied begin 2 s, duration 3 s, frame 1/30 s; dragging begin to 6 s
		/// passes 5 s minus one frame, so offset becomes 3 s minus one frame, giving begin 5 s
		/// minus one frame and duration one frame.
		/// </summary>
		void OnLeftPointerMove(object sender, MouseEventArgs e)
		{
			var offset = CalculateOffset();

			var tmpClip = DataContext as TimelineClip;
			var newBeginFrame = copiedClip.BeginTime + offset;

			if (!IsShiftPressed())
				newBeginFrame = tmpClip.OnSnap(true, newBeginFrame);

			// After snapping, the offset is rederived from the snapped begin so begin and duration
			// stay consistent.
			offset = newBeginFrame - copiedClip.BeginTime;

			if (newBeginFrame > tmpClip.EndTime - GetFrameDuration())
				offset = copiedClip.Duration - GetFrameDuration();

			if (newBeginFrame < TimeSpan.Zero)
				offset = -copiedClip.BeginTime;

			tmpClip.NotifyAboutLeftMoved(copiedClip.BeginTime + offset, copiedClip.Duration - offset);
		}

		void OnLeftPointerEnd(object sender, MouseButtonEventArgs e)
		{
			// A release that did not end a drag from this handle does nothing.
			if (!LeftHandle.IsMouseCaptured)
				return;

			// Unsubscribing before releasing stops OnPointerLostCapture, which WPF raises on
			// release, from calling FinishClipEditing a second time.
			LeftHandle.LostMouseCapture -= OnPointerLostCapture;
			LeftHandle.ReleaseMouseCapture();
			LeftHandle.PreviewMouseMove -= OnLeftPointerMove;
			FinishClipEditing();

			e.Handled = true;
		 }

		/// <summary>
		/// Ends a drag whose capture is lost without a release: the move handler is removed from the
		/// handle that lost it and the editing is finished.
		/// </summary>
		void OnPointerLostCapture(object sender, MouseEventArgs e)
		{
			var handle = (UIElement)sender;
			handle.LostMouseCapture -= OnPointerLostCapture;
			// All three move handlers are removed because the handler serves every handle;
			// removing one that was never added has no effect.
			handle.PreviewMouseMove -= OnLeftPointerMove;
			handle.PreviewMouseMove -= OnRightPointerMove;
			handle.PreviewMouseMove -= OnClipMove;
			FinishClipEditing();
		}

		protected TimeSpan GetFrameDuration()
		{
			var tmpClip = DataContext as TimelineClip;
			if (tmpClip != null)
			return tmpClip.TimePerFrame;
			// Without a clip, one frame is taken as 1/30 s.
			return TimeSpan.FromSeconds(1.0 / 30);
		}

		#endregion

		#region MoveRightPointer

		void OnRightPointerStart(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			var tmpClip = (TimelineClip)DataContext;

			// Double-click sets the end frame from the current-frame callback, mirroring the left
			// handle.
			if (e.ClickCount == 2)
			{
				if (tmpClip.CallbackForCurrentFrame != null)
				{
					int newBF = tmpClip.CallbackForCurrentFrame.Invoke();
					if (newBF >= 0)
						tmpClip.SetEndFrame(newBF);
				}
				return;
			}

			originalPoint = Mouse.GetPosition(this);
			copiedClip = (DataContext as TimelineClip).Clone();
			RightHandle.CaptureMouse();
			RightHandle.LostMouseCapture += OnPointerLostCapture;

			RightHandle.PreviewMouseMove += OnRightPointerMove;
			StartClipEditing();
			
		}

		/// <summary>
		/// Keeps begin fixed and changes duration by the offset, with a minimum of one frame. The
		/// ParentDuration check comes last and overrides that minimum: with parent 10 s and begin 7
		/// s, dragging the end to 11 s gives duration 3 s.
		/// </summary>
		void OnRightPointerMove(object sender, MouseEventArgs e)
		{
			var offset = CalculateOffset();

			var tmpClip = DataContext as TimelineClip;

			var newDuration = copiedClip.Duration + offset;
			var newEndsFrame = copiedClip.EndTime + offset;
			
			if (!IsShiftPressed())
				newEndsFrame = tmpClip.OnSnap(false, newEndsFrame);

			offset = newEndsFrame - copiedClip.EndTime;
			newDuration = copiedClip.Duration + offset;

			if (newDuration < GetFrameDuration())
				newDuration = GetFrameDuration();

			if (newEndsFrame >= tmpClip.ParentDuration)
				newDuration = tmpClip.ParentDuration - tmpClip.BeginTime;

			tmpClip.NotifyAboutRightMoved(newDuration);
		}

		void OnRightPointerEnd(object sender, MouseButtonEventArgs e)
		{
			if (!RightHandle.IsMouseCaptured)
				return;
			
			RightHandle.LostMouseCapture -= OnPointerLostCapture;
			RightHandle.ReleaseMouseCapture();
			RightHandle.PreviewMouseMove -= OnRightPointerMove;
			FinishClipEditing();

			e.Handled = true;
		}

		#endregion

		#region Move clip

		void OnClipStart(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			// On the body, a double-click raises DoubleClick instead of starting a move.
			if (e.ClickCount == 2)
			{
				RaiseDoubleClickEvent();
				return;
			}

			originalPoint = Mouse.GetPosition(this);
			copiedClip = (DataContext as TimelineClip).Clone();

			MoveHandle.CaptureMouse();
			MoveHandle.LostMouseCapture += OnPointerLostCapture;
			MoveHandle.PreviewMouseMove += OnClipMove;

			StartClipEditing();
		}

		/// <summary>
		/// Moves the whole clip with its duration unchanged and no snapping. Begin is clamped at
		/// zero, and an end reaching ParentDuration pins begin to ParentDuration minus Duration:
		/// parent 10 s, duration 4 s, dragged end 12 s gives begin 6 s.
		/// </summary>
		void OnClipMove(object sender, MouseEventArgs e)
		{
			var offset = CalculateOffset();

			var newBeginTime = copiedClip.BeginTime + offset;
			var newEndTime = copiedClip.EndTime + offset;

			var timeLinClip = (DataContext as TimelineClip);

			if (newBeginTime < TimeSpan.Zero)
				newBeginTime = TimeSpan.Zero;

			if (newEndTime >= timeLinClip.ParentDuration)
				newBeginTime = timeLinClip.ParentDuration - timeLinClip.Duration;

			timeLinClip.BeginTime = newBeginTime;
		}

		void OnClipEnd(object sender, MouseButtonEventArgs e)
		{
			if (!MoveHandle.IsMouseCaptured)
				return;

			MoveHandle.LostMouseCapture -= OnPointerLostCapture;
			MoveHandle.ReleaseMouseCapture();
			MoveHandle.PreviewMouseMove -= OnClipMove;
			FinishClipEditing();

			e.Handled = true;
		}

		#endregion

		
		#region Methods

		static void OnBeginFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TimelineClipEditor)d).OnBeginFrameChanged();
		}
		/// <summary>
		/// Left edge is ActualWidth times BeginTime over MaxDuration, with MaxDuration raised to at
		/// least one frame so a zero value cannot divide by zero. Example: 500 px, 10 s, begin 2 s
		/// gives 100 px.
		/// </summary>
		void OnBeginFrameChanged()
		{
			var tmpClip = DataContext as TimelineClip;

			var singleFrame = tmpClip != null ? tmpClip.TimePerFrame : TimeSpan.FromSeconds(1.0 / 30);
			var maxDur = Math.Max(MaxDuration.TotalSeconds, singleFrame.TotalSeconds);

			var abscissa = ActualWidth * BeginTime.TotalSeconds / maxDur;

			Canvas.SetLeft(ClipGrid, abscissa);
		}

		static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TimelineClipEditor)d).OnDurationChanged();
		}
		void OnDurationChanged()
		{
			var tmpClip = DataContext as TimelineClip;
			var singleFrame = tmpClip != null ? tmpClip.TimePerFrame : TimeSpan.FromSeconds(1.0 / 30);

			var maxDuration = Math.Max(MaxDuration.TotalSeconds, singleFrame.TotalSeconds);

			// Negative durations are drawn as zero width; with 500 px and 10 s, a 3 s duration
			// gives 150 px.
			var duration = Math.Max(Duration.TotalSeconds, 0.0);

			var width = ActualWidth * duration / maxDuration;
			
			ClipGrid.Width = width;
		}

		/// <summary>
		/// Begin and width both scale by MaxDuration, so both are recomputed.
		/// </summary>
		static void OnTimeFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var cw = (TimelineClipEditor)d;

			cw.OnBeginFrameChanged();
			cw.OnDurationChanged();
		}
		#endregion

		
				
		/// <summary>
		/// Read on every move, so pressing or releasing Shift mid-drag changes speed and snapping
		/// immediately.
		/// </summary>
		internal static bool IsShiftPressed()
		{
			return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
		}

		#region Routed Events

		public event RoutedEventHandler DoubleClick
		{
			add { AddHandler(DoubleClickEvent, value); }
			remove { RemoveHandler(DoubleClickEvent, value); }
		}

		
		void RaiseDoubleClickEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(TimelineClipEditor.DoubleClickEvent, this);
			RaiseEvent(newEventArgs);
		}
		#endregion

		/// <summary>
		/// Mouse position relative to this control when the current drag started; copiedClip holds
		/// the clip as it was at that moment.
		/// </summary>
		Point originalPoint;
		TimelineClip copiedClip = new TimelineClip();


	}
}
