/*
 * Sets up the main editor window and, when a scene is loaded, wraps it in an AnimationDocument
 * that the window's controls bind to and listen to. The constructor sizes the window, shares its
 * name scope with the context menus, hooks bone-mapping changes and attaches persisted window
 * settings. OnLoadClick then creates the background job, the progress window and the document, and
 * subscribes the handlers that turn document, scene and panel changes into redraws, bone selection
 * and toolbar state. The session field is shared by most handlers and is only assigned in
 * OnLoadClick, so those handlers assume a load has already happened. Closing stops playback and
 * disposes the job.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using cytaRia;
using evveTix.CharacterAnimation;
using zensaNix;

namespace App.Ui
{
    public sealed partial class MainWindow2 : Window    {
        /// <summary>
        /// Null until OnLoadClick finds a scene; the bone-mapping handlers and the lambdas
        /// registered in OnLoadClick read it without a null check.
        /// </summary>
        private AnimationDocument session;
        /// <summary>
        /// A new instance is created on each load, owned by this window, and fed by the document's
        /// progress events.
        /// </summary>
        private OpenCommandProgressWindow progressWindow;
        private readonly RadioKeyHandlers binder;
        /// <summary>
        /// Disposed and set to null on close, so a second close does nothing to it.
        /// </summary>
        private BackgroundJob activeJob;

        internal Menu MainMenu;
        internal MenuItem FileMenuItem;
        private Button playButton;
        private ContextMenu viewContextMenu;
        internal RadioButton ViewModeRadioA;
        internal RadioButton ViewModeRadioB;
        internal RadioButton ViewModeRadioC;
        internal RadioButton ViewModeRadioD;
        internal RadioButton ViewModeRadioE;
        internal Button ResetButton;
        internal ToolBar MainToolBar;
        internal ToolBar CharacterToolBar;
        internal Label StatusLabel;
        private TimelineEditorControl handPosePanel;
        private Viewbox previewViewbox;
        internal CharacterViewControl Context;
        internal TabControl MainTabs;
        internal TabItem ProjectTab;
        internal TabItem EditTab;
        internal CheckBox LoopCheckBox;
        private ItemSelector trackSelector;
        private ContextMenu boneContextMenu;
        internal TabItem ExtraTab;
        internal StackPanel ToolPanel;
        internal CameraDragLabel CameraSettings;
        internal LightSettingsPanel LightSettings;
        internal FloorSettingsPanel FloorSettings;
        internal OrbitLabel MarkerSettings;
        internal PreviewPage SceneViewer;
        internal TabItem MotionTab;
        internal RadioButton MaleRadio;
        internal RadioButton FemaleRadio;
        internal RadioButton LongSleeveRadio;
        internal RadioButton MotionRadioD;
        internal RadioButton MotionRadioE;
        internal TabItem ScaleTab;
        internal CheckBox ScaleCheckA;
        internal CheckBox ScaleCheckB;
        internal CheckBox ScaleCheckC;
        internal TabItem FootTab;
        internal TabItem HeadTab;
        internal StackPanel HeadPanel;
        internal TabItem HandTab;
        private ItemSelector handSelector;
        private ContextMenu handContextMenu;
        internal RadioButton HandRadio;
        private ItemSelector legSelector;
        private ContextMenu legContextMenu;
        internal BoneMappingPanel BoneMapping;
        internal TabItem ForceTab;
        internal MainView FilePanel;
        internal TabItem BiomechTab;
        internal BiomechView BoneSelection;
        private Button CancelButton;
        private StackPanel ActionPanel;

        private bool isBusy;
        /// <summary>
        /// Read by RunPendingCommand; null or empty means there is nothing to run.
        /// </summary>
        private string pendingCommand;
        /// <summary>
        /// Optional gate run during load; null means the load goes ahead without a check.
        /// </summary>
        private Func<bool> preLoadCheck;
        /// <summary>
        /// When true, OnLoadClick returns at once; it changes only through SetIsLoading.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Each recent list is built from a looked-up key and a size argument of 10, except the
        /// file list, which uses 20.
        /// </summary>
        private readonly RecentList<dorvoVio.MruList.MruListEntry> recentScenes = new RecentList<dorvoVio.MruList.MruListEntry>(LookupStrings.Get(-1053684862), 10);
        private readonly RecentList<dorvoVio.MruList.TargetCharacterMruListEntry> recentList = new RecentList<dorvoVio.MruList.TargetCharacterMruListEntry>(LookupStrings.Get(-1053685655), 10);
        private readonly RecentList<dorvoVio.MruList.MruListEntry> recentFiles = new RecentList<dorvoVio.MruList.MruListEntry>(LookupStrings.Get(-1053685687), 20);


        private readonly RecentList<dorvoVio.MruList.HandPoseMruListEntry> recentHandPoses = new RecentList<dorvoVio.MruList.HandPoseMruListEntry>(LookupStrings.Get(-1053685707), 10);
        private readonly RecentList<dorvoVio.MruList.HandPoseMruListEntry> leftHandRecentPoses = new RecentList<dorvoVio.MruList.HandPoseMruListEntry>(LookupStrings.Get(-1053685740), 10);
        /// <summary>
        /// InitializeComponent must run first, because the following steps read controls such as
        /// the context menus and BoneMapping.
        /// </summary>
        public MainWindow2()        {
            this.InitializeComponent();

            // The default size is 80% of the work area; for a 1920 by 1040 work area the window
            // starts at 1536 by 832, before settings are attached.
            Width = 0.8 * SystemParameters.WorkArea.Width;
            Height = 0.8 * SystemParameters.WorkArea.Height;
            binder = new RadioKeyHandlers(this);

            // Context menus are not in the window's visual tree, so without the window's name
            // scope, element names used inside them would not resolve.
            ShareNameScope(new ContextMenu[] { viewContextMenu, boneContextMenu, handContextMenu, legContextMenu });
            BindBoneSelection();

            BindHandPoseSources();
            WindowSettingsManager.Attach(this, LookupStrings.Get(-1053685510));

            RestoreColumnWidth();
        }

        /// <summary>
        /// Static commands shared by all window instances; those built by CreateKeyCommand are
        /// given a key and modifier pair, while plain RoutedCommand instances carry no gesture and
        /// fire only from bound UI.
        /// </summary>
        public static readonly RoutedCommand NewCommand =    CreateKeyCommand(Key.N, ModifierKeys.Control);
        public static readonly RoutedCommand OpenCommand =    CreateKeyCommand(Key.O, ModifierKeys.Control);
        public static readonly RoutedCommand SaveCommand =    CreateKeyCommand(Key.S, ModifierKeys.Control);
        public static readonly RoutedCommand RefreshCommand =    new RoutedCommand();
        public static readonly RoutedCommand TimelineCommand =    CreateKeyCommand(Key.T, ModifierKeys.Control);

        public static readonly RoutedCommand InfoCommand =    CreateKeyCommand(Key.I, ModifierKeys.Control);
        public static readonly RoutedCommand ExportFbxCommand =    CreateKeyCommand(Key.E, ModifierKeys.Control);
        public static readonly RoutedCommand UndoAllCommand =    new RoutedCommand();
        public static readonly RoutedCommand ReloadCommand = new RoutedCommand();
        public static readonly RoutedCommand PlayCommand =    new RoutedCommand();
        public static readonly RoutedCommand StopCommand =    new RoutedCommand();
        public static readonly RoutedCommand PauseCommand =    new RoutedCommand();
        public static readonly RoutedCommand StepCommand = new RoutedCommand();

        /// <summary>
        /// F1 with ModifierKeys.None, so the key alone triggers help.
        /// </summary>
        public static readonly RoutedCommand HelpCommand =    CreateKeyCommand(Key.F1, ModifierKeys.None);
        public static readonly RoutedCommand CopyCommand =    CreateKeyCommand(Key.C, ModifierKeys.Control);
        public static readonly RoutedCommand BookmarkCommand =    CreateKeyCommand(Key.B, ModifierKeys.Control);
        public static readonly RoutedCommand CopyFrameCommand =    CreateKeyCommand(Key.C, ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand ResetCommand = new RoutedCommand();
        public static readonly RoutedCommand PasteCommand =    CreateKeyCommand(Key.V, ModifierKeys.Control);
        public static readonly RoutedCommand PasteSpecialCommand =    CreateKeyCommand(Key.V, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand ApplyCommand =    new RoutedCommand();
        public static readonly RoutedCommand RevertCommand = new RoutedCommand();

        public static readonly RoutedCommand DuplicateCommand =    CreateKeyCommand(Key.D, ModifierKeys.Control);

        public static readonly RoutedCommand ClearRecentCommand = CreateKeyCommand(Key.L, ModifierKeys.Control);

        public static readonly RoutedCommand PostProcessCmnd = CreateKeyCommand(Key.P, ModifierKeys.Control);

        public static readonly RoutedCommand UndoCommand =    CreateKeyCommand(Key.Z, ModifierKeys.Control);
        public static readonly RoutedCommand RedoCommand =    CreateKeyCommand(Key.Y, ModifierKeys.Control);

       
        /// <summary>
        /// This group uses Ctrl+Shift combinations, which keeps them apart from the Ctrl-only
        /// gestures above that share keys such as C, V and B.
        /// </summary>
        public static readonly RoutedCommand RotateCamera90DLeftCmd = CreateKeyCommand(Key.OemPeriod, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand PreviousKeyCommand = CreateKeyCommand(Key.OemComma, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand JumpCommand = CreateKeyCommand(Key.J, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand SelectAllCommand = CreateKeyCommand(Key.A, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand RenameCommand = CreateKeyCommand(Key.R, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MoveUpCommand = CreateKeyCommand(Key.Up, ModifierKeys.Control | ModifierKeys.Shift);
        public static readonly RoutedCommand MoveDownCommand = CreateKeyCommand(Key.Down, ModifierKeys.Control | ModifierKeys.Shift);

        public static readonly RoutedCommand CutCommand =    new RoutedCommand();

        public static readonly RoutedCommand ToggleBookmarkCommand =    CreateKeyCommand(Key.B, ModifierKeys.Control | ModifierKeys.Shift);

        /// <summary>
        /// Accessor pairs over private fields, used by the rest of the partial class instead of
        /// touching the fields directly.
        /// </summary>
        internal OpenCommandProgressWindow GetProgressWindow()
        {
            return progressWindow;
        }

        internal string GetPendingCommand()
        {
            return pendingCommand;
        }

        internal void SetPendingCommand(string value)
        {
            pendingCommand = value;
        }

        /// <summary>
        /// Each menu receives the window's own name scope object.
        /// </summary>
        private void ShareNameScope(ContextMenu[] menus)
        {
            foreach (ContextMenu menu in menus)
                NameScope.SetNameScope(menu, NameScope.GetNameScope(this));
        }

        /// <summary>
        /// Uses DependencyPropertyDescriptor.AddValueChanged on the BoneMapping instance, because
        /// the panel's bone-name properties raise no events of their own. A source change selects a
        /// bone on the source character and a target change selects one on the target character.
        /// Both paths read session, so they expect a load to have run.
        /// </summary>
        private void BindBoneSelection()
        {
            var hdp = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(    BoneMappingPanel.SourceBoneNameProperty, typeof(BoneMappingPanel));
            hdp.AddValueChanged(BoneMapping, OnSourceBoneChanged);

            var hdp2 =    System.ComponentModel.DependencyPropertyDescriptor.FromProperty(    BoneMappingPanel.TargetBoneNameProperty, typeof(BoneMappingPanel));
            hdp2.AddValueChanged(    BoneMapping,
                (o, e) =>
                {
                    var targetBoneName = BoneMapping.SelectedTargetBoneName;
                    var targetCharacter = session.Scene.TargetCharacter3D;
                    SelectBone(targetCharacter, targetBoneName);
                });
        }

        /// <summary>
        /// Playback is stopped only if a session exists and is playing.
        /// </summary>
        private void HandleClosed(object sender, EventArgs e)
        {
            if (session != null && session.IsPlaying)
                session.StopPlayback();

            if (activeJob != null)
            {
                activeJob.Dispose();
                activeJob = null;
            }
        }

        /// <summary>
        /// Runs an entry from the resource code stream through the invoker, passing this window as
        /// the only argument, and casts the returned object to bool; a non-bool result makes the
        /// cast throw.
        /// </summary>
        private bool IsActivated()
        {
            Invoker invoker = ResourceAccess.GetInvoker();
            Stream codeStream = ResourceAccess.GetCodeStream();
            return (bool)invoker.Invoke(codeStream, ";F!cG9heDZ", new object[] { this }, null, null);
        }

        internal Func<bool> GetPreLoadCheck()
        {
            return preLoadCheck;
        }

        internal void SetPreLoadCheck(Func<bool> value)
        {
            preLoadCheck = value;
        }

        internal bool GetIsLoading()
        {
            return isLoading;
        }

        internal void SetIsLoading(bool value)
        {
            isLoading = value;
        }

        /// <summary>
        /// Load sequence: guard against re-entry, prepare the scene, run the optional check, then
        /// build the job, the progress window and, if there is a scene, the document with all its
        /// subscriptions.
        /// </summary>
        private void OnLoadClick(object sender, RoutedEventArgs e)
        {
            if (GetIsLoading())
                return;

            // The scene is initialized before the check, so it is prepared even when the check
            // then cancels the load.
            Context.InitializeScene();
            if (GetPreLoadCheck() != null && !GetPreLoadCheck()())
                return;

            // The job asks for freezing only while the session plays or tracks; with no session or
            // an idle one it reports NeedsThawing.
            activeJob = new BackgroundJob(this,
                                                                () =>    {
                                                                        if (session == null)    return BackgroundJob.JobState.NeedsThawing;
                                                                        if (session.IsPlayingOrTracking)
                                                                        {
                                                                            return BackgroundJob.JobState.NeedsToBeFrozen;
                                                                        }
                                                                        return BackgroundJob.JobState.NeedsThawing;
                                                                                            } 
                );

            progressWindow = new OpenCommandProgressWindow();
            progressWindow.Owner = this;


            Context.Focus();
            // Without a scene no document is created, and session keeps its earlier value.
            if    (Context.Scene    !=    null)
            {
                session = new AnimationDocument(Context.Scene);
                session.AnimationEditor = Context;
                session.AddRefreshHandler(new EventHandler(OnDocumentRefresh));
                session.PropertyChanged += OnDocumentPropertyChanged;
                // Only one looked-up property name on the character properties triggers a redraw;
                // all other changes are ignored.
                session.Scene.CharacterArrayVisualizer.GetCharacterProperties().PropertyChanged +=
                                                                new System.ComponentModel.PropertyChangedEventHandler(
                                                                                (o, args) => 
                                                                                {
                                                                                    if(args.PropertyName == LookupStrings.Get(-1053648133))
                                                                                        Context.Invalidate();
                                                                                }
                                                                                );
                // Render requests from the view are forwarded to the document.
                Context.AddRenderRequestedHandler    (new EventHandler(    (o, args) => { session.Render(); }    ));
                // Bindings in the window resolve against the document from here on.
                this.DataContext = session;
                SceneViewer.Scene = session.Scene;
                RebuildCameraList();
                SyncClothingAndGenderChecks();
                session.AddProgressDelegate(new ProgressChangedEventHandler(progressWindow.OnProgressChanged));
                session.AddLoadedHandler(new EventHandler(OnWindowLoaded));
                // The mapping is updated and the recent entry saved only when a project is open,
                // but the view is redrawn in every case.
                BoneMapping.RefreshRequested = () =>
                                                {
                                                    if (session.Project != null)
                                                    {
                                                        session.UpdateBoneMapping();
                                                        SaveRecentEntry();
                                                    }
                                                    Context.Invalidate();
                                                };
                // The view reports an index and the document cycles its current character with it.
                Context.SetFrameAction(new Action<int>(            (idx) =>
                                                                                {
                                                                                    session.CycleCurrentCharacter(idx);
                                                                                }
                                                                        )
                                                            );
            }

            // Checked separately, so the selection handler is subscribed whenever a scene exists.
            if (Context.Scene != null)
                Context.Scene.PropertyChanged += HandleSelectionPropertyChanged;

            // Queued at Normal priority, so the notice runs after this handler returns rather than
            // inside the click.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ShowStartupNotice));
        }

        /// <summary>
        /// Uses the same invoker mechanism as IsActivated, passing this window, and discards the
        /// result.
        /// </summary>
        private void ShowStartupNotice()
        {
            Invoker invoker = ResourceAccess.GetInvoker();
            Stream codeStream = ResourceAccess.GetCodeStream();
            invoker.Invoke(codeStream, "XA)5Y9heDZ", new object[] { this }, null, null);
        }

        /// <summary>
        /// Compares the current version with the one stored in the registry and acts only when the
        /// current one is newer. Example: stored 2.1 and current 3.0 gives ShowFirstPanel; nothing
        /// stored parses to 0.0, whose Major is 0, so ShowSavePoseMenu runs instead.
        /// </summary>
        private void CheckForUpdates()
        {
            Version prevVersion = null;
            string storedVersion = RegistryHelper.RestoreStringValue(LookupStrings.Get(-1053685532), LookupStrings.Get(-1053685551));
            try
            {
                // the stored value might not exist yet
                prevVersion = new Version(storedVersion);
            }
            catch
            {
                // A missing or malformed stored value makes the Version constructor throw, and the
                // fallback is version 0.0.
                prevVersion = new Version();
            }

            if (AppVersion.GetCurrent() > prevVersion)
            {
                // The new version is stored before any panel is shown, so each later start
                // compares against it.
                RegistryHelper.StoreValueForCurrentUser(LookupStrings.Get(-1053685532), AppVersion.GetCurrent().ToString());

                if (prevVersion.Major > 0)
                {
                    ShowFirstPanel();
                    return;
                }

                ShowSavePoseMenu();
            }
        }

        /// <summary>
        /// Takes the selected source bone name and selects it on the scene's source character.
        /// </summary>
        private void OnSourceBoneChanged(object sender, EventArgs e)
        {
            var sourceBoneName = BoneMapping.SelectedSourceBoneName;
            var sourceCharacter = session.Scene.Character3D;
            SelectBone(sourceCharacter, sourceBoneName);
        }

        /// <summary>
        /// A null character leaves the current selection unchanged, while a null name clears it.
        /// Otherwise the trimmed name is looked up through the character's indexer and the result
        /// is assigned as the selection, whatever the indexer returns.
        /// </summary>
        private void SelectBone(Character3D character, string boneName)
        {
            if (character == null)
                return;

            if (boneName != null)
            {
                Bone3D bone = character[boneName.Trim()];
                Context.Scene.SelectedBone = bone;
                return;
            }

            Context.Scene.SelectedBone = null;
        }

        /// <summary>
        /// Maps the pending command to an action and runs it; an empty command or a null action
        /// does nothing. Any exception is swallowed with a beep. The pending value is not cleared
        /// here.
        /// </summary>
        private void RunPendingCommand()
        {
            if (string.IsNullOrEmpty(GetPendingCommand()))
                return;

            Action action = GetActionForDroppedPath(GetPendingCommand());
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

        /// <summary>
        /// The view is redrawn for every notification, including ones with a null property name,
        /// before the name is matched against three looked-up keys.
        /// </summary>
        private void OnDocumentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Context.Invalidate();

            string property = e.PropertyName;
            if (property == null)
                return;

            if (property == LookupStrings.Get(-1053664959))
            {
                if (session != null && session.Project != null && session.Project.GetScene() != null)
                {
                    var index = 0;
                    // Only radio buttons are counted. With items Separator, radio, radio, radio
                    // and SelectedCharacterIndex 1, the second radio button is checked and the
                    // others are unchecked.
                    foreach (var c in CharacterToolBar.Items)
                    {
                        RadioButton rb = c as RadioButton;
                        if (rb != null)
                            rb.IsChecked = (index++ == session.SelectedCharacterIndex);
                    }

                }
                // Runs for this property even when there is no project or scene, since it is
                // outside the inner check.
                SyncClothingAndGenderChecks();
            }
            else if (property == LookupStrings.Get(-1053666096))
            {
                // The frame tracker follows the current frame only when the preview window and its
                // editing helper both exist.
                if (BoneSelection.previewWindow != null && BoneSelection.previewWindow.FrameEditingHelper != null)
                    BoneSelection.previewWindow.FrameEditingHelper.ShowFrameTracker(session.CurrentFrame);
            }
            else if (property == LookupStrings.Get(-1053678598))
            {
                // If the biomech tab is hidden while it is the selected tab, the selection moves
                // to the project tab.
                if(    session!=null && 
                        session.BiomechTabVisibility!=Visibility.Visible &&    
                        MainTabs.SelectedItem == BiomechTab )
                    SelectProjectTab();
            }
        }

        /// <summary>
        /// Redraws the view on each document refresh.
        /// </summary>
        private void OnDocumentRefresh(object sender, System.EventArgs e)
        {
            this.Context.Invalidate();
        }

        }
}
