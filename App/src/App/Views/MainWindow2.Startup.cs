/*
 * Builds the main editing window and wires it to a motion-capture session that only exists once
 * the window has loaded. The constructor lays out the window and connects child panels to the
 * scene view, while the static fields define routed commands with their keyboard shortcuts.
 * OnWindowLoaded creates the session, makes it the DataContext and subscribes handlers that keep
 * tabs, toolbars and panels in step with session and scene changes. It then queues the startup
 * script behind itself on the dispatcher. Closing the window stops and disposes the session and
 * releases the scene view and power management.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System;
using zensaNix;
using cytaRia;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Threading;

namespace App.Views;

internal sealed partial class MainWindow2 : ExportWindow
{
    /// <summary>
    /// A bare object used only by reference identity, so it cannot collide with any other key.
    /// </summary>
    public static readonly object RadioStyleKey = new object();

    /// <summary>
    /// The standard Win32 message for a left double-click on the non-client area, such as the title
    /// bar.
    /// </summary>
    private const int WM_NCLBUTTONDBLCLK = 0xA3;

    /// <summary>
    /// Four separate recent-item lists, each keyed by its own resource string; the file lists are
    /// given 30 and 20 and each hand-pose list 10.
    /// </summary>
    private readonly RecentFileList<ixmeDex.MruList.MruListEntry> _mruList =
        new RecentFileList<ixmeDex.MruList.MruListEntry>(ResourceStrings4.GetString(-194584611), 30);
    private readonly RecentFileList<ixmeDex.MruList.MruListEntry> _privateMruList =
        new RecentFileList<ixmeDex.MruList.MruListEntry>(ResourceStrings4.GetString(-194584604), 20);
    private readonly RecentFileList<ixmeDex.MruList.HandPoseMruListEntry> recentHandPoses =
        new RecentFileList<ixmeDex.MruList.HandPoseMruListEntry>(ResourceStrings4.GetString(-194585080), 10);
    private readonly RecentFileList<ixmeDex.MruList.HandPoseMruListEntry> _leftHandMruList =
        new RecentFileList<ixmeDex.MruList.HandPoseMruListEntry>(ResourceStrings4.GetString(-194585065), 10);

    /// <summary>
    /// Null until OnWindowLoaded runs; the close handler and the power callback check for null,
    /// while most other handlers assume loading has finished.
    /// </summary>
    private MotionCaptureSession session;
    private readonly MainWindow2.KeyHandlers playback;
    /// <summary>
    /// Created on load, then disposed and set back to null when the window closes.
    /// </summary>
    private PowerManagement powerManagement;
    private AnimationMode animationMode;
    private bool modeLocked;
    private bool initialized;

    internal Menu mainMenu;
    internal MenuItem optionalMenuItem;
    private Separator optionalMenuSeparator;
    private Button openButton;
    private ContextMenu recentFilesContextMenu;
    private Button saveButton;
    internal Button actionButton;
    internal RadioButton ModeRadioZero;
    internal RadioButton ModeRadioOne;
    internal RadioButton ModeRadioTwo;
    internal RadioButton ModeRadioThree;
    internal RadioButton ModeRadioFour;
    internal Button resetCharacterButton;
    internal ToolBar characterToolBar;
    internal ToolBar cameraToolBar;
    internal Button toolBarButton;
    private TimelineView PosePanel;
    internal LabeledToolBarTray toolBarTray;
    private TextBox nameTextBox;
    internal ComboBox optionsComboBox;
    internal ColumnDefinition sideColumn;
    internal RowDefinition bottomRow;
    private SceneView2 sceneView;
    internal TabControl mainTabControl;
    internal TabItem sceneTab;
    internal TabContentHost sceneTabContent;
    internal TabItem trackingTab;
    internal SceneCalibrationPanel calibrationPanel;
    internal TabItem calibrationTab;
    internal SceneControlPanel sceneControlPanel;
    internal TabItem sceneControlTab;
    internal StackPanel projectButtonsPanel;
    internal CameraDragLabel cameraDragLabel;
    internal CameraRotateLabel backgroundPanel;
    internal CameraFreeViewButton cameraLabel;
    internal CameraDragHandle cameraDragHandle;
    internal DraggableLightLabel lightLabel;
    internal ToggleButton modeFiveToggle;
    private ToggleButton modeSixToggle;
    internal TabItem clothingTab;
    internal ActorClothingView clothingView;
    internal TabItem analysisTab;
    internal TrackingPanel analysisTabHost;
    internal TabItem biomechTab;
    internal VideoToolsPanel biomechTabHost;
    internal TabItem skeletonTab;
    internal TabItem RecordingTab;
    internal TabItem transferTab;
    internal MotionTransferPanel skeletonTabHost;
    internal TabItem MotionTab;
    internal BatchPanel MotionPanel;
    internal TabItem ExportTab;
    internal BonesExportPanel poseControl;

    public MainWindow2()
    {
        InitializeComponent();
        // The markup has no events on the window itself, so loading and closing are hooked here.
        Loaded += OnWindowLoaded;
        Closed += OnWindowClosed;

        // Sizes the window to 80% of the work area, so a 1920 by 1040 work area gives 1536 by 832.
        Width = 0.8 * SystemParameters.WorkArea.Width;
        Height = 0.8 * SystemParameters.WorkArea.Height;

        // Built here rather than on load because the field is readonly.
        playback = new MainWindow2.KeyHandlers(this);
        WirePlayButtonState();

        // In WPF the name scope is attached only to the root of the visual tree,
        // so it is copied to the context menu.
        NameScope.SetNameScope(recentFilesContextMenu, NameScope.GetNameScope(this));

        BindHandPoseSources();

        WindowSettingsManager.Attach(this, ResourceStrings4.GetString(-194585035));

        RestoreColumnWidth();

        // These calls need the fields that InitializeComponent fills in, and they give all three
        // panels the same scene view.
        clothingView.SetContentHost(sceneView);
        sceneControlPanel.SetViewportElement(sceneView);
        calibrationPanel.SetSceneElement(sceneView);

        // Takes keyboard focus so the window's key gestures can fire before any child control has
        // been focused.
        Focus();
    }

    /// <summary>
    /// A read-only property, so only code holding this key can set it; it defaults to false.
    /// </summary>
    private static readonly DependencyPropertyKey IsMenuBiomechEnableCheckedKey = DependencyProperty.RegisterReadOnly(
        ResourceStrings4.GetString(-194630999),
        typeof(bool),
        typeof(MainWindow2),
        new PropertyMetadata(false));

    /// <summary>
    /// Static fields initialize in textual order, so the key above must stay declared first or this
    /// line would read null.
    /// </summary>
    public static readonly DependencyProperty IsMenuBiomechEnableChecked = IsMenuBiomechEnableCheckedKey.DependencyProperty;

    /// <summary>
    /// Commands made with new RoutedCommand() have no shortcut. Several shortcuts, such as Ctrl+L
    /// and Ctrl+Shift+L, differ only by modifiers, so any change here needs checking for clashes.
    /// </summary>
    public static readonly RoutedCommand NewProjectCommand = CreateShortcutCommand(Key.N, ModifierKeys.Control);
    public static readonly RoutedCommand OpenProjectCommand = CreateShortcutCommand(Key.O, ModifierKeys.Control);
    public static readonly RoutedCommand SaveProjectCommand = CreateShortcutCommand(Key.S, ModifierKeys.Control);

    public static readonly RoutedCommand ShowLogCommand = CreateShortcutCommand(Key.L, ModifierKeys.Control|ModifierKeys.Shift);
    public static readonly RoutedCommand ResetViewCommand = new RoutedCommand();
    public static readonly RoutedCommand TrimCommand = CreateShortcutCommand(Key.T, ModifierKeys.Control);
    public static readonly RoutedCommand ImportCommand = CreateShortcutCommand(Key.I, ModifierKeys.Control);
    public static readonly RoutedCommand ExportCommand = CreateShortcutCommand(Key.E, ModifierKeys.Control);
    public static readonly RoutedCommand CloseProjectCommand= new RoutedCommand();
    public static readonly RoutedCommand RefreshCommand= new RoutedCommand();
    public static readonly RoutedCommand ShowHelpCommand = CreateShortcutCommand(Key.F1, ModifierKeys.None);
    public static readonly RoutedCommand CopyCommand = CreateShortcutCommand(Key.C, ModifierKeys.Control);
    public static readonly RoutedCommand ToggleBackgroundCommand = CreateShortcutCommand(Key.B, ModifierKeys.Control);
    public static readonly RoutedCommand CommandEditPasteMirrored = CreateShortcutCommand(Key.C, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ResetCameraCommand = new RoutedCommand();
    public static readonly RoutedCommand PasteCommand = CreateShortcutCommand(Key.V, ModifierKeys.Control);
    public static readonly RoutedCommand CommandEditPastePoseIntoOthers = CreateShortcutCommand(Key.V, ModifierKeys.Control|ModifierKeys.Shift);
    public static readonly RoutedCommand CommandEditSelectAll = new RoutedCommand();
    public static readonly RoutedCommand ClearSelectionCommand = new RoutedCommand();
    public static readonly RoutedCommand DuplicateCommand = CreateShortcutCommand(Key.D, ModifierKeys.Control);
    public static readonly RoutedCommand LoadCommand = CreateShortcutCommand(Key.L, ModifierKeys.Control);
    public static readonly RoutedCommand CommandEditShowInGraphEditor = CreateShortcutCommand(Key.P, ModifierKeys.Control);
    public static readonly RoutedCommand UndoCommand = CreateShortcutCommand(Key.Z, ModifierKeys.Control);
    public static readonly RoutedCommand RedoCommand = CreateShortcutCommand(Key.Y, ModifierKeys.Control);
    public static readonly RoutedCommand CommandCameraSingleview = CreateShortcutCommand(Key.G, ModifierKeys.Control);
    public static readonly RoutedCommand NextCameraCommand = CreateShortcutCommand(Key.OemPeriod, ModifierKeys.Control|ModifierKeys.Shift);
    public static readonly RoutedCommand ToggleLoopCommand = new RoutedCommand();
    public static readonly RoutedCommand ToggleGridCommand = new RoutedCommand();
    public static readonly RoutedCommand CommandTimelineShrink = CreateShortcutCommand(Key.OemComma, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ShowSettingsCommand = new RoutedCommand();
    public static readonly RoutedCommand ShowAboutCommand = new RoutedCommand();
    public static readonly RoutedCommand JumpToMarkerCommand = CreateShortcutCommand(Key.J, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ResetLayoutCommand = new RoutedCommand();
    public static readonly RoutedCommand SelectAllTracksCommand = CreateShortcutCommand(Key.A, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand SelectAllFramesCommand = CreateShortcutCommand(Key.A, ModifierKeys.Control);
    public static readonly RoutedCommand ReloadCommand = CreateShortcutCommand(Key.R, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ExtendRangeUpCommand = CreateShortcutCommand(Key.Up, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ExtendRangeDownCommand = CreateShortcutCommand(Key.Down, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ToggleBoneCommand = CreateShortcutCommand(Key.B, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ShowKeyframesCommand = CreateShortcutCommand(Key.K, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ToggleKeyframesCommand = CreateShortcutCommand(Key.K, ModifierKeys.Alt|ModifierKeys.Control);
    public static readonly RoutedCommand FilterCommand = CreateShortcutCommand(Key.F, ModifierKeys.Alt | ModifierKeys.Control);
    public static readonly RoutedCommand ResetFilterCommand = new RoutedCommand();
    public static readonly RoutedCommand PreviewCommand = CreateShortcutCommand(Key.P, ModifierKeys.Control | ModifierKeys.Shift);
    public static readonly RoutedCommand ShowHiddenCommand = CreateShortcutCommand(Key.H, ModifierKeys.Control | ModifierKeys.Shift);

    private void WirePlayButtonState()
    {
        // Reacts to each change of the button's pressed state, showing the scene background only
        // while the button is held, and ends any animation edit in progress.
        ControlHelper.AddPropertyValueChangedHandler(toolBarButton, ButtonBase.IsPressedProperty, new EventHandler((sender, args) =>
        {
            CharacterViewport scene = session.Scene;
            scene.ShowBackground = toolBarButton.IsPressed;
            session.AnimationEditor.End();
        }));
    }

    /// <summary>
    /// Tracking is stopped before disposal so the session is not torn down while it is still
    /// capturing.
    /// </summary>
    void OnWindowClosed(object sender, EventArgs e)
    {
        if (session != null)
        {
            session.StopTracking();
            session.Dispose();
        }

        DisposableHelper.SafeDispose(sceneView);
        // Also clears the field, so the power callback's owner is no longer reachable from the
        // window.
        DisposableHelper.SafeDisposeAndClear(ref powerManagement);
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        // The handle only has an HwndSource once the window is loaded, so the message hook is
        // attached here rather than in the constructor.
        var window = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        window.AddHook(new HwndSourceHook(HandleWindowMessage));

        ISceneController controller = sceneView;

        // The scene controller is started before the session that wraps it is constructed.
        controller.Begin();

        // The callback is asked what power states to block: nothing with no session or when idle,
        // and standby plus display-off while the session is playing or processing.
        powerManagement = new PowerManagement(this, () =>
        {
            if (session == null)
                return PowerManagement.Denies.None;
            if (!session.IsPlayingOrProcessing)
                return PowerManagement.Denies.None;
            return PowerManagement.Denies.StandBy | PowerManagement.Denies.DisplayOff;
        });

        session = new MotionCaptureSession(controller, new ProjectWizardLauncher(this));
        session.PropertyChanged += OnSessionPropertyChanged;

        // A change to one particular property of the strobe range ends any animation edit in
        // progress.
        session.Scene.CharacterArrayVisualizer.GetStrobeRange().PropertyChanged += (o, t) =>
        {
            if (t.PropertyName == ResourceStrings4.GetString(-194533804))
                session.AnimationEditor.End();
        };

        // Bindings in the markup now resolve against the session.
        DataContext = session;
        // MainApplication hands the window's session to the pipe's event forwarder on this change.
        OnChanged();
        lightLabel.scene = session.Scene;

        RefreshCameraList();

        // Runs on each project change: the new path is added to the recent list, cameras, tab and
        // mode are refreshed, and InvalidateRequerySuggested makes WPF re-ask every command's
        // CanExecute for the new project.
        session.AddProjectChanged(
            new EventHandler((o, args) =>
            {
                AddRecentFile(session.Project.ProjectPath);
                RefreshCameraList();
                SelectProjectTab();
                SelectDefaultMode();
                IsVideoOpen = session != null && session.IsVideoOpen;
                CommandManager.InvalidateRequerySuggested();
            }));

        session.AddNvArStatusChanged(new EventHandler<VersionCheckEventArgs>(ShowAiFeaturePrompt));

        // The controller's two-int callback is routed straight to the session's
        // SeekFrameAndMarker.
        controller.SetResizeCallback(new Action<int, int>(session.SeekFrameAndMarker));

        // Selected-bone changes are forwarded to the pose control. Camera changes check the
        // toolbar item at the camera index, which assumes the camera toolbar holds one RadioButton
        // per camera in index order; any other item there makes the cast throw.
        session.Scene.PropertyChanged += (o, args) =>
        {
            string propertyName = args.PropertyName;
            if (propertyName == ResourceStrings4.GetString(-194567383))
            {
                poseControl.SelectBoneInProfiles(session.Scene.SelectedBone);
            }
            else if (propertyName == ResourceStrings4.GetString(-194617785))
            {
                ((RadioButton)cameraToolBar.Items[session.Scene.CurrentCameraIndex]).IsChecked = true;
            }
        };

        session.LiveStatus.PropertyChanged += OnLiveStatusChanged;
        session.LiveStatus.OpenLastRecordingRequested += OpenLastRecording;

        // The default mode is chosen here once, and again on every project change.
        SelectDefaultMode();

        // Queued rather than called, so the startup script runs after this handler returns and all
        // subscriptions are in place.
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(RunStartupScript));
    }

    private void ShowAiFeaturePrompt(object sender, VersionCheckEventArgs e)
    {
        // ToString(3) keeps major, minor and build, giving for example 0.8.2. A missing second
        // version leaves that text null, and IsMandatory picks which of the two status strings is
        // shown.
        var installWindow = new ArSdkInstallWindow
        {
            NvARVersion = e.GetCurrentVersion().ToString(3),
            NvARVersionInstalled = e.GetLatestVersion()?.ToString(3),
            IsEnvironmentCompatibleText = e.IsMandatory()
                ? ResourceStrings4.GetString(-194584982)
                : ResourceStrings4.GetString(-194585017),
            DownloadUri = e.GetDownloadUrl()
        };
        // Modal; the choice made in the dialog is written back into the event args once it closes.
        installWindow.ShowDialog();
        e.HideAIBasedFeatures = installWindow.DoNotShow;
    }

    private IntPtr HandleWindowMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // A title-bar double-click would normally maximize or restore the window; when the window
        // cannot be resized, the message is marked handled so it never reaches default processing.
        if (msg == WM_NCLBUTTONDBLCLK &&
            (ResizeMode == ResizeMode.NoResize || ResizeMode == ResizeMode.CanMinimize))
        {
            handled = true;
        }
        // The result is zero whether or not the message was handled.
        return IntPtr.Zero;
    }

    private void DisableResizeOnWindows8()
    {
        // Removes resizing only when the extension reports Windows 8 or later; otherwise
        // ResizeMode is left unchanged.
        if (OperatingSystemExtensions.IsWindows8OrHigher(Environment.OSVersion))
            ResizeMode = ResizeMode.NoResize;
    }

    private void QueueRefresh()
    {
        // Does nothing when the window is already resizable; otherwise EnableResizing is queued to
        // run after the current dispatcher work.
        if (ResizeMode != ResizeMode.CanResize)
            Dispatcher.BeginInvoke(new Action(EnableResizing), Array.Empty<object>());
    }

    private void SyncAppUpdateId()
    {
        AppVersionManager manager = ServiceLocator.GetRequiredService<AppVersionManager>();
        // Copies the session's update GUID onto the manager, so the session must already exist.
        if (manager != null)
            manager.InstanceId = session.AppUpdateGuid;
    }

    private void HandleFirstRun()
    {
        AppVersionManager manager = ServiceLocator.GetRequiredService<AppVersionManager>();
        // A first run takes precedence and returns early, so the newer-version step is skipped;
        // when neither flag is set nothing runs.
        if (manager.IsFirstRun)
        {
            RunOperationAsync();
            return;
        }
        if (manager.IsFirstRunOfNewerVersion)
            RunDefaultOperation();
    }

    /// <summary>
    /// Runs once the window has loaded: the first-run documents, then the file the program was
    /// started with.
    /// </summary>
    private void RunStartupScript()
    {
        HandleFirstRun();
        RunPendingAction();
    }

    private void RunPendingAction()
    {
        // Does nothing when there is no base name or no action matches it. An exception thrown by
        // the action is swallowed and only signalled with a beep, so the rest of startup still
        // completes.
        if (!string.IsNullOrEmpty(GetBaseName()))
        {
            Action action = GetOpenActionForPath(GetBaseName());
            if (action != null)
            {
                try
                {
                    action();
                }
                catch (Exception)
                {
                    Console.Beep();
                }
            }
        }
    }

    /// <summary>
    /// Handles one session property per branch by name. A null name skips every branch, but the
    /// animation edit below is still ended.
    /// </summary>
    private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        string propertyName = e.PropertyName;
        if (propertyName != null)
        {
            if (propertyName == ResourceStrings4.GetString(-194529921))
            {
                if (session != null && session.Project != null && session.Project.GetCharacters() != null)
                {
                    // The index counts only RadioButtons, so other items such as separators do not
                    // shift it; with items radio, separator, radio and SelectedCharacterIndex 1,
                    // the second radio is checked.
                    int index = 0;
                    foreach (object item in characterToolBar.Items)
                    {
                        if (item is RadioButton radioButton)
                            radioButton.IsChecked = index++ == session.SelectedCharacterIndex;
                    }
                }
            }
            else if (propertyName == ResourceStrings4.GetString(-194637849))
            {
                // Moves the frame marker only when a plot window and its view model are both open.
                if (poseControl.OpenPlotWindow != null && poseControl.OpenPlotWindow.viewModel != null)
                    poseControl.OpenPlotWindow.viewModel.ShowFrameTracker(session.CurrentFrame);
            }
            else if (propertyName == ResourceStrings4.GetString(-194620291))
            {
                // When BiomechTabVisibility is anything but Visible while ExportTab is selected,
                // selection moves to the project tab.
                if (session != null && session.BiomechTabVisibility != Visibility.Visible &&
                    mainTabControl.SelectedItem == ExportTab)
                    SelectProjectTab();
            }
            else if (propertyName == ResourceStrings4.GetString(-194638326) ||
                     propertyName == ResourceStrings4.GetString(-194625264))
            {
                // Either of these two names re-evaluates tab states and all command CanExecute
                // results.
                UpdateTabStates();
                CommandManager.InvalidateRequerySuggested();
            }
            else if (propertyName == ResourceStrings4.GetString(-194625102))
            {
                sceneControlPanel.CalibrationExpander.IsExpanded = true;
            }
            else if (propertyName == ResourceStrings4.GetString(-194619942))
            {
                SyncAppUpdateId();
            }
        }

        // Runs after every notification, matched or not.
        session.AnimationEditor.End();
    }

    private void OnLiveStatusChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == ResourceStrings4.GetString(-194611795))
            UpdateTabStates();
    }

    /// <summary>
    /// Inside the region of interest, Rewind goes to its begin frame; otherwise it goes to frame 0.
    /// With a region of 100 to 200, frame 150 goes to 100, while frame 100 itself or frame 250 goes
    /// to 0, because the begin test is strict. A second press therefore reaches the start.
    /// </summary>
    void OnRewindClicked(object sender, RoutedEventArgs e)
    {
        session.StopTracking();

        if (session.Project.RegionOfInterest.BeginFrame < session.FixedCurrentFrame &&
            session.Project.RegionOfInterest.EndFrame >= session.FixedCurrentFrame)
        {
            session.FixedCurrentFrame = session.Project.RegionOfInterest.BeginFrame;
            PosePanel.ScrollToFrame(session.Project.RegionOfInterest.BeginFrame);
            return;
        }

        session.FixedCurrentFrame = 0;
        PosePanel.ScrollToLeftEnd();
    }

    void OnStepBackClicked(object sender, RoutedEventArgs e)
    {
        // Tracking is stopped first so the manual step is not overwritten by tracking.
        session.StopTracking();
        session.FixedCurrentFrame -= 1;
    }

    void OnPlaybackLoopOff(object sender, EventArgs e)
    {
        // The argument sets looping: false here, true in the handler below.
        session.Play(false);
    }

    void OnPlaybackLoopOn(object sender, EventArgs e)
    {
        session.Play(true);
    }
}
