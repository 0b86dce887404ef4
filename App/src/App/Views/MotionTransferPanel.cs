using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;
using ixmeDex.MruList;
using cytaRia;
using zensaNix;
using static global::MessageDialog;

namespace App.Views
{
    public sealed partial class MotionTransferPanel
    {
        #region Fields

        private Style menuItemStyle;
        private readonly RecentFileList<TargetCharacterMruListEntry> recentTargets =
            new RecentFileList<TargetCharacterMruListEntry>(ResourceStrings4.GetString(-194591253), 10);

        private ContextMenu targetMenu;
        private StackPanel viewModePanel;
        private RadioButton sideBySideRadio;
        private RadioButton overlayRadio;
        private CheckBox advancedTransferCheckBox;
        private Button profileButton;
        internal Button streamingButton;
        private Expander optionsExpander;
        private BoneMappingEditor boneMappingEditor;

        #endregion


        #region Constructor

        public MotionTransferPanel()
        {
            InitializeComponent();
            InitBoneMappingHandlers();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion


        #region Event Handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A new streaming view model is created on every load and replaces the button's data
            // context.
            StreamingViewModel streaming = new StreamingViewModel(GetSession());
            streaming.AddRequested(delegate
            {
                var viewModel = (StreamingViewModel) streamingButton.DataContext;
                var settings = new NetworkSettingsViewModel();
                settings.UdpPort = viewModel.UdpPort;
                var dialog = new DialogWindow
                {
                    Owner = Window.GetWindow(this),
                    DataContext = settings
                };
                var result = dialog.ShowDialog();
                // The port is copied back only when the network dialog is confirmed.
                if (result.GetValueOrDefault())
                    viewModel.UdpPort = settings.UdpPort;
            });
            streamingButton.DataContext = streaming;
            // Session events are hooked only at run time, because the designer has no session to
            // subscribe to.
            if (!ControlHelper.IsInDesignMode(this))
            {
                GetSession().PropertyChanged += OnSessionPropertyChanged;
                GetSession().Scene.PropertyChanged += OnScenePropertyChanged;
                UpdateControlsEnabled();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are removed under the same condition they were added, so Loaded and
            // Unloaded stay paired.
            if (!ControlHelper.IsInDesignMode(this))
            {
                GetSession().PropertyChanged -= OnSessionPropertyChanged;
                GetSession().Scene.PropertyChanged -= OnScenePropertyChanged;
            }
        }

        private void InitBoneMappingHandlers()
        {
            ControlHelper.AddPropertyValueChangedHandler(boneMappingEditor,
                BoneMappingEditor.SelectedSourceBoneNameProperty,
                delegate
                {
                    var boneName = boneMappingEditor.SelectedSourceBoneName;
                    var character = GetSession().Scene.Character3D;
                    SelectSourceBone(character, boneName);
                });
            ControlHelper.AddPropertyValueChangedHandler(boneMappingEditor,
                BoneMappingEditor.HighlightedTargetBoneNameProperty,
                delegate
                {
                    SkeletonJoint joint = null;
                    var boneName = boneMappingEditor.HighlightedTargetBoneName;
                    // A null highlighted name, or no target character, passes a null joint and
                    // clears the highlight.
                    if (boneName != null)
                    {
                        if (GetSession().Scene.TargetCharacter3D != null)
                            joint = GetSession().Scene.TargetCharacter3D[boneName];
                    }

                    GetSession().Scene.HighlightImportedBone(joint, false);
                });
            ControlHelper.AddPropertyValueChangedHandler(boneMappingEditor,
                BoneMappingEditor.CanChangeTargetBoneProperty,
                delegate
                {
                    // Entering target-bone editing switches the main window to its default mode; a
                    // different host window type is ignored.
                    if (boneMappingEditor.CanChangeTargetBone)
                    {
                        var window = Window.GetWindow(this) as MainWindow2;
                        window?.SelectDefaultMode();
                    }
                });
        }

        #endregion

        #region View Models

        public Style MenuItemStyle
        {
            get => menuItemStyle;
            set => menuItemStyle = value;
        }

        #endregion

        #region Private Methods

        private MotionCaptureSession GetSession()
        {
            return (MotionCaptureSession) DataContext;
        }

        private Window GetOwnerWindow()
        {
            return Window.GetWindow(this);
        }

        private void OnFinishMotionTransfer(object sender, EventArgs e)
        {
            // Nothing happens without an open project, so the recent list is not updated either.
            if (GetSession().Project != null)
            {
                GetSession().FinishMotionTransfer();
                AddToRecentList();
            }
        }

        /// <summary>
        /// Sets the selected bone for the character based on its name.
        /// </summary>
        /// <param name="character"> The character to update the selected bone for. </param>
        /// <param name="boneName"> The name of the bone to select. If null, the current selected bone is cleared. </param>
        private void SelectSourceBone(Character3D character, string boneName)
        {
            // Selection changes are ignored while the panel is hidden, so the editor does not move
            // the scene selection.
            if (!IsVisible)
                return;

            // With no source character nothing is changed, even when the bone name is null.
            if (character != null)
            {
                if (boneName != null)
                {
                    var bone = character[boneName];
                    GetSession().Scene.SelectedBone = bone;
                }
                else
                    GetSession().Scene.SelectedBone = null;
            }
        }

        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (propertyName == ResourceStrings4.GetString(-194618943)
                || propertyName == ResourceStrings4.GetString(-194618963))
                UpdateViewModeChecks();
            else if (propertyName == ResourceStrings4.GetString(-194618996))
                AddToRecentList();
        }

        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            if (propertyName == ResourceStrings4.GetString(-194567383))
            {
                var bone = GetSession().Scene.SelectedBone;
                // Only bones belonging to the source character are mirrored into the editor, so
                // selecting a target bone in the scene does not change the source selection.
                if (bone != null && bone.Character == GetSession().Scene.Character3D)
                    boneMappingEditor.SelectedSourceBoneName = bone.Name;
            }
            else if (propertyName == ResourceStrings4.GetString(-194567364))
            {
                // The imported bone is copied into the editor only while it allows the target bone
                // to be changed.
                if (GetSession().Scene.SelectedImportedBone != null && boneMappingEditor.CanChangeTargetBone)
                    boneMappingEditor.SelectedTargetBoneName = GetSession().Scene.SelectedImportedBone.Name;
            }
            else if (propertyName == ResourceStrings4.GetString(-194567423))
                UpdateControlsEnabled();
        }

