/*
 * Hosts the main editor window: the constructor builds the window and connects its panels to one
 * shared editor view, and InitializeSession then creates the motion-capture context that becomes
 * the DataContext and the source of the change events that drive toolbars, tabs and commands.
 * Property-change handlers keep radio buttons, tab states and the biomechanics editor in step with
 * the context, while the transport handlers move the context's current frame within or around the
 * project's region of interest. The order of calls is constructor, then InitializeSession, then
 * the deferred startup step it queues, with ReleaseResources stopping tracking and disposing the
 * context and view at the end.
 */
namespace ActorWardrobe {
	internal sealed partial class MainWindow2 : BaseWindow, System.Windows.Markup.IComponentConnector {
		/// <summary>
		/// Stays null until InitializeSession runs, which is why IsIdle and several handlers test
		/// it before use.
		/// </summary>
		private evveTix.MotionCapture.MocapContext mocapContext;
		private readonly MainWindow2.KeyBindingHandler keyBindingHandler;
		/// <summary>
		/// Created in InitializeSession with GetPowerDenies as its callback, and disposed in
		/// ReleaseResources.
		/// </summary>
		private zensaNix.PowerManagement powerManagement;
		private EditorMode previousMode;
		private bool isHandlingKey;
		/// <summary>
		/// The fields from here to biomechEditor are named elements of the window's markup; the
		/// constructor relies on them being set by InitializeComponent before it touches any of
		/// them.
		/// </summary>
		internal System.Windows.Controls.Menu MainMenu;
		internal System.Windows.Controls.MenuItem mainMenuItem;
		private System.Windows.Controls.Separator menuSeparator;
		private System.Windows.Controls.Button menuButton;
		private System.Windows.Controls.ContextMenu buttonContextMenu;
		private System.Windows.Controls.Button toolButton1;
		internal System.Windows.Controls.Button toolButton2;
		internal System.Windows.Controls.RadioButton ModeRadioButton0;
		internal System.Windows.Controls.RadioButton ModeRadioButton1;
		internal System.Windows.Controls.RadioButton ModeRadioButton2;
		internal System.Windows.Controls.RadioButton ModeRadioButton3;
		internal System.Windows.Controls.RadioButton ModeRadioButton4;
		internal System.Windows.Controls.Button toolButton3;
		internal System.Windows.Controls.ToolBar characterToolBar;
		internal System.Windows.Controls.ToolBar modeToolBar;
		internal System.Windows.Controls.Button backgroundButton;
		private HandPoseSelector handPoseSelector;
		internal LabelledToolBarTray toolBarTray;
		private System.Windows.Controls.TextBox frameTextBox;
		internal System.Windows.Controls.ComboBox selectorComboBox;
		internal System.Windows.Controls.ColumnDefinition previewColumn;
		internal System.Windows.Controls.RowDefinition PreviewRow;
		private dje_zWFXF4SD8LGEPUXZJEU5ZAVQ7S85A_ejd editorView;
		internal System.Windows.Controls.TabControl mainTabControl;
		internal System.Windows.Controls.TabItem tabItem0;
		internal dje_z6UJ85JC2R96D5WWFNYYSX4K68XJA_ejd tabPanel0;
		internal System.Windows.Controls.TabItem captureTab;
		internal CaptureControl captureControl;
		internal System.Windows.Controls.TabItem tabItem2;
		internal dje_zU5UX2QTF3W3KVRF5629935UBDPFNFJHF7ZJMNX6SEDFA3E5AQJ3PECXRLPWT5X728X_ejd tabPanel2;
		internal System.Windows.Controls.TabItem tabItem3;
		internal System.Windows.Controls.StackPanel sceneStackPanel;
		internal CameraDragLabel cameraDragLabel;
		internal dje_zSPDKSDH85Y9CW9L3NR3LXU22B84SDHME4W_ejd dragLabel1;
		internal dje_zLUGPJFA9DMNEZCRYZYYU8LRBY7UQ_ejd dragLabel2;
		internal dje_zQ2PHFYJZC5E9AVC8HHLQ6V7TDLXQ_ejd dragLabel3;
		internal LightDragLabel lightDragLabel;
		internal System.Windows.Controls.Primitives.ToggleButton sceneToggleButton;
		internal System.Windows.Controls.TabItem clothingTab;
		internal ClothingPanel clothingPanel;
		internal System.Windows.Controls.TabItem tabItem5;
		internal dje_z2ZFHHKQBGDCWX68MN8PVDVLYQNJA_ejd tabPanel5;
		internal System.Windows.Controls.TabItem tabItem6;
		internal System.Windows.Controls.TabItem tabItem7;
		internal System.Windows.Controls.TabItem tabItem8;
		internal TargetCharacterPanel TimelinePanel;
		internal System.Windows.Controls.TabItem tabItem9;
		internal UpdateService ExportPanel;
		internal System.Windows.Controls.TabItem SecondExportTab;
		internal BiomechEditorView biomechEditor;
		private bool contentLoaded;
		public static readonly object SyncRoot = new object();
		/// <summary>
		/// Registered read-only, so only code holding this key can set the value; everything else
		/// reads it through IsVideoOpenProperty, and it starts as false.
		/// </summary>
		private static readonly System.Windows.DependencyPropertyKey isVideoOpenPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly(StringLookup.cpr(-2113661095), typeof(bool), typeof(MainWindow2), new System.Windows.PropertyMetadata(false));
		public static readonly System.Windows.DependencyProperty IsVideoOpenProperty = isVideoOpenPropertyKey.DependencyProperty;
		/// <summary>
		/// Each command built with CreateGestureCommand is paired with one key and modifier set;
		/// combinations that share a key, such as Ctrl+C and Ctrl+Shift+C, are kept apart only by
		/// their modifiers.
		/// </summary>
		public static readonly System.Windows.Input.RoutedCommand NewProjectCommand = CreateGestureCommand(System.Windows.Input.Key.N, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand OpenProjectCommand = CreateGestureCommand(System.Windows.Input.Key.O, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand SaveProjectCommand = CreateGestureCommand(System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand ControlShiftLCommand = CreateGestureCommand(System.Windows.Input.Key.L, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		/// <summary>
		/// Commands made with the plain constructor carry no key gesture and can only be raised
		/// from code or bound elements.
		/// </summary>
		public static readonly System.Windows.Input.RoutedCommand UnboundCommand1 = new System.Windows.Input.RoutedCommand();
		public static readonly System.Windows.Input.RoutedCommand TrimRegionCommand = CreateGestureCommand(System.Windows.Input.Key.T, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand ImportCommand = CreateGestureCommand(System.Windows.Input.Key.I, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand ExportCommand = CreateGestureCommand(System.Windows.Input.Key.E, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand UnboundCommand2 = new System.Windows.Input.RoutedCommand();
		public static readonly System.Windows.Input.RoutedCommand UnboundCommand3 = new System.Windows.Input.RoutedCommand();
		public static readonly System.Windows.Input.RoutedCommand HelpCommand = CreateGestureCommand(System.Windows.Input.Key.F1, System.Windows.Input.ModifierKeys.None);
		public static readonly System.Windows.Input.RoutedCommand CopyCommand = CreateGestureCommand(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand BatchCommand = CreateGestureCommand(System.Windows.Input.Key.B, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand ControlShiftCCommand = CreateGestureCommand(System.Windows.Input.Key.C, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand UnboundCommand4 = new System.Windows.Input.RoutedCommand();
		public static readonly System.Windows.Input.RoutedCommand PasteCommand = CreateGestureCommand(System.Windows.Input.Key.V, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand ControlShiftVCommand = CreateGestureCommand(System.Windows.Input.Key.V, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand UnboundCommand5 = new System.Windows.Input.RoutedCommand();
		public static readonly System.Windows.Input.RoutedCommand UnboundCommand6 = new System.Windows.Input.RoutedCommand();
		public static readonly System.Windows.Input.RoutedCommand DuplicateCommand = CreateGestureCommand(System.Windows.Input.Key.D, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand ClearRecentCommand = CreateGestureCommand(System.Windows.Input.Key.L, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand PlayPauseCommand = CreateGestureCommand(System.Windows.Input.Key.P, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand UndoCommand = CreateGestureCommand(System.Windows.Input.Key.Z, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand RedoCommand = CreateGestureCommand(System.Windows.Input.Key.Y, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand GoToFrameCommand = CreateGestureCommand(System.Windows.Input.Key.G, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand NextCameraCommand = CreateGestureCommand(System.Windows.Input.Key.OemPeriod, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand PreviousCameraCommand = CreateGestureCommand(System.Windows.Input.Key.OemComma, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand ToggleJointsCommand = CreateGestureCommand(System.Windows.Input.Key.J, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand SelectAllBonesCommand = CreateGestureCommand(System.Windows.Input.Key.A, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand SelectAllCommand = CreateGestureCommand(System.Windows.Input.Key.A, System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand ResetViewCommand = CreateGestureCommand(System.Windows.Input.Key.R, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand ShiftUpCommand = CreateGestureCommand(System.Windows.Input.Key.Up, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand ShiftDownCommand = CreateGestureCommand(System.Windows.Input.Key.Down, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand ToggleBackgroundCommand = CreateGestureCommand(System.Windows.Input.Key.B, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand ToggleKeyframesCommand = CreateGestureCommand(System.Windows.Input.Key.K, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift);
		public static readonly System.Windows.Input.RoutedCommand ToggleKeyCommand = CreateGestureCommand(System.Windows.Input.Key.K, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand FilterCommand = CreateGestureCommand(System.Windows.Input.Key.F, System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Control);
		public static readonly System.Windows.Input.RoutedCommand UnboundCommand7 = new System.Windows.Input.RoutedCommand();
		/// <summary>
		/// Four separate recent-item lists, each with its own lookup key and size argument: 30 for
		/// files, 20 for projects and 10 for each hand's poses.
		/// </summary>
		private readonly MruCollection<ixmeDex.MruList.MruListEntry> recentFiles = new MruCollection<ixmeDex.MruList.MruListEntry>(StringLookup.cpr(-2113618211), 30);
		private readonly MruCollection<ixmeDex.MruList.MruListEntry> recentProjects = new MruCollection<ixmeDex.MruList.MruListEntry>(StringLookup.cpr(-2113618382), 20);
		private readonly MruCollection<ixmeDex.MruList.HandPoseMruListEntry> rightHandPoses = new MruCollection<ixmeDex.MruList.HandPoseMruListEntry>(StringLookup.cpr(-2113618426), 10);
		private readonly MruCollection<ixmeDex.MruList.HandPoseMruListEntry> leftHandPoses = new MruCollection<ixmeDex.MruList.HandPoseMruListEntry>(StringLookup.cpr(-2113618329), 10);
		/// <summary>
		/// InitializeComponent must run first, because every later step uses elements it sets, such
		/// as backgroundButton, buttonContextMenu and editorView.
		/// </summary>
		public MainWindow2() {
			InitializeComponent();
			// The window opens at 80 percent of the desktop work area, so a 1920 by 1040 work area
			// gives a 1536 by 832 window before the settings manager attached below applies its
			// values.
			this.Width = 0.8 * System.Windows.SystemParameters.WorkArea.Width;
			this.Height = 0.8 * System.Windows.SystemParameters.WorkArea.Height;
			keyBindingHandler = new MainWindow2.KeyBindingHandler(this);
			SubscribePressHandler();
			// A context menu is not part of the window's element tree, so it is given the window's
			// name scope to let names inside it resolve against the window's elements.
			System.Windows.NameScope.SetNameScope(buttonContextMenu, System.Windows.NameScope.GetNameScope(this));
			BindHandPoseSources();
			zensaNix.WindowSettingsManager.Attach(this, StringLookup.cpr(-2113618363));
			RestorePreviewColumnWidth();
			// The clothing panel, tabPanel2 and the capture control are all attached to the same
			// editorView instance, so they work on one shared viewport.
			clothingPanel.SetHostElement(editorView);
			tabPanel2.adfi(editorView);
			captureControl.AttachViewport(editorView);
			this.Focus();
		}
		private void SubscribePressHandler() {
			// The handler fires on each change of IsPressed, so a single click raises
			// OnViewportBackgroundChanged once on press and once on release.
			zensaNix.ControlHelper.AddPropertyValueChangedHandler(backgroundButton, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, new System.EventHandler(OnViewportBackgroundChanged));
		}
		/// <summary>
		/// Teardown handler; it tolerates a context that was never created, because mocapContext is
		/// only set in InitializeSession.
		/// </summary>
		private void ReleaseResources(object sender, System.EventArgs e) {
			if (mocapContext != null) {
				// Tracking is stopped before the context is disposed, so no tracking work is still
				// running when its resources go away.
				mocapContext.StopAllTracking();
				mocapContext.Dispose();
			}
			cytaRia.DisposableHelper.SafeDispose((object)editorView);
			// The field is passed by reference so the helper can reset it while disposing it.
			cytaRia.DisposableHelper.SafeDisposeAndClear<zensaNix.PowerManagement>(ref powerManagement);
		}
		private bool VerifyIntegrity() {
			// The returned object is unboxed to bool, so any result that is not a boxed bool
			// throws InvalidCastException.
			return (bool)ScriptResources.kke().cwx(ScriptResources.kkf(), ";`gbLUnsrd", new object[] { this });
		}
		/// <summary>
		/// Needs the native window handle to exist, because the message hook is installed on it
		/// first; the remaining steps create the context and subscribe to its events before they
		/// are used.
		/// </summary>
		private void InitializeSession(object sender, System.Windows.RoutedEventArgs e) {
			System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).AddHook(new System.Windows.Interop.HwndSourceHook(HandleWindowMessage));
			AnimationEditorView view = editorView;
			view.__nabe44f4fe027dbc497ed20bb();
			powerManagement = new zensaNix.PowerManagement(this, new System.Func<zensaNix.PowerManagement.Denies>(GetPowerDenies));
			// The context is built on the same editor view captured above, so the view and the
			// context share one viewport.
			mocapContext = new evveTix.MotionCapture.MocapContext(view, new zj(this));
			mocapContext.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnMocapPropertyChanged);
			mocapContext.Scene.CharacterArrayVisualizer.lou().PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSceneAnimationPropertyChanged);
			// Bindings in the window's markup resolve against the context from this point on.
			this.DataContext = mocapContext;
			lightDragLabel.Scene = mocapContext.Scene;
			RefreshCameraButtons();
			mocapContext.AddProjectChangedHandler(new System.EventHandler(OnProjectLoaded));
			// Hands the view a callback to the context's GoToFrame, so frame changes requested
			// from the view go through the context.
			view.__n9908b365ead94c01e7d123d5(new System.Action<int>(mocapContext.GoToFrame));
			mocapContext.Scene.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnScenePropertyChanged);
			mocapContext.LiveStatus.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnLiveStatusChanged);
			mocapContext.LiveStatus.OpenLastRecordingRequested += new System.EventHandler(OnRecordingFinished);
			RefreshModeToggles();
			// Queued on the dispatcher so RunDeferredStartup runs after the current handler and
			// the work already queued ahead of it.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(RunDeferredStartup));
		}
		/// <summary>
		/// When message 163 arrives while ResizeMode is NoResize or CanMinimize, it is marked
		/// handled so default processing is skipped; every other message passes through untouched.
		/// </summary>
		private nint HandleWindowMessage(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled) {
			if (msg == 163 && (ResizeMode == System.Windows.ResizeMode.NoResize || ResizeMode == System.Windows.ResizeMode.CanMinimize)) {
				handled = true;
			}
			return System.IntPtr.Zero;
		}
		/// <summary>
		/// Sets NoResize only when the OS version check reports Windows 8 or later; on earlier
		/// versions ResizeMode is left as it was.
		/// </summary>
		private void DisableResizeOnModernWindows() {
			if (cytaRia.OperatingSystemExtensions.IsWindows8OrHigher(System.Environment.OSVersion)) {
				ResizeMode = System.Windows.ResizeMode.NoResize;
			}
		}
		/// <summary>
		/// Queues AllowResize on the dispatcher only when resizing is currently restricted, so a
		/// window that can already resize queues nothing.
		/// </summary>
		private void ScheduleResizeRestore() {
			if (ResizeMode != System.Windows.ResizeMode.CanResize) {
				this.Dispatcher.BeginInvoke(new System.Action(AllowResize), System.Array.Empty<object>());
			}
		}
		private void RunDeferredStartup() {
			ScriptResources.kke().dcs(ScriptResources.kkf(), "AN$<YUnsrd", new object[] { this });
		}
		/// <summary>
		/// Copies the context's AppUpdateGuid into the version manager; OnMocapPropertyChanged
		/// calls this again when the matching property changes, keeping the two values aligned.
		/// </summary>
		private void AssignInstanceId() {
			cytaRia.AppVersionManager versionManager = cytaRia.ServiceLocator.GetRequiredService<cytaRia.AppVersionManager>();
			if (versionManager != null) {
				versionManager.InstanceId = mocapContext.AppUpdateGuid;
			}
		}
		/// <summary>
		/// A first run takes precedence: RunActionTwelve runs and the method returns, so
		/// RunActionTen runs only on the first run of a newer version.
		/// </summary>
		private void ShowFirstRunMessages() {
			cytaRia.AppVersionManager versionManager = cytaRia.ServiceLocator.GetRequiredService<cytaRia.AppVersionManager>();
			if (versionManager.IsFirstRun) {
				RunActionTwelve();
				return;
			}
			if (versionManager.IsFirstRunOfNewerVersion) {
				RunActionTen();
			}
		}
		/// <summary>
		/// Does nothing when abuz() returns null or empty, or when GetOpenAction finds no action
		/// for that value.
		/// </summary>
		private void RunPendingAction() {
			if (!string.IsNullOrEmpty(abuz())) {
				System.Action action = GetOpenAction(abuz());
				if (action != null) {
					try {
						action.Invoke();
					} catch (System.Exception) {
						// Any exception from the action is swallowed and only signalled with a
						// console beep, so the caller keeps running.
						System.Console.Beep();
					}
				}
			}
		}
		/// <summary>
		/// Reacts to a single property name of the animation source and ignores all others.
		/// </summary>
		private void OnSceneAnimationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (e.PropertyName == StringLookup.cpr(-2113566329)) {
				mocapContext.AnimationEditor.__n573847d3e4a11349a2712b31();
			}
		}
		/// <summary>
		/// Every branch falls through to the last call, so the animation editor call at the end
		/// runs after each property change, including names that match no branch.
		/// </summary>
		private void OnMocapPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			string propertyName = e.PropertyName;
			if (propertyName == StringLookup.cpr(-2113553492)) {
				if (mocapContext != null && mocapContext.Project != null && mocapContext.Project.mus() != null) {
					int index = 0;
					// The index counts only RadioButton items; other toolbar items, such as
					// separators, are skipped and do not advance it.
					foreach (object item in characterToolBar.Items) {
						System.Windows.Controls.RadioButton radioButton = item as System.Windows.Controls.RadioButton;
						if (radioButton == null) {
							continue;
						}
						// The postfix increment compares before counting, so with items [radio,
						// separator, radio] and SelectedCharacterIndex 1 only the second radio
						// button is checked.
						radioButton.IsChecked = index++ == mocapContext.SelectedCharacterIndex;
					}
				}
			} else if (propertyName == StringLookup.cpr(-2113539834)) {
				// The frame tracker is only updated when both nested objects exist; otherwise the
				// change is ignored.
				if (biomechEditor.absm != null && biomechEditor.absm.abvj != null) {
					biomechEditor.absm.abvj.ShowFrameTracker(mocapContext.CurrentFrame);
				}
			} else if (propertyName == StringLookup.cpr(-2113655641)) {
				// If the biomechanics tab is hidden while SecondExportTab is selected, another tab
				// is chosen so the selection does not stay on a hidden tab.
				if (mocapContext != null && mocapContext.BiomechTabVisibility != System.Windows.Visibility.Visible && mainTabControl.SelectedItem == SecondExportTab) {
					SelectTabForProjectDescriptor();
				}
			} else if (propertyName == StringLookup.cpr(-2113654532) || propertyName == StringLookup.cpr(-2113539813)) {
				// After tab states change, command availability is re-queried so menu items and
				// buttons pick up the new state without waiting for input.
				UpdateTabStates();
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			} else if (propertyName == StringLookup.cpr(-2113654713)) {
				tabPanel2.adez.IsExpanded = true;
			} else if (propertyName == StringLookup.cpr(-2113655358)) {
				AssignInstanceId();
			}
			mocapContext.AnimationEditor.__n573847d3e4a11349a2712b31();
		}
		/// <summary>
		/// One property name selects the biomechanics profile for the scene's selected bone; the
		/// other checks the camera radio button at CurrentCameraIndex in modeToolBar, which must be
		/// a RadioButton or the cast throws InvalidCastException; all other names are ignored.
		/// </summary>
		private void OnScenePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			string propertyName = e.PropertyName;
			if (!(propertyName == StringLookup.cpr(-2113600905))) {
				if (!(propertyName == StringLookup.cpr(-2113655981))) {
					return;
				}
			} else {
				biomechEditor.SelectProfileForBone(mocapContext.Scene.SelectedBone);
				return;
			}
			((System.Windows.Controls.RadioButton)modeToolBar.Items[mocapContext.Scene.CurrentCameraIndex]).IsChecked = true;
		}
		/// <summary>
		/// Only one status property updates the tab states; other status changes are ignored.
		/// </summary>
		private void OnLiveStatusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (e.PropertyName == StringLookup.cpr(-2113647714)) {
				UpdateTabStates();
			}
		}
		/// <summary>
		/// With a region of 10 to 50, a current frame of 30 jumps to 10 and calls acyt(10); at
		/// frame 10 (not strictly after the start) or at 60 (after the end) it falls back to frame
		/// 0 and calls acyr, so pressing twice goes to the region start and then to the project
		/// start.
		/// </summary>
		private void GoToRegionStart(object sender, System.Windows.RoutedEventArgs e) {
			mocapContext.StopAllTracking();
			int beginFrame = mocapContext.Project.RegionOfInterest.BeginFrame;
			if (beginFrame < mocapContext.FixedCurrentFrame && mocapContext.Project.RegionOfInterest.EndFrame >= mocapContext.FixedCurrentFrame) {
				mocapContext.FixedCurrentFrame = mocapContext.Project.RegionOfInterest.BeginFrame;
				handPoseSelector.acyt(mocapContext.Project.RegionOfInterest.BeginFrame);
				return;
			}
			mocapContext.FixedCurrentFrame = 0;
			handPoseSelector.acyr();
		}
		/// <summary>
		/// Stops tracking, then moves the fixed current frame back by one from wherever it stands.
		/// </summary>
		private void StepBackOneFrame(object sender, System.Windows.RoutedEventArgs e) {
			mocapContext.StopAllTracking();
			mocapContext.FixedCurrentFrame -= 1;
		}
		/// <summary>
		/// Pause and resume both go through PlayRegionOfInterest, with false and true respectively.
		/// </summary>
		private void PausePlayback(object sender, System.EventArgs e) {
			mocapContext.PlayRegionOfInterest(false);
		}
		private void ResumePlayback(object sender, System.EventArgs e) {
			mocapContext.PlayRegionOfInterest(true);
		}
		/// <summary>
		/// Stops tracking, then moves the fixed current frame forward by one.
		/// </summary>
		private void StepForwardOneFrame(object sender, System.Windows.RoutedEventArgs e) {
			mocapContext.StopAllTracking();
			mocapContext.FixedCurrentFrame += 1;
		}
		/// <summary>
		/// Mirrors GoToRegionStart: with a region of 10 to 50, frame 30 jumps to 50 and calls
		/// acyt(50), while frame 50 itself, or any frame outside the region, falls back to the
		/// project's last frame.
		/// </summary>
		private void GoToRegionEnd(object sender, System.Windows.RoutedEventArgs e) {
			mocapContext.StopAllTracking();
			int beginFrame = mocapContext.Project.RegionOfInterest.BeginFrame;
			if (beginFrame <= mocapContext.FixedCurrentFrame && mocapContext.Project.RegionOfInterest.EndFrame > mocapContext.FixedCurrentFrame) {
				mocapContext.FixedCurrentFrame = mocapContext.Project.RegionOfInterest.EndFrame;
				handPoseSelector.acyt(mocapContext.Project.RegionOfInterest.EndFrame);
				return;
			}
			// The last frame is FramesCount minus one because frames are counted from zero, so 100
			// frames gives frame 99.
			mocapContext.FixedCurrentFrame = mocapContext.FramesCount - 1;
			handPoseSelector.acys();
		}
		private void HaltPlayback(object sender, System.Windows.RoutedEventArgs e) {
			mocapContext.StopAllTracking();
		}
		/// <summary>
		/// Also false before InitializeSession has created the context, so commands that depend on
		/// it stay disabled until then.
		/// </summary>
		private bool IsIdle() {
			return mocapContext != null && !mocapContext.IsProcessing;
		}
		/// <summary>
		/// Short-circuits on IsIdle, so IsVideoOpen is never read while the context is null.
		/// </summary>
		private bool HasOpenVideo() {
			return IsIdle() && mocapContext.IsVideoOpen;
		}
		/// <summary>
		/// Shared CanExecute handler for commands that need both an idle context and an open video.
		/// </summary>
		private void OnVideoCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			e.CanExecute = HasOpenVideo();
		}
	}
}
