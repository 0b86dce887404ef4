/*
 * Connects a UserControl to the ActorModel held in its DataContext. PropertyChanged handlers are
 * subscribed on Loaded and removed on Unloaded, and they keep the mode toggles and the bone
 * selection of the skeleton mapping view in step with the model and its Scene. Motion profiles are
 * loaded, saved and unloaded through file dialogs. When a target character is loaded without a
 * usable stored profile, the user picks from compatible candidates: the current profile,
 * predefined actors and recent entries. After a successful load, save or export,
 * AddRecentTargetToMru stores the file-based target's path and serialized profile in an MRU list
 * that feeds the context menu and those candidates. Export shows a save dialog and an options
 * window whose accepted values go back into project settings, then offers actions on the written
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.MotionTransfer;
using ixmeDex.MruList;
using zensaNix;

namespace ActorSetupWizard
{
    public sealed partial class MotionTransferPanel : UserControl
    {
        private Style _menuItemStyle;

        /// <summary>
        /// Filled by AddRecentTargetToMru and read when the context menu is built, when a file is
        /// picked in OnRecentProfileClick and when profile candidates are gathered. Entries are
        /// removed by file path when their file is missing or fails to load.
        /// </summary>
        private readonly MruCollection<TargetCharacterMruListEntry> _targetCharacterMruList =
            new MruCollection<TargetCharacterMruListEntry>("TargetCharacterMruList", 10);

        public MotionTransferPanel()
        {
            // InitializeComponent must run first, because ConfigureProjectSettingsBindings
            // attaches handlers to SkeletonDirectoryControl, which the XAML creates.
            InitializeComponent();
            ConfigureProjectSettingsBindings();

            // Model subscriptions wait for Loaded because they read DataContext. Unloaded removes
            // them so a panel taken out of the tree stops reacting to model changes.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A new UdpSettingsViewModel is built on every Loaded event. Its edit handler,
            // OnContextMenuOfMotionCaptureSettingsClick, reads this view model back from
            // UdpSettingsButton.DataContext.
            UdpSettingsViewModel udpSettingsViewModel = new UdpSettingsViewModel(GetModel());
            udpSettingsViewModel.SetEditSettingsHandler(OnContextMenuOfMotionCaptureSettingsClick);
            UdpSettingsButton.DataContext = udpSettingsViewModel;

            // The designer has no live ActorModel, so subscription and the first state sync are
            // skipped there. The UDP view model above is still created.
            if (!ControlHelper.IsInDesignMode(this))
            {
                GetModel().PropertyChanged += OnStateChanged;
                GetModel().Scene.PropertyChanged += OnSceneStateChanged;

                // Syncs once right after subscribing, because model changes made before Loaded
                // were never observed.
                UpdateControlStates();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Uses the same design-mode check as OnLoaded, so handlers are only removed where they
            // were added.
            if (!ControlHelper.IsInDesignMode(this))
            {
                GetModel().PropertyChanged -= OnStateChanged;
                GetModel().Scene.PropertyChanged -= OnSceneStateChanged;
            }
        }

        /// <summary>
        /// Wires three property changes of SkeletonDirectoryControl to handlers that push them into
        /// the scene: source selection, target highlight and target selection. The reverse
        /// direction, scene to view, is handled in OnSceneStateChanged.
        /// </summary>
        private void ConfigureProjectSettingsBindings()
        {
            // Skeleton directory
            ControlHelper.AddPropertyValueChangedHandler(
                SkeletonDirectoryControl,
                BoneMappingView.SelectedSourceBoneNameProperty,
                OnImportedCharacterBoneControlSelectedSourceBoneNameChanged
            );
            ControlHelper.AddPropertyValueChangedHandler(
                SkeletonDirectoryControl,
                BoneMappingView.HighlightedTargetBoneNameProperty,
                OnImportedCharacterBoneControlHighlightedBoneNameChanged
            );
            ControlHelper.AddPropertyValueChangedHandler(
                SkeletonDirectoryControl,
                BoneMappingView.SelectedTargetBoneNameProperty,
                OnImportedCharacterBoneControlSelectedTargetBoneNameChanged
            );
        }

        /// <summary>
        /// Applied only to the two NebulaWaterSeparator items built in
        /// PopulateTargetCharacterProfilesContextMenu. If it is left null, those items get no
        /// explicit style.
        /// </summary>
        public Style MenuItemStyle
        {
            get { return _menuItemStyle; }
            set { _menuItemStyle = value; }
        }

        private ActorModel GetModel()
        {
            // The cast runs on every call. A DataContext of another type throws, while a null
            // DataContext returns null. Only OnSideBySideCheckChanged,
            // OnEnableAdvancedMtCheckChanged and ExportMotion test for null.
            return (ActorModel)DataContext;
        }

        private Window HostWin()
        {
            // Returns null when the panel is not hosted in a window. The result serves as owner
            // for every dialog here.
            return Window.GetWindow(this);
        }

        /*
         * Update
         */

        private void UpdateControlStates()
        {
            // Every target-dependent control follows one flag. For example, removing the scene's
            // TargetCharacter3D disables both mode controls and collapses ResolveExpander in a
            // single pass.
            bool foundTargetCharacter = GetModel().Scene.TargetCharacter3D != null;

            MotionTransferModeGroupButtons.IsEnabled = foundTargetCharacter;
            EnableAdvancedMotionTransferCheckBox.IsEnabled = foundTargetCharacter;
            ResolveExpander.IsExpanded = foundTargetCharacter;

            // Runs after the enable states are set, so the toggles are already disabled when
            // UpdateMotionTransferModeToggles clears them for a missing target.
            UpdateMotionTransferModeToggles();
        }

        private void UpdateMotionTransferModeToggles()
        {
            // With no target the toggles are forced unchecked instead of mirroring the model.
            // OnSideBySideCheckChanged and OnEnableAdvancedMtCheckChanged write back only while
            // the control is enabled, so these forced values do not reach the model.
            if (GetModel().Scene.TargetCharacter3D == null)
            {
                MotionTransferGroupEnableRadioButton.IsChecked = false;
                MotionTransferGroupDirkettRadioButton.IsChecked = false;
                EnableAdvancedMotionTransferCheckBox.IsChecked = false;
                return;
            }

            // Both radio buttons show one bool. For example, SideBySideEnabled true checks the
            // Enable button and false checks the Dirkett button.
            MotionTransferGroupEnableRadioButton.IsChecked = GetModel().SideBySideEnabled;
            MotionTransferGroupDirkettRadioButton.IsChecked = !GetModel().SideBySideEnabled;
            EnableAdvancedMotionTransferCheckBox.IsChecked = GetModel().AdvancedMotionTransferEnabled;
        }


        /*
         * Events
         */

        private void OnCheckerBoardTileSizeAutoCorrectClick(object sender, EventArgs e)
        {
            // Does nothing until a project exists. Otherwise the profile is recomputed first, so
            // the MRU entry added next stores the updated profile data.
            if (GetModel().Project != null)
            {
                GetModel().UpdateMotionProfile();
                AddRecentTargetToMru();
            }
        }

        private void OnImportedCharacterBoneControlSelectedSourceBoneNameChanged(object sender, EventArgs e)
        {
            // Reached when SelectedSourceBoneNameProperty changes, including when
            // OnSceneStateChanged sets the name itself.
            string changedImportedBoneName = SkeletonDirectoryControl.SelectedSourceBoneName;
            Character3D character3D = GetModel().Scene.Character3D;
            AssignSelectedBone(character3D, changedImportedBoneName);
        }

        private void OnImportedCharacterBoneControlHighlightedBoneNameChanged(object sender, EventArgs e)
        {
            TargetBone selectedBone = null;
            string targetBoneName = SkeletonDirectoryControl.HighlightedTargetBoneName;
            // The bone is looked up by name only when both a name and a target exist. Otherwise
            // selectedBone stays null and null is passed on.
            if (targetBoneName != null && GetModel().Scene.TargetCharacter3D != null)
                selectedBone = GetModel().Scene.TargetCharacter3D[targetBoneName];

            GetModel().Scene.HighlightTargetBone(selectedBone, false);
        }

        private void OnImportedCharacterBoneControlSelectedTargetBoneNameChanged(object sender, EventArgs e)
        {
            // Switches to video mode only while the view allows changing the target bone. The `as`
            // cast turns this into a no-op when the host window is not a MainWindow3.
            if (SkeletonDirectoryControl.CanChangeTargetBone)
            {
                MainWindow3 mainWindow =
                    Window.GetWindow(this) as MainWindow3;
                mainWindow?.SelectVideoMode();
            }
        }


        private void AssignSelectedBone(Character3D character3D, string newBoneName)
        {
            // Ignored while the panel is hidden, so selection changes in the view do not move the
            // scene selection while another tab is shown.
            if (!IsVisible)
                return;

            // There are three cases. With a character and a name, the bone found by that name is
            // selected. With a character and no name, the selection is cleared. Without a
            // character, the scene selection is left untouched.
            if (character3D != null && newBoneName != null)
            {
                Bone3D bone = character3D[newBoneName];
                GetModel().Scene.SelectedBone = bone;
            }
            else if (character3D != null)
            {
                GetModel().Scene.SelectedBone = null;
            }
        }

        private void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Either mode flag resyncs the toggles. A new TargetCharacterDescriptor is
                // recorded in the MRU list, so target changes made elsewhere also reach it.
                case nameof(ActorModel.SideBySideEnabled):
                    UpdateMotionTransferModeToggles();
                    break;
                case nameof(ActorModel.AdvancedMotionTransferEnabled):
                    UpdateMotionTransferModeToggles();
                    break;
                case nameof(ActorModel.TargetCharacterDescriptor):
                    AddRecentTargetToMru();
                    break;
            }
        }

        private void OnSceneStateChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Scene selection feeds back into the view only for bones of the source character,
                // so selecting another character's bone leaves the view alone. Setting the name
                // raises the source-name change, which looks the bone up by name and assigns it to
                // the scene again.
                case "SelectedBone":
                    Bone3D selectedBone = GetModel().Scene.SelectedBone;
                    if (selectedBone != null
                        && selectedBone.Character == GetModel().Scene.Character3D)
                    {
                        SkeletonDirectoryControl.SelectedSourceBoneName = selectedBone.Name;
                    }
                    break;
                // Gated by CanChangeTargetBone, the same check that guards the view-to-window
                // direction in OnImportedCharacterBoneControlSelectedTargetBoneNameChanged.
                case "SelectedImportedBone":
                    if (GetModel().Scene.SelectedImportedBone != null &&
                        SkeletonDirectoryControl.CanChangeTargetBone)
                    {
                        SkeletonDirectoryControl.SelectedTargetBoneName = GetModel().Scene.SelectedImportedBone.Name;
                    }
                    break;
                // A change to either character can add or remove the target, so the whole control
                // state is recomputed.
                case "Character3D":
                case "TargetCharacter3D":
                    UpdateControlStates();
                    break;
            }
        }


        private void OnSaveMotionProfileButtonClick(object sender, RoutedEventArgs e)
        {
            string initialFileName;
            bool? previewOk;
            string filePathName;
            // The dialog result and file name are copied to locals inside the using block. This
            // lets the dialog be disposed before the save runs and before any error dialog
            // appears.
            using (FileExportDialog fileSelectDialog = FileExportDialog.Create<FileType>(MotionFileTypes.MotionProfiles,
                       LocalizationStrings.SaveMotionProfileDialogTitle))
            {
                string targetName = GetModel().TargetCharacterDescriptor.Name;
                // For example, a target named "Hero.fbx" gives "Hero", and SetExtension then
                // applies the motion profile extension. A null name gives an empty base name.
                initialFileName = targetName != null ? Path.GetFileNameWithoutExtension(targetName) : "";
                fileSelectDialog.FileName = MotionFileTypes.MotionProfile.SetExtension(initialFileName);
                
                previewOk = fileSelectDialog.ShowDialog(HostWin());
                filePathName = fileSelectDialog.FileName;
            }

            // Only an explicit OK saves. A false or null result, such as a dismissed dialog, does
            // nothing.
            if (previewOk == true)
            {
                try
                {
                    GetModel().SaveMotionProfile(filePathName);
                    AddRecentTargetToMru();
                }
                catch (Exception exception)
                {
                    // The message shows the chosen path and the message of the exception returned
                    // by UnwrapOne.
                    string msg = String.Format(
                        LocalizationStrings.LoadingTargetCharacterMotionProfileFileFailedErrorMessage
                        , filePathName
                        , exception.UnwrapOne().Message
                    );
                    Dialogs.ShowMessage(HostWin(),
                        LocalizationStrings.LoadingTargetCharacterMotionProfileFileFailedErrorMessageTitle, msg);
                }
            }
        }

        private void OnLoadMotionProfileButtonClick(object sender, RoutedEventArgs e)
        {
            bool? previewOk;
            string filePathName;
            // Uses the same copy-then-dispose pattern as the save handler. Errors are handled
            // inside LoadAnimationFile.
            using (FileImportDialog targetCharacterOfd = FileImportDialog.Create<FileType>(MotionFileTypes.MotionProfiles,
                       LocalizationStrings.LoadMotionProfileDialogTitle))
            {
                previewOk = targetCharacterOfd.ShowDialog(HostWin());
                filePathName = targetCharacterOfd.FileName;
            }

            if (previewOk == true)
            {
                LoadAnimationFile(filePathName);
            }
        }

        private void OnUnloadMotionProfileButtonClick(object sender, RoutedEventArgs e)
        {
            GetModel().UnloadMotionProfile();
        }

        private void OnStayCurrentMotionProfileButtonClick(object sender, RoutedEventArgs e)
        {
            GetModel().KeepCurrentMotionProfile();
        }

        public void LoadAnimationFile(string filePathName)
        {
            // Returns without loading when no visible containing TabItem exists. Otherwise that
            // tab has just been selected.
            if (!VerifyIfContainingTabIsSelected())
            {
                return;
            }

            try
            {
                GetModel().LoadMotionProfile(filePathName);
            }
            catch (Exception exception)
            {
                string msg = String.Format(
                    LocalizationStrings.LoadingMotionProfileFileFailedErrorMessage
                    , filePathName
                    , exception.UnwrapOne().Message
                );
                Dialogs.ShowMessage(HostWin(),
                    LocalizationStrings.LoadingMotionProfileFileFailedErrorMessageTitle, msg);

                // A failed load returns before the MRU update, so an unreadable file never enters
                // the list from this path.
                return;
            }

            AddRecentTargetToMru();
        }

        private void OnSideBySideCheckChanged(object sender, RoutedEventArgs e)
        {
            // Only the Enable radio is read, because the Dirkett radio being checked leaves Enable
            // unchecked, which gives false. A null IsChecked leaves the model unchanged.
            if (GetModel() != null && MotionTransferGroupEnableRadioButton.IsEnabled)
            {
                bool? mode = MotionTransferGroupEnableRadioButton.IsChecked;
                if (mode != null)
                {
                    GetModel().SideBySideEnabled = mode.Value;
                }
            }
        }

        private void OnEnableAdvancedMtCheckChanged(object sender, RoutedEventArgs e)
        {
            // Uses the same guard as the side-by-side handler: disabled or indeterminate states
            // never reach AdvancedMotionTransferEnabled.
            if (GetModel() != null && EnableAdvancedMotionTransferCheckBox.IsEnabled)
            {
                bool? mode = EnableAdvancedMotionTransferCheckBox.IsChecked;
                if (mode != null)
                {
                    GetModel().AdvancedMotionTransferEnabled = mode.Value;
                }
            }
        }

        private void PopulateTargetCharacterProfilesContextMenu(ItemCollection menuItems)
        {
            // Rebuilt from scratch on each opening. The order is a load-from-file item, a
            // separator, predefined actors, MRU entries (with a separator ahead of them if any),
            // then a Separator and the clear-recent item.
            menuItems.Clear();

            // One DelegateCommand serves every actor item. Each item's CommandParameter tells
            // OnContextMenuTargetCharacterProfileAssignClick which ActorInfo to set.
            DelegateCommand menuItemClickCommand = new DelegateCommand(
                new Action<object>(OnContextMenuTargetCharacterProfileAssignClick));

            MenuItem loadProfileFromFileMenuItem = new MenuItem
            {
                Header = LocalizationStrings.TrgCharRightClickLoad,
                Command = menuItemClickCommand,
                CommandParameter = ActorInfo.None
            };

            menuItems.Add(loadProfileFromFileMenuItem);
            menuItems.Add(new MenuItem { Header = LocalizationStrings.NebulaWaterSeparator2, Style = MenuItemStyle });

            ActorInfo trgCharDescr;
            foreach (ActorInfo targetCharDef in ActorInfo.Predefined)
            {
                trgCharDescr = targetCharDef;
                menuItems.Add(new MenuItem
                {
                    Header = trgCharDescr.Name,
                    Command = menuItemClickCommand,
                    CommandParameter = trgCharDescr
                });
            }

            // The count is taken before MRU items are appended, so a separator can be inserted
            // ahead of them afterwards. For example, with 3 predefined actors the index is 5 (load
            // item, separator, 3 actors), and the separator lands at 5 only if PopulateMenu
            // reports at least one entry.
            int idxMruCharEntriy = menuItems.Count;

            int mruEntryCnt = this._targetCharacterMruList.PopulateMenu(
                menuItems, 
                (TargetCharacterMruListEntry chrInfo) =>
                {
                    // An entry whose file still exists is loaded with its stored profile data. A
                    // missing file shows a warning and removes the entry by path, so the next menu
                    // build drops it.
                    if (chrInfo.FileExists)
                    {
                        this.LoadMotionProfile(chrInfo.FilePath, chrInfo.MotionProfileData);
                        return;
                    }

                    Dialogs.ShowMessage(HostWin(), LocalizationStrings.RecentProfileFileMissingWarnTitle, 
                        string.Format(LocalizationStrings.RecentProfileFileMissingWarnMsg, chrInfo.FilePath));
                    this._targetCharacterMruList.Remove(chrInfo.FilePath);
                },
                int.MaxValue);

            if (mruEntryCnt > 0)
                menuItems.Insert(idxMruCharEntriy, new MenuItem { Header = LocalizationStrings.NebulaWaterSeparator1, Style = MenuItemStyle });

            // Uses MainWindow3's static ClearRecentProfilesCommand, not this panel's
            // DelegateCommand.
            MenuItem clearRecentProfileMenuItem = new MenuItem
            {
                Header = LocalizationStrings.TrgCharRightClickClearRecent,
                Command = MainWindow3.ClearRecentProfilesCommand
            };
            
            menuItems.Add(new Separator());
            menuItems.Add(clearRecentProfileMenuItem);
        }

        private void OnContextMenuTargetCharacterProfileAssignClick(object menuItemParam)
        {
            // Every item built with menuItemClickCommand passes an ActorInfo, including
            // ActorInfo.None for the load item, so the cast matches what the menu supplies.
            ActorInfo selectedChoice = (ActorInfo)menuItemParam;
            GetModel().SetTargetCharacter(selectedChoice);
        }

        public void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            // The sender must be an ItemsControl. Rebuilding here makes the menu reflect the MRU
            // list at the moment it opens.
            PopulateTargetCharacterProfilesContextMenu(((ItemsControl)sender).Items);
        }

        public void OnRecentProfileClick(object sender, RoutedEventArgs e)
        {
            bool? previewOk;
            string filePathName;
            // Asks for a file of the target character file types. An MRU entry with the same path
            // supplies its stored profile. Without one, null is passed and LoadMotionProfile asks
            // how to assign a profile.
            using (FileImportDialog targetCharacterOfd = FileImportDialog.Create<FileType>(FileTypeCatalog.TargetCharacters,
                       LocalizationStrings.LoadTargetCharacterMotionProfileDialogTitle))
            {
                previewOk = targetCharacterOfd.ShowDialog(HostWin());
                filePathName = targetCharacterOfd.FileName;
            }

            if (previewOk == true)
            {
                TargetCharacterMruListEntry recentEntry = this._targetCharacterMruList.Find(filePathName);
                LoadMotionProfile(filePathName, recentEntry?.MotionProfileData);
            }
        }

        public void LoadMotionProfile(string filePathName, string jsonMotionProfileSelectedTarget)
        {
            // The steps run in order: tab check, scene reset, reading the descriptor, setting the
            // target, choosing and applying a profile, keeping it, autoplay, and finally the MRU
            // update. Any exception in between skips the remaining steps.
            if (!VerifyIfContainingTabIsSelected())
            {
                return;
            }

            AnimationFileChecker project = GetModel().Project;
            // Comparing with false makes a null project or descriptor count as not recorded. The
            // scene is therefore reset only when the descriptor explicitly reports a non-live
            // session.
            bool isRecordedSession = project?.ProjectDescriptor?.IsLiveSession == false;
            if (isRecordedSession)
            {
                GetModel().ResetScene();
            }

            try
            {
                ActorInfo targetCharacterDescriptor =
                    ActorInfo.FromFile(filePathName);
                
                GetModel().SetTargetCharacter(targetCharacterDescriptor);
                // Stored data older than version 2 in a JSON profile file is dropped, so the user
                // is asked again instead of applying it.
                if (IsObsoleteStoredProfile(filePathName, jsonMotionProfileSelectedTarget))
                {
                    jsonMotionProfileSelectedTarget = null;
                }

                // True when no stored profile is used. When the user is asked, the chosen
                // candidate's flag replaces it: a recent MRU entry gives false, while the current
                // or a predefined profile gives true.
                bool saveRecentTargetOnTheFly = string.IsNullOrEmpty(jsonMotionProfileSelectedTarget);

                if (string.IsNullOrEmpty(jsonMotionProfileSelectedTarget))
                {
                    jsonMotionProfileSelectedTarget = DiscussAssignmentMethodToMotionProfile(out saveRecentTargetOnTheFly);
                }
                
                // Empty here means the keep-current candidate was chosen, so nothing is read and
                // the model's current profile stays.
                if (!string.IsNullOrEmpty(jsonMotionProfileSelectedTarget))
                {
                    TextReader jsonMotionProfileTextReader = new StringReader(jsonMotionProfileSelectedTarget);
                    GetModel().LoadMotionProfile(jsonMotionProfileTextReader);
                }

                if (saveRecentTargetOnTheFly)
                {
                    GetModel().KeepCurrentMotionProfile();
                }

                if (!GetModel().SupressAutoPlay)
                {
                    GetModel().StartAutoPlay(false);
                }
            }
            catch (Exception exception)
            {
                // The failed path is removed from the MRU list before reporting, so the context
                // menu stops offering it.
                this._targetCharacterMruList.Remove(filePathName);
                
                string msg = String.Format(LocalizationStrings.LoadingMotionProfileFileFailedErrorMessage,
                    filePathName, exception.UnwrapOne().Message);
                Dialogs.ShowMessage(HostWin(), LocalizationStrings
                    .LoadingMotionProfileFileFailedErrorMessageTitle, msg);
                return;
            }

            // Reached only after the whole try block succeeds, so the MRU entry stores the profile
            // just applied.
            AddRecentTargetToMru();
        }

        private bool IsObsoleteStoredProfile(string filePathName, string targetMotionProfileJson)
        {
            // All three conditions must hold: data is present, the name ends with the JSON profile
            // extension (ignoring case, current culture), and ReadVersion is below 2. For example,
            // such a file whose data reports version 1 is obsolete, while version 2 keeps its
            // data.
            return !string.IsNullOrEmpty(targetMotionProfileJson)
                   && filePathName.EndsWith(Constants.Extensions.JsonMotionProfileExtension, StringComparison.CurrentCultureIgnoreCase)
                   && MotionProfileReader.ReadVersion(new StringReader(targetMotionProfileJson)) < 2;
        }

        private string DiscussAssignmentMethodToMotionProfile(out bool shouldSaveRecentTarget)
        {
            // Each tuple holds the profile JSON, the dialog button offering it, and whether
            // choosing it should keep the profile afterwards. The list order is also the button
            // order in the dialog.
            List<(string, Dialogs.DialogButton, bool)> targetMotionTypes = new List<(string, Dialogs.DialogButton, bool)>();

            MotionProfileReader chosenTrgCharDefinition = GetModel()
                .GetProfile(GetModel().SelectedCharacterIndex);
            
            // The label name comes from a DescriptionAttribute on the profile's runtime type.
            // Without one, file-based profiles get a placeholder and others get null, which
            // selects the generic label.
            string targetCharacterName =
                chosenTrgCharDefinition.GetType().GetCustomAttribute<DescriptionAttribute>()?.Description;
            if (targetCharacterName == null)
            {
                targetCharacterName = chosenTrgCharDefinition.IsFromFile()
                    ? LocalizationStrings.LoadedTargetCharacterMotionProfileFromFileInAnimationSequencePlaceholder
                    : null;
            }

            // The current profile always comes first. Its JSON is used only for duplicate checks,
            // because KeepsCurrent makes the method return null for it.
            targetMotionTypes.Add((chosenTrgCharDefinition.ToJson(), new Dialogs.DialogButton
            {
                KeepsCurrent = true,
                Label = (targetCharacterName != null )
                    ? MessageStrings.RecentTargetCharacterNamedMsgPrefix + targetCharacterName + MessageStrings.RecentTargetCharacterNamedMsgSuffix
                    : MessageStrings.RecentTargetCharacterMsg,
                Description = MessageStrings.RecentTargetCharacterMsgDescription
            }, true));

            // Foreach pre-defined target character definition
            foreach (ActorInfo targetType in ActorInfo.Predefined)
            {
                // A profile is built from each predefined actor for the current character and
                // graphics device. Only those compatible with the current bone layout and not
                // equal in content to an earlier candidate are offered.
                MotionProfileReader targetProfile = targetType.CreateProfile(
                    GetModel().Character3D, GetModel().GraphicsDevice);
                
                if (targetProfile.IsCompatibleWith(chosenTrgCharDefinition.GetBoneLayout()))
                {
                    string name = targetProfile.ToJson();
                    if (!ContainsMatchingProfile(targetMotionTypes.Select(tgTypeKey => tgTypeKey.Item1), name))
                    {
                        targetMotionTypes.Add((name, new Dialogs.DialogButton
                        {
                            Label = targetType.Name,
                            Description = MessageStrings.PredefinedTargetCharacterDescription
                        }, true));
                    }
                }
            }

            // Recent Target MotionProfiles
            // Build a list of unique target motion profile candidates, which are compatible:
            foreach (var recentMotionProfileCandidate in _targetCharacterMruList.GetEntries())
            {
                // Entries whose data could not be serialized have null data and cannot be offered.
                if (recentMotionProfileCandidate.MotionProfileData == null)
                    continue;

                IReadOnlyCollection<MotionTransferProfileItem> motionProfileItems = MotionProfileReader.ReadItems(
                    new StringReader(recentMotionProfileCandidate.MotionProfileData));
                
                // An empty item list is rejected before the compatibility check, so a profile
                // without items never becomes a choice.
                if (motionProfileItems.Count > 0 && MotionProfileReader.IsCompatible(chosenTrgCharDefinition.GetBoneLayout(), motionProfileItems))
                {                    
                    if (!ContainsMatchingProfile(targetMotionTypes.Select(childMenuItemCandidate => childMenuItemCandidate.Item1),
                            recentMotionProfileCandidate.MotionProfileData))
                    {
                        targetMotionTypes.Add((recentMotionProfileCandidate.MotionProfileData, new Dialogs.DialogButton
                        {
                            Label = Path.GetFileName(recentMotionProfileCandidate.FilePath),
                            Description = LocalizationStrings.RecentLoadedTargetCharacterMotionProfileFileInAnimationSequencePlaceholder
                        }, false));
                    }
                }
            }

            (string, Dialogs.DialogButton, bool) resultTarget;
            // A single candidate means only the current one exists; it is taken without a dialog,
            // so null is returned with the save flag true.
            if (targetMotionTypes.Count == 1)
            {
                resultTarget = targetMotionTypes.Single();
            }
            else if (chosenTrgCharDefinition.IsFromFile() && targetMotionTypes.Count == 2)
            {
                resultTarget = targetMotionTypes[1];
            }
            else
            {
                Dialogs.DialogOptions targetChoice = new Dialogs.DialogOptions
                {
                    Owner = HostWin(),
                    Title = MessageStrings.RecentTargetCharacterDialogTitle,
                    Headline = MessageStrings.RecentTargetCharacterDialogTitle,
                    Content = MessageStrings.RecentTargetCharacterBodyMsg
                };
                foreach (var targetMotionType in targetMotionTypes)
                {
                    targetChoice.Buttons.Add(targetMotionType.Item2);
                }

                int? choiceIdx = Dialogs.ShowTaskDialog(targetChoice);
                // Button indices match list indices, so the returned index selects its tuple
                // directly. Dismissing the dialog (null) falls back to index 0, the keep-current
                // entry.
                resultTarget = choiceIdx.HasValue ? targetMotionTypes[choiceIdx.Value] : targetMotionTypes[0];
            }

            shouldSaveRecentTarget = resultTarget.Item3;
            // The save flag is always set from the chosen tuple. The JSON is returned only for
            // candidates that replace the current profile.
            if (!resultTarget.Item2.KeepsCurrent)
            {
                return resultTarget.Item1;
            }
            return null;
        }

        private static bool ContainsMatchingProfile(IEnumerable<string> profiles, string profile)
        {
            // Compares by MotionProfileReader.ContentEquals rather than string equality. New
            // readers are made for each candidate because a StringReader is used up after one
            // read. An empty sequence gives false.
            return profiles.Any(candidate =>
            {
                using (StringReader profileReader = new StringReader(profile))
                using (StringReader candidateReader = new StringReader(candidate))
                {
                    return MotionProfileReader.ContentEquals(profileReader, candidateReader);
                }
            });
        }

        private void AddRecentTargetToMru()
        {
            ActorInfo trgCharDscr = GetModel().TargetCharacterDescriptor;
            
            // Only file-based targets are stored, since an entry is keyed by its file path.
            if (trgCharDscr == null || !trgCharDscr.IsFileBased())
                return;

            // Skips the target whose path equals the opened animation file, so that file is not
            // added as a recent target.
            if (!string.IsNullOrEmpty(GetModel().OpenedAnimationFilePathName) &&
                trgCharDscr.GetFilePath() == GetModel().OpenedAnimationFilePathName)
            {
                return;
            }

            StringWriter motionProfileStream = new StringWriter();
            // A failed serialization still adds the entry, with null data. The candidate builder
            // skips such entries, and a recent-menu load then asks how to assign a profile.
            bool succeeded = GetModel().TrySaveMotionProfile(motionProfileStream);
            TargetCharacterMruListEntry loadedTargetChar = new TargetCharacterMruListEntry
            {
                FilePath = trgCharDscr.GetFilePath(),
                MotionProfileData = succeeded ? motionProfileStream.ToString() : null
            };

            _targetCharacterMruList.Add(loadedTargetChar);
        }

        public void ExportMotion(TimelineClip timelineClip)
        {
            // No model or an export the descriptor disallows only beeps, without any dialog.
            if (GetModel() == null || !GetModel().ProjectDescriptor.CanExport())
            {
                Console.Beep();
                return;
            }

            // The dialog is built before the try block, so its FileName is available to the error
            // message and to the follow-up dialog.
            FileExportDialog exporterData = this.BuildExportModelDataFromClip(timelineClip);
            
            try
            {
                // ExportTimelineClip receives a callback that shows the save dialog and returns
                // the path, or null when not confirmed, plus ExportClip as the options step. A
                // false result returns before the MRU update and the follow-up dialog.
                bool retVal = GetModel().ExportTimelineClip(timelineClip, () =>
                {
                    bool? result = exporterData.ShowDialog(this.HostWin());
                    return (result == true) ? exporterData.FileName : null;
                }, ExportClip, false);

                if (!retVal)
                    return;
            }
            catch (Exception ex)
            {
                string msg = string.Format(
                    LocalizationStrings.RetakeMotionCapDataFailedMessage, exporterData.FileName,
                    ex.UnwrapOne().Message
                );
                
                Dialogs.ShowMessage(HostWin(), LocalizationStrings.RetakeMotionCapDataFailedMessageTitle, msg);
                return;
            }
            
            AddRecentTargetToMru();
            OfferOpenExportedFileWithEitherDialog(exporterData.FileName);
        }

        private FileExportDialog BuildExportModelDataFromClip(TimelineClip timelineClip)
        {
            string supportedTrgFlpFilters = LocalizationStrings.RetakeMotionCapDataFilter;
            string forceOutputExtension = GetModel().GetDefaultExportExtension();

            FileExportDialog exporterData = new FileExportDialog
            {
                Title = LocalizationStrings.RetakeMotionCapDataSaveDialog
            };
            exporterData.Filter = supportedTrgFlpFilters;
            exporterData.DefaultExt = forceOutputExtension;
            // The suggested name is the clip's name plus a dot and the model's default export
            // extension.
            exporterData.FileName = GetModel().GetClipFileName(timelineClip) + Constants.Symbols.DotStr + forceOutputExtension;
            
            // A dialog filter alternates descriptions and patterns split by '|', so pattern i sits
            // at index 2i+1.
            string[] filterParts = supportedTrgFlpFilters.Split('|');

            // The condition stops at the last complete pair. For example, "A|*.aaa|B|*.bbb" with
            // extension "bbb" fails at i=0 and matches at i=1, giving FilterIndex 2. With no
            // match, FilterIndex keeps the dialog's default.
            for (int i = 0; ((i * 2) + 1) < filterParts.Length; i++)
            {
                if (filterParts[(i*2)+1].EndsWith(Constants.Symbols.DotStr + forceOutputExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    exporterData.FilterIndex = i+1; // Note: Index based one ..
                    break;
                }
            }
            
            return exporterData;
        }

        private bool ExportClip(ExportOptionsSource optionsSource, bool exportEnabled)
        {
            bool retTrue = true;

            // A null options source leaves the options window with no extra content element and
            // nothing to apply afterwards.
            UIElement optionsElement = (optionsSource == null) ? null : optionsSource.CreateOptionsView();

            float sourceFrameRate = (float)(GetModel().Project.FrameRate);
            float exportFrameRate = GetModel().Project.GetSettings().ExportFramesPerSecond;

            // A stored rate of zero or below means the project rate is used. For example, a stored
            // 0 with a 30 fps project shows 30.
            if (exportFrameRate <= 0)
                exportFrameRate = sourceFrameRate;
            
            ExportOptionsWindow viewer = new ExportOptionsWindow
            {
                RecenterCoordinates = GetModel().Project.GetSettings().RecenterOnExportEnabled,
                TPoseInFirstFrame = GetModel().Project.GetSettings().ExportTPoseEnabled,
                ExportCameras = GetModel().Project.GetSettings().ExportCamerasEnabled
            };

            viewer.SetExportEnabled(exportEnabled);
            viewer.ExportFramesPerSecond = exportFrameRate;

            // The project's own frame rate is passed alongside the export rate set on the line
            // above.
            viewer.SetPendingFrameRate(sourceFrameRate);
            viewer.SetContentElement(optionsElement);

            viewer.Owner = HostWin();

            bool? viewerRet = viewer.ShowDialog() ;
            // Only a confirmed window counts. A false or null ShowDialog result leaves project
            // settings and the options source untouched.
            bool retVal = viewerRet == retTrue ;
            if (retVal)
            {
                // The settings are written back only on confirmation, so the next export opens
                // with the values just chosen.
                GetModel().Project.GetSettings().RecenterOnExportEnabled = viewer.RecenterCoordinates;
                GetModel().Project.GetSettings().ExportTPoseEnabled = viewer.TPoseInFirstFrame;
                GetModel().Project.GetSettings().ExportCamerasEnabled = viewer.ExportCameras;
                GetModel().Project.GetSettings().ExportFramesPerSecond = viewer.ExportFramesPerSecond;

                if (optionsSource != null)
                {
                    optionsSource.ApplyOptions(optionsElement);
                }
            }
            
            return retVal;
        }


        private void OfferOpenExportedFileWithEitherDialog(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            // Without a registered open command for the extension, the first button is disabled
            // and its description names the extension.
            bool hasOpenCommand = RegistryHelper.GetExtensionOpenCommand(extension) != null;
            Dialogs.DialogOptions options = new Dialogs.DialogOptions
            {
                Title = LocalizationStrings.AfterExportDialog0Title,
                Headline = LocalizationStrings.AfterExportDialogHeadline,
                Content = string.Format(LocalizationStrings.AfterExportDialogBody, filePath)
            };
            IList<Dialogs.DialogButton> buttons = options.Buttons;
            Dialogs.DialogButton openWithOsButton;
            if (!hasOpenCommand)
            {
                openWithOsButton = new Dialogs.DialogButton();
                openWithOsButton.Label = LocalizationStrings.AfterExportOpenWithOSBut0Label;
                openWithOsButton.Description = string.Format(LocalizationStrings.AfterExportOpenWithOSBut0UnassignedDesc, extension);
                openWithOsButton.IsEnabled = false;
            }
            else
            {
                openWithOsButton = new Dialogs.DialogButton(LocalizationStrings.AfterExportOpenWithOSBut0Label,
                    LocalizationStrings.AfterExportOpenWithOSBut0Desc);
            }

            buttons.Add(openWithOsButton);
            options.Buttons
                .Add(new Dialogs.DialogButton(LocalizationStrings.AfterExportOpenMeBut1Label,
                    LocalizationStrings.AfterExportOpenMeBut1Desc));
            options.Buttons
                .Add(new Dialogs.DialogButton(LocalizationStrings.AfterExportShowMeBut2Label,
                    LocalizationStrings.AfterExportShowMeBut2Desc));
            options.Buttons.Add(Dialogs.DialogButton.Create(LocalizationStrings.AfterExportCopyPathBut3Label,
                LocalizationStrings.AfterExportCopyPathBut3Desc));

            // Button indices follow the order of adding. The switch acts on 0 to 2; any other
            // result, including null from a dismissed dialog, does nothing.
            int? viewerSelectChoice = Dialogs.ShowTaskDialog(options);
            switch (viewerSelectChoice)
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


        private void OnContextMenuOfMotionCaptureSettingsClick(object sender, EventArgs e)
        {
            bool srcRet = true;
            // The dialog edits a new UdpSettings copied from the view model. The port is written
            // back only on OK, so Cancel leaves the view model unchanged.
            UdpSettingsViewModel config = (UdpSettingsViewModel)UdpSettingsButton.DataContext;
            
            UdpSettings udpSettingsModel = new UdpSettings
            {
                UdpPort = config.UdpPort
            };

            bool? viewerRet = new UdpSettingsDialog
            {
                Owner = Window.GetWindow(this),
                DataContext = udpSettingsModel
            }.ShowDialog();
            
            bool? retVal = viewerRet;
            if (retVal == srcRet)
            {
                config.UdpPort = udpSettingsModel.UdpPort;
            }
        }

        private bool VerifyIfContainingTabIsSelected()
        {
            DependencyObject parent = this;
            TabItem tabItem = null;

            // Walks up the logical tree to the first TabItem ancestor, or until GetParent returns
            // null. The break at the top runs on the pass after a TabItem was found.
            do
            {
                if (tabItem != null)
                    break;

                parent = LogicalTreeHelper.GetParent(parent);
                if (parent is TabItem parentTabItem)
                    tabItem = parentTabItem;
            }
            while (parent != null);

            // A missing tab or one that is not Visible beeps and refuses the load. Otherwise the
            // tab is selected before loading proceeds.
            if (tabItem == null || tabItem.Visibility != Visibility.Visible)
            {
                Console.Beep();
                return false;
            }

            tabItem.IsSelected = true;
            return true;
        }
    }
}
