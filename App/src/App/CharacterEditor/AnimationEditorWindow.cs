/*
 * Builds the main window of a character animation editor. The constructor sizes the window to 80%
 * of the screen work area, creates the shortcut handlers and hands the one sceneView to the actor,
 * camera-setup and calibration panels. OnLoaded runs once the window handle exists: it hooks
 * window messages, creates the CalibrationViewModel document on that scene view and subscribes to
 * change events from the document, its scene and its live status. Those events check toolbar radio
 * buttons, switch tabs, refresh tab availability and requery command state. Until OnLoaded runs,
 * document is null, which is why IsIdle and OnUnloaded check it; OnUnloaded calls pnb and then
 * disposes the document, the scene view and power management.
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
using zensaNix;

namespace App.CharacterEditor
{
    internal sealed partial class AnimationEditorWindow : StudioWindowBase, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Null until OnLoaded creates it. It becomes the window's DataContext, and nearly every
        /// handler below reads it.
        /// </summary>
        private CalibrationViewModel document;
        /// <summary>
        /// Created once in the constructor with this window, so it is readonly.
        /// </summary>
        private readonly ShortcutHandlers windowController;
        /// <summary>
        /// Created in OnLoaded with GetDenies as its callback, then disposed and set back to null
        /// in OnUnloaded.
        /// </summary>
        private PowerManagement powerManagement;
        private ToolIndex selectedMode;
        private bool hasPendingNameEdit;

        internal System.Windows.Controls.Menu mainMenu;
        internal System.Windows.Controls.MenuItem viewMenuItem;
        private System.Windows.Controls.Separator menuSeparator;
        private System.Windows.Controls.Button playButton;
        private System.Windows.Controls.ContextMenu viewContextMenu;
        private System.Windows.Controls.Button toolButton;
        internal System.Windows.Controls.Button actionButton;
        internal System.Windows.Controls.RadioButton firstModeRadio;
        internal System.Windows.Controls.RadioButton secondModeRadio;
        internal System.Windows.Controls.RadioButton thirdModeRadio;
        internal System.Windows.Controls.RadioButton fourthModeRadio;
        internal System.Windows.Controls.RadioButton FifthModeRadio;
        internal System.Windows.Controls.Button optionsButton;
        internal System.Windows.Controls.ToolBar mainToolBar;
        internal System.Windows.Controls.ToolBar secondaryToolBar;
        internal System.Windows.Controls.Button backgroundButton;
        private FrameTimelineView handPoseEditor;
        internal LabeledToolBarTray labeledToolBarTray;
        private System.Windows.Controls.TextBox nameTextBox;
        internal System.Windows.Controls.ComboBox clipComboBox;
        internal System.Windows.Controls.ColumnDefinition columnDefinitionView;
        internal System.Windows.Controls.RowDefinition rowDefinitionView;
        private SceneView sceneView;
        internal System.Windows.Controls.TabControl mainTabControl;
        internal System.Windows.Controls.TabItem viewportTab;
        internal ViewportControl2 viewportControl;
        internal System.Windows.Controls.TabItem calibrationTab;
        internal CalibrationPanel calibrationPanel;
        internal System.Windows.Controls.TabItem cameraSetupTab;
        internal dje_zWBQH7ALKPR7K29W78FPF9KUJCZZCBL3LTREKS3PYCJ37WACN3SSCTAC5D2UF7WCVPS_ejd cameraSetupPanel;
        internal System.Windows.Controls.TabItem LoadTab;
        internal System.Windows.Controls.StackPanel cameraPanelHost;
        internal RecordPanel recordPanel;
        internal dje_zQKQ4H85ALBAM88S7FDGCWL8SP5GPYR5C7X_ejd markerPanel;
        internal dje_zD6PZJS33U9BYCM6F57AW5KC2NENQ_ejd floorPanel;
        internal dje_zSB4RKN45ABRS8U23CHEL7F66SMNA_ejd exportPanel;
        internal FilterPanel sceneViewer;
        internal System.Windows.Controls.Primitives.ToggleButton overlayToggle;
        internal System.Windows.Controls.TabItem ImportTab;
        internal ActorEditorPanel actorEditorPanel;
        internal System.Windows.Controls.TabItem reviewTabItem;
        internal dje_zZACNLV2658RK7252SFENFW7V484Q_ejd reviewPanel;
        internal System.Windows.Controls.TabItem extraTab;
        internal System.Windows.Controls.TabItem captureTab;
        internal System.Windows.Controls.TabItem settingsTab;
        internal SettingsPanel settingsPanel;
        internal System.Windows.Controls.TabItem poseTab;
        internal dje_zQ72DYPBZZKVN8SS276CYNCS28FJV53VMAW_ejd posePanel;
        internal System.Windows.Controls.TabItem ClipTab;
        internal BonesExportPanel exportPanel2;
        private bool isInitialized;

        /// <summary>
        /// Each recent-items list gets its own looked-up key and its own size argument (30, 20, 10
        /// and 10). The two hand-pose lists hold HandPoseMruListEntry items rather than plain
        /// MruListEntry.
        /// </summary>
        private readonly MruQueue<ixmeDex.MruList.MruListEntry> recentFiles =
            new MruQueue<ixmeDex.MruList.MruListEntry>(StringLookup.dmm(-271337717), 30);

        private readonly MruQueue<ixmeDex.MruList.MruListEntry> recentPoses =
            new MruQueue<ixmeDex.MruList.MruListEntry>(StringLookup.dmm(-271337504), 20);

        private readonly MruQueue<ixmeDex.MruList.HandPoseMruListEntry> recentHandPoses =
            new MruQueue<ixmeDex.MruList.HandPoseMruListEntry>(StringLookup.dmm(-271337476), 10);

        private readonly MruQueue<ixmeDex.MruList.HandPoseMruListEntry> recentHandPoseFiles =
            new MruQueue<ixmeDex.MruList.HandPoseMruListEntry>(StringLookup.dmm(-271337507), 10);

        public AnimationEditorWindow()
        {
            // Has to come first, because it assigns the control fields that every later line in
            // this constructor uses.
            this.InitializeComponent();
            // Sets a starting size of 80% of the work area. On a 1920x1040 work area that gives
            // 1536x832, before WindowSettingsManager.Attach applies any saved placement.
            this.Width = 0.8 * System.Windows.SystemParameters.WorkArea.Width;
            this.Height = 0.8 * System.Windows.SystemParameters.WorkArea.Height;
            this.windowController = new ShortcutHandlers(this);
            this.SubscribePressedChanges();
            // A ContextMenu is not in the window's visual tree, so it is given the window's name
            // scope; otherwise names used inside the menu would not resolve to the window's named
            // elements.
            System.Windows.NameScope.SetNameScope(this.viewContextMenu, System.Windows.NameScope.GetNameScope(this));
            this.InitializeHandPoseSources();
            WindowSettingsManager.Attach(this, StringLookup.dmm(-271337549));
            this.RestoreSidePanelWidth();
            // All three panels receive the same sceneView instance, so they draw into and control
            // one shared scene.
            this.actorEditorPanel.SetViewportElement(this.sceneView);
            this.cameraSetupPanel.SetViewport(this.sceneView);
            this.calibrationPanel.SetSceneElement(this.sceneView);
            this.Focus();
        }

        public static readonly object LoadLock = new object();

        /// <summary>
        /// The key stays private, so only this class can set IsVideoOpen; outside code can only
        /// read or bind through the public IsVideoOpenProperty.
        /// </summary>
        private static readonly DependencyPropertyKey IsVideoOpenPropertyKey = DependencyProperty.RegisterReadOnly(StringLookup.dmm(-271377117),
            typeof(bool), typeof(AnimationEditorWindow),
            new PropertyMetadata(false));
        public static readonly DependencyProperty IsVideoOpenProperty = IsVideoOpenPropertyKey.DependencyProperty;
        
        /// <summary>
        /// Commands made by CreateShortcutCommand carry the given key and modifiers. Commands made
        /// with a bare new RoutedCommand get no key gesture here.
        /// </summary>
        public static readonly RoutedCommand
            NewProjectCommand = CreateShortcutCommand(System.Windows.Input.Key.N, ModifierKeys.Control);

        public static readonly RoutedCommand
            OpenProjectCommand = CreateShortcutCommand(System.Windows.Input.Key.O, ModifierKeys.Control);

        public static readonly RoutedCommand
            SaveProjectCommand = CreateShortcutCommand(System.Windows.Input.Key.S, ModifierKeys.Control);

        /// <summary>
        /// Ctrl+Shift+L is kept apart from LockCommand's Ctrl+L. The Shift variants of C, V and A
        /// do the same for the pose copy, pose paste and deselect commands.
        /// </summary>
        public static readonly RoutedCommand ReloadProjectCommand = CreateShortcutCommand(System.Windows.Input.Key.L,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand ShowSettingsCommand = new RoutedCommand();

        public static readonly RoutedCommand
            ToggleTrackingCommand = CreateShortcutCommand(System.Windows.Input.Key.T, ModifierKeys.Control);

        public static readonly RoutedCommand
            ImportCommand = CreateShortcutCommand(System.Windows.Input.Key.I, ModifierKeys.Control);

        public static readonly RoutedCommand
            ExportCommand = CreateShortcutCommand(System.Windows.Input.Key.E, ModifierKeys.Control);

        public static readonly RoutedCommand ShowAboutCommand = new RoutedCommand();
        public static readonly RoutedCommand ExitCommand = new RoutedCommand();

        /// <summary>
        /// F1 is bound with no modifier at all.
        /// </summary>
        public static readonly RoutedCommand HelpCommand =
            CreateShortcutCommand(System.Windows.Input.Key.F1, ModifierKeys.None);

        public static readonly RoutedCommand CopyCommand =
            CreateShortcutCommand(System.Windows.Input.Key.C, ModifierKeys.Control);

        public static readonly RoutedCommand BakeCommand =
            CreateShortcutCommand(System.Windows.Input.Key.B, ModifierKeys.Control);

        public static readonly RoutedCommand CopyPoseCommand = CreateShortcutCommand(System.Windows.Input.Key.C,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand ClearSelectionCommand = new RoutedCommand();

        public static readonly RoutedCommand PasteCommand =
            CreateShortcutCommand(System.Windows.Input.Key.V, ModifierKeys.Control);

        public static readonly RoutedCommand PastePoseCommand = CreateShortcutCommand(System.Windows.Input.Key.V,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand ShowLogCommand = new RoutedCommand();
        public static readonly RoutedCommand ResetViewCommand = new RoutedCommand();

        public static readonly RoutedCommand DuplicateCommand =
            CreateShortcutCommand(System.Windows.Input.Key.D, ModifierKeys.Control);

        public static readonly RoutedCommand LockCommand =
            CreateShortcutCommand(System.Windows.Input.Key.L, ModifierKeys.Control);

        public static readonly RoutedCommand PlayCommand =
            CreateShortcutCommand(System.Windows.Input.Key.P, ModifierKeys.Control);

        public static readonly RoutedCommand UndoCommand =
            CreateShortcutCommand(System.Windows.Input.Key.Z, ModifierKeys.Control);

        public static readonly RoutedCommand RedoCommand =
            CreateShortcutCommand(System.Windows.Input.Key.Y, ModifierKeys.Control);

        public static readonly RoutedCommand GoToCommand =
            CreateShortcutCommand(System.Windows.Input.Key.G, ModifierKeys.Control);

        public static readonly RoutedCommand NextKeyframeCommand = CreateShortcutCommand(System.Windows.Input.Key.OemPeriod,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand PreviousKeyframeCommand = CreateShortcutCommand(System.Windows.Input.Key.OemComma,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand JumpToFrameCommand = CreateShortcutCommand(System.Windows.Input.Key.J,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand ShowHelpIndexCommand = new RoutedCommand();

        public static readonly RoutedCommand DeselectAllCommand = CreateShortcutCommand(System.Windows.Input.Key.A,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand SelectAllCommand =
            CreateShortcutCommand(System.Windows.Input.Key.A, ModifierKeys.Control);

        public static readonly RoutedCommand ResetCommand = CreateShortcutCommand(System.Windows.Input.Key.R,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand MoveUpCommand = CreateShortcutCommand(System.Windows.Input.Key.Up,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand MoveDownCommand = CreateShortcutCommand(System.Windows.Input.Key.Down,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand BlendCommand = CreateShortcutCommand(System.Windows.Input.Key.B,
            ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand KeyframeCommand = CreateShortcutCommand(System.Windows.Input.Key.K,
            ModifierKeys.Control | ModifierKeys.Shift);

        /// <summary>
        /// Uses Alt+Ctrl, so it does not clash with KeyframeCommand's Ctrl+Shift+K.
        /// </summary>
        public static readonly RoutedCommand RemoveKeyframeCommand = CreateShortcutCommand(System.Windows.Input.Key.K,
            ModifierKeys.Alt | ModifierKeys.Control);

        public static readonly RoutedCommand FindCommand =
            CreateShortcutCommand(System.Windows.Input.Key.F, ModifierKeys.Alt | ModifierKeys.Control);

        public static readonly RoutedCommand ShowShortcutsCommand = new RoutedCommand();

        #region Instance methods

        /// <summary>
        /// Listens for changes to IsPressed rather than for Click. OnBackgroundToggled therefore
        /// runs both when the button goes down and when it comes back up.
        /// </summary>
        private void SubscribePressedChanges()
        {
            ControlHelper.AddPropertyValueChangedHandler(backgroundButton, ButtonBase.IsPressedProperty,
                OnBackgroundToggled);
        }

        /// <summary>
        /// document is null if the window never loaded, so it is only stopped and disposed when
        /// present; pnb is called before Dispose.
        /// </summary>
        private void OnUnloaded(object a, EventArgs c)
        {
            if (document != null)
            {
                document.pnb();
                document.Dispose();
            }

            DisposableHelper.SafeDispose(this.sceneView);
            // Also sets powerManagement to null, so a second unload does not dispose it twice.
            DisposableHelper.SafeDisposeAndClear(ref powerManagement);
        }

        private bool IsHostedSession()
        {
            return (bool)HostServices.jrk().ebk(HostServices.jrl(), "", new object[] { this });
        }

        private void OnLoaded(object a, RoutedEventArgs c)
        {
            // The window handle exists by the time Loaded fires, so an HwndSource can be taken
            // here to install the message hook.
            var hwndSource = HwndSource.FromHwnd((new WindowInteropHelper(this)).Handle);

            hwndSource.AddHook(HandleWindowMessage);

            ISceneHost e = this.sceneView;

            // The scene host is prepared before the view model is built on it in the next steps.
            e.__n7aa369e20c91fe04c0ecb28f();

            powerManagement = new PowerManagement(this, GetDenies);

            document = new CalibrationViewModel(e, new ViewCallbacks(this));
            document.PropertyChanged += OnViewModelPropertyChanged;

            // Only the single property named by the looked-up string invalidates the animation
            // scene; every other property change on the visualizer is ignored.
            document.Scene.CharacterArrayVisualizer.aefx().PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == StringLookup.dmm(-271410407))
                {
                    document.AnimationEditor.InvalidateScene();
                }
            };

            // DataContext is set before RefreshSceneView and the pgk callback registration, so
            // bindings already see the document.
            DataContext = document;
            sceneViewer.aeuh = document.Scene;

            RefreshSceneView();
            document.pgk(OnProjectLoaded);

            // Passes the document's pjf value to the scene host.
            e.__n99ab12a7dafeb3c85b784454(document.pjf);

            document.Scene.PropertyChanged += OnScenePropertyChanged;
            document.LiveStatus.PropertyChanged += OnLiveStatusChanged;
            document.LiveStatus.OpenLastRecordingRequested += OnRecordingCompleted;
            ResetModeSelection();
            // Queued at Normal priority, so ShowWelcome runs only after this Loaded handler and
            // the pending layout work have finished.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)ShowWelcome);
        }

        /// <summary>
        /// Message hook: c is the message id and m is the handled flag. Message 163 is marked
        /// handled while ResizeMode is NoResize or CanMinimize, which stops its default processing.
        /// The hook returns zero in every case.
        /// </summary>
        private IntPtr HandleWindowMessage(IntPtr a, int c, IntPtr e, IntPtr h, ref bool m)
        {
            var n = c;

            if (n == 163 && (ResizeMode == ResizeMode.NoResize || ResizeMode == ResizeMode.CanMinimize))
            {
                m = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Only Windows 8 or later switches to NoResize. ScheduleDeferredInit then queues
        /// AllowResize whenever ResizeMode is anything other than CanResize.
        /// </summary>
        private void DisableResizeOnWindows8()
        {
            if (Environment.OSVersion.IsWindows8OrHigher())
            {
                ResizeMode = ResizeMode.NoResize;
            }
        }

        private void ScheduleDeferredInit()
        {
            if (ResizeMode != ResizeMode.CanResize)
            {
                // Queued on the dispatcher rather than called directly, so AllowResize runs after
                // the work already pending.
                this.Dispatcher.BeginInvoke((Action)AllowResize);
            }
        }

        private void ShowWelcome()
        {
            HostServices.jrk().edn(HostServices.jrl(), "!?CY\"p@n4P", new object[] { this });
        }

        /// <summary>
        /// Copies document.AppUpdateGuid into the version manager's InstanceId.
        /// OnViewModelPropertyChanged calls it whenever the matching property changes.
        /// </summary>
        private void UpdateInstanceId()
        {
            var b = ServiceLocator.GetRequiredService<AppVersionManager>();

            if (b != null)
            {
                b.InstanceId = document.AppUpdateGuid;
            }
        }

        private void HandleFirstRun()
        {
            var b = ServiceLocator.GetRequiredService<AppVersionManager>();

            // IsFirstRun takes priority. IsFirstRunOfNewerVersion is only checked when this is not
            // a first run, so at most one of the two requests runs.
            if (b.IsFirstRun)
            {
                ExecuteAsyncCommandRequest();
            }
            else if (b.IsFirstRunOfNewerVersion)
            {
                ExecuteCommandRequestA();
            }
        }

        /// <summary>
        /// Does nothing when aeqe returns null or empty, or when GetActionForFile finds no action.
        /// If the action throws, the exception is swallowed and the only sign is a console beep.
        /// </summary>
        private void RunPendingAction()
        {
            if (!string.IsNullOrEmpty(aeqe()))
            {
                var a = GetActionForFile(aeqe());

                if (a != null)
                {
                    try
                    {
                        a();
                    }
                    catch (Exception)
                    {
                        System.Console.Beep();
                    }
                }
            }
        }

        /// <summary>
        /// The property names come from StringLookup at runtime and are not constants, so each case
        /// matches through a when guard rather than a constant label.
        /// </summary>
        private void OnViewModelPropertyChanged(object a, PropertyChangedEventArgs c)
        {
            string e = c.PropertyName;

            switch (e)
            {
                case var _ when (e == StringLookup.dmm(-271405366)):
                    if (document != null && document.Project != null && document.Project.aaik() != null)
                    {
                        var m = 0;

                        // Only RadioButton items are counted, so separators and other items do not
                        // shift the index. For items [Radio, Separator, Radio, Radio] and
                        // SelectedCharacterIndex 1, the radio at item index 2 is checked and the
                        // other two radios are unchecked.
                        foreach (var v in mainToolBar.Items)
                        {
                            var o = v as RadioButton;

                            if (o != null)
                            {
                                o.IsChecked = (m++ == document.SelectedCharacterIndex);
                            }
                        }
                    }

                    break;
                case var _ when (e == StringLookup.dmm(-271388528)):
                    // The plot window and its afiq must both exist before the frame tracker can
                    // follow CurrentFrame; otherwise the change is ignored.
                    if (exportPanel2.CurrentPlotWindow != null && exportPanel2.CurrentPlotWindow.afiq != null)
                    {
                        exportPanel2.CurrentPlotWindow.afiq.ShowFrameTracker(document.CurrentFrame);
                    }

                    break;
                case var _ when (e == StringLookup.dmm(-271366212)):
                    // Leaves ClipTab for the project tab only when that tab is the one selected
                    // and BiomechTabVisibility is anything other than Hidden.
                    if (document != null && document.BiomechTabVisibility !=
                        ixmeDex.MainWindow.Visibility.Hidden && mainTabControl.SelectedItem == ClipTab)
                    {
                        SelectProjectTab();
                    }

                    break;
                case var _ when (e == StringLookup.dmm(-271371392) || e == StringLookup.dmm(-271387795)):
                    UpdateTabAvailability();
                    // Forces WPF to ask every command's CanExecute again, so buttons enable or
                    // disable as soon as either property changes.
                    CommandManager.InvalidateRequerySuggested();
                    break;
                case var _ when (e == StringLookup.dmm(-271371765)):
                    cameraSetupPanel.calibrationExpander.IsExpanded = true;
                    break;
                case var _ when (e == StringLookup.dmm(-271366317)):
                    UpdateInstanceId();
                    break;
            }

            // Runs after every property change, including names that match no case above.
            document.AnimationEditor.InvalidateScene();
        }

        private void OnScenePropertyChanged(object a, PropertyChangedEventArgs c)
        {
            switch (c.PropertyName)
            {
                case var _ when (c.PropertyName == StringLookup.dmm(-271440057)):
                    exportPanel2.SelectBoneInProfiles(document.Scene.SelectedBone);
                    break;
                case var _ when (c.PropertyName == StringLookup.dmm(-271369824)):
                    ((RadioButton) secondaryToolBar.Items[document.Scene.CurrentCameraIndex]).IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Tab availability depends on this one live-status property as well as on the two
        /// view-model properties handled above.
        /// </summary>
        private void OnLiveStatusChanged(object a, PropertyChangedEventArgs c)
        {
            if (c.PropertyName == StringLookup.dmm(-271361778))
            {
                UpdateTabAvailability();
            }
        }

        private void OnGoToRegionStart(object a, RoutedEventArgs c)
        {
            // Calls pnb before moving the frame, the same as every navigation handler here.
            document.pnb();

            // The lower bound is strict. With a region of 100 to 200, frame 150 moves to 100, but
            // frame 100 itself, or frame 250, moves to frame 0 and scrolls the timeline to its
            // start.
            if (document.Project.RegionOfInterest.BeginFrame < document.FixedCurrentFrame &&
                document.Project.RegionOfInterest.EndFrame >= document.FixedCurrentFrame)
            {
                document.FixedCurrentFrame = document.Project.RegionOfInterest.BeginFrame;
                handPoseEditor.ScrollToFrame(document.Project.RegionOfInterest.BeginFrame);
            }
            else
            {
                document.FixedCurrentFrame = 0;
                handPoseEditor.ScrollToStart();
            }
        }

        private void OnStepBack(object a, RoutedEventArgs c)
        {
            document.pnb();
            // Decrements by one; this handler does no range check of its own.
            document.FixedCurrentFrame = document.FixedCurrentFrame - 1;
        }

        private void OnPlaybackStopped(object a, EventArgs c)
        {
            // OnPlaybackStopped and OnPlaybackStarted pass the new playback state to pog, false
            // for stopped and true for started.
            document.pog(false);
        }

        private void OnPlaybackStarted(object a, EventArgs c)
        {
            document.pog(true);
        }

        private void OnStepForward(object a, RoutedEventArgs c)
        {
            document.pnb();
            document.FixedCurrentFrame = document.FixedCurrentFrame + 1;
        }

        private void OnGoToRegionEnd(object a, RoutedEventArgs c)
        {
            document.pnb();

            // Here the upper bound is strict. With a region of 100 to 200, frame 150 jumps to 200,
            // but frame 200 itself, or frame 50, jumps to FramesCount - 1 and scrolls the timeline
            // to its end.
            if (document.Project.RegionOfInterest.BeginFrame <= document.FixedCurrentFrame &&
                document.Project.RegionOfInterest.EndFrame > document.FixedCurrentFrame)
            {
                document.FixedCurrentFrame = document.Project.RegionOfInterest.EndFrame;
                handPoseEditor.ScrollToFrame(document.Project.RegionOfInterest.EndFrame);
            }
            else
            {
                // Move to the end
                document.FixedCurrentFrame = document.FramesCount - 1;
                handPoseEditor.ScrollToEnd();
            }
        }

        private void OnStopPressed(object a, RoutedEventArgs c)
        {
            document.pnb();
        }

        /// <summary>
        /// False before OnLoaded, because document is still null then.
        /// </summary>
        private bool IsIdle()
        {
            return (document != null && !document.IsProcessing);
        }

        private bool IsVideoLoaded()
        {
            return (IsIdle() && document.IsVideoOpen);
        }

        /// <summary>
        /// Video commands are enabled only when the document exists, is not processing and has a
        /// video open.
        /// </summary>
        private void OnCanExecuteVideoCommand(object a, CanExecuteRoutedEventArgs c)
        {
            c.CanExecute = IsVideoLoaded();
        }
        #endregion
    }
}
