/*
 * Main editor window that wires named controls, keyboard commands and panels to a MocapContext
 * that is created only once the window has loaded. The constructor sizes the window, hooks the
 * step button, shares the name scope with the context menu, restores layout and hands the same
 * scene context to three panels. The Loaded handler adds a native message hook, builds power
 * management and the MocapContext, then routes context, scene and live-status property changes to
 * toolbar selection, tab visibility and panel updates. Playback buttons cancel playing or
 * processing before moving the current frame, and the Closed handler cancels and disposes the
 * context before releasing the scene and power objects.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

using cytaRia;
using evveTix.MotionCapture;
using ixmeDex.MruList;
using zensaNix;


namespace App.CameraControls
{
    internal sealed partial class MainWindow : StudioWindowBase, IComponentConnector
    {
        /// <summary>
        /// Null until HandleWindowLoaded runs, so every handler that may fire earlier (Closed,
        /// IsIdle, the power lambda) checks it first.
        /// </summary>
        private MocapContext mocapContext;
        private readonly ShortcutHandler windowCommandBinder;
        private PowerManagement powerManagement;
        private UiState selectedMode;
        private bool isUpdating;
        internal Menu menu;
        internal MenuItem menuItem;
        private Separator menuSeparator;
        private Button processingIndicatorGo;
        private ContextMenu contextMenu;
        private Button pinButton;
        internal Button processingIndicatorStop;
        internal RadioButton playerHandCamera;
        internal RadioButton playerHundredCameraB;
        internal RadioButton playerHundredCameraT;
        internal RadioButton playerLeftCamera;
        internal RadioButton playerRightCamera;
        internal Button playerThumbScaleDecrease;
        internal ToolBar playerCharacterMenu;
        internal ToolBar playerCameraMenu;
        internal Button playerStepButton;
        private FrameNavigator playerControlsFrame;
        internal LabelledToolBarTray viewport;
        private TextBox textPleaseConnect;
        internal ComboBox novaDevices;
        internal ColumnDefinition tracksTabItemNovaTimer;
        internal RowDefinition tracksAfterNovaRowDefinition;
        private SceneContext sceneContext;
        internal TabControl MainTabs;
        internal TabItem modelTab;
        internal ModelTabContent modelTabContent;
        internal TabItem syncTab;
        internal PoseTabContent poseTabContent;
        internal TabItem hierarchyTab;
        internal HierarchyPanel EditorPanel;
        internal TabItem FileTab;
        internal StackPanel timelineStack;
        internal TimelinePanel ViewportPanel;
        internal CameraPanel SkeletonPanel;
        internal LightPanel MotionPanel;
        internal MarkerPanel TimelinePanel;
        internal SceneView sceneView;
        internal ToggleButton AnimationToggle;
        internal TabItem AnalysisTab;
        internal MotionTabPanel MotionPanel2;
        internal TabItem lightTab;
        internal BonePanel SummaryPanel;
        internal TabItem boneTab;
        internal TabItem CalibrationTab;
        internal TabItem ExportTab;
        internal LightSettingsPanel TimelinePanel2;
        internal TabItem TrackTab;
        internal BatchPanel TrackPanel;
        internal TabItem biomechanicsTabItem;
        internal BiomechanicsPanel biomechanicsPanel;
        private bool contentLoaded;
        /// <summary>
        /// Recently used lists, each keyed by a string-table name and capped at a fixed size: 30
        /// recent files, 20 cloud projects, and 10 entries in each hand pose list.
        /// </summary>
        private readonly BoundedList<MruListEntry> recentFiles = new BoundedList<MruListEntry>(StringTable.Get(563285883), 30);
        private readonly BoundedList<MruListEntry> CloudProjectMru = new BoundedList<MruListEntry>(StringTable.Get(563285824), 20);
        private readonly BoundedList<HandPoseMruListEntry> HandPoseMru = new BoundedList<HandPoseMruListEntry>(StringTable.Get(563285844), 10);
        private readonly BoundedList<HandPoseMruListEntry> TempHandPoseMru = new BoundedList<HandPoseMruListEntry>(StringTable.Get(563285813), 10);

        public MainWindow()
        {
            // Must run first: the fields used below, such as playerStepButton, contextMenu and the
            // panels, are only assigned by the generated component loader.
            InitializeComponent();
            // Starts at 80% of the desktop work area in each direction, for example 1536 by 824 on
            // a 1920 by 1030 work area; saved settings attached below may then change it.
            this.Width = 0.8 * System.Windows.SystemParameters.WorkArea.Width;
            this.Height = 0.8 * System.Windows.SystemParameters.WorkArea.Height;
            windowCommandBinder = new ShortcutHandler(this);
            BindPlayButtonState();
            System.Windows.NameScope.SetNameScope(contextMenu, System.Windows.NameScope.GetNameScope(this)); //needed for templates to work
            handPlayerHandSettingsCommandMenuItem_MakeMenuItemsFromHandDatabase();
            WindowSettingsManager.Attach(this, StringTable.Get(563285779));
            RestoreColumnWidth();
            // The motion, hierarchy and pose panels all receive the same sceneContext instance, so
            // their selection and editing act on one shared scene.
            MotionPanel2.AttachSceneContext(sceneContext);
            EditorPanel.AttachSceneContext(sceneContext);
            poseTabContent.AttachSceneContext(sceneContext);
            this.Focus();
        }

        public static readonly object RadioStyleKey = new object();

        /// <summary>
        /// Read-only dependency property: only code holding this private key can set IsBusy, while
        /// bindings can read it through IsBusyProperty; the default is false.
        /// </summary>
        private static readonly DependencyPropertyKey isBusyPropertyKey = DependencyProperty.RegisterReadOnly(StringTable.Get(563324561), typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty IsBusyProperty = isBusyPropertyKey.DependencyProperty;

        /// <summary>
        /// Commands built with CreateCommand carry a key and modifier gesture; commands built with
        /// a plain RoutedCommand have no shortcut and are reached only through menus or buttons.
        /// Several keys are reused with Shift to get a second command, such as Ctrl+L for Lock and
        /// Ctrl+Shift+L for LoadLast.
        /// </summary>
        public static readonly RoutedCommand NewCommand = CreateCommand(Key.N, ModifierKeys.Control);
        public static readonly RoutedCommand OpenCommand = CreateCommand(Key.O, ModifierKeys.Control);
        public static readonly RoutedCommand SaveCommand = CreateCommand(Key.S, ModifierKeys.Control);
        public static readonly RoutedCommand LoadLastCommand = CreateCommand(Key.L, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand RefreshCommand = new RoutedCommand();
        public static readonly RoutedCommand ToggleTimelineCommand = CreateCommand(Key.T, ModifierKeys.Control);

        public static readonly RoutedCommand ImportCommand = CreateCommand(Key.I, ModifierKeys.Control);

        public static readonly RoutedCommand ExportCommand = CreateCommand(Key.E, ModifierKeys.Control);

        public static readonly RoutedCommand ResetCommand = new RoutedCommand();
        public static readonly RoutedCommand RenameCommand = new RoutedCommand();
        public static readonly RoutedCommand HelpCommand = CreateCommand(Key.F1, ModifierKeys.None);
        public static readonly RoutedCommand CopyCommand = CreateCommand(Key.C, ModifierKeys.Control);
        public static readonly RoutedCommand BrowseCommand = CreateCommand(Key.B, ModifierKeys.Control);
        public static readonly RoutedCommand CopyPoseCommand = CreateCommand(Key.C, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand SupportPageCommand = new RoutedCommand();
        public static readonly RoutedCommand PasteCommand = CreateCommand(Key.V, ModifierKeys.Control);
        public static readonly RoutedCommand PasteSpecialCommand = CreateCommand(Key.V, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MirrorCommand = new RoutedCommand();
        public static readonly RoutedCommand SplitCommand = new RoutedCommand();

        public static readonly RoutedCommand DuplicateCommand = CreateCommand(Key.D, ModifierKeys.Control);
        public static readonly RoutedCommand LockCommand = CreateCommand(Key.L, ModifierKeys.Control);
        public static readonly RoutedCommand PlayCommand = CreateCommand(Key.P, ModifierKeys.Control);

        public static readonly RoutedCommand UndoCommand = CreateCommand(Key.Z, ModifierKeys.Control);
        public static readonly RoutedCommand RedoCommand = CreateCommand(Key.Y, ModifierKeys.Control);
        public static readonly RoutedCommand GoToFrameCommand = CreateCommand(Key.G, ModifierKeys.Control);
        public static readonly RoutedCommand NextKeyCommand = CreateCommand(Key.OemPeriod, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand PreviousKeyCommand = CreateCommand(Key.OemComma, ModifierKeys.Control | ModifierKeys.Shift);


        public static readonly RoutedCommand JumpCommand = CreateCommand(Key.J, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand AlignCommand = CreateCommand(Key.A, ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand SelectAllCommand = CreateCommand(Key.A, ModifierKeys.Control);
        public static readonly RoutedCommand RenderCommand = CreateCommand(Key.R, ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand MoveUpCommand = CreateCommand(Key.Up, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MoveDownCommand = CreateCommand(Key.Down, ModifierKeys.Control | ModifierKeys.Shift);


        public static readonly RoutedCommand BakeCommand = CreateCommand(Key.B, ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand KeyframeCommand = CreateCommand(Key.K, ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand ClearKeyframesCommand = CreateCommand(Key.K, ModifierKeys.Alt | ModifierKeys.Control);

        public static readonly RoutedCommand FindCommand = CreateCommand(Key.F, ModifierKeys.Alt | ModifierKeys.Control);

        public static readonly RoutedCommand ResetViewCommand = new RoutedCommand();

        private void BindPlayButtonState()
        {
            // Listens for changes to the step button's IsPressed value rather than its Click
            // event, so GoButtonChanged runs both when the button goes down and when it comes back
            // up.
            ControlHelper.AddPropertyValueChangedHandler(playerStepButton, ButtonBase.IsPressedProperty, new EventHandler(GoButtonChanged));
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Playing or processing is cancelled before Dispose so the context is not torn down
            // while a run is still active.
            if (mocapContext != null)
            {
                mocapContext.CancelPlayingOrProcessing();
                mocapContext.Dispose();
            }

            DisposableHelper.SafeDispose(sceneContext);
            // Takes the field by reference so the helper can clear it as well as dispose it.
            DisposableHelper.SafeDisposeAndClear(ref powerManagement);
        }

        private bool IsFeatureEnabled()
        {
            // Runs a function from the embedded script through the script engine, passing this
            // window as its only argument, and casts the result to bool.
            return (bool)EmbeddedResources.GetScriptEngine().Evaluate(
                    EmbeddedResources.GetScriptStream(),
                    "WpfInterop.IsDisplayScaleHost", new object[] { this });
        }

        private void HandleWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The window handle only exists once the window has loaded, which is why the native
            // message hook is added here and not in the constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(HandleNativeMessage);

            SceneEditor editor = sceneContext;
            editor.Reset();
            // The lambda reads mocapContext each time it is evaluated, so it reports no
            // restriction until the context is created on the next line; afterwards it blocks
            // system and display sleep while the context is playing or processing.
            powerManagement = new PowerManagement(this, () => mocapContext != null && mocapContext.IsPlayingOrProcessing
                                                               ? PowerManagement.Denies.System | PowerManagement.Denies.Display
                                                               : PowerManagement.Denies.None);
            mocapContext = new MocapContext(editor, new WindowHost(this));
            // One handler dispatches on the changed property name; whichever branch runs,
            // UpdateDelayedMarkersCount is called at the end for every notification.
            this.mocapContext.PropertyChanged += delegate(object sender1, PropertyChangedEventArgs e1)
            {
                string propertyName = e1.PropertyName;
                if (propertyName == StringTable.Get(563219044))
                {
                    if (mocapContext != null && mocapContext.Project != null && mocapContext.Project.GetScene() != null)
                    {
                        // The counter advances only for RadioButton items, so other items in the
                        // toolbar do not shift the match: with items [radio, separator, radio] and
                        // SelectedCharacterIndex 1, the second radio is checked and the first
                        // cleared.
                        int i = 0;
                        foreach (var item in playerCharacterMenu.Items)
                        {
                            var radioButton = item as RadioButton;
                            if (radioButton != null)
                                radioButton.IsChecked = i++ == mocapContext.SelectedCharacterIndex;
                        }
                    }
                }
                else if (propertyName == StringTable.Get(563232974))
                {
                    if (biomechanicsPanel.plotWindow != null &&
                        biomechanicsPanel.plotWindow.FrameTracker != null)
                    {
                        biomechanicsPanel.plotWindow.FrameTracker.ShowFrameTracker(mocapContext.CurrentFrame);
                    }
                }
                else if (propertyName == StringTable.Get(563322223))
                {
                    // When the biomechanics tab is hidden while it is the selected tab, the
                    // selection moves to the project tab so the hidden tab is not left showing.
                    if (mocapContext != null && mocapContext.BiomechTabVisibility != Visibility.Visible && MainTabs.SelectedItem == biomechanicsTabItem)
                    {
                        SelectProjectTab();
                    }
                }
                else if (propertyName == StringTable.Get(563314996) || propertyName == StringTable.Get(563232979))
                {
                    UpdateTabVisibility();
                    // Asks WPF to re-run CanExecute on all commands, because the tab and mode
                    // changes here can enable or disable them.
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
                else if (propertyName == StringTable.Get(563315087))
                {
                    EditorPanel.doRemote.IsExpanded = true;
                }
                else if (propertyName == StringTable.Get(563321866))
                {
                    ConfigureUpdateUri();
                }
                mocapContext.AnimationEditor.UpdateDelayedMarkersCount();
            };
            this.mocapContext.Scene.CharacterArrayVisualizer.GetModel().PropertyChanged += OnAnimationEditorPropertyChanged;

            // Handlers are subscribed before DataContext is set, so changes raised while bindings
            // first attach are already handled.
            this.DataContext = mocapContext;
            this.sceneView.Scene = mocapContext.Scene;
            RefreshSceneViews();
            mocapContext.AfterFirstRun(new EventHandler(OnProjectLoaded));
            editor.WithChangeScale(new Action<int>(mocapContext.OnScaleLevelChanged));
            mocapContext.Scene.PropertyChanged += OnScenePropertyChanged;
            mocapContext.LiveStatus.PropertyChanged += OnLiveStatusChanged;
            mocapContext.LiveStatus.OpenLastRecordingRequested += OnRecordingCompleted;
            SelectDefaultMode();
            // Queued on the dispatcher rather than called directly, so the startup script runs
            // after the Loaded handler has returned and the layout it set up is in place.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(RunStartupScript));
        }

        private IntPtr HandleNativeMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For message id 0x00A3, when the window is set to NoResize or CanMinimize, the
            // message is marked handled so default window processing does not act on it; all other
            // messages pass through unchanged.
            if (msg == 0x00A3 && (this.ResizeMode == ResizeMode.NoResize || this.ResizeMode == ResizeMode.CanMinimize))
                handled = true;

            return IntPtr.Zero;
        }

        private void LockResizeOnWindows8()
        {
            // The resize lock is applied only when the OS version check reports Windows 8 or
            // higher.
            if (System.Environment.OSVersion.IsWindows8OrHigher())
            {
                ResizeMode = ResizeMode.NoResize;
            }
        }

        private void RefreshResizeMode()
        {
            // Any mode other than CanResize queues DoShowOptionalElements on the dispatcher
            // instead of running it at once.
            if (ResizeMode != ResizeMode.CanResize)
                Dispatcher.BeginInvoke(new Action(DoShowOptionalElements));
        }

        private void RunStartupScript()
        {
            ScriptRunner runner = EmbeddedResources.GetScriptEngine();
            // Runs the named entry of the embedded script with this window as its argument.
            runner.Run(EmbeddedResources.GetScriptStream(), "K>0];7n,p8", new object[] { this });
        }

        private void ConfigureUpdateUri()
        {
            var app = ServiceLocator.GetRequiredService<AppVersionManager>();
            // The URI is built by joining a table string, the running version, a second table
            // string and the context's AppUpdateGuid; this reads mocapContext, so it relies on the
            // context already existing.
            if (null != app)
            {
                app.CheckForUpdateUri = new Uri(StringTable.Get(563285989)
                                       + app.ExecutingVersion.ToString() + StringTable.Get(563285941) + mocapContext.AppUpdateGuid);
            }
        }

        private void ShowFirstRunDialogs()
        {
            var app = ServiceLocator.GetRequiredService<AppVersionManager>();
            // A first run shows only the first-run information and returns, so the newer-version
            // information is never shown on the same start.
            if (app.IsFirstRun)
            {
                ShowFirstRunInformation();
                return;
            }
            if (app.IsFirstRunOfNewerVersion)
            {
                ShowNewerVersionInformation();
            }
        }

        private void RunPendingAction()
        {
            // Nothing happens when there is no startup error text or when no action is mapped to
            // it.
            if (!string.IsNullOrEmpty(GetStartupError()))
            {
                var action = GetErrorAction(GetStartupError());
                if (action != null)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                        // Any exception from the action is swallowed and signalled only by a beep,
                        // so startup continues.
                        Console.Beep();
                    }
                }
            }
        }

        private void OnAnimationEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only one property of the character visualizer model updates the delayed marker
            // count; other changes are ignored.
            if (e.PropertyName == StringTable.Get(563230799))
            {
                mocapContext.AnimationEditor.UpdateDelayedMarkersCount();
            }
        }

        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            // A null property name is ignored, so general change notifications trigger neither
            // branch below.
            if (propertyName == null)
                return;

            if (propertyName == StringTable.Get(563262399))
            {
                // Keeps the biomechanics panel's bone selection matched to the scene's selected
                // bone.
                this.biomechanicsPanel.SelectBoneItem(mocapContext.Scene.SelectedBone);
            }
            else if (propertyName == StringTable.Get(563321499))
            {
                ((RadioButton)playerCameraMenu.Items[mocapContext.Scene.CurrentCameraIndex]).IsChecked = true;
            }
        }

        /// <summary>
        /// Only one live-status property leads to a tab visibility update; other changes are
        /// ignored.
        /// </summary>
        private void OnLiveStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringTable.Get(563346006))
            {
                UpdateTabVisibility();
            }
        }

        private void SeekToRegionStart(object sender, RoutedEventArgs e)
        {
            // Every transport handler cancels playing or processing first, so a frame change is
            // not made while a run is still moving the frame.
            mocapContext.CancelPlayingOrProcessing();
            // Jumps to the region start only when the current frame is strictly after BeginFrame
            // and not past EndFrame; otherwise it goes to frame 0. With a region of 10 to 50,
            // frame 30 goes to 10, but frame 10 or frame 60 goes to 0, so a second press from the
            // region start reaches the start of the clip.
            if (mocapContext.Project.RegionOfInterest.BeginFrame < mocapContext.FixedCurrentFrame &&
                mocapContext.Project.RegionOfInterest.EndFrame >= mocapContext.FixedCurrentFrame)
            {
                mocapContext.FixedCurrentFrame = mocapContext.Project.RegionOfInterest.BeginFrame;
                playerControlsFrame.ScrollToFrame(mocapContext.Project.RegionOfInterest.BeginFrame);
                return;
            }
            mocapContext.FixedCurrentFrame = 0;
            playerControlsFrame.ScrollToStart();
        }

        private void StepBackFrame(object sender, RoutedEventArgs e)
        {
            mocapContext.CancelPlayingOrProcessing();
            mocapContext.FixedCurrentFrame--;
        }

        private void DisableLooping(object sender, EventArgs e)
        {
            mocapContext.SetLooping(false);
        }

        private void EnableLooping(object sender, EventArgs e)
        {
            mocapContext.SetLooping(true);
        }

        private void StepForwardFrame(object sender, RoutedEventArgs e)
        {
            mocapContext.CancelPlayingOrProcessing();
            // Both step handlers change FixedCurrentFrame by exactly one frame in either
            // direction.
            mocapContext.FixedCurrentFrame++;
        }

        private void SeekToRegionEnd(object sender, RoutedEventArgs e)
        {
            mocapContext.CancelPlayingOrProcessing();
            // Mirrors SeekToRegionStart: jumps to EndFrame only when the current frame is at or
            // after BeginFrame and strictly before EndFrame, otherwise to the last frame. With a
            // region of 10 to 50 in a 100-frame clip, frame 30 goes to 50, while frame 50 goes to
            // 99.
            if (mocapContext.Project.RegionOfInterest.BeginFrame <= mocapContext.FixedCurrentFrame &&
                mocapContext.Project.RegionOfInterest.EndFrame > mocapContext.FixedCurrentFrame)
            {
                mocapContext.FixedCurrentFrame = mocapContext.Project.RegionOfInterest.EndFrame;
                playerControlsFrame.ScrollToFrame(mocapContext.Project.RegionOfInterest.EndFrame);
                return;
            }
            mocapContext.FixedCurrentFrame = mocapContext.FramesCount - 1;
            playerControlsFrame.ScrollToEnd();
        }

        private void ResetPlayback(object sender, RoutedEventArgs e)
        {
            mocapContext.CancelPlayingOrProcessing();
        }

        /// <summary>
        /// Returns false before the context exists and while it is processing, so anything gated on
        /// it stays unavailable until Loaded has run.
        /// </summary>
        private bool IsIdle()
        {
            return mocapContext != null && !mocapContext.IsProcessing;
        }
    }
}
