/*
 * Main window of an animation editing shell: it builds the UI, keyboard commands, menus and
 * recent-item lists, then wires the scene to its editor control once the window has loaded. The
 * constructor sizes the window, binds the background toggle and commands, persists window settings
 * and shares one WindowsFormsHost with three tabs. OnLoaded hooks raw window messages, starts the
 * renderer and power management and, only when the editor already holds a scene, creates the
 * SceneViewModel, subscribes its events and makes it the DataContext. OnWindowClosed stops
 * playback and disposes the view model and power manager. Until OnLoaded runs with a scene,
 * sceneViewModel is null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using dorvoVio.MruList;
using zensaNix;

namespace Shell
{
    internal sealed partial class MainWindow : ShellWindowBase
    {
        /// <summary>
        /// Assigned only in OnLoaded, and only when AnimationEditor.Scene is non-null, so it can
        /// still be null when the window closes.
        /// </summary>
        private SceneViewModel sceneViewModel;
        private readonly ShellBinder shellBinder;
        /// <summary>
        /// Created in OnLoaded with GetPowerDenies as its callback. OnWindowClosed disposes it and
        /// then clears it, so a repeated close does not dispose it again.
        /// </summary>
        private PowerManagement powerManager;
        private ToolIndex toolState;
        private bool isInitialized;
        internal Menu MainMenu;
        internal MenuItem ToolsMenuItem;
        private Separator menuSeparator;
        private Button contextButton;
        private ContextMenu contextMenu;
        private Button toolbarButton;
        internal Button UndoButton;
        internal RadioButton FrontRadioButton;
        internal RadioButton SideRadioButton;
        internal RadioButton TopRadioButton;
        internal RadioButton PerspectiveRadioButton;
        internal RadioButton OrthoRadioButton;
        internal Button ResetButton;
        internal ToolBar MainToolBar;
        internal ToolBar StatusToolBar;
        internal Button BackgroundToggleButton;
        private ToolPanel timelineControl;
        internal TimelineView PreviewPanel;
        private TextBox searchTextBox;
        internal ComboBox SpeedComboBox;
        private WindowsFormsHost formsHost;
        internal CharacterStageControl AnimationEditor;
        internal TabControl MainTabControl;
        internal TabItem SceneTabItem;
        internal SceneView TimelineTab;
        internal TabItem HandPoseTabItem;
        internal ClipList HandPoseTab;
        internal TabItem SkeletonTabItem;
        internal StackPanel ToolPanel;
        internal PosePanel SkeletonTab;
        internal KeyframePanel ExportTab;
        internal MarkerPanel SettingsTab;
        internal MixerPanel MotionTab;
        internal VolumePanel ScenePreviewTab;
        internal ToggleButton PlaybackToggleButton;
        internal TabItem PlaybackTabItem;
        internal PreviewPanel PlaybackTab;
        internal TabItem CameraTabItem;
        internal CameraPanel CameraTab;
        internal TabItem ToolboxTabItem;
        internal TabItem FootIkTabItem;
        internal TabItem BoneTabItem;
        internal ToolboxPanel ToolboxTab;
        internal TabItem FootIkTab;
        internal StatusPanel FootIkPanel;
        internal TabItem BoneTab;
        internal FooterPanel boneSelectionView;

        /// <summary>
        /// Each recent-item list is built from a resource-string name and a count: 30 here, 20 for
        /// files and 10 for each hand-pose list.
        /// </summary>
        private readonly MruCollection<MruListEntry> recentScenes = new MruCollection<MruListEntry>(ResourceStrings4.GetString(-317571737), 30);

        private readonly MruCollection<MruListEntry> recentFiles = new MruCollection<MruListEntry>(ResourceStrings4.GetString(-317571762), 20);

        private readonly MruCollection<HandPoseMruListEntry> recentHandPoses = new MruCollection<HandPoseMruListEntry>(ResourceStrings4.GetString(-317571758), 10);

        private readonly MruCollection<HandPoseMruListEntry> recentHandPoseFiles = new MruCollection<HandPoseMruListEntry>(ResourceStrings4.GetString(-317571919), 10);

        public MainWindow()
        {
            // Must run first, because the following lines read controls such as
            // BackgroundToggleButton, contextMenu, formsHost and the tabs, which have to exist
            // already.
            InitializeComponent();
            // Sizes the window to 80% of the work area in each dimension; for example, a 1920×1040
            // work area gives 1536×832.
            Width = 0.8 * SystemParameters.WorkArea.Width;
            Height = 0.8 * SystemParameters.WorkArea.Height;
            shellBinder = new ShellBinder(this);
            BindBackgroundToggle();
            // A context menu is not part of the window's logical tree, so giving it the window's
            // name scope lets names used inside the menu resolve against the window's named
            // elements.
            NameScope.SetNameScope(contextMenu, NameScope.GetNameScope(this));
            InitializeCommands();
            WindowSettingsManager.Attach(this, ResourceStrings4.GetString(-317571937));
            InitializeMenus();
            // The same WindowsFormsHost instance is handed to all three tabs in turn.
            PlaybackTab.AttachFormsHost(formsHost);
            HandPoseTab.AttachFormsHost(formsHost);
            TimelineTab.AttachFormsHost(formsHost);
        }

        /// <summary>
        /// Plain object used only as a unique key; it is compared by reference.
        /// </summary>
        public static readonly object ChangedEventKey = new object();
        /// <summary>
        /// Read-only dependency property with a default of false. The key stays private, so only
        /// this class can set the value, while the public IsBusyProperty can be read and bound.
        /// </summary>
        private static readonly System.Windows.DependencyPropertyKey IsBusyPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly(ResourceStrings4.GetString(-317488992), typeof(bool), typeof(MainWindow), new System.Windows.PropertyMetadata(false));
        public static readonly System.Windows.DependencyProperty IsBusyProperty = IsBusyPropertyKey.DependencyProperty;
        /// <summary>
        /// CreateCommand attaches a keyboard gesture to each command, while the ExtraCommand fields
        /// have none. Some commands share a key and differ only by modifiers: Ctrl+C copies and
        /// Ctrl+Shift+C copies keyframes, and the K key inserts a key with Ctrl+Shift but deletes
        /// one with Ctrl+Alt.
        /// </summary>
        public static readonly RoutedCommand NewCommand = CreateCommand(Key.N, ModifierKeys.Control);
        public static readonly RoutedCommand OpenCommand = CreateCommand(Key.O, ModifierKeys.Control);
        public static readonly RoutedCommand SaveCommand = CreateCommand(Key.S, ModifierKeys.Control);
        public static readonly RoutedCommand ExtraCommand1 = new RoutedCommand();
        public static readonly RoutedCommand ToolsCommand = CreateCommand(Key.T, ModifierKeys.Control);
        public static readonly RoutedCommand ImportCommand = CreateCommand(Key.I, ModifierKeys.Control);
        public static readonly RoutedCommand ExportCommand = CreateCommand(Key.E, ModifierKeys.Control);
        public static readonly RoutedCommand ExtraCommand2 = new RoutedCommand();
        public static readonly RoutedCommand HelpCommand = CreateCommand(Key.F1, ModifierKeys.None);
        public static readonly RoutedCommand CopyCommand = CreateCommand(Key.C, ModifierKeys.Control);
        public static readonly RoutedCommand BookmarkCommand = CreateCommand(Key.B, ModifierKeys.Control);
        public static readonly RoutedCommand CopyKeyframesCommand = CreateCommand(Key.C, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ExtraCommand3 = new RoutedCommand();
        public static readonly RoutedCommand PasteCommand = CreateCommand(Key.V, ModifierKeys.Control);
        public static readonly RoutedCommand PasteKeyframesCommand = CreateCommand(Key.V, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ExtraCommand4 = new RoutedCommand();
        public static readonly RoutedCommand ExtraCommand5 = new RoutedCommand();
        public static readonly RoutedCommand DuplicateCommand = CreateCommand(Key.D, ModifierKeys.Control);
        public static readonly RoutedCommand LoopCommand = CreateCommand(Key.L, ModifierKeys.Control);
        public static readonly RoutedCommand PlayCommand = CreateCommand(Key.P, ModifierKeys.Control);
        public static readonly RoutedCommand UndoCommand = CreateCommand(Key.Z, ModifierKeys.Control);
        public static readonly RoutedCommand RedoCommand = CreateCommand(Key.Y, ModifierKeys.Control);
        public static readonly RoutedCommand GoToFrameCommand = CreateCommand(Key.G, ModifierKeys.Control);
        public static readonly RoutedCommand NextKeyCommand = CreateCommand(Key.OemPeriod, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand PreviousKeyCommand = CreateCommand(Key.OemComma, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand JumpCommand = CreateCommand(Key.J, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand SelectAllCommand = CreateCommand(Key.A, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ReverseCommand = CreateCommand(Key.R, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MoveUpCommand = CreateCommand(Key.Up, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MoveDownCommand = CreateCommand(Key.Down, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ShiftBookmarkCommand = CreateCommand(Key.B, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand InsertKeyCommand = CreateCommand(Key.K, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand DeleteKeyCommand = CreateCommand(Key.K, ModifierKeys.Alt | ModifierKeys.Control);

        private bool isLoaded;

        /// <summary>
        /// Runs each time the button's IsPressed value changes: it copies that value into
        /// Scene.ShowBackground and then redraws the editor so the change shows at once.
        /// </summary>
        private void BindBackgroundToggle()
        {
            zensaNix.ControlHelper.AddPropertyValueChangedHandler(BackgroundToggleButton, ButtonBase.IsPressedProperty, delegate
            {
                sceneViewModel.Scene.ShowBackground = BackgroundToggleButton.IsPressed;
                AnimationEditor.Redraw();
            });
        }

        /// <summary>
        /// Called when the main WPF window is getting closed. Stops animating and disposes of
        /// the scene and the power management.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            // This is null if the editor had no scene when the window loaded, or if the window
            // closed before loading finished.
            if (sceneViewModel != null)
            {
                // Stop animation when this window is closed.
                if (sceneViewModel.IsPlaying)
                {
                    // Playback is stopped before the view model is disposed, so nothing is left
                    // animating a disposed scene.
                    sceneViewModel.Stop();
                }

                sceneViewModel.Dispose();
            }

            if (powerManager != null)
            {
                powerManager.Dispose();
                powerManager = null;
            }
        }

        private bool ConfirmClose()
        {
            // The result of the reflective call is unboxed to bool, so a null or non-bool result
            // throws instead of returning a value.
            return (bool)ReflectionHelper.GetInstance().Invoke(ReflectionHelper.GetPayload(), "", new object[] { this });
        }

        /// <summary>
        /// Called when the main WPF window has been loaded and is ready to work.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists once the window has loaded, so the hook can be added here
            // to see raw window messages.
            HwndSource hsrc = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hsrc.AddHook(HandleNonClientRightClick);

            AnimationEditor.InitializeRenderer();

            powerManager = new PowerManagement(this, GetPowerDenies);

            // Everything in this block needs a scene. Without one, sceneViewModel stays null and
            // only FinishLoading and the queued startup script run.
            if (AnimationEditor.Scene != null)
            {
                sceneViewModel = new SceneViewModel(AnimationEditor.Scene, new ShellServices(this));
                // On each update, the editor moves to the reported frame and then redraws. This
                // handler uses sceneViewModel.AnimationEditor, which is assigned right after the
                // subscription.
                sceneViewModel.SceneUpdated += delegate (object s, SceneViewModel.SceneEventArgs args)
                {
                    sceneViewModel.AnimationEditor.ShowFrame(args.FrameIndex);
                    sceneViewModel.AnimationEditor.Redraw();
                };
                sceneViewModel.AnimationEditor = AnimationEditor;
                sceneViewModel.AddRedrawRequestedHandler(delegate
                {
                    AnimationEditor.Redraw();
                });

                sceneViewModel.PropertyChanged += OnSceneViewModelPropertyChanged;
                sceneViewModel.Scene.CharacterArrayVisualizer.GetModel().PropertyChanged += OnSceneChanged;
                AnimationEditor.AddSceneRefreshedHandler(OnSceneRefreshed);

                // The DataContext is set only after the view model's handlers are wired, so
                // bindings attach to a fully connected view model.
                DataContext = sceneViewModel;

                ScenePreviewTab.Scene = sceneViewModel.Scene;

                UpdateToolPanels();

                sceneViewModel.AddSceneLoadedHandler(OnSceneLoaded);

                // Zoom changes from the editor arrive as a percentage and are passed straight to
                // the view model.
                AnimationEditor.SetZoomHandler((Action<int>)(uiZoomAmountPercent_ => sceneViewModel.SetUiZoom(uiZoomAmountPercent_)));

                AnimationEditor.Scene.PropertyChanged += delegate (object s, PropertyChangedEventArgs args)
                {
                    // Only a change to the one property named by this resource string makes the
                    // bone selection view follow Scene.SelectedBone.
                    if (args.PropertyName == ResourceStrings4.GetString(-317490667))
                    {
                        boneSelectionView.SelectBone(AnimationEditor.Scene.SelectedBone);
                    }
                };
            }

            FinishLoading();

            // Queued rather than called directly, so it runs after OnLoaded returns and the
            // dispatcher reaches the queued item at Normal priority.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)RunStartupScript);
        }

        /// <summary>
        /// Swallows double-clicks on the window's title bar while the window cannot be resized,
        /// so that they don't maximize or restore it.
        /// </summary>
        private IntPtr HandleNonClientRightClick(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_NCLBUTTONDBLCLK
            if (msg == 0xA3)
            {
                // Marking the message handled stops the default processing only when resizing is
                // disabled; in every other case the message passes through. The return value is
                // zero either way.
                if (ResizeMode == ResizeMode.NoResize || ResizeMode == ResizeMode.CanMinimize)
                {
                    handled = true;
                }
            }

            return IntPtr.Zero;
        }

        private void DisableResizeOnWindows8()
        {
            // Do not allow resizing the window on Windows 8 or later.
            if (cytaRia.OperatingSystemExtensions.IsWindows8OrHigher(Environment.OSVersion))
            {
                // On Windows 8 or later, the window becomes non-resizable; earlier versions keep
                // their current ResizeMode.
                ResizeMode = ResizeMode.NoResize;
            }
        }

        private void ApplyResizeMode2()
        {
            if (ResizeMode != ResizeMode.CanResize)
            {
                // Queued on the dispatcher, so ApplyResizeMode runs later rather than inside this
                // call, and only when the mode is something other than CanResize.
                Dispatcher.BeginInvoke((Action)ApplyResizeMode);
            }
        }

        private void RunStartupScript()
        {
            // Runs a reflective call, passing this window as its only argument.
            ReflectionHelper.GetInstance().Run(ReflectionHelper.GetPayload(), "jpk?l='&I)", new object[] { this });
        }

        /// <summary>
        /// Checks to see if this is the first time this specific build of the application is being used.
        /// If it is, then introductory or update information is shown.
        /// </summary>
        private void ShowFirstRunOrUpdateInfo()
        {
            // GetRequiredService means a missing AppVersionManager fails here rather than yielding
            // null.
            cytaRia.AppVersionManager vers = cytaRia.ServiceLocator.GetRequiredService<cytaRia.AppVersionManager>();

            // A first run takes precedence; because of the else-if, the welcome and what's-new
            // content are never both shown.
            if (vers.IsFirstRun)
            {
                ShowWelcome();
            }
            else if (vers.IsFirstRunOfNewerVersion)
            {
                ShowWhatsNew();
            }
        }

        private void OnSceneRefreshed(object sender, EventArgs e)
        {
            // Each refresh raised by the editor is forwarded to the view model.
            sceneViewModel.RefreshScene();
        }

        private void RunStartupAction()
        {
            // Nothing happens when the name is null or empty or when FindAction finds no matching
            // action.
            if (!string.IsNullOrEmpty(GetStartupActionName()))
            {
                System.Action x = FindAction(GetStartupActionName());
                if (x != null)
                {
                    try
                    {
                        // Any exception thrown by the action is caught and discarded; the only
                        // sign of failure is a beep.
                        x();
                    }
                    catch (Exception)
                    {
                        // Don't worry if this operation doesn't work.
                        System.Console.Beep();
                    }
                }
            }
        }

        private void OnSceneChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redraws only for the one property named by this resource string; other property
            // changes are ignored.
            if (e.PropertyName == ResourceStrings4.GetString(-317462139))
            {
                AnimationEditor.Redraw();
            }
        }
    }
}
