/*
 * Builds and wires up the main editor window. The constructor loads the markup, sizes the window,
 * creates key bindings and commands, restores saved layout, and points the clothing editor,
 * timeline and video panel at the one scene canvas. The rest of the setup waits for the Loaded
 * event. OnWindowLoaded hooks the window procedure, initializes the canvas as scene host, creates
 * the power manager and the EditorSession that becomes the DataContext, and subscribes to session
 * and scene notifications. Those handlers keep toolbars, the bone chooser and the plot's frame
 * tracker in step with the session. Most handlers read editorSession, so they depend on Loaded
 * having run, and closing the window stops playback and disposes the session, canvas and power
 * manager.
 */
using cytaRia;
using zensaNix;
using SharpAvi;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace App.Views {
   internal sealed partial class MainWindow3 : ObservableDialog,
      System.Windows.Markup.IComponentConnector {
      /// <summary>
      /// Stays null until OnWindowLoaded creates it, and is disposed in HandleWindowClosed, which
      /// checks for null first.
      /// </summary>
      private EditorSession editorSession;
      /// <summary>
      /// Created in the constructor with this window, after InitializeComponent has assigned the
      /// controls.
      /// </summary>
      private readonly MainWindow3.KeyBindings binder;
      /// <summary>
      /// Created on Loaded with GetDenial as its callback, and passed by reference to
      /// SafeDisposeAndClear on close.
      /// </summary>
      private zensaNix.PowerManagement powerManager;
      /// <summary>
      /// Each recent-item store is built at construction from a StringTable key and a numeric
      /// argument: 30 here, 20 for projects, 10 for each pose list.
      /// </summary>
      private readonly MruListStore<dorvoVio.MruList.MruListEntry> recentFiles = new MruListStore<dorvoVio.MruList.MruListEntry>(StringTable.GetString(1110995073), 30);
      private readonly MruListStore<dorvoVio.MruList.MruListEntry> recentProjectsList = new MruListStore<dorvoVio.MruList.MruListEntry>(StringTable.GetString(1110995096), 20);
      private readonly MruListStore<dorvoVio.MruList.HandPoseMruListEntry> recentPosesList = new MruListStore<dorvoVio.MruList.HandPoseMruListEntry>(StringTable.GetString(1110995052), 10);
      private readonly MruListStore<dorvoVio.MruList.HandPoseMruListEntry> recentHandPosesList = new MruListStore<dorvoVio.MruList.HandPoseMruListEntry>(StringTable.GetString(1110995019), 10);
      AnimationSlot lastViewMode;
      bool isReady;
      /// <summary>
      /// The element fields below are assigned when InitializeComponent connects the markup through
      /// IComponentConnector, so they are null before that call. The internal ones can be reached
      /// from other classes in the assembly.
      /// </summary>
      internal System.Windows.Controls.Menu mainMenu;
      internal System.Windows.Controls.MenuItem fileMenuItem;
      System.Windows.Controls.Separator menuSeparator;
      System.Windows.Controls.Button menuButton;
      System.Windows.Controls.ContextMenu contextMenu;
      System.Windows.Controls.Button contextButton;
      internal System.Windows.Controls.Button runButton;
      internal System.Windows.Controls.RadioButton firstModeRadio;
      internal System.Windows.Controls.RadioButton secondModeRadio;
      internal System.Windows.Controls.RadioButton thirdModeRadio;
      internal System.Windows.Controls.RadioButton fourthModeRadio;
      internal System.Windows.Controls.RadioButton fifthModeRadio;
      internal System.Windows.Controls.Button resetButton;
      internal System.Windows.Controls.ToolBar characterToolBar;
      internal System.Windows.Controls.ToolBar cameraToolBar;
      internal System.Windows.Controls.Button animationButton;
      TimelineControl2 playback;
      internal PriorityToolBarTray toolBarTray;
      System.Windows.Controls.TextBox nameTextBox;
      internal System.Windows.Controls.ComboBox viewComboBox;
      private SceneCanvas sceneCanvas;
      internal System.Windows.Controls.TabControl mainTabControl;
      internal System.Windows.Controls.TabItem sceneTab;
      internal VideoControlPanel videoControlPanel;
      internal System.Windows.Controls.TabItem exportTab;
      internal TimelineControl timelineControl;
      internal System.Windows.Controls.TabItem projectTab;
      internal System.Windows.Controls.StackPanel projectPanel;
      internal PropertiesPanel propertyEditor;
      internal OrbitDragLabel orbitDragLabel;
      internal MarkerControl markerControl;
      internal CameraPanel cameraPanel;
      internal SceneSettingsPanel sceneSettings;
      internal System.Windows.Controls.Primitives.ToggleButton showBonesToggle;
      internal System.Windows.Controls.TabItem clothingTab;
      internal ClothingEditor clothingEditor;
      internal System.Windows.Controls.TabItem keysTab;
      internal ShortcutListView shortcutList;
      internal System.Windows.Controls.TabItem shortcutTab;
      internal System.Windows.Controls.TabItem analysisTab;
      internal System.Windows.Controls.TabItem skeletonTab;
      internal RetargetPanel retargetPanel;
      internal System.Windows.Controls.TabItem markerTab;
      internal BatchView analysisView;
      internal System.Windows.Controls.TabItem biomechTab;
      internal BoneChooserPanel boneChooser;
      bool isInitialized;

      /// <summary>
      /// InitializeComponent has to come first, because every later line reads elements it assigns,
      /// such as animationButton, contextMenu and the panels.
      /// </summary>
      public MainWindow3() {
         InitializeComponent();
         // The window takes 80% of the work area on each axis, so a 1920×1040 work area gives a
         // 1536×832 window.
         Width = 0.8 * System.Windows.SystemParameters.WorkArea.Width;
         Height = 0.8 * System.Windows.SystemParameters.WorkArea.Height;
         binder = new MainWindow3.KeyBindings(this);
         // The handler bound here reads editorSession, which exists only once OnWindowLoaded has
         // run.
         BindAnimationPressState();
         // A ContextMenu is shown in its own popup tree and does not inherit the window's name
         // scope. Sharing the window's scope lets names used inside the menu resolve against the
         // window's elements.
         System.Windows.NameScope.SetNameScope(contextMenu, System.Windows.NameScope.GetNameScope(this));
         InitializeCommands();
         zensaNix.WindowSettingsManager.Attach(this, StringTable.GetString(1110994985));
         RestoreColumnWidth();
         // All three panels get the same SceneCanvas instance, so they act on one shared view.
         clothingEditor.SetView(sceneCanvas);
         timelineControl.SetView(sceneCanvas);
         videoControlPanel.SetContentElement(sceneCanvas);
      }

      public static readonly object SyncRoot = new object();

      /// <summary>
      /// A read-only dependency property with a default of false. Only code holding the private key
      /// can set it, through SetValue with IsActivePropertyKey. Everyone else reads it through
      /// IsActiveProperty.
      /// </summary>
      private static readonly System.Windows.DependencyPropertyKey IsActivePropertyKey = System.Windows.DependencyProperty.RegisterReadOnly(StringTable.GetString(1111094752), typeof(bool),
         typeof(MainWindow3), new PropertyMetadata(false));
      public static readonly System.Windows.DependencyProperty IsActiveProperty = IsActivePropertyKey.DependencyProperty;

      /// <summary>
      /// Every key and modifier pair passed to CreateCommand below is distinct, for example Ctrl+C
      /// for Copy against Ctrl+Shift+C for CopyFrame. Commands built with a bare RoutedCommand get
      /// no gesture.
      /// </summary>
      public static readonly RoutedCommand NewProjectCommand = CreateCommand(Key.N, ModifierKeys.Control);
      public static readonly RoutedCommand OpenProjectCommand = CreateCommand(Key.O, ModifierKeys.Control);
      public static readonly RoutedCommand SaveProjectCommand = CreateCommand(Key.S, ModifierKeys.Control);
      public static readonly RoutedCommand ClearSelectionCommand = new RoutedCommand();
      public static readonly RoutedCommand ToggleTimelineCommand = CreateCommand(Key.T, ModifierKeys.Control);
      public static readonly RoutedCommand ImportCommand = CreateCommand(Key.I, ModifierKeys.Control);
      public static readonly RoutedCommand ExportCommand = CreateCommand(Key.E, ModifierKeys.Control);
      public static readonly RoutedCommand RefreshCommand = new RoutedCommand();
      public static readonly RoutedCommand HelpCommand = CreateCommand(Key.F1, ModifierKeys.None);
      public static readonly RoutedCommand CopyCommand = CreateCommand(Key.C, ModifierKeys.Control);
      public static readonly RoutedCommand BakeCommand = CreateCommand(Key.B, ModifierKeys.Control);
      public static readonly RoutedCommand CopyFrameCommand = CreateCommand(Key.C, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand ResetAllCommand = new RoutedCommand();
      public static readonly RoutedCommand PasteCommand = CreateCommand(Key.V, ModifierKeys.Control);
      public static readonly RoutedCommand PasteFrameCommand = CreateCommand(Key.V, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand FitViewCommand = new RoutedCommand();
      public static readonly RoutedCommand ResetViewCommand = new RoutedCommand();
      public static readonly RoutedCommand DuplicateCommand = CreateCommand(Key.D, ModifierKeys.Control);
      public static readonly RoutedCommand LoopCommand = CreateCommand(Key.L, ModifierKeys.Control);
      public static readonly RoutedCommand PlayCommand = CreateCommand(Key.P, ModifierKeys.Control);
      public static readonly RoutedCommand UndoCommand = CreateCommand(Key.Z, ModifierKeys.Control);
      public static readonly RoutedCommand RedoCommand = CreateCommand(Key.Y, ModifierKeys.Control);
      public static readonly RoutedCommand GotoCommand = CreateCommand(Key.G, ModifierKeys.Control);
      /// <summary>
      /// OemPeriod and OemComma are the period and comma keys, combined here with Ctrl+Shift.
      /// </summary>
      public static readonly RoutedCommand NextFrameCommand = CreateCommand(Key.OemPeriod, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand PreviousFrameCommand = CreateCommand(Key.OemComma, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand JumpToFrameCommand = CreateCommand(Key.J, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand SelectAllCommand = CreateCommand(Key.A, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand ResetPoseCommand = CreateCommand(Key.R, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand MoveUpCommand = CreateCommand(Key.Up, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand MoveDownCommand = CreateCommand(Key.Down, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand ToggleBoneLabelsCommand = CreateCommand(Key.B, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand ToggleKeyframeCommand = CreateCommand(Key.K, ModifierKeys.Control | ModifierKeys.Shift);
      public static readonly RoutedCommand ShowShortcutsCommand = CreateCommand(Key.K, ModifierKeys.Alt | ModifierKeys.Control);

      /// <summary>
      /// IsPressed changes on both press and release, so the handler runs twice per click. It sets
      /// ShowBackground to true on the press and back to false on the release, which shows the
      /// background only while the button is held, and it refreshes the animation editor each time.
      /// </summary>
      private void BindAnimationPressState() {
         ControlHelper.
            AddPropertyValueChangedHandler(animationButton, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, (se, ti) => {
               editorSession.Scene.ShowBackground = animationButton.IsPressed;
               editorSession.AnimationEditor.Refresh();
            });
      }

      /// <summary>
      /// Playback is stopped before the session is disposed. The canvas is disposed after the
      /// session, because the session was built with the canvas as its host.
      /// </summary>
      private void HandleWindowClosed(object sender, System.EventArgs e) {
         if (editorSession != null) {
            editorSession.StopPlayback();
            editorSession.Dispose();
         }

         cytaRia.DisposableHelper.SafeDispose(sceneCanvas);

         cytaRia.DisposableHelper.SafeDisposeAndClear(ref powerManager);
      }

      /// <summary>
      /// Invokes a function named by a string identifier through ResourceLocator's invoker, passing
      /// this window, and unboxes the result as bool. A non-bool result throws
      /// InvalidCastException, and a null result throws NullReferenceException.
      /// </summary>
      private bool IsFeatureEnabled() {
         return (bool)ResourceLocator.GetInvoker().InvokeFunction(ResourceLocator.GetStream(), "1HY[?#6tJ=", new object[] { this });
      }

      /// <summary>
      /// The window handle exists only once the window has been sourced, so the hook and the
      /// session are set up here rather than in the constructor.
      /// </summary>
      private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e) {
         System.Windows.Interop.HwndSource hwndSource = System.Windows.Interop.HwndSource.FromHwnd(
            new System.Windows.Interop.WindowInteropHelper(this).
               Handle);

         hwndSource.AddHook(WindowProcHook);

         ISceneHost host = sceneCanvas;
         // The host is initialized before EditorSession receives it in its constructor.
         host.Initialize();

         powerManager = new PowerManagement(
            this,
            new Func<zensaNix.PowerManagement.Denies>(
               GetDenial));

         editorSession = new EditorSession(
            host,
            new WindowHost(this));

         editorSession.PropertyChanged += OnViewModelPropertyChanged;

         // Subscribes only to the visualizer that is active at this moment; a visualizer that
         // becomes active later does not get this handler. A matching property name triggers a
         // refresh of the animation editor.
         editorSession.Scene.CharacterArrayVisualizer.GetActiveVisualizer().PropertyChanged += (se, ti) => {
            if (ti.
               PropertyName == StringTable.GetString(1111067783)) {
               editorSession.AnimationEditor.Refresh();
            }
         }
         ;

         // Markup bindings resolve against the session from this point on.
         DataContext = editorSession;
         sceneSettings.Scene = editorSession.Scene;

         RebuildViewsAndCameras();

         editorSession.AddProjectChangedHandler(OnProjectChanged);

         // Selections made on the canvas are forwarded as an index to the session's
         // SetSelectedIndex.
         host.SetSelectionHandler(editorSession.SetSelectedIndex);
         editorSession.Scene.PropertyChanged += new PropertyChangedEventHandler(OnSceneSelectionChanged);

         UpdateEnabledToggles();

         // Queued at Normal priority, so the startup script runs only after this handler returns
         // and the dispatcher reaches the queued item.
         Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(RunStartupScript));
      }

      /// <summary>
      /// When ResizeMode forbids resizing (NoResize or CanMinimize), message 163 is marked handled
      /// so default processing does not act on it. The hook always returns zero.
      /// </summary>
      private IntPtr WindowProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
         if (msg == 163 && (ResizeMode == ResizeMode.NoResize || ResizeMode == ResizeMode.CanMinimize))
            handled = true;
         return IntPtr.Zero;
      }

      /// <summary>
      /// Locks resizing only on Windows 8 or later; on earlier systems ResizeMode is left
      /// unchanged.
      /// </summary>
      private void DisableResizeOnModernOs() {
         if (OperatingSystemExtensions.IsWindows8OrHigher(Environment.OSVersion))
            ResizeMode = System.Windows.ResizeMode.NoResize;
      }

      /// <summary>
      /// EnableResize is queued on the dispatcher rather than called directly, and only when the
      /// window is not already CanResize.
      /// </summary>
      private void ReleaseResizeLock() {
         if (ResizeMode != System.Windows.ResizeMode.CanResize) {
            Dispatcher.
               BeginInvoke(new Action(EnableResize));
         }
      }

      private void RunStartupScript() {
         ResourceLocator.GetInvoker().
            InvokeAction(ResourceLocator.GetStream(), "AN0\\m#6tJ=", new object[] { this });
      }

      /// <summary>
      /// A first run takes precedence: ShowWhatsNew is reached only when it is not a first run and
      /// a newer version runs for the first time.
      /// </summary>
      private void CheckFirstRun() {
         var versionManager = ServiceLocator.GetRequiredService<AppVersionManager>();

         if (versionManager.IsFirstRun)
            ShowWelcome();
         else if (versionManager.IsFirstRunOfNewerVersion)
            ShowWhatsNew();
      }

      /// <summary>
      /// Nothing happens when the caption is null or empty, or when ResolveAction returns null. Any
      /// exception the action throws is swallowed, with a beep as the only sign.
      /// </summary>
      private void RunPendingAction() {
         if (!String.IsNullOrEmpty(GetCaption())) {
            var action =
               ResolveAction(GetCaption());

            if (action != null) {
               try {
                  action();
               }
               catch (Exception) {
                  Console.Beep();
               }
            }
         }
      }

      /// <summary>
      /// Picks a branch by comparing the property name with StringTable strings; only the first
      /// match runs. The animation editor is refreshed after every notification, including one with
      /// a null name.
      /// </summary>
      private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
         string propertyName = e.PropertyName;

         if (propertyName != null) {
            if (propertyName == StringTable.GetString(1111071671)) {
               if (editorSession != null && editorSession.Project != null && editorSession.Project.GetCharacters() != null) {
                  // ty counts only RadioButton items, so separators and other items don't shift
                  // the index. With items [Radio, Separator, Radio] and SelectedCharacterIndex 1,
                  // the second radio is checked. The post-increment compares before adding one.
                  int ty = 0;

                  foreach (object o in characterToolBar.Items) {
                     System.Windows.Controls.RadioButton radioButton =
                        o as System.Windows.Controls.RadioButton;

                     if (radioButton != null) {
                        radioButton.IsChecked =
                           (System.Nullable<bool>)(ty++ == editorSession.SelectedCharacterIndex);
                     }
                  }
               }
            }
            else if (propertyName == StringTable.GetString(1111089438)) {
               // The frame tracker is updated only when a plot window and its chart both exist.
               if (boneChooser.PlotWindow != null && boneChooser.PlotWindow.Chart != null) {
                  boneChooser.PlotWindow.Chart.ShowFrameTracker(editorSession.CurrentFrame);
               }
            }
            else if (propertyName == StringTable.GetString(1110972338)) {
               // Acts only when the biomech tab is hidden while it is still the selected tab.
               if (editorSession != null && editorSession.BiomechTabVisibility != System.Windows.Visibility.Visible && mainTabControl.SelectedItem == biomechTab) {
                  RefreshProjectTitle();
               }
            }
            else if (propertyName == StringTable.GetString(1110970042) ||
                  propertyName == StringTable.GetString(1111089393)) {
               // Makes WPF query CanExecute again for all commands, so the enabled states of the
               // bound controls follow the changed property.
               System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
            else if (propertyName == StringTable.GetString(1110969859)) {
               timelineControl.TimelineExpander.IsExpanded = true;
            }
            else if (propertyName == StringTable.GetString(1110971113)) {
               ((System.Windows.Controls.RadioButton)cameraToolBar.Items[
                  editorSession.Scene.
                     CurrentCameraIndex]).
                  IsChecked = (System.Nullable<bool>)true;
            }
         }

         editorSession.AnimationEditor.Refresh();
      }

      /// <summary>
      /// When the scene's selected bone changes, the bone chooser's list selection follows it.
      /// </summary>
      private void OnSceneSelectionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
         if (e.PropertyName == StringTable.GetString(1111038045)) {
            boneChooser.SelectBoneInList(editorSession.Scene.SelectedBone);
         }
      }

      /// <summary>
      /// Rewinds to the region start only when the current frame lies after BeginFrame and at or
      /// before EndFrame; otherwise it rewinds to frame 0. With begin 10 and end 50, frame 30 goes
      /// to 10, while frame 10 and frame 60 both go to 0.
      /// </summary>
      private void PlayRegionOfInterest(object sender, System.Windows.RoutedEventArgs e) {
         editorSession.StopPlayback();

         if (editorSession.Project.RegionOfInterest.BeginFrame < editorSession.FixedCurrentFrame &&
               editorSession.Project.RegionOfInterest.EndFrame >= editorSession.FixedCurrentFrame) {
            editorSession.FixedCurrentFrame = editorSession.Project.RegionOfInterest.BeginFrame;
            playback.ScrollToFrame(editorSession.Project.RegionOfInterest.BeginFrame);
         }
         else {
            editorSession.FixedCurrentFrame = 0;
            playback.ScrollToStart();
         }
      }

      /// <summary>
      /// Playback is stopped before the step, as in PlayRegionOfInterest. This method does no
      /// bounds check of its own, so any range limit is left to the FixedCurrentFrame setter.
      /// </summary>
      private void StepBackFrame(object sender, System.Windows.RoutedEventArgs e) {
         editorSession.StopPlayback();
         editorSession.FixedCurrentFrame -= 1;
      }

      /// <summary>
      /// Tells the session the editor is no longer active when the window is deactivated.
      /// </summary>
      private void HandleEditorDeactivated(object sender, System.EventArgs e) {
         editorSession.SetActive(false);
      }
   }
}
