/*
 * Implements a WPF timeline for an editor document: a frame slider over a zoomable, scrollable
 * track panel, plus optional strobe, takes and right/left hand key-frame tracks. The data context
 * supplies the EditorDocument; its DataChanged and PropertyChanged events drive UpdateForData and
 * Pane_PropertyChanged, which recompute zoom limits, tick marks, track visibility, the current
 * take and key-frame selection, and command availability. Pixel positions and frame numbers are
 * converted through the panel's width, margins and scroll offset, so zooming and dragging only
 * change the panel width and the viewer's horizontal offset. User slider moves are committed to
 * the document later, at background dispatcher priority, and programmatic slider updates are
 * shielded from echoing back.
 */
namespace App.CharacterEditor
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using cytaRia;
	using evveTix.CharacterAnimation;
	using evveTix.MotionCapture.Persistence;
	using zensaNix;

	public sealed partial class FrameTimelineView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Both cursors are loaded once per type from ".cur" resource streams and are shared by
		/// every instance; the arrow is the idle look and the closed hand is shown while the track
		/// panel is being dragged.
		/// </summary>
		private static readonly Cursor ArrowCursor = CreateCursor("ArrowCursor");
		private static readonly Cursor CloseHandCursor = CreateCursor("CloseHand");

		/// <summary>
		/// The current data context when it is an EditorDocument, otherwise null; every handler
		/// that reads it first checks it or hasSelectedProject.
		/// </summary>
		private EditorDocument pane;
		/// <summary>
		/// True only when pane is non-null and has at least one frame; it is refreshed solely by
		/// UpdateVisibility, so it can be stale until the next UpdateForData.
		/// </summary>
		private bool hasSelectedProject;
		/// <summary>
		/// Latest slider value waiting to be committed to the document; null once the deferred
		/// commit has run.
		/// </summary>
		private int? pendingCurrentFrame;
		private bool isSliderTrackPanelDragging;
		/// <summary>
		/// Pointer X (relative to this control) and the viewer's horizontal offset captured at the
		/// start of a panel drag; OnMouseMove scrolls relative to these two values.
		/// </summary>
		private double mouseXvalBegin;
		private double mouseXvalGlobalStart;
		/// <summary>
		/// Undo actions for the CollectionChanged subscriptions on hand tracks, so each
		/// re-registration first detaches the previous set instead of stacking handlers.
		/// </summary>
		private readonly List<Action> takeChangeUnregistrations = new List<Action>();

		private readonly DelegateCommand zoomInCommand;
		private readonly DelegateCommand zoomOutCommand;
		private readonly DelegateCommand scrollToFrameCommand;
		private readonly DelegateCommand setBeginFrameToCurrentCommand;
		private readonly DelegateCommand setEndFrameToCurrentCommand;
		private readonly DelegateCommand setRoiToTakeCommand;
		private readonly DelegateCommand addNewTakeCommand;
		private readonly DelegateCommand renameTakeCommand;
		private readonly DelegateCommand deleteTakeCommand;
		private readonly DelegateCommand insertRHandKeyFrameCommand;
		private readonly DelegateCommand insertLHandKeyFrameCommand;
		private readonly DelegateCommand deleteKeyFrameCommand;

		public FrameTimelineView()
		{
			InitializeComponent();

			sliderTrackPanel.Cursor = ArrowCursor;
			// A context menu lives outside the control's visual tree, so it is given this
			// control's name scope to let its ElementName bindings resolve.
			NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));

			// Zoom and scroll commands have no CanExecute predicate and are always enabled; their
			// methods do the hasSelectedProject guarding themselves.
			this.zoomInCommand = new DelegateCommand(this.ZoomIn, (Func<bool>) null);
			this.zoomOutCommand = new DelegateCommand(this.ZoomOut, (Func<bool>) null);
			this.scrollToFrameCommand = new DelegateCommand(this.ScrollToFrame, (Func<object, bool>) null);

			// Take and key-frame commands guarded by "a != null" are enabled only when the command
			// parameter (the clip) is supplied.
			this.setBeginFrameToCurrentCommand = new DelegateCommand(this.SetBeginFrameToCurrent, a => a != null);
			this.setEndFrameToCurrentCommand = new DelegateCommand(this.SetEndFrameToCurrent, a => a != null);
			this.setRoiToTakeCommand = new DelegateCommand(this.SetRoiToTake, a => a != null);
			this.addNewTakeCommand = new DelegateCommand(this.AddNewTake, this.CanAddNewTake);
			this.renameTakeCommand = new DelegateCommand(this.RenameTake, a => a != null);
			this.deleteTakeCommand = new DelegateCommand(this.DeleteTake, a => a != null);

			this.insertRHandKeyFrameCommand = new DelegateCommand(this.InsertRHandKeyFrame, this.CanInsertRHandKeyFrame);
			this.insertLHandKeyFrameCommand = new DelegateCommand(this.InsertLHandKeyFrame, this.CanInsertLHandKeyFrame);
			this.deleteKeyFrameCommand = new DelegateCommand(this.DeleteKeyFrame, a => a != null);
		}

		/// <summary>
		/// The panel is inset by half the slider thumb width on each side so that panel pixel 0
		/// lines up with the thumb centre at the slider's minimum and the far edge with its
		/// maximum; the minimum zoom depends on these margins, so it is recomputed afterwards.
		/// </summary>
		private void FrameTimelineView_Loaded(object sender, RoutedEventArgs e)
		{
			var track = (Track) this.currentFrame.Template.FindName(StringTable.GetString(-271405068), this.currentFrame);
			double thumbWidth = track.Thumb.ActualWidth;
			this.sliderTrackPanel.Margin = new Thickness(thumbWidth / 2, 0, thumbWidth / 2, 0);
			this.UpdateMinZoom();
		}

		private void FrameTimelineView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Handlers are detached from the previous document before the new one is stored, so a
			// replaced document no longer drives this view.
			var oldPane = e.OldValue as EditorDocument;
			if (oldPane != null)
			{
				oldPane.DataChanged -= this.UpdateForData;
				oldPane.PropertyChanged -= this.Pane_PropertyChanged;
			}

			this.pane = e.NewValue as EditorDocument;
			if (this.pane != null)
			{
				this.pane.DataChanged += this.UpdateForData;
				this.pane.PropertyChanged += this.Pane_PropertyChanged;
			}

			// Runs a full refresh immediately so the view matches the new context even if no
			// DataChanged event follows.
			this.UpdateForData(sender, EventArgs.Empty);
		}

		private void UpdateForData(object sender, EventArgs e)
		{
			// hasSelectedProject must be refreshed first because every later step in this method
			// branches on it.
			this.UpdateVisibility();

			// Extend the visible range of slider so that there are at least 10 pixels per frame.
			this.sliderTrackPanel.Width = this.sliderTrackPanel.MinWidth;
			// Resetting the width to MinWidth zooms fully out, so new data is always shown whole
			// before the max zoom is recalculated.
			this.UpdateMaxZoom();
			this.ShowFrameMarks();
			this.Notify(StringTable.GetString(-271405113));
			this.Notify(StringTable.GetString(-271405091));
			if (this.hasSelectedProject)
			{
				// Installs a snapping rule used while a clip edge is dragged: starting from the
				// playback position, the candidate moves to whichever clip edge of the
				// region-of-interest and calibration tracks lies closest to the dragged edge, and
				// it is accepted only within about 10 pixels.
				this.pane.Project.FrameRangeConstraint = (clip, isSnappingEnd, snappingEndTime) =>
				{
					// The lambda is invoked later, so it rechecks hasSelectedProject and reads
					// this.pane at call time rather than at installation.
					if (this.hasSelectedProject)
					{
						var timeAxis = this.pane.Position;
						timeAxis = this.CorrectBeginTimeIfNeeded(isSnappingEnd, clip, snappingEndTime, timeAxis,
							this.pane.Project.RegionOfInterest);

						timeAxis = this.CorrectBeginTimeIfNeeded(isSnappingEnd, clip, snappingEndTime, timeAxis,
							this.pane.Project.GetCalibrationFrames());

						var trackVisibleDuration = this.pane.Duration;
						// Seconds covered by 10 pixels of the panel; for example a 60 s duration
						// on a 1200 px panel gives a radius of 0.5 s.
						var trackSnappingRadius =
							trackVisibleDuration.TotalSeconds * 10.0 / this.sliderTrackPanel.ActualWidth;
						if (Math.Abs((snappingEndTime - timeAxis).TotalSeconds) < trackSnappingRadius)
							return timeAxis; // Snapping point
						else
							return snappingEndTime; // No snapping point
					}
					else
					{
						return snappingEndTime;
					}
				};
			}

			// Hand tracks can change with the data, so their collection subscriptions are rebuilt
			// before the tracks and commands are refreshed.
			this.RegisterTakeChangeHandlers();
			this.UpdateTracks();

			// CanExecute results depend on hasSelectedProject and the document, both of which may
			// have just changed.
			this.setBeginFrameToCurrentCommand.InvalidateCanExecute();
			this.setEndFrameToCurrentCommand.InvalidateCanExecute();
			this.setRoiToTakeCommand.InvalidateCanExecute();
			this.addNewTakeCommand.InvalidateCanExecute();
			this.renameTakeCommand.InvalidateCanExecute();
			this.deleteTakeCommand.InvalidateCanExecute();

			this.insertRHandKeyFrameCommand.InvalidateCanExecute();
			this.insertLHandKeyFrameCommand.InvalidateCanExecute();

			// The menu is made visible again here; contextMenu_Opened collapses it later if none
			// of its items is visible.
			this.contextMenu.Visibility = Visibility.Visible;
		}

		private void RegisterTakeChangeHandlers()
		{
			// Detaching earlier subscriptions first keeps exactly one handler per track across
			// repeated data refreshes.
			foreach (var unregister in this.takeChangeUnregistrations)
			{
				unregister();
			}

			this.takeChangeUnregistrations.Clear();

			if (this.hasSelectedProject)
			{
				foreach (CharacterHeader character in this.pane.Project.GetCharacterHeaders())
				{
					if (character.RHandTrack != null)
					{
						// Each track is copied to its own local so that the unregister closure
						// detaches from that exact track object even if the character header later
						// points elsewhere.
						var rTrack = character.RHandTrack;
						rTrack.CollectionChanged += this.OnTakesCollectionChanged;
						this.takeChangeUnregistrations.Add(() => rTrack.CollectionChanged -= this.OnTakesCollectionChanged);
					}

					if (character.LHandTrack != null)
					{
						var lTrack = character.LHandTrack;
						lTrack.CollectionChanged += this.OnTakesCollectionChanged;
						this.takeChangeUnregistrations.Add(() => lTrack.CollectionChanged -= this.OnTakesCollectionChanged);
					}
				}
			}
		}

		private void UpdateTracks()
		{
			if (this.pane != null)
			{
				IValueConverter converter;
				// With several characters, both hand-track titles are bound to a property of this
				// view through a converter and a per-hand format string; with one character, fixed
				// titles are used instead.
				if (this.pane.CharacterCount > 1)
				{
					converter = (IValueConverter) this.FindResource(StringTable.GetString(-271405141));
					this.rHandKeyFrameTrack.SetBinding(KeyFrameTrackView.TitleProperty, new Binding
					{
						Path = new PropertyPath(StringTable.GetString(-271405121)),
						Source = this,
						StringFormat = StringTable.GetString(-271405466),
						Converter = converter,
					});
					this.lHandKeyFrameTrack.SetBinding(KeyFrameTrackView.TitleProperty, new Binding
					{
						Path = new PropertyPath(StringTable.GetString(-271405121)),
						Source = this,
						StringFormat = StringTable.GetString(-271405500),
						Converter = converter,
					});
				}
				else
				{
					this.rHandKeyFrameTrack.Title = StringTable.GetString(-271405477);
					this.lHandKeyFrameTrack.Title = StringTable.GetString(-271405526);
				}

				this.ShowStrobeTrack = this.pane.ProjectDescriptor.IsStrobeTrackVisible();
				this.ShowTakesTrack = this.pane.ProjectDescriptor.EnableOtherTracks;
				// Both hand tracks share a single visibility decision: they appear only when extra
				// tracks are enabled and at least one hand already has key frames.
				bool showHandTracks = this.pane.ProjectDescriptor.EnableOtherTracks
					&& (this.pane.RHandKeyFrames.Any() || this.pane.LHandKeyFrames.Any());
				this.ShowRHandTrack = this.ShowLHandTrack = showHandTracks;
				this.Notify(StringTable.GetString(-271405510));
			}
		}

		private void contextMenu_Opened(object sender, RoutedEventArgs e)
		{
			this.UpdateContextMenuVisibility();
		}

		private void UpdateContextMenuVisibility()
		{
			// Every item is cast to FrameworkElement, so the menu is expected to hold only such
			// items; the menu collapses when none of them is visible.
			bool anyItemVisible = this.contextMenu.Items.Cast<FrameworkElement>()
				.Any(item => item.Visibility == Visibility.Visible);
			this.contextMenu.Visibility = anyItemVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void Pane_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Document property changes can arrive on another thread; the handler re-posts itself
			// to the UI thread before touching any control.
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() => this.Pane_PropertyChanged(sender, e)));
				return;
			}

			string propertyName = e.PropertyName;
			if (propertyName == StringTable.GetString(-271405641))
			{
				// These two branches only ever switch the strobe track on; turning strobe display
				// off leaves the track shown.
				if (this.hasSelectedProject && this.pane.ShowStrobe)
				{
					this.ShowStrobeTrack = true;
				}
			}
			else if (propertyName == StringTable.GetString(-271405690))
			{
				if (this.hasSelectedProject && this.pane.ShowExtraStrobe)
				{
					this.ShowStrobeTrack = true;
				}
			}
			else if (propertyName == StringTable.GetString(-271405538) || propertyName == StringTable.GetString(-271405322))
			{
				// Order matters: the slider is moved first, then the take and key frames under the
				// new current frame are selected, and only then are the command states refreshed.
				this.ShowCurrentFramePosition();
				this.RestorePendingEdits();
				this.UpdateSelectedKeyFrames();
				this.InvalidateKeyFrameCommands();
			}
			else if (propertyName == StringTable.GetString(-271405366))
			{
				this.UpdateSelectedKeyFrames();
				this.InvalidateKeyFrameCommands();
			}
		}

		private void UpdateVisibility()
		{
			// A document with zero frames is treated the same as no document.
			this.hasSelectedProject = this.pane != null && this.pane.FramesCount > 0;
		}

		public bool ShowStrobeTrack
		{
			get { return this.showStrobeTrack; }
			set
			{
				if (value != this.showStrobeTrack)
				{
					this.showStrobeTrack = value;
					this.Notify("ShowStrobeTrack");
				}
			}
		}
		private bool showStrobeTrack = false;

		public bool ShowTakesTrack
		{
			get { return this.showTakesTrack; }
			set
			{
				if (value != this.showTakesTrack)
				{
					this.showTakesTrack = value;
					this.Notify("ShowTakesTrack");
				}
			}
		}
		private bool showTakesTrack = false;

		public bool ShowRHandTrack
		{
			get { return this.showRHandTrack; }
			set
			{
				if (value != this.showRHandTrack)
				{
					this.showRHandTrack = value;
					this.Notify("ShowRHandTrack");
				}
			}
		}
		private bool showRHandTrack = false;

		/// <summary>
		/// Falls back to 0 when there is no document so bindings never see a null pane.
		/// </summary>
		public int FramesCount => this.pane != null ? this.pane.FramesCount : 0;

		public bool ShowLHandTrack
		{
			get { return this.showLHandTrack; }
			set
			{
				if (value != this.showLHandTrack)
				{
					this.showLHandTrack = value;
					this.Notify("ShowLHandTrack");
				}
			}
		}
		private bool showLHandTrack = false;

		public bool ShowGroundPointsTrack
		{
			get
			{
				// Computed on every read from the document descriptor; no change notification is
				// raised for it within this setter-less property.
				return this.hasSelectedProject
					&& this.pane.ProjectDescriptor != null
					&& this.pane.ProjectDescriptor.MarkerCalibrationTabVisibility == Visibility.Visible;
			}
		}

		/// <summary>
		/// Folds every clip of a track through the per-clip overload, each step keeping whichever
		/// candidate is nearer to the dragged edge; a null track leaves timeAxis unchanged.
		/// </summary>
		private TimeSpan CorrectBeginTimeIfNeeded(bool snappingEnd, TimelineClip draggedClip,
			TimeSpan snappingEndTime, TimeSpan timeAxis, TimelineTrack track)
		{
			if (track != null)
			{
				foreach (var clip in track)
				{
					timeAxis = this.CorrectBeginTimeIfNeeded(snappingEnd, draggedClip, snappingEndTime, timeAxis, clip);
				}
			}

			return timeAxis;
		}

		private TimeSpan CorrectBeginTimeIfNeeded(bool snappingEnd, TimelineClip draggedClip,
			TimeSpan snappingEndTime, TimeSpan timeAxis, TimelineClip otherClip)
		{
			// The dragged clip is skipped so that it can never snap to its own edges.
			if (otherClip != null && otherClip != draggedClip)
			{
				// When dragging an end, the candidates are the other clip's begin and the frame
				// right after its end; when dragging a begin, they are the frame right before its
				// begin and its end, so clips can meet without overlapping.
				if (snappingEnd)
				{
					timeAxis = this.FindNearestSnappingPoint(snappingEndTime, timeAxis, otherClip.BeginTime);
					timeAxis = this.FindNearestSnappingPoint(snappingEndTime, timeAxis, otherClip.EndTime + otherClip.TimePerFrame);
				}
				else
				{
					timeAxis = this.FindNearestSnappingPoint(snappingEndTime, timeAxis, otherClip.BeginTime - otherClip.TimePerFrame);
					timeAxis = this.FindNearestSnappingPoint(snappingEndTime, timeAxis, otherClip.EndTime);
				}
			}

			return timeAxis;
		}

		private TimeSpan FindNearestSnappingPoint(TimeSpan value, TimeSpan v1, TimeSpan v2)
		{
			// Distances are compared in ticks; on a tie the current candidate v1 is kept.
			var distance1 = Math.Abs(value.Ticks - v1.Ticks);
			var distance2 = Math.Abs(value.Ticks - v2.Ticks);
			return distance1 <= distance2 ? v1 : v2;
		}

		public void AddDragStartedHandler(DragStartedEventHandler handler)
		{
			this.currentFrame.AddHandler(Thumb.DragStartedEvent, handler);
		}

		public void RemoveDragStartedHandler(DragStartedEventHandler handler)
		{
			this.currentFrame.RemoveHandler(Thumb.DragStartedEvent, handler);
		}

		public void AddDragCompletedHandler(DragCompletedEventHandler handler)
		{
			this.currentFrame.AddHandler(Thumb.DragCompletedEvent, handler);
		}

		public void RemoveDragCompletedHandler(DragCompletedEventHandler handler)
		{
			this.currentFrame.RemoveHandler(Thumb.DragCompletedEvent, handler);
		}

		public void AddFrameSliderChangedHandler(RoutedPropertyChangedEventHandler<double> handler)
		{
			this.currentFrame.ValueChanged += handler;
		}

		public void RemoveFrameSliderChangedHandler(RoutedPropertyChangedEventHandler<double> handler)
		{
			this.currentFrame.ValueChanged -= handler;
		}

		private void currentFrame_DragStarted(object sender, DragStartedEventArgs e)
		{
			if (this.hasSelectedProject)
			{
				this.pane.StopPlaying();
			}
		}

		private void sliderValue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Only the newest slider value is stored; several quick changes before the background
			// callback runs are committed as one.
			this.pendingCurrentFrame = (int) this.currentFrame.Value;
			this.Dispatcher.BeginInvoke(
				(Action) this.OnDisplayModeSetAndCurrentFrameValueChanged,
				System.Windows.Threading.DispatcherPriority.Background);
		}

		/// <summary>
		/// Runs at background priority after the slider settles; playback is ended only when the
		/// value really differs from the document's current frame, and the pending value is always
		/// cleared afterwards so later queued callbacks do nothing.
		/// </summary>
		private void OnDisplayModeSetAndCurrentFrameValueChanged()
		{
			int? pendingCurrentFrame = this.pendingCurrentFrame;
			if (this.hasSelectedProject && pendingCurrentFrame.HasValue)
			{
				// Value may have been changed in the meanwhile.
				if (this.pane.FixedCurrentFrame != pendingCurrentFrame)
				{
					this.pane.EndPlaying();
					this.pane.FixedCurrentFrame = this.pendingCurrentFrame.Value;
				}
			}

			this.pendingCurrentFrame = null;
		}

		private void ShowCurrentFramePosition()
		{
			if (this.hasSelectedProject)
			{
				// The handler is detached while the slider is moved from code so that the change
				// is not treated as a user move, which would end playback and write the frame
				// back.
				this.currentFrame.ValueChanged -= this.sliderValue_ValueChanged;
				this.currentFrame.Value = this.pane.FixedCurrentFrame;
				this.currentFrame.ValueChanged += this.sliderValue_ValueChanged;
			}
		}

		private void ShowFrameMarks()
		{
			if (this.hasSelectedProject)
			{
				// Ticks are shown only when there are frames; the spacing adapts to the panel
				// width through GetTimeTickFrequencyInMilliSeconds.
				this.currentFrame.TickFrequency = this.GetTimeTickFrequencyInMilliSeconds();
				this.currentFrame.TickPlacement = TickPlacement.BottomRight;
			}
			else
			{
				this.currentFrame.TickPlacement = TickPlacement.None;
			}
		}

		/// <summary>
		/// Rounds 30 × frames ÷ panel width up to the next 2, 2.5, 5 or 10 times a power of ten,
		/// with 10 as the lower bound; for example 3000 frames on 1000 px gives 90, mantissa 9,
		/// result 100, and 600 frames gives 18, mantissa 1.8, result 20.
		/// </summary>
		private int GetTimeTickFrequencyInMilliSeconds()
		{
			double frameTickFrequency = 30.0 * this.pane.FramesCount / this.sliderTrackPanel.ActualWidth;
			double frameTickFrequencyDigit = Math.Log10(frameTickFrequency);
			if (frameTickFrequencyDigit < 1)
				return 10;

			double frameTickFrequencyPowered = Math.Pow(10, Math.Floor(frameTickFrequencyDigit));
			double frameTickFrequencyMantissa = frameTickFrequency / frameTickFrequencyPowered;
			if (frameTickFrequencyMantissa < 2)
			{
				return (int) Math.Round(2 * frameTickFrequencyPowered);
			}
			else if (frameTickFrequencyMantissa < 2.5)
			{
				return (int) Math.Round(2.5 * frameTickFrequencyPowered);
			}
			else if (frameTickFrequencyMantissa < 5)
			{
				return (int) Math.Round(5 * frameTickFrequencyPowered);
			}
			else
			{
				return (int) Math.Round(10 * frameTickFrequencyPowered);
			}
		}

		public int MinVisibleFrame
		{
			// Frame numbers at the left and right edges of the visible viewport; both are 0 when
			// there is no project, and they are re-notified on every scroll.
			get { return this.hasSelectedProject ? this.CalculateFrameNumberForPixelPosition(0) : 0; }
		}

		public int MaxVisibleFrame
		{
			get
			{
				return this.hasSelectedProject
					? this.CalculateFrameNumberForPixelPosition(this.sliderTrack.ActualWidth)
					: 0;
			}
		}

		public ICommand ZoomInCommand => this.zoomInCommand;
		public ICommand ZoomOutCommand => this.zoomOutCommand;
		public ICommand ScrollToFrameCommand => this.scrollToFrameCommand;

		public void ScrollToStart()
		{
			this.sliderTrack.ScrollToLeftEnd();
		}

		public void ScrollToEnd()
		{
			this.sliderTrack.ScrollToRightEnd();
		}

		public void ScrollToFrame(int frameNumber)
		{
			if (this.hasSelectedProject && 0 <= frameNumber && frameNumber < this.pane.FramesCount)
			{
				double framePosition = this.FindMarkPosition(frameNumber);
				// Centres the frame in the viewport: its position relative to the viewport's left
				// edge is added to the current offset, then half the viewport width is subtracted;
				// out-of-range frames are ignored.
				this.sliderTrack.ScrollToHorizontalOffset(this.sliderTrack.HorizontalOffset + framePosition - 0.5 * this.sliderTrack.ActualWidth);
			}
		}

		/// <summary>
		/// Command entry point; a parameter that is not an int is silently ignored.
		/// </summary>
		private void ScrollToFrame(object o)
		{
			if (o is int)
			{
				this.ScrollToFrame((int) o);
			}
		}

		public void EnsureFrameVisible(int frameNumber)
		{
			if (this.hasSelectedProject)
			{
				// Scrolls only when the frame lies outside the visible range, and then centres it.
				if (frameNumber < this.MinVisibleFrame || this.MaxVisibleFrame < frameNumber)
				{
					this.ScrollToFrame(frameNumber);
				}
			}
		}

		public void ZoomIn()
		{
			if (this.hasSelectedProject)
			{
				// Zooms about the centre of the viewport by a factor of 1.5 in either direction,
				// subject to the panel's min and max width clamping in ZoomTo.
				this.ZoomTo(0.5 * this.sliderTrack.ActualWidth, 1.5);
			}
		}

		private void ZoomOut()
		{
			if (this.hasSelectedProject)
			{
				this.ZoomTo(0.5 * this.sliderTrack.ActualWidth, 1 / 1.5);
			}
		}

		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			base.OnPreviewMouseWheel(e);

			var p = e.GetPosition(this.sliderTrack);
			double x = p.X;
			// Each wheel notch changes the panel width by 10 × Delta pixels around the pointer;
			// for example Delta 120 on a 1000 px panel gives factor 2.2, and a negative result is
			// pushed back up to MinWidth by ZoomTo.
			double scaleFactor = (this.sliderTrackPanel.ActualWidth + 10 * e.Delta) / this.sliderTrackPanel.ActualWidth;
			this.ZoomTo(x, scaleFactor);

			// The wheel event is always consumed here, so controls inside this view do not receive
			// wheel scrolling.
			e.Handled = true;
		}

		private void FrameTimelineView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.UpdateMinZoom();
		}

		private void sliderTrackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.ShowFrameMarks();
		}

		private void sliderTrack_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			this.Notify(StringTable.GetString(-271405113));
			this.Notify(StringTable.GetString(-271405091));
		}

		private void sliderTrackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!e.Handled)
			{
				// A double-click centres the document's current frame; a single press starts a
				// drag-to-scroll with mouse capture so that the release is received even outside
				// the panel.
				if (e.ClickCount == 2)
				{
					if (this.pane != null && this.pane.FramesCount > 0)
					{
						this.ScrollToFrame(this.pane.CurrentFrame);
						e.Handled = true;
					}
				}
				else
				{
					this.isSliderTrackPanelDragging = true;
					this.mouseXvalBegin = e.GetPosition(this).X;
					this.mouseXvalGlobalStart = this.sliderTrack.HorizontalOffset;
					sliderTrackPanel.CaptureMouse();
					sliderTrackPanel.Cursor = CloseHandCursor;
					e.Handled = true;
				}
			}
		}

		private void sliderTrackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.isSliderTrackPanelDragging)
			{
				this.isSliderTrackPanelDragging = false;

				sliderTrackPanel.Cursor = ArrowCursor;
				sliderTrackPanel.ReleaseMouseCapture();
				e.Handled = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.isSliderTrackPanelDragging)
			{
				// New offset = offset at press + (press X − current X), clamped to the scrollable
				// range, so the content follows the pointer.
				var xval = this.mouseXvalGlobalStart + this.mouseXvalBegin;
				var xnew = e.GetPosition(this).X;

				var horizontalOffset = Math.Min(Math.Max(xval - xnew, 0), this.sliderTrack.ExtentWidth - this.sliderTrack.ViewportWidth);

				this.sliderTrack.ScrollToHorizontalOffset(horizontalOffset);
			}

			base.OnMouseMove(e);
		}

		private void buttonScrollLeft_Click(object sender, RoutedEventArgs e)
		{
			// Scroll buttons move the viewport by a fixed 20 pixels per click.
			this.sliderTrack.ScrollToHorizontalOffset(this.sliderTrack.HorizontalOffset - 20);
		}

		private void buttonScrollRight_Click(object sender, RoutedEventArgs e)
		{
			this.sliderTrack.ScrollToHorizontalOffset(this.sliderTrack.HorizontalOffset + 20);
		}

		/// <summary>
		/// Keeps the time under pixel x fixed while zooming: the time fraction is read first, the
		/// width is scaled and clamped to [MinWidth, MaxWidth], and the offset is set so that
		/// fraction lands under x again; the freshly set Width is used because ActualWidth is
		/// updated only after layout.
		/// </summary>
		private void ZoomTo(double x, double v)
		{
			var p = this.FindTimePositionAbs(x);
			this.sliderTrackPanel.Width = Math.Min(Math.Max(this.sliderTrackPanel.ActualWidth * v, this.sliderTrackPanel.MinWidth), this.sliderTrackPanel.MaxWidth);
			this.sliderTrack.ScrollToHorizontalOffset(p * this.sliderTrackPanel.Width - x + this.sliderTrackPanel.Margin.Left);
		}

		private int CalculateFrameNumberForPixelPosition(double pixelPosition)
		{
			if (!this.hasSelectedProject)
				return -1;

			double timePosition = this.FindTimePositionAbs(pixelPosition);
			// The time fraction is turned into a frame by floor(frames × fraction) and clamped to
			// [0, frames−1]; for example 100 frames at fraction 0.505 gives frame 50.
			return Math.Min(Math.Max((int) Math.Floor(this.pane.FramesCount * timePosition), 0), this.pane.FramesCount - 1);
		}

		private double FindMarkPosition(int frameNumber)
		{
			if (!this.hasSelectedProject)
				return double.NaN;

			// Inverse of FindTimePositionAbs: the frame's fraction of the panel width, minus the
			// scroll offset, plus the left margin gives its x in viewport coordinates.
			double positionRelative = 1.0 * frameNumber / (double) this.pane.FramesCount * this.sliderTrackPanel.ActualWidth - this.sliderTrack.HorizontalOffset;
			return positionRelative + this.sliderTrackPanel.Margin.Left;
		}

		private double FindTimePositionAbs(double x)
		{
			// Adds the scroll offset to the viewport x, removes the left margin and divides by the
			// panel width, giving 0 at the first frame and 1 at the panel's end.
			double positionAbs = this.sliderTrack.HorizontalOffset + x;
			double timePosition = (positionAbs - this.sliderTrackPanel.Margin.Left) / this.sliderTrackPanel.ActualWidth;
			return timePosition;
		}

		private void UpdateMinZoom()
		{
			// The minimum width is the viewport width minus both margins, so fully zoomed out the
			// whole range fits without scrolling.
			double minWidth = this.sliderTrack.ActualWidth - this.sliderTrackPanel.Margin.Left - this.sliderTrackPanel.Margin.Right;
			this.sliderTrackPanel.MinWidth = minWidth;
			this.UpdateMaxZoom();
		}

		private void UpdateMaxZoom()
		{
			// Maximum zoom is 10 pixels per frame, but never less than the minimum width, so short
			// documents still have a valid range.
			double maxPlayingCapableWidth = this.pane != null ? 10.0 * this.pane.FramesCount : 0.0;
			this.sliderTrackPanel.MaxWidth = Math.Max(this.sliderTrackPanel.MinWidth, maxPlayingCapableWidth);
			this.Notify("MaxVisibleFrame");
		}

		private static Cursor CreateCursor(string path)
		{
			using (var stream = ResourceLoader.OpenResourceStream($"{path}.cur"))
			{
				var cursor = new Cursor(stream);
				stream.Close();
				return cursor;
			}
		}

		public System.Collections.IList ExportMenuItems => this.exportMenuView.GetExportMenuItems();

		public TimelineClip SelectedTake
		{
			get { return this.selectedTake; }
			set
			{
				if (value != this.selectedTake)
				{
					this.selectedTake = value;
					this.Notify("SelectedTake");

					this.setBeginFrameToCurrentCommand.InvalidateCanExecute();
					this.setEndFrameToCurrentCommand.InvalidateCanExecute();
					this.setRoiToTakeCommand.InvalidateCanExecute();
					this.renameTakeCommand.InvalidateCanExecute();
					this.deleteTakeCommand.InvalidateCanExecute();
				}
			}
		}
		private TimelineClip selectedTake = null;

		public ICommand SetBeginFrameToCurrentCommand => this.setBeginFrameToCurrentCommand;
		public ICommand SetEndFrameToCurrentCommand => this.setEndFrameToCurrentCommand;
		public ICommand SetRoiToTakeCommand => this.setRoiToTakeCommand;
		public ICommand AddNewTakeCommand => this.addNewTakeCommand;
		public ICommand RenameTakeCommand => this.renameTakeCommand;
		public ICommand DeleteTakeCommand => this.deleteTakeCommand;

		private void SetBeginFrameToCurrent(object clip)
		{
			if (this.hasSelectedProject)
			{
				var take = (TimelineClip) clip;
				if (take != null)
				{
					take.SetBeginFrame(this.pane.CurrentFrame);
				}
			}
		}

		private void SetEndFrameToCurrent(object clip)
		{
			if (this.hasSelectedProject)
			{
				var take = (TimelineClip) clip;
				if (take != null)
				{
					take.SetEndFrame(this.pane.CurrentFrame);
				}
			}
		}

		private void SetRoiToTake(object take)
		{
			var selectedTake = (TimelineClip) take;
			if (this.hasSelectedProject && selectedTake != null)
			{
				// The take's begin time and duration are copied onto the project's
				// region-of-interest object, and the document is then told about the change with
				// the resulting begin frame.
				var regionOfInterest = this.pane.Project.RegionOfInterest;
				regionOfInterest.BeginTime = selectedTake.BeginTime;
				regionOfInterest.Duration = selectedTake.Duration;
				this.pane.ChangeRegionOfInterest(regionOfInterest.BeginFrame);
			}
		}

		private bool CanAddNewTake()
		{
			return this.hasSelectedProject && this.pane.ProjectDescriptor.EnableOtherTracks;
		}

		private void AddNewTake()
		{
			if (this.hasSelectedProject && this.pane.ProjectDescriptor.EnableOtherTracks)
			{
				var takes = this.pane.Takes;
				if (takes != null)
				{
					// The new take starts at time zero, lasts one fifth of the takes track
					// duration and is named after the next count; for example with 4 takes over 50
					// s it becomes "Take5", 10 s long.
					var takeCount = takes.Count + 1;
					var take = new TimelineClip {BeginTime = TimeSpan.Zero};
					var takeDuration = takes.Duration;
					take.Duration = TimeSpanHelper.FromSecondsPrecise(takeDuration.TotalSeconds / 5.0);
					take.Description = "Take" + takeCount;
					takes.Add(take);

					this.EnsureFrameVisible(take.BeginFrame);

					// The takes track is forced visible so that the newly added take can be seen.
					this.ShowTakesTrack = true;
				}
			}
		}

		private void RenameTake(object a)
		{
			TimelineClip take = (TimelineClip) a;
			if (take != null)
			{
				take.Description = DescriptionSanitizer.EditDescription(take.Description);
			}
		}

		private void DeleteTake(object take)
		{
			TimelineClip selectedTake = (TimelineClip) take;
			if (this.hasSelectedProject)
			{
				if (selectedTake != null)
				{
					this.pane.Takes.Remove(selectedTake);
				}
			}
		}

		private void RestorePendingEdits()
		{
			if (this.hasSelectedProject && this.pane.Project != null && this.pane.Takes != null &&
				!this.pane.IsPlayingOrProcessing)
			{
				int fixedCurrentFrame = this.pane.FixedCurrentFrame;
				// Picks the first take whose half-open frame range [BeginFrame, EndFrame) contains
				// the current frame; if none does, the previous selection is kept.
				TimelineClip selectedTake = this.pane.Takes.FirstOrDefault(
					delegate(TimelineClip c) { return c.BeginFrame <= fixedCurrentFrame && fixedCurrentFrame < c.EndFrame; });
				if (selectedTake != null)
				{
					this.SelectedTake = selectedTake;
				}
			}
		}

		public CustomPoseSource RHandCustomPosesSource
		{
			get { return this.rHandKeyFrameTrack.GetCustomPosesSource(); }
			set { this.rHandKeyFrameTrack.SetCustomPosesSource(value); }
		}

		public CustomPoseSource LHandCustomPosesSource
		{
			get { return this.lHandKeyFrameTrack.GetCustomPosesSource(); }
			set { this.lHandKeyFrameTrack.SetCustomPosesSource(value); }
		}

		public IEnumerable<FrameworkElement> MenuItemsForPredefinedRHand
		{
			get
			{
				// Builds menu items lazily on each enumeration: predefined poses from the handler
				// come first, then, if custom poses exist, a separator and the custom items tagged
				// with the selected key frame; nothing is produced without a selected key frame.
				if (this.hasSelectedProject && this.pane.RHandKeyFrameHandler != null && this.SelectedRHandKeyFrame != null)
				{
					foreach (var poseName in this.pane.RHandKeyFrameHandler.GetPredefinedPoseNames())
					{
						var menuItem = new MenuItem()
						{
							Header = poseName,
							DataContext = poseName,
						};
						// Every enumeration creates fresh MenuItems with their own Click
						// subscriptions.
						menuItem.Click += this.MenuItemForRHandPose_Click;
						yield return menuItem;
					}

					if (this.RHandCustomPosesSource != null)
					{
						var handPoseItems = this.RHandCustomPosesSource.CreateMenuItems().ToArray();
						if (CollectionHelper.HasItems(handPoseItems))
						{
							yield return new Separator();

							foreach (var item in handPoseItems)
							{
								item.Tag = this.SelectedRHandKeyFrame;
								yield return item;
							}
						}
					}
				}
			}
		}

		public IEnumerable<FrameworkElement> MenuItemsForPredefinedLHand
		{
			get
			{
				if (this.hasSelectedProject && this.pane.LHandKeyFrameHandler != null && this.SelectedLHandKeyFrame != null)
				{
					foreach (var poseName in this.pane.LHandKeyFrameHandler.GetPredefinedPoseNames())
					{
						var menuItem = new MenuItem()
						{
							Header = poseName,
							DataContext = poseName,
						};
						menuItem.Click += this.MenuItemForLHandPose_Click;
						yield return menuItem;
					}

					if (this.LHandCustomPosesSource != null)
					{
						var handPoseItems = this.LHandCustomPosesSource.CreateMenuItems().ToArray();
						if (CollectionHelper.HasItems(handPoseItems))
						{
							yield return new Separator();

							foreach (var item in handPoseItems)
							{
								item.Tag = this.SelectedLHandKeyFrame;
								yield return item;
							}
						}
					}
				}
			}
		}

		public TimelineClip SelectedRHandKeyFrame
		{
			get { return this.selectedRHandKeyFrame; }
			private set
			{
				if (value != this.selectedRHandKeyFrame)
				{
					this.selectedRHandKeyFrame = value;
					this.Notify(StringTable.GetString(-271406802));
					// Key-frame command availability depends on the selection, so it is refreshed
					// whenever the selection changes.
					this.InvalidateKeyFrameCommands();
				}
			}
		}
		private TimelineClip selectedRHandKeyFrame = null;

		public TimelineClip SelectedLHandKeyFrame
		{
			get { return this.selectedLHandKeyFrame; }
			private set
			{
				if (value != this.selectedLHandKeyFrame)
				{
					this.selectedLHandKeyFrame = value;
					this.Notify(StringTable.GetString(-271406846));
					this.InvalidateKeyFrameCommands();
				}
			}
		}
		private TimelineClip selectedLHandKeyFrame = null;

		public ICommand InsertRHandKeyFrameCommand => this.insertRHandKeyFrameCommand;
		public ICommand InsertLHandKeyFrameCommand => this.insertLHandKeyFrameCommand;
		public ICommand DeleteKeyFrameCommand => this.deleteKeyFrameCommand;

		private void InsertRHandKeyFrame()
		{
			if (this.hasSelectedProject)
			{
				this.InsertKeyFrame(this.pane.RHandKeyFrameHandler, this.ShowRightHandTrack);
			}
		}

		private bool CanInsertRHandKeyFrame()
		{
			if (this.hasSelectedProject && this.pane.RHandKeyFrameHandler != null)
			{
				return this.pane.RHandKeyFrameHandler.CanInsertKeyFrame();
			}

			return false;
		}

		private void InsertLHandKeyFrame()
		{
			if (this.hasSelectedProject)
			{
				this.InsertKeyFrame(this.pane.LHandKeyFrameHandler, () => this.ShowLHandTrack = true);
			}
		}

		private bool CanInsertLHandKeyFrame()
		{
			if (this.hasSelectedProject && this.pane.LHandKeyFrameHandler != null)
			{
				return this.pane.LHandKeyFrameHandler.CanInsertKeyFrame();
			}

			return false;
		}

		/// <summary>
		/// Insertion is checked again against the extra-tracks setting and the handler, the end of
		/// the new clip is scrolled into view, and then the callback reveals the matching hand
		/// track.
		/// </summary>
		private void InsertKeyFrame(KeyFrameHandler handler, Action onInserted)
		{
			if (this.pane.ProjectDescriptor.EnableOtherTracks && handler.CanInsertKeyFrame())
			{
				var justAddedClip = handler.InsertKeyFrame();
				this.EnsureFrameVisible(justAddedClip.EndFrame);
				onInserted();
			}
		}

		private void DeleteKeyFrame(object clip)
		{
			var keyFrame = (TimelineClip) clip;
			if (keyFrame != null)
			{
				// The key frame is removed from its own parent track; when that track is
				// subscribed, the CollectionChanged handler then recomputes the selection.
				keyFrame.Parent.Remove(keyFrame);
			}
		}

		private void OnTakesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.UpdateSelectedKeyFrames();
		}

		private void ApplyPose(MenuItem selectedItem, TimelineClip selectedKeyFrame, KeyFrameHandler handler)
		{
			string poseName = (string) selectedItem.DataContext;
			handler.ApplyPose(selectedKeyFrame, poseName);
		}

		private void InvalidateKeyFrameCommands()
		{
			this.insertRHandKeyFrameCommand.InvalidateCanExecute();
			this.insertLHandKeyFrameCommand.InvalidateCanExecute();
			this.deleteKeyFrameCommand.InvalidateCanExecute();
		}

		private void UpdateSelectedKeyFrames()
		{
			// During playback or processing, and without a project, both selections are cleared
			// rather than following the moving frame.
			if (this.hasSelectedProject && this.pane.Project != null && !this.pane.IsPlayingOrProcessing)
			{
				this.SelectedRHandKeyFrame = FindKeyFrameAt(this.pane.RHandKeyFrames, this.pane.FixedCurrentFrame);
				this.SelectedLHandKeyFrame = FindKeyFrameAt(this.pane.LHandKeyFrames, this.pane.FixedCurrentFrame);
				return;
			}

			this.SelectedRHandKeyFrame = null;
			this.SelectedLHandKeyFrame = null;
		}

		private static TimelineClip FindKeyFrameAt(TimelineTrack track, int frame)
		{
			if (track == null)
				return null;

			// Uses the range (BeginFrame, EndFrame], unlike the take lookup; for example a clip
			// from 10 to 20 matches frames 11 to 20. At most one clip is expected to match,
			// because SingleOrDefault throws when several do.
			return track.SingleOrDefault(delegate(TimelineClip c) { return c.BeginFrame < frame && frame <= c.EndFrame; });
		}

		private void MenuItemForRHandPose_Click(object menuItemObject, RoutedEventArgs args)
		{
			this.ApplyPose((MenuItem) menuItemObject, this.SelectedRHandKeyFrame, this.pane.RHandKeyFrameHandler);
		}

		private void MenuItemForLHandPose_Click(object menuItemObject, RoutedEventArgs args)
		{
			this.ApplyPose((MenuItem) menuItemObject, this.SelectedLHandKeyFrame, this.pane.LHandKeyFrameHandler);
		}

		private void ShowRightHandTrack()
		{
			this.ShowRHandTrack = true;
		}

		public System.Windows.Style ScrollButtonsStyle
		{
			get { return this.scrollButtonsStyle; }
			set
			{
				if (value != this.scrollButtonsStyle)
				{
					this.scrollButtonsStyle = value;
					this.Notify("ScrollButtonsStyle");
				}
			}
		}
		private System.Windows.Style scrollButtonsStyle;

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		private void Notify(string propertyName)
		{
			// Raised through a helper with this view as sender, so bindings with this view as
			// source refresh.
			DelegateHelper.RaiseEvent(this, PropertyChanged, propertyName);
		}
		#endregion
	}
}
