/*
 * Sets up the main window and tears it down, and defines the window's routed commands and its
 * playback navigation handlers. The constructor sizes the window, builds the key router, shares
 * the window's name scope with the context menu, and hands the shared workspace element to three
 * panels. The Loaded handler hooks raw window messages, initializes the workspace, then creates
 * the power manager and the ActorModel document. It subscribes to the document's and scene's
 * change notifications before making the document the DataContext, and it queues the startup
 * script. The Closed handler stops and disposes the document, then the workspace and the power
 * manager.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using cytaRia;
using raltaTra;
using zensaNix;

namespace ActorSetupWizard
{
    internal sealed partial class MainWindow3 : NotifyingWindow
    {
        #region private read only fields

        /// <summary>
        /// Four separate recent-item lists, each built with its own key string and a size argument:
        /// two hold file entries and two hold hand-pose entries.
        /// </summary>
        readonly MruCollection<ixmeDex.MruList.MruListEntry> recentFiles = new MruCollection<ixmeDex.MruList.MruListEntry>("mru_list1", 30);
        readonly MruCollection<ixmeDex.MruList.MruListEntry> recentFiles2 = new MruCollection<ixmeDex.MruList.MruListEntry>("mru_list2", 20);
        readonly MruCollection<ixmeDex.MruList.HandPoseMruListEntry> recentHandPoses = new MruCollection<ixmeDex.MruList.HandPoseMruListEntry>("mru_list_hand_new", 10);
        readonly MruCollection<ixmeDex.MruList.HandPoseMruListEntry> recentHandPosesAlt = new MruCollection<ixmeDex.MruList.HandPoseMruListEntry>("mru_list_hand_old", 10);

        /// <summary>
        /// Assigned once in the constructor with this window, so it exists before any input is
        /// handled.
        /// </summary>
        private readonly KeyHandlers commandRouter;

        #endregion

        #region fields

        /// <summary>
        /// Stays null until the Loaded handler runs, so handlers that can fire earlier or during
        /// close check it for null.
        /// </summary>
        private ActorModel document;
        private PowerManagement powerManagement;
        private AnimationPreset lastInterpolationMode;
        private bool isHandlingKey;
        bool _closing;

        internal Menu MainMenu;
        internal MenuItem EditMenuItem;
        private Separator menuSeparator;
        private Button exitButton;
        private ContextMenu contextMenu;
        private Button resetButton;
        internal Button PlayButton;
        internal RadioButton DefaultModeButton;
        internal RadioButton StepModeButton;
        internal RadioButton SmoothModeButton;
        internal RadioButton HoldModeButton;
        internal RadioButton CustomModeButton;
        internal Button ResetButton;
        internal ToolBar CharacterToolBar;
        internal ToolBar CameraToolBar;
        internal Button BackgroundButton;
        private TimelineEditor timeline;
        internal OptionsPanel Options;
        private TextBox infoTextBox;
        internal ComboBox ViewComboBox;
        internal ColumnDefinition LeftColumn;
        internal RowDefinition BottomRow;
        private DropTarget workspace;
        internal TabControl MainTabs;
        internal TabItem CharacterTab;
        internal CharacterEditor CharacterView;
        internal TabItem CalibrationTab;
        internal CalibrationSettingsPanel CalibrationSettings;
        internal TabItem CameraCalibrationTab;
        internal CameraCalibrationView TimelineEditor;
        internal TabItem ViewTab;
        internal StackPanel ViewportPanel;
        internal CameraDragLabel CameraLabel;
        internal CameraDragLabel4 CameraPanel;
        internal CameraDragLabel3 MotionPanel;
        internal CameraDragLabel2 LightPanel;
        internal SceneEditor SceneView;
        internal ToggleButton ViewToggle;
        internal TabItem ImportTab;
        internal ImportPanel ImportView;
        internal TabItem MocapTab;
        internal ProjectPanel ProjectView;
        internal TabItem ClipTab;
        internal TimelineClipEditor ClipEditor;
        internal TabItem ReviewTab;
        internal TabItem SettingsTab;
        internal TabItem MotionTransferTab;
        internal MotionTransferPanel MotionTransfer;
        internal TabItem ExportTab;
        internal ExportPanel ExportView;
        internal TabItem BiomechTab;
        internal BiomechEditorView BiomechEditor;

        /// <summary>
        /// Win32 WM_NCLBUTTONDBLCLK, a left double-click in the non-client area such as the title
        /// bar, which normally toggles maximize.
        /// </summary>
        const int WmNcLButtonDblClk = 0x00A3;
        #endregion

        #region ctor

        public MainWindow3()
        {
            // Must run first: it assigns the named element fields (contextMenu, workspace,
            // ImportView and others) that the following lines use.
            InitializeComponent();
            // The initial size is 80% of the desktop work area in each direction; for example, a
            // 1920x1040 work area gives 1536x832 before any saved settings are applied.
            Width = 0.8 * SystemParameters.WorkArea.Width;
            Height = 0.8 * SystemParameters.WorkArea.Height;
            commandRouter = new KeyHandlers(this);
            SubscribeButtonPressed();
            // A ContextMenu sits outside the window's visual tree, so it gets the window's name
            // scope; without it, names declared in the window can't be resolved from inside the
            // menu.
            NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            BindHandPoseSources();
            WindowSettingsManager.Attach(this, "main_window");
            RestoreColumnWidth();
            // The same workspace element is handed to the import, camera calibration and
            // calibration settings panels, so all three present one shared content element.
            ImportView.SetContentElement(workspace);
            TimelineEditor.SetSceneElement(workspace);
            CalibrationSettings.AttachContent(workspace);
            Focus();
        }
        #endregion

        #region event handlers

        /// <summary>
        /// A plain object used as a resource key; it matches only by reference, so no string key
        /// can collide with it.
        /// </summary>
        public static readonly object StyleResourceKey = new object();

        /// <summary>
        /// The key is kept private so only this class can set the read-only value, while the public
        /// property below is what bindings read.
        /// </summary>
        static readonly DependencyPropertyKey IsVideoOpenPropertyKey = DependencyProperty.RegisterReadOnly("IsEmptyScene", typeof(bool), typeof(MainWindow3), new PropertyMetadata(false));
        public static readonly DependencyProperty IsVideoOpenProperty = IsVideoOpenPropertyKey.DependencyProperty;

        /// <summary>
        /// Commands built with CreateShortcutCommand carry a key gesture, and those built with new
        /// RoutedCommand() have none. Some gestures differ only by Shift, for example Ctrl+L opens
        /// recent and Ctrl+Shift+L loads a session, and Ctrl+C and Ctrl+Shift+C copy versus copy
        /// frames, so check the whole list before adding a gesture.
        /// </summary>
        public static readonly RoutedCommand NewProjectCommand = CreateShortcutCommand(Key.N, ModifierKeys.Control);
        public static readonly RoutedCommand FileOpenCommand = CreateShortcutCommand(Key.O, ModifierKeys.Control);
        public static readonly RoutedCommand SaveProjectCommand = CreateShortcutCommand(Key.S, ModifierKeys.Control);
        public static readonly RoutedCommand LoadSessionCommand = CreateShortcutCommand(Key.L, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ClearSelectionCommand = new RoutedCommand();
        public static readonly RoutedCommand ToggleTrackingCommand = CreateShortcutCommand(Key.T, ModifierKeys.Control);
        public static readonly RoutedCommand ShowInfoCommand = CreateShortcutCommand(Key.I, ModifierKeys.Control);
        public static readonly RoutedCommand ExportCommand = CreateShortcutCommand(Key.E, ModifierKeys.Control);
        public static readonly RoutedCommand ResetViewCommand = new RoutedCommand();
        public static readonly RoutedCommand RefreshCommand = new RoutedCommand();
        public static readonly RoutedCommand HelpCommand = CreateShortcutCommand(Key.F1, ModifierKeys.None);
        public static readonly RoutedCommand CopyCommand = CreateShortcutCommand(Key.C, ModifierKeys.Control);
        public static readonly RoutedCommand ResolveConstraintConflictsCommand = CreateShortcutCommand(Key.B, ModifierKeys.Control);
        public static readonly RoutedCommand CopyFramesCommand = CreateShortcutCommand(Key.C, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ResetLayoutCommand = new RoutedCommand();
        public static readonly RoutedCommand PasteCommand = CreateShortcutCommand(Key.V, ModifierKeys.Control);
        public static readonly RoutedCommand PasteFramesCommand = CreateShortcutCommand(Key.V, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MirrorCommand = new RoutedCommand();
        public static readonly RoutedCommand ApplyCommand = new RoutedCommand();
        public static readonly RoutedCommand DuplicateSelectionCommand = CreateShortcutCommand(Key.D, ModifierKeys.Control);
        public static readonly RoutedCommand OpenRecentCommand = CreateShortcutCommand(Key.L, ModifierKeys.Control);
        public static readonly RoutedCommand PreviewCommand = CreateShortcutCommand(Key.P, ModifierKeys.Control);
        public static readonly RoutedCommand UndoCommand = CreateShortcutCommand(Key.Z, ModifierKeys.Control);
        public static readonly RoutedCommand RedoCommand = CreateShortcutCommand(Key.Y, ModifierKeys.Control);
        public static readonly RoutedCommand GroupCommand = CreateShortcutCommand(Key.G, ModifierKeys.Control);
        public static readonly RoutedCommand NextKeyCommand = CreateShortcutCommand(Key.OemPeriod, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand RetargetCommand = new RoutedCommand();
        public static readonly RoutedCommand SmoothCommand = new RoutedCommand();
        public static readonly RoutedCommand PreviousKeyCommand = CreateShortcutCommand(Key.OemComma, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand SnapshotCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportAllCommand = new RoutedCommand();
        public static readonly RoutedCommand JumpCommand = CreateShortcutCommand(Key.J, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ScaleCommand = new RoutedCommand();
        public static readonly RoutedCommand SelectNoneCommand = CreateShortcutCommand(Key.A, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand SelectAllCommand = CreateShortcutCommand(Key.A, ModifierKeys.Control);
        public static readonly RoutedCommand ResetPoseCommand = CreateShortcutCommand(Key.R, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MoveUpCommand = CreateShortcutCommand(Key.Up, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MoveDownCommand = CreateShortcutCommand(Key.Down, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand CmdShowBackgroundImageCommand = CreateShortcutCommand(Key.B, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand CmdShowWalkingByRhythmCommand = CreateShortcutCommand(Key.K, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ClearKeysCommand = CreateShortcutCommand(Key.K, ModifierKeys.Alt | ModifierKeys.Control);
        public static readonly RoutedCommand FilterCommand = CreateShortcutCommand(Key.F, ModifierKeys.Alt | ModifierKeys.Control);
        public static readonly RoutedCommand SwapCommand = new RoutedCommand();
        public static readonly RoutedCommand PreviewAllCommand = CreateShortcutCommand(Key.P, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ToggleSelectedCharacterVisibilityCommand = CreateShortcutCommand(Key.H, ModifierKeys.Control | ModifierKeys.Shift);



        void SubscribeButtonPressed()
        {
            // Watches IsPressed on the background button rather than its Click event, so
            // OnBackgroundToggled runs on each change of the pressed state.
            ControlHelper.AddPropertyValueChangedHandler(BackgroundButton, ButtonBase.IsPressedProperty, new EventHandler(OnBackgroundToggled));
        }

        void OnWindowClosed(object sender, EventArgs e)
        {
            if (document != null)
            {
                // Playback is stopped before disposal so the document is no longer advancing
                // frames when it is torn down.
                document.StopPlayback();
                document.Dispose();
            }

            DisposableHelper.SafeDispose(workspace);

            // Takes the field by ref, so the helper can reset it as well as dispose it.
            DisposableHelper.SafeDisposeAndClear(ref powerManagement);
        }

        void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists only once the window has a native source, which is why the
            // message hook is added here and not in the constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(new HwndSourceHook(HandleWindowMessage));

            AppWorkspace appWorkspace = workspace;
            // The workspace is initialized before the document is constructed, because the
            // ActorModel receives it.
            appWorkspace.Initialize();

            powerManagement = new PowerManagement(this, new Func<PowerManagement.Denies>(GetPowerDenies));

            document = new ActorModel(appWorkspace, new WindowAdapter(this));

            document.PropertyChanged += new PropertyChangedEventHandler(
                                        (sender2,
                                         e2) =>
                {
                    // Each case reacts to one property name. Names not listed fall through to the
                    // cache update after the switch.
                    switch (e2.PropertyName)
                    {
                        case "HasProject":
                            if (document != null && document.Project != null && document.Project.GetCameraSet() != null)
                            {
                                // Counts only RadioButton items, so separators and other items
                                // don't shift the index. For example, with items [radio,
                                // separator, radio] and SelectedCharacterIndex 1, only the second
                                // radio button is checked.
                                int index = 0;
                                foreach (var obj in CharacterToolBar.Items)
                                {
                                    var rb = obj as RadioButton;
                                    if (rb != null)
                                    {
                                        rb.IsChecked = index++ == document.SelectedCharacterIndex;
                                    }
                                }
                            }

                            break;

                        case "CurrentFrame":
                            // The metrics window and its editor may not exist, so the frame is
                            // forwarded only when both are present.
                            if (BiomechEditor.MetricsWindow != null && BiomechEditor.MetricsWindow.Editor != null)
                            {
                                BiomechEditor.MetricsWindow.Editor.ShowFrameTracker(document.CurrentFrame);
                            }

                            break;

                        case "BiomechTabVisibility":

                            // If the biomech tab is hidden while it is the selected tab, the
                            // selection moves to the project tab instead of staying on a hidden
                            // tab.
                            if (document != null && document.BiomechTabVisibility != Visibility.Visible && MainTabs.SelectedItem == (object)BiomechTab)
                            {
                                SelectProjectTab();
                            }

                            break;
                        case "IsWaitingForInputFrames":
                        case "IsPlaying":
                            UpdateTabsEnabled();
                            // Makes WPF re-evaluate CanExecute for all commands, so buttons bound
                            // to commands enable or disable as soon as playing or waiting for
                            // input changes.
                            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                            break;
                        case "PointCominging":
                            TimelineEditor.CalibrationExpander.IsExpanded = true;
                            break;
                        case "AppUpdateGuid":
                            SetAppInstanceId();
                            break;
                    }

                    // Runs after every document property change, whatever the name, not just after
                    // the cases above.
                    document.AnimationEditor.EditCharAnim_UpdateCharAnimCache();
                });

            document.Scene.CharacterArrayVisualizer.GetNotifier().PropertyChanged += new PropertyChangedEventHandler(
                                        (sender3,
                                         e3) =>
                {
                    if (e3.PropertyName == "CharacterArrayChangeTrigger")
                    {
                        // Here the cache is refreshed only for the character-array trigger; other
                        // notifier properties are ignored.
                        this.document.AnimationEditor.EditCharAnim_UpdateCharAnimCache();
                    }
                }
                 );

            // Set after the subscriptions above, so changes raised once bindings attach are
            // already handled.
            this.DataContext = document;

            SceneView.Scene = document.Scene;
            RefreshView();
            document.AddProjectLoadedHandler(new EventHandler(OnProjectLoaded));
            document.AddAiFeatureRequestedHandler(new EventHandler<AiEventArgs>(OnAiFeatureRequested));
            // The workspace reports a selected index back to the document through SelectIndex.
            appWorkspace.SetIndexHandler(new Action<int>(document.SelectIndex));
            document.Scene.PropertyChanged += OnScenePropertyChanged;
            document.LiveStatus.PropertyChanged += OnLiveStatusChanged;
            document.LiveStatus.OpenLastRecordingRequested += OnRecordingFinished;
            SelectVideoMode();
            // Queued rather than called, so the startup script runs after this Loaded handler
            // returns and the window has finished its first pass.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(RunStartupScript));
        }

        void OnAiFeatureRequested(object sender, AiEventArgs e)
        {
            // Versions are shown with three components (major.minor.build). The installed version
            // may be null, which leaves that text empty.
            var dialog = new AiFeaturesDialog
            {
                NvARVersion = e.GetNvARVersion().ToString(3),
                NvARVersionInstalled = e.GetNvARMinVersionInstalled()?.ToString(3),
                IsEnvironmentCompatibleText = e.GetIsEnvironmentCompatible() ? "successfully installed" : "NOT installed",
                DownloadUri = e.GetDownloadUri(),
            };
            // The dialog is modal; its DoNotShow choice is written back into the event args so the
            // code raising the event can read it once this handler returns.
            dialog.ShowDialog();
            e.HideAIBasedFeatures = dialog.DoNotShow;
        }

        IntPtr HandleWindowMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WmNcLButtonDblClk:

                    // When the window can't be resized, marking the message handled stops the
                    // title-bar double-click from maximizing or restoring it. The message passes
                    // through in every other case.
                    if (ResizeMode == ResizeMode.NoResize || ResizeMode == ResizeMode.CanMinimize)
                    {
                        handled = true;
                    }

                    break;
            }

            // Always returns zero; only the handled flag decides whether WPF keeps processing the
            // message.
            return IntPtr.Zero;
        }

        void ApplyFixedResizeMode()
        {
            // The fixed resize mode is applied only on Windows 8 or later. Earlier systems keep
            // the current mode.
            if (OperatingSystemExtensions.IsWindows8OrHigher(Environment.OSVersion))
            {
                ResizeMode = ResizeMode.NoResize;
            }
        }

        void ScheduleDeferredInit()
        {
            // EnableResize is queued on the dispatcher, so it runs after the current work only
            // when the window isn't already resizable.
            if (ResizeMode != ResizeMode.CanResize)
            {
                Dispatcher.BeginInvoke(new Action(EnableResize));
            }
        }

        void SetAppInstanceId()
        {
            var appVersionManager = ServiceLocator.GetRequiredService<AppVersionManager>();
            if (appVersionManager != null)
            {
                appVersionManager.InstanceId = document.AppUpdateGuid;
            }
        }

        /// <summary>
        /// A first-ever run opens the template and a first run after an update opens tutorial A;
        /// the two are exclusive, and other runs do nothing.
        /// </summary>
        void CheckFirstRun()
        {
            var appVersionManager = ServiceLocator.GetRequiredService<AppVersionManager>();
            if (appVersionManager.IsFirstRun)
            {
                OnOpenTemplateClick();
            }
            else if (appVersionManager.IsFirstRunOfNewerVersion)
            {
                OnOpenTutorialAClick();
            }
        }

        void RunPendingAction()
        {
            // Nothing runs when the status text is null or empty, or when no drop action matches
            // it.
            if (!string.IsNullOrEmpty(GetStatusText()))
            {
                var handler = GetDropAction(GetStatusText());
                if (handler != null)
                {
                    try
                    {
                        handler();
                    }
                    catch (Exception)
                    {
                        // Any exception from the action is caught and answered only with a beep,
                        // so a failing action never propagates out of this method.
                        Console.Beep();
                    }
                }
            }
        }

        void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedBone":
                    // Keeps the biomech editor's bone list in step with the scene's selected bone.
                    BiomechEditor.SelectBoneInList(document.Scene.SelectedBone);
                    break;
                case "CurrentCameraIndex":
                    ((RadioButton)CameraToolBar.Items[document.Scene.CurrentCameraIndex]).IsChecked = true;
                    break;
            }
        }

        void OnLiveStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RecordingSessions")
            {
                // Recording sessions affect which tabs are enabled, so the same refresh used for
                // playing state runs here.
                UpdateTabsEnabled();
            }
        }

        void OnSeekRegionStart(object sender, RoutedEventArgs e)
        {
            document.StopPlayback();
            // Jumps to the region start only when the frame is after it and within the region. For
            // example, with region 10..50, frame 30 goes to 10, while frame 10 (already at the
            // start) or frame 60 goes to frame 0.
            if (document.Project.RegionOfInterest.BeginFrame < document.FixedCurrentFrame && document.Project.RegionOfInterest.EndFrame >= document.FixedCurrentFrame)
            {
                document.FixedCurrentFrame = document.Project.RegionOfInterest.BeginFrame;
                timeline.ScrollToFrame(document.Project.RegionOfInterest.BeginFrame);
            }
            else
            {
                document.FixedCurrentFrame = 0;
                timeline.ScrollToStart();
            }
        }

        void OnStepBackward(object sender, RoutedEventArgs e)
        {
            document.StopPlayback();
            // Moves exactly one frame back.
            document.FixedCurrentFrame -= 1;
        }

        void OnDisableEar(object sender, EventArgs e)
        {
            // The enable and disable handlers share one document call and differ only in the flag.
            document.SetEarEnabled(false);
        }

        void OnEnableEar(object sender, EventArgs e)
        {
            document.SetEarEnabled(true);
        }

        void OnStepForward(object sender, RoutedEventArgs e)
        {
            document.StopPlayback();
            // Moves exactly one frame forward.
            document.FixedCurrentFrame += 1;
        }

        void OnSeekRegionEnd(object sender, RoutedEventArgs e)
        {
            document.StopPlayback();
            // Mirrors the start seek: with region 10..50, frame 30 goes to 50, while frame 50 or
            // frame 5 goes to the last frame, FramesCount - 1.
            if (document.Project.RegionOfInterest.BeginFrame <= document.FixedCurrentFrame && document.Project.RegionOfInterest.EndFrame > document.FixedCurrentFrame)
            {
                document.FixedCurrentFrame = document.Project.RegionOfInterest.EndFrame;
                timeline.ScrollToFrame(document.Project.RegionOfInterest.EndFrame);
            }
            else
            {
                document.FixedCurrentFrame = document.FramesCount - 1;
                timeline.ScrollToEnd();
            }
        }

        void OnStopPlayback(object sender, RoutedEventArgs e)
        {
            // Only stops playback; the current frame is left where it is.
            document.StopPlayback();
        }
        #endregion

    }
}