        private void OnLoadMotionFileClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;
            using (var dialog = FileOpenDialogWrapper.Create(FileTypeRegistry.FileTypeGroup, ResourceStrings4.GetString(-194591633)))
            {
                result = dialog.ShowDialog(GetOwnerWindow());
                fileName = dialog.GetFileName();
            }

            if (result.GetValueOrDefault())
                LoadMotionFile(fileName);
        }

        private void OnClearProfileClick(object sender, RoutedEventArgs e)
        {
            GetSession().ClearTransferProfile();
        }

        /// <summary>
        /// Loads motion from the specified file into the current session.
        /// </summary>
        /// <param name="fileName"> The file name of the motion to load. </param>
        public void LoadMotionFile(string fileName)
        {
            if (!ActivateTab())
                return;

            try
            {
                GetSession().LoadMotionTransferProfile(fileName);
            }
            catch (Exception exception)
            {
                // Inner exception messages are unwrapped one level so the user sees the underlying
                // cause.
                var message = string.Format(ResourceStrings4.GetString(-194597786), fileName, exception.UnwrapOne().Message);
                global::MessageDialog.ShowError(GetOwnerWindow(), ResourceStrings4.GetString(-194597736), message);
                return;
            }

            AddToRecentList();
        }

        private void OnSideBySideChecked(object sender, RoutedEventArgs e)
        {
            // Both radio buttons share this handler; reading the side-by-side state covers the
            // overlay case, since checking overlay unchecks it.
            if (GetSession() != null && sideBySideRadio.IsEnabled)
            {
                var isChecked = sideBySideRadio.IsChecked;
                if (isChecked.HasValue)
                    GetSession().SideBySideEnabled = sideBySideRadio.IsChecked.Value;
            }
        }

        private void OnAdvancedTransferChanged(object sender, RoutedEventArgs e)
        {
            // Changes made while the box is disabled, such as those from UpdateViewModeChecks, are
            // not written back to the session.
            if (GetSession() != null && advancedTransferCheckBox.IsEnabled)
            {
                var isChecked = advancedTransferCheckBox.IsChecked;
                if (isChecked.HasValue)
                    GetSession().AdvancedMotionTransferEnabled = advancedTransferCheckBox.IsChecked.Value;
            }
        }

        private void PopulateMenu(ItemCollection items)
        {
            // The menu is rebuilt every time it opens, so newly added recent targets show up
            // without extra bookkeeping.
            items.Clear();
            var selectCommand = new DelegateCommand(OnSelectCharacter, null);
            // The first item passes ExportProfile.None, which clears the target character via the
            // same command as the named profiles.
            items.Add(new MenuItem {Header = ResourceStrings4.GetString(-194591597), Command = selectCommand, CommandParameter = ExportProfile.None});
            items.Add(new MenuItem {Header = ResourceStrings4.GetString(-194591559), Style = MenuItemStyle});
            foreach (var profile in ExportProfile.All)
                items.Add(new MenuItem {Header = profile.Name, Command = selectCommand, CommandParameter = profile});

            // The recent-items header is inserted at the position the recent entries started, and
            // only when at least one entry was added.
            var recentIndex = items.Count;
            if (recentTargets.AddMenuItems(items, OnRecentEntrySelected, int.MaxValue) > 0)
                items.Insert(recentIndex, new MenuItem {Header = ResourceStrings4.GetString(-194591540), Style = MenuItemStyle});
            var otherFileItem = new MenuItem
                    {Header = ResourceStrings4.GetString(-194591527), Command = MainWindow2.TrimCommand};
            items.Add(new Separator());
            items.Add(otherFileItem);
        }

        private void OnSelectCharacter(object parameter)
        {
            var profile = (ExportProfile) parameter;
            GetSession().SetTargetCharacterDescriptor(profile);
        }

        public void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            var menu = (ItemsControl) sender;
            PopulateMenu(menu.Items);
        }

        private void OnRecentEntrySelected(TargetCharacterMruListEntry entry)
        {
            if (entry.FileExists)
                LoadMotion(entry.FilePath, entry.MotionProfileData);
            else
            {
                global::MessageDialog.ShowError(GetOwnerWindow(), ResourceStrings4.GetString(-194591517), string.Format(ResourceStrings4.GetString(-194590966), entry.FilePath));
                // A recent entry whose file no longer exists is removed after the error is shown.
                recentTargets.Remove(entry.FilePath);
            }
        }

        public void OnOpenProfileClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;
            using (var dialog = FileOpenDialogWrapper.Create(FileTypes3.ExtendedFileTypes, ResourceStrings4.GetString(-194590956)))
            {
                result = dialog.ShowDialog(GetOwnerWindow());
                fileName = dialog.GetFileName();
            }

            if (result.GetValueOrDefault())
            {
                var entry = recentTargets.FindByPath(fileName);
                LoadMotion(fileName, entry?.MotionProfileData);
            }
        }

        /// <summary>
        /// Loads the target character from the specified file and applies the motion profile data.
        /// </summary>
        /// <param name="fileName"> The file name of the target character to load. </param>
        /// <param name="profileData"> The motion profile data to apply, or null to choose one. </param>
        public void LoadMotion(string fileName, string profileData)
        {
            if (!ActivateTab())
                return;

            var project = GetSession().Project;
            // Tracking is stopped only when the project is known not to be a live session; a null
            // project or descriptor leaves it running.
            if (project?.ProjectDescriptor?.IsLiveSession == false)
                GetSession().StopTracking();
            try
            {
                var profile = ExportProfile.FromFile(fileName);
                GetSession().SetTargetCharacterDescriptor(profile);
                // Profile data stored for the matching extension with a version below 2 is
                // dropped, so the user chooses a profile again instead of applying it.
                if (IsOutdatedBvhProfile(fileName, profileData))
                    profileData = null;
                // When profile data is passed in, the transfer is not completed automatically;
                // only a profile chosen through the dialog decides that.
                var completeTransfer = string.IsNullOrEmpty(profileData);
                if (string.IsNullOrEmpty(profileData))
                    profileData = ChooseProfile(out completeTransfer);
                if (!string.IsNullOrEmpty(profileData))
                    GetSession().LoadMotionTransferProfile(new StringReader(profileData));
                if (completeTransfer)
                    GetSession().TryCompleteTransfer();
                if (!GetSession().SupressAutoPlay)
                    GetSession().Play(false);
            }
            catch (Exception exception)
            {
                // A target that failed to load is taken out of the recent list so it is not
                // offered again.
                recentTargets.Remove(fileName);
                var message = string.Format(ResourceStrings4.GetString(-194597786), fileName, exception.UnwrapOne().Message);
                global::MessageDialog.ShowError(GetOwnerWindow(), ResourceStrings4.GetString(-194597736), message);
                return;
            }

            AddToRecentList();
        }

        /// <summary>
        /// Returns true only for non-empty profile data whose file name ends with the extension
        /// named by the resource string and whose stored version is below 2.
        /// </summary>
        private bool IsOutdatedBvhProfile(string fileName, string profileData)
        {
            if (!string.IsNullOrEmpty(profileData) && fileName.EndsWith(ResourceStrings4.GetString(-194547134), StringComparison.CurrentCultureIgnoreCase)
                                         && MotionRetargeter.ReadVersion(new StringReader(profileData)) < 2)
                return true;
            return false;
        }

        /// <summary>
        /// Shows a dialog to select a motion transfer profile and returns the selected profile's data.
        /// </summary>
        /// <param name="completeTransfer">Whether the transfer should be completed with the selected profile.</param>
        /// <returns>The motion transfer profile data as a string, or null to keep the current profile.</returns>
        private string ChooseProfile(out bool completeTransfer)
        {
            // Each entry pairs profile text with its dialog button; the list index doubles as the
            // task dialog's returned choice, so the order of adding must match the button order.
            var profiles = new List<(string ProfileData, DialogButton Button, bool CompleteTransfer)>();
            var retargeter = GetSession().GetActorTracker(GetSession().SelectedCharacterIndex);
            var deviceName = retargeter.GetType().GetCustomAttribute<DescriptionAttribute>()?.Description;
            if (deviceName == null && retargeter.IsEmpty())
                deviceName = ResourceStrings4.GetString(-194590926);
            var currentData = retargeter.SaveToString();
            var currentButton = new DialogButton();
            currentButton.SetCommandButton(true);
            currentButton.SetDescription(deviceName != null
                ? ResourceStrings4.GetString(-194590898) + deviceName + ResourceStrings4.GetString(-194572404)
                : ResourceStrings4.GetString(-194590885));
            currentButton.SetText(ResourceStrings4.GetString(-194590890));
            // The current profile always goes first, at index 0, which the fallback below relies
            // on.
            profiles.Add((currentData, currentButton, true));
            foreach (var profile in ExportProfile.All)
            {
                var candidate = profile.CreateProfile(GetSession().Character3D, GetSession().GraphicsDevice);
                // Export profiles whose mapping cannot retarget to the current bone mapping are
                // never offered.
                if (!candidate.CanRetargetTo(retargeter.GetBoneMapping()))
                    continue;
                var candidateData = candidate.SaveToString();
                // Profiles equivalent to one already listed are skipped, so the dialog holds no
                // duplicate choices.
                if (!ContainsEquivalentProfile(profiles.Select(item => item.ProfileData), candidateData))
                {
                    var button = new DialogButton();
                    button.SetDescription(profile.Name);
                    button.SetText(ResourceStrings4.GetString(-194590848));
                    profiles.Add((candidateData, button, true));
                }
            }

            foreach (var entry in recentTargets.GetEntries())
            {
                if (string.IsNullOrEmpty(entry.MotionProfileData))
                    continue;
                var profileItems = MotionRetargeter.ReadProfileItems(new StringReader(entry.MotionProfileData));
                // Recent entries with no profile items, or whose targets are missing from the
                // current mapping, are skipped.
                if (profileItems.Count > 0
                    && MotionRetargeter.AllTargetsExist(retargeter.GetBoneMapping(), profileItems))
                {
                    if (!ContainsEquivalentProfile(profiles.Select(item => item.ProfileData), entry.MotionProfileData))
                    {
                        var button = new DialogButton();
                        button.SetDescription(Path.GetFileName(entry.FilePath));
                        button.SetText(ResourceStrings4.GetString(-194590812));
                        // Profiles from recent entries are applied as stored, so they do not
                        // trigger completing the transfer.
                        profiles.Add((entry.MotionProfileData, button, false));
                    }
                }
            }

            (string ProfileData, DialogButton Button, bool CompleteTransfer) chosen;
            // Only one entry means just the current profile was offered, so it is taken without
            // asking the user.
            switch (profiles.Count)
            {
                case 1:
                    chosen = profiles.Single();
                    break;
                // With exactly two entries and an empty current mapping, the second entry is the
                // one real candidate, so it is picked without a dialog.
                case 2 when retargeter.IsEmpty():
                    chosen = profiles[1];
                    break;
                default:
                {
                    var options = new DialogOptions();
                    options.SetOwner(GetOwnerWindow());
                    options.SetTitle(ResourceStrings4.GetString(-194590746));
                    options.SetMainInstruction(ResourceStrings4.GetString(-194590746));
                    options.SetContent(ResourceStrings4.GetString(-194591205));
                    foreach (var item in profiles)
                        options.GetButtons().Add(item.Button);
                    var choice = global::MessageDialog.ShowTaskDialog(options);
                    // A dismissed dialog has no value and falls back to index 0, the
                    // current-profile entry, which leaves the active profile untouched.
                    chosen = choice.HasValue ? profiles[choice.Value] : profiles[0];
                    break;
                }
            }

            completeTransfer = chosen.CompleteTransfer;
            // The current-profile button is the only command button added here; choosing it
            // returns null so the caller keeps the profile already loaded.
            if (!chosen.Button.IsCommandButton())
                return chosen.ProfileData;
            else
                return null;
        }

        private static bool ContainsEquivalentProfile(IEnumerable<string> profiles, string profileData)
        {
            return profiles.Any(profile =>
            {
                using (var first = new StringReader(profileData))
                using (var second = new StringReader(profile))
                    return MotionRetargeter.AreEquivalent(first, second);
            });
        }

        /// <summary>
        /// Saves the current target file and its transfer profile to the recent list. Nothing is
        /// recorded when the descriptor has no file path.
        /// </summary>
        private void AddToRecentList()
        {
            var descriptor = GetSession().TargetCharacterDescriptor;
            if (descriptor == null || !descriptor.HasFilePath())
                return;
            // A target that is the same file as the opened animation is not added to the recent
            // list.
            if (!string.IsNullOrEmpty(GetSession().OpenedAnimationFilePathName) && descriptor.GetFileName() == GetSession().OpenedAnimationFilePathName)
                return;

            var writer = new StringWriter();
            var written = GetSession().WriteTransferProfile(writer);
            var entry = new TargetCharacterMruListEntry
            {
                FilePath = descriptor.GetFileName(),
                MotionProfileData = written ? writer.ToString() : null
            };
            recentTargets.Add(entry);
        }

        private void UpdateControlsEnabled()
        {
            var hasTarget = GetSession().Scene.TargetCharacter3D != null;
            viewModePanel.IsEnabled = hasTarget;
            advancedTransferCheckBox.IsEnabled = hasTarget;
            // The options section is expanded when a target exists and collapsed when it does not.
            optionsExpander.IsExpanded = hasTarget;
            UpdateViewModeChecks();
        }

        private void UpdateViewModeChecks()
        {
            if (GetSession().Scene.TargetCharacter3D != null)
            {
                sideBySideRadio.IsChecked = GetSession().SideBySideEnabled;
                overlayRadio.IsChecked = !GetSession().SideBySideEnabled;
                advancedTransferCheckBox.IsChecked = GetSession().AdvancedMotionTransferEnabled;
            }
            else
            {
                sideBySideRadio.IsChecked = false;
                overlayRadio.IsChecked = false;
                advancedTransferCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Exports the animation of the selected character to a file.
        /// </summary>
        /// <param name="clip"> The timeline clip to export. </param>
        public void ExportClip(TimelineClip clip)
        {
            // A missing session or a descriptor that rejects export gives an audible beep and
            // nothing else.
            if (GetSession() == null || !GetSession().ProjectDescriptor.CanExportBvh())
            {
                Console.Beep();
                return;
            }

            var dialog = CreateExportDialog(clip);
            try
            {
                // The file name comes from the save dialog only when it is confirmed; otherwise
                // null is passed and the region action is cancelled.
                if (!GetSession().TryConfirmRegionAction(clip, () => dialog.ShowDialog(GetOwnerWindow()) == true ? dialog.GetFileName() : null, ShowExportOptions, false))
                    return;
            }
            catch (Exception exception)
            {
                var message = string.Format(ResourceStrings4.GetString(-194595960), dialog.GetFileName(), exception.UnwrapOne().Message);
                global::MessageDialog.ShowError(GetOwnerWindow(), ResourceStrings4.GetString(-194591116), message);
                return;
            }

            // The recent list and completion dialog are reached only after a successful, confirmed
            // export.
            AddToRecentList();
            ShowExportComplete(dialog.GetFileName());
        }

        /// <summary>
        /// Creates the save file dialog for exporting the clip, with the filter
        /// that matches the default extension selected.
        /// </summary>
        /// <param name="clip"> The timeline clip to export. </param>
        private FileSaveDialogWrapper CreateExportDialog(TimelineClip clip)
        {
            var filter = ResourceStrings4.GetString(-194591097);
            var extension = GetSession().GetProjectLabel();
            var dialog = new FileSaveDialogWrapper
            {
                Title = ResourceStrings4.GetString(-194561476)
            };
            dialog.SetFilter(filter);
            dialog.SetDefaultExt(extension);
            dialog.SetInitialDirectory(GetSession().GetClipDescription(clip) + ResourceStrings4.GetString(-194572420) + extension);
            // Filter text alternates description and pattern, so patterns sit at odd indexes. For
            // "A|*.x|B|*.y" index 1 checks "*.y" at part 3 and selects filter 2.
            var filterParts = filter.Split('|');
            for (var index = 0; index * 2 + 1 < filterParts.Length; index++)
            {
                if (filterParts[index * 2 + 1].EndsWith(ResourceStrings4.GetString(-194572420) + extension, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Filter indexes in the dialog are 1-based, hence index + 1.
                    dialog.SetFilterIndex(index + 1);
                    break;
                }
            }

            return dialog;
        }

        /// <summary>
        /// Shows the export options dialog and stores the chosen options in the project.
        /// </summary>
        /// <param name="view"> The hosted view whose element is shown in the dialog. </param>
        /// <param name="exportCamerasEnabled"> Whether exporting cameras is available. </param>
        /// <returns> True if the options were confirmed, otherwise false. </returns>
        private bool ShowExportOptions(IHostedView view, bool exportCamerasEnabled)
        {
            var element = view == null ? null : view.GetElement();
            var frameRate = (float) GetSession().Project.FrameRate;
            var exportFrameRate = GetSession().Project.GetOptions().ExportFramesPerSecond;
            // A stored export rate of zero or less means unset, so the project frame rate is shown
            // instead.
            if (exportFrameRate <= 0)
                exportFrameRate = frameRate;
            var optionsWindow = new ExportOptionsWindow(GetSession().GetActorTracker(GetSession().SelectedCharacterIndex)?.HasRootOffset() == true)
            {
                RecenterCoordinates = GetSession().Project.GetOptions().RecenterOnExportEnabled,
                TPoseInFirstFrame = GetSession().Project.GetOptions().ExportTPoseEnabled,
                ExportCameras = GetSession().Project.GetOptions().ExportCamerasEnabled,
                LoopAnimation = GetSession().Project.GetOptions().ExportLoopAnimationEnabled,
                StoreRemovedTranslationToRoot = GetSession().Project.GetOptions().ExportStoreRemovedTranslationToRootEnabled
            };
            optionsWindow.SetExportCamerasEnabled(exportCamerasEnabled);
            optionsWindow.ExportFramesPerSecond = exportFrameRate;
            optionsWindow.SetFramesPerSecond(frameRate);
            optionsWindow.SetContent(element);
            optionsWindow.Owner = GetOwnerWindow();
            var window = optionsWindow;
            var result = window.ShowDialog();
            var confirmed = result.GetValueOrDefault();
            // Options are written back to the project only on confirmation; cancelling leaves the
            // stored settings untouched.
            if (confirmed)
            {
                GetSession().Project.GetOptions().RecenterOnExportEnabled = window.RecenterCoordinates;
                GetSession().Project.GetOptions().ExportTPoseEnabled = window.TPoseInFirstFrame;
                GetSession().Project.GetOptions().ExportCamerasEnabled = window.ExportCameras;
                GetSession().Project.GetOptions().ExportFramesPerSecond = window.ExportFramesPerSecond;
                GetSession().Project.GetOptions().ExportLoopAnimationEnabled = window.LoopAnimation;
                GetSession().Project.GetOptions().ExportStoreRemovedTranslationToRootEnabled = window.StoreRemovedTranslationToRoot;
                view?.SetElement(element);
            }

            return confirmed;
        }

        private void ShowExportComplete(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            var canOpen = RegistryHelper.GetExtensionOpenCommand(extension) != null;
            var options = new DialogOptions();
            options.SetTitle(ResourceStrings4.GetString(-194637901));
            options.SetMainInstruction(ResourceStrings4.GetString(-194592498));
            options.SetContent(string.Format(ResourceStrings4.GetString(-194592480), filePath));
            var buttons = options.GetButtons();
            // When no program is registered for the extension, the open button is still added but
            // disabled, so button indexes 0 to 2 stay fixed for the switch below.
            if (!canOpen)
            {
                var openButton = new DialogButton();
                openButton.SetDescription(ResourceStrings4.GetString(-194592414));
                openButton.SetText(string.Format(ResourceStrings4.GetString(-194592387), extension));
                openButton.IsEnabled = false;
                buttons.Add(openButton);
            }
            else
                buttons.Add(new DialogButton(ResourceStrings4.GetString(-194592414), ResourceStrings4.GetString(-194592351)));
            buttons.Add(new DialogButton(ResourceStrings4.GetString(-194592280), ResourceStrings4.GetString(-194592262)));
            buttons.Add(new DialogButton(ResourceStrings4.GetString(-194592723), ResourceStrings4.GetString(-194592707)));
            buttons.Add(DialogButton.CreateCommandButton(ResourceStrings4.GetString(-194592654), ResourceStrings4.GetString(-194592640)));
            var choice = global::MessageDialog.ShowTaskDialog(options);
            // Indexes follow the button order above; the command button and a dismissed dialog do
            // nothing.
            switch (choice)
            {
                case 0:
                    FileUtils.OpenByOS(filePath);
                    break;
                case 1:
                    FileUtils.OpenContainingFolder(filePath);
                    break;
                case 2:
                    ClipboardHelper.TrySetText(filePath);
                    break;
            }
        }

        private bool ActivateTab()
        {
            DependencyObject current = this;
            TabItem tab = null;
            // Walks up the logical tree until the nearest TabItem ancestor is found or the root is
            // passed.
            for (;
                tab == null && current != null;
                current = LogicalTreeHelper.GetParent(current), tab = current as TabItem)
            {
            }

            // Loading is refused with a beep when the panel is not inside a visible tab.
            if (tab == null || tab.Visibility != Visibility.Visible)
            {
                Console.Beep();
                return false;
            }

            tab.IsSelected = true;
            return true;
        }
        #endregion
    }
}
