/*
 * Draws a clip's time range as a bar on a canvas and lets a drag on the thumb at the bar's end
 * change the clip's Duration. BeginTime, Duration and MaxDuration are bound to each new data
 * context. A change to any of them, a size change or becoming visible runs UpdateLayoutPositions,
 * which scales the times against MaxDuration across the control's width. A left press on the thumb
 * captures the mouse and attaches the move and capture-lost handlers; the release or a lost
 * capture detaches them.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using evveTix.CharacterAnimation;

namespace AnimationEditor;

public sealed class TimelineScrubber : UserControl, IComponentConnector
{
	private Point dragStart;
	private TimeSpan startDuration;
	internal Rectangle RangeBar;
	internal Polygon Thumb;
	private bool contentLoaded;
	/// <summary>
	/// BeginTime and Duration default to zero and MaxDuration to one second, and all three rerun
	/// the layout when they change. The strobe properties have no metadata, so they default to
	/// false and 0.
	/// </summary>
	public static readonly DependencyProperty BeginTimeProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718394985), typeof(TimeSpan), typeof(TimelineScrubber), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnBeginTimeChanged));
	public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718395047), typeof(TimeSpan), typeof(TimelineScrubber), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnDurationChanged));
	public static readonly DependencyProperty MaxDurationProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718378149), typeof(TimeSpan), typeof(TimelineScrubber), new FrameworkPropertyMetadata(TimeSpan.FromSeconds(1.0), FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange, OnMaxDurationChanged));
	public static readonly DependencyProperty ShowStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718378167), typeof(bool), typeof(TimelineScrubber));
	public static readonly DependencyProperty ShowExtraStrobeProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718378120), typeof(bool), typeof(TimelineScrubber));
	public static readonly DependencyProperty StrobeStepProperty = DependencyProperty.Register(ResourceStrings4.GetString(1718378142), typeof(int), typeof(TimelineScrubber));

	public TimeSpan BeginTime
	{
		get
		{
			return (TimeSpan)GetValue(BeginTimeProperty);
		}
		set
		{
			SetValue(BeginTimeProperty, value);
		}
	}

	public TimeSpan Duration
	{
		get
		{
			return (TimeSpan)GetValue(DurationProperty);
		}
		set
		{
			SetValue(DurationProperty, value);
		}
	}

	public TimeSpan MaxDuration
	{
		get
		{
			return (TimeSpan)GetValue(MaxDurationProperty);
		}
		set
		{
			SetValue(MaxDurationProperty, value);
		}
	}

	public bool ShowStrobe
	{
		get
		{
			return (bool)GetValue(ShowStrobeProperty);
		}
		set
		{
			SetValue(ShowStrobeProperty, value);
		}
	}

	public bool ShowExtraStrobe
	{
		get
		{
			return (bool)GetValue(ShowExtraStrobeProperty);
		}
		set
		{
			SetValue(ShowExtraStrobeProperty, value);
		}
	}

	public int StrobeStep
	{
		get
		{
			return (int)GetValue(StrobeStepProperty);
		}
		set
		{
			SetValue(StrobeStepProperty, value);
		}
	}

	private void OnThumbMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		dragStart = Mouse.GetPosition(this);
		// The direct cast requires the data context to be a TimelineClip. Every move adds its
		// offset to this starting value, not to the previous move's result.
		startDuration = ((TimelineClip)DataContext).Duration;
		Thumb.CaptureMouse();
		Thumb.LostMouseCapture += OnThumbLostMouseCapture;
		// The move handler is attached only during a drag. The button-up handler removes it and
		// releases the capture; a capture lost without a release removes it too.
		Thumb.PreviewMouseMove += OnThumbPreviewMouseMove;
		e.Handled = true;
	}

	private void OnThumbLostMouseCapture(object sender, MouseEventArgs e)
	{
		// Detaches both drag handlers when capture is taken away without a button release, so
		// later moves no longer resize the clip.
		Thumb.LostMouseCapture -= OnThumbLostMouseCapture;
		Thumb.PreviewMouseMove -= OnThumbPreviewMouseMove;
	}

	private void OnThumbPreviewMouseMove(object sender, MouseEventArgs e)
	{
		TimeSpan timeSpan = GetDragOffset();
		TimeSpan timeSpan2 = startDuration + timeSpan;
		// The result is clamped to 0..MaxDuration. With MaxDuration 10 s over 500 px and a start
		// of 3 s, 50 px right gives 4 s, and 200 px left gives -1 s, which is clamped to 0.
		if (timeSpan2.Ticks < 0)
		{
			timeSpan2 = TimeSpan.Zero;
		}
		if (timeSpan2 > MaxDuration)
		{
			timeSpan2 = MaxDuration;
		}
		TimelineClip obj = DataContext as TimelineClip;
		obj.Duration = timeSpan2;
	}

	private TimeSpan GetDragOffset()
	{
		Point point = Mouse.GetPosition(this);
		double num = point.X - dragStart.X;
		// Pixels map to seconds at MaxDuration per full control width, and a leftward drag gives a
		// negative offset.
		return TimeSpan.FromSeconds(MaxDuration.TotalSeconds * num / base.ActualWidth);
	}

	private void UpdateLayoutPositions()
	{
		double num;
		// Nothing is positioned while the control is hidden; OnIsVisibleChanged repeats the layout
		// once it shows again.
		if (IsVisible)
		{
			double num2;
			// A MaxDuration of zero or less puts the bar at the left edge with zero width instead
			// of dividing by it.
			if (!(MaxDuration.TotalSeconds > 0.0))
			{
				num2 = 0.0;
			}
			else
			{
				TimeSpan timeSpan = BeginTime;
				double num3 = base.ActualWidth * timeSpan.TotalSeconds;
				timeSpan = MaxDuration;
				num2 = num3 / timeSpan.TotalSeconds;
			}
			num = num2;
			Canvas.SetLeft(RangeBar, num);
			double num4;
			if (MaxDuration.TotalSeconds > 0.0)
			{
				double actualWidth = base.ActualWidth;
				TimeSpan timeSpan = Duration;
				double totalSeconds = timeSpan.TotalSeconds;
				timeSpan = MaxDuration;
				num4 = actualWidth * totalSeconds / timeSpan.TotalSeconds;
			}
			else
			{
				num4 = 0.0;
			}
			double num5 = num4;
			RangeBar.Width = num5;
			// The thumb sits at the bar's right end. With width 600, MaxDuration 12 s, BeginTime 2
			// s and Duration 3 s, the bar's left edge is 100, its width 150 and the thumb's left
			// edge 250.
			Canvas.SetLeft(Thumb, num + num5);
		}
	}

	private static void OnBeginTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		(d as TimelineScrubber)?.UpdateLayoutPositions();
	}

	private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		(d as TimelineScrubber)?.UpdateLayoutPositions();
	}

	private static void OnMaxDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		(d as TimelineScrubber)?.UpdateLayoutPositions();
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		// Each binding takes the new context as an explicit source, so the properties follow that
		// object's values and their change callbacks redo the layout.
		SetBinding(BeginTimeProperty, new Binding(ResourceStrings4.GetString(1718394985))
		{
			Source = e.NewValue
		});
		SetBinding(DurationProperty, new Binding(ResourceStrings4.GetString(1718395047))
		{
			Source = e.NewValue
		});
		SetBinding(MaxDurationProperty, new Binding(ResourceStrings4.GetString(1718395152))
		{
			Source = e.NewValue
		});
	}

	private void OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		UpdateLayoutPositions();
	}

	private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (IsVisible)
		{
			UpdateLayoutPositions();
		}
	}

	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Application.LoadComponent(this, new Uri(ResourceStrings4.GetString(1718378223), UriKind.Relative));
		}
	}

	[DebuggerNonUserCode]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			RangeBar = (Rectangle)target;
			break;
		case 2:
			Thumb = (Polygon)target;
			Thumb.MouseLeftButtonDown += OnThumbMouseLeftButtonDown;
			Thumb.MouseLeftButtonUp += delegate(object sender, MouseButtonEventArgs e)
			{
				// The capture-lost handler is removed before the release because releasing raises
				// LostMouseCapture; the move handler is then removed here directly.
				Thumb.LostMouseCapture -= OnThumbLostMouseCapture;
				Thumb.ReleaseMouseCapture();
				Thumb.PreviewMouseMove -= OnThumbPreviewMouseMove;
				e.Handled = true;
			};
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
