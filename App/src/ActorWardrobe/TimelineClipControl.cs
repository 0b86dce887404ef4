using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using zensaNix;
using cytaRia;
using evveTix.CharacterAnimation;
using System.Windows.Input;

namespace ActorWardrobe
{
	public sealed partial class TimelineClipControl : UserControl
	{
		public TimelineClipControl()
		{
			this.InitializeComponent();
		}

		public static readonly DependencyProperty ClipContextMenuProperty =
			DependencyProperty.Register("ClipContextMenu", typeof(System.Windows.Controls.ContextMenu), typeof(TimelineClipControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
		public static readonly DependencyProperty FillProperty =
			DependencyProperty.Register("Fill", typeof(Brush), typeof(TimelineClipControl), new PropertyMetadata(Brushes.Silver));

		public Brush GetPanelBackground()
		{
			return Dockpanel.Background;
		}

		internal static bool IsShiftPressed()
		{
			return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
		}

		public void SetPanelBackground(Brush brush)
		{
			Dockpanel.Background = brush;
		}
		public ContextMenu ClipContextMenu
		{
			get { return (System.Windows.Controls.ContextMenu)GetValue(ClipContextMenuProperty); }
			set { SetValue(ClipContextMenuProperty, value); }
		}
		public Brush Fill
		{
			get { return (Brush)GetValue(FillProperty); }
			set { SetValue(FillProperty, value); }
		}

		Point MouseDownPos;
		TimelineClip ClipSnapshotForEdit = new TimelineClip();

		protected void OnDragStarted()
		{
			SetAsTopmost( 1000 );	// Putting on a top Z.

			if (DataContext != null)
				(DataContext as TimelineClip).StartEditing();
		}

		protected void OnDragCompleted()
		{
			var clip = this.DataContext as TimelineClip;
			if (clip != null)
				clip.FinishEditing();

			SetAsTopmost( 0 );
		}


		private void SetAsTopmost( int depth )
		{
			Panel canvas;
			UIElement thisUiElement;
			if (GetCanvasAndThisUiElementFromTree( out canvas, out thisUiElement ))
				Panel.SetZIndex( thisUiElement, depth );
		}

		private TimeSpan GetDuration()
		{
			double dx;

			TimelineClip clip = this.DataContext as TimelineClip;
			if (clip == null)
				throw new InvalidOperationException();

			Panel canvas;
			if (!GetCanvasAndThisUiElementFromTree( out canvas, out _ ))
				throw new InvalidOperationException();

			Point NewPos = Mouse.GetPosition( Window.GetWindow( this ) );

			dx = NewPos.X - MouseDownPos.X;

			// If shift is pressed, decrease movement 10 times.
			if (IsShiftPressed())
				dx *= 0.1;

			return TimeSpanHelper.FromSecondsPrecise(clip.ParentDuration.TotalSeconds / canvas.ActualWidth * dx);
		}


		/// <summary>
		/// Find Canvas that is ItemsHost that is container for this uiElement (clip). Also, returns uiElement in question.
		/// </summary>
		/// <param name="thisUiElement">UIElement that is a parent of this.</param>
		private bool GetCanvasAndThisUiElementFromTree( out Panel canvas, out UIElement thisUiElement )
		{
			DependencyObject cur = this;
			DependencyObject parentItem = null;

			do
			{
				parentItem = cur;
				cur = VisualTreeHelper.GetParent(parentItem);
				canvas = cur as Panel;
				if (canvas != null && canvas.IsItemsHost) // IsItemsHost determines that this panel is for items.
					break;
			} while (cur != null);

			thisUiElement = parentItem as UIElement;

			return canvas != null && thisUiElement != null;
		}

		private void mouseIsDown_Body(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			if (e.ClickCount == 2)
			{
				OnDoubleClick(); // Call the event to notify the outside world.
			}
			else if (bodyRectangle.CaptureMouse())
			{
				MouseDownPos = Mouse.GetPosition(Window.GetWindow(this));

				ClipSnapshotForEdit = (DataContext as TimelineClip).Clone();

				bodyRectangle.LostMouseCapture += Handle_LostMouseCapture;
				bodyRectangle.PreviewMouseMove += new MouseEventHandler(mouseIsMove_Body);

				OnDragStarted();
			}
		}

		private void mouseIsUp_Body(object sender, MouseButtonEventArgs e)
		{
			if (bodyRectangle.IsMouseCaptured)
			{
				bodyRectangle.LostMouseCapture -= Handle_LostMouseCapture;
				bodyRectangle.ReleaseMouseCapture();

				bodyRectangle.PreviewMouseMove -= new MouseEventHandler(mouseIsMove_Body);

				OnDragCompleted();

				e.Handled = true;
			}
		}

		/// <summary>
		/// Ends a drag whose capture is lost without a release: the move handler is removed from the
		/// element that lost it and the drag is completed.
		/// </summary>
		private void Handle_LostMouseCapture(object sender, MouseEventArgs e)
		{
			UIElement handle = (UIElement)sender;
			handle.LostMouseCapture -= Handle_LostMouseCapture;
			handle.PreviewMouseMove -= new MouseEventHandler(mouseIsMove_Body);
			handle.PreviewMouseMove -= new MouseEventHandler(mouseIsMove_Left);
			handle.PreviewMouseMove -= new MouseEventHandler(mouseIsMove_Right);
			OnDragCompleted();
		}

		private void mouseIsMove_Body(object sender, MouseEventArgs e)
		{
			var clip = this.DataContext as TimelineClip;
			TimeSpan delta = GetDuration();

			TimeSpan newBeginning = ClipSnapshotForEdit.BeginTime + delta;
			TimeSpan newEnding = ClipSnapshotForEdit.EndTime + delta;

			if (newBeginning < TimeSpan.Zero)
				newBeginning = TimeSpan.Zero;

			if (newEnding >= clip.ParentDuration)
				newBeginning = clip.ParentDuration - clip.Duration;

			clip.EditAndNotifyAboutLeftMoved(newBeginning, clip.Duration);
		}

		private void LeftHandle_MouseIsDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			if (e.ClickCount == 2)
			{
				var clip = (TimelineClip)this.DataContext;

				if (clip.CallbackForCurrentFrame != null)
				{
					var cf = clip.CallbackForCurrentFrame();
					if (cf >= 0)
						clip.SetBeginFrame(cf);
				}
			}
			else if (LeftHandle.CaptureMouse())
			{
				MouseDownPos = Mouse.GetPosition(Window.GetWindow(this));

				ClipSnapshotForEdit = (DataContext as TimelineClip).Clone();

				LeftHandle.LostMouseCapture += Handle_LostMouseCapture;
				LeftHandle.PreviewMouseMove += new MouseEventHandler(mouseIsMove_Left);

				OnDragStarted();
			}
		}

		private void LeftHandle_MouseIsUp(object sender, MouseButtonEventArgs e)
		{
			if (LeftHandle.IsMouseCaptured)
			{
				LeftHandle.LostMouseCapture -= Handle_LostMouseCapture;
				LeftHandle.ReleaseMouseCapture();

				LeftHandle.PreviewMouseMove -= new MouseEventHandler(mouseIsMove_Left);

				OnDragCompleted();

				e.Handled = true;
			}
		}

		private void mouseIsMove_Left(object sender, MouseEventArgs e)
		{
			var clip = this.DataContext as TimelineClip;
			TimeSpan delta = GetDuration();
			TimeSpan newBeginning = ClipSnapshotForEdit.BeginTime + delta;

			if (!IsShiftPressed()) // shift to not snap to other clips
				newBeginning = clip.OnSnap(true, newBeginning);

			delta = newBeginning - ClipSnapshotForEdit.BeginTime;

			if (newBeginning > clip.EndTime - GetFrameDuration())
				delta = ClipSnapshotForEdit.Duration - GetFrameDuration();

			if (newBeginning < TimeSpan.Zero)
				delta = -ClipSnapshotForEdit.BeginTime;

			clip.EditAndNotifyAboutLeftMoved(ClipSnapshotForEdit.BeginTime + delta, ClipSnapshotForEdit.Duration - delta);
		}

		private void RightHandle_MouseIsDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			if (e.ClickCount == 2)
			{
				var clip = (TimelineClip)this.DataContext;

				if (clip.CallbackForCurrentFrame != null)
				{
					var cf = clip.CallbackForCurrentFrame();
					if (cf >= 0)
						clip.SetEndFrame(cf);
				}
			}
			else if (RightHandle.CaptureMouse())
			{
				MouseDownPos = Mouse.GetPosition(Window.GetWindow(this));

				ClipSnapshotForEdit = (DataContext as TimelineClip).Clone();
				
				RightHandle.LostMouseCapture += Handle_LostMouseCapture;
				RightHandle.PreviewMouseMove += new MouseEventHandler(mouseIsMove_Right);

				OnDragStarted();
			}
		}

		private void RightHandle_MouseIsUp(object sender, MouseButtonEventArgs e)
		{
			if (RightHandle.IsMouseCaptured)
			{
				RightHandle.LostMouseCapture -= Handle_LostMouseCapture;
				RightHandle.ReleaseMouseCapture();

				RightHandle.PreviewMouseMove -= new MouseEventHandler(mouseIsMove_Right);

				OnDragCompleted();

				e.Handled = true;
			}
		}

		private void mouseIsMove_Right(object sender, MouseEventArgs e)
		{
			TimeSpan deltaD = GetDuration();
			
			TimeSpan newDuration = ClipSnapshotForEdit.Duration + deltaD;
			TimeSpan newEnding = ClipSnapshotForEdit.EndTime + deltaD;

			var clip = this.DataContext as TimelineClip;

			if (!IsShiftPressed()) // shift to not snap to other clips
				newEnding = clip.OnSnap( false, newEnding );

			deltaD = newEnding - ClipSnapshotForEdit.EndTime;
			newDuration = ClipSnapshotForEdit.Duration + deltaD;

			if (newDuration < GetFrameDuration())
				newDuration = GetFrameDuration();

			if (newEnding >= clip.ParentDuration)
				newDuration = clip.ParentDuration - clip.BeginTime;

			clip.EditAndNotifyAboutRightMoved( clip.BeginTime, newDuration );
		}


		protected TimeSpan GetFrameDuration()
		{
			var clip = this.DataContext as TimelineClip;

			if (clip != null)
				return clip.TimePerFrame;
			else
				return TimeSpanHelper.FromSecondsPrecise( 1.0 / 30 );
		}

		#region events


		// Create a custom synchronous routed event
		public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent(
			"DoubleClick", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TimelineClipControl));

		// Provide CLR accessors for the event
		public event RoutedEventHandler DoubleClick
		{
			add { AddHandler( DoubleClickEvent, value ); }
			remove { RemoveHandler( DoubleClickEvent, value ); }
		}

		// This method raises the DoubleClick event
		private void OnDoubleClick()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs( DoubleClickEvent, this );

			RaiseEvent( newEventArgs );
		}
		#endregion
	}

	internal sealed class ClipNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			CharacterDescriptor actorGroupEditor = (CharacterDescriptor)value;

			if (actorGroupEditor == null)
				return null;

			if (!actorGroupEditor.CanRemove())
				return "Root Group " + actorGroupEditor.Name + " cannot be removed.";
			else
				return actorGroupEditor.Name;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
