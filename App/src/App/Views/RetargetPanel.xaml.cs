/*
 * Code-behind for a WPF panel where the user picks a target character for motion retargeting,
 * edits its bone mapping, loads and saves motion profiles, and exports motion clips. A target
 * character can come from a predefined descriptor, a file dialog or an MRU menu. Each successful
 * file-based load or edit records the file path and the current motion profile text in that list.
 * Bone selection is mirrored both ways between the bone mapping view and the scene of the
 * CharacterViewModel held in DataContext. Handlers on the view model and scene are attached on
 * Loaded and detached on Unloaded, so DataContext must already hold the view model when the
 * control loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using cytaRia;
using evveTix.CharacterAnimation;
using dorvoVio;
using dorvoVio.MruList;
using zensaNix;

namespace App.Views
{
    public sealed partial class RetargetPanel : UserControl
    {
        /// <summary>
        /// Style given to the command-less caption items in the target character menu built by
        /// PopulateMenu.
        /// </summary>
        private Style menuItemStyle;

        /// <summary>
        /// MRU list created with the name "TargetCharacterMruList" and the number 10. Each entry
        /// pairs a target character file path with the motion profile text written when it was
        /// recorded (see AddTargetCharacterToMru), and entries are removed by file path.
        /// </summary>
        readonly MruList2<TargetCharacterMruListEntry> targetCharacterMru = new MruList2<TargetCharacterMruListEntry>("TargetCharacterMruList", 10);

        public RetargetPanel()
        {
            InitializeComponent();
            // Edits to the bone mapping are pushed to the target character and re-recorded in the
            // MRU list by OnBoneChanged.
            boneMappingView.AddBoneChangedHandler(OnBoneChanged);
            RegisterBoneHandlers();
            // Once loaded, hook up our PropertyChanged handlers
            this.Loaded += delegate
                {
                    // In the designer there is no CharacterViewModel in DataContext, so
                    // GetViewModel would yield nothing to subscribe to.
                    if (!ControlHelper.IsInDesignMode(this))
                    {
                        GetViewModel().PropertyChanged += OnViewModelPropertyChanged;
                        GetViewModel().Scene.PropertyChanged += OnScenePropertyChanged;
                        // No change event fires for a target character that was already set before
                        // loading, so the enabled and checked states are synced once here.
                        UpdateControlsEnabled();
                    }
                };

            // Make sure to release the event handler when this control is unloaded. This
            // is required to not create a memory leak.
            this.Unloaded += delegate
                {
                    if (!ControlHelper.IsInDesignMode(this))
                    {
                        // The same method groups as on Loaded are used, so the delegates compare
                        // equal and are actually removed.
                        GetViewModel().PropertyChanged -= OnViewModelPropertyChanged;
                        GetViewModel().Scene.PropertyChanged -= OnScenePropertyChanged;
                    }
                };
        }

        private void RegisterBoneHandlers()
        {
            // A source bone picked in the mapping view becomes the scene's selected bone.
            // SelectSourceBone ignores it while the panel is hidden or no source character is
            // loaded.
            ControlHelper.AddPropertyValueChangedHandler(
                boneMappingView, BoneMappingView.SelectedSourceBoneNameProperty,
                (o, e) =>
                    {
                        var sourceBoneName = boneMappingView.SelectedSourceBoneName;
                        var character3D = GetViewModel().Scene.Character3D;
                        SelectSourceBone(character3D, sourceBoneName);
                    });

            // Highlighting a target bone selects the matching bone of the target character in the
            // scene. A null name or a missing target character passes null, which clears that
            // selection.
            ControlHelper.AddPropertyValueChangedHandler(
                boneMappingView, BoneMappingView.HighlightedTargetBoneNameProperty,
                (o, e) =>
                    {
                        TargetCharacter bone = null;
                        var boneName = boneMappingView.HighlightedTargetBoneName;
                        if (boneName != null)
                        {
                            if (GetViewModel().Scene.TargetCharacter3D != null)
                            {
                                bone = GetViewModel().Scene.TargetCharacter3D[boneName];
                            }
                        }
                        GetViewModel().Scene.SelectBone(bone, false);
                    });

            // Only the change to true is acted on, and only when the panel is hosted in a
            // MainWindow3, which then refreshes its toggles.
            ControlHelper.AddPropertyValueChangedHandler(
                boneMappingView, BoneMappingView.CanChangeTargetBoneProperty,
                (o, e) =>
                    {
                        if (boneMappingView.CanChangeTargetBone)
                        {
                            var mainWindow = Window.GetWindow(this) as MainWindow3;
                            if (mainWindow != null)
                            {
                                mainWindow.UpdateEnabledToggles();
                            }
                        }
                    });
        }

        public Style MenuItemStyle
        {
            get { return menuItemStyle; }
            set { menuItemStyle = value; }
        }

        /// <summary>
        /// A direct cast: yields null when DataContext is null and throws InvalidCastException when
        /// it holds another type.
        /// </summary>
        private CharacterViewModel GetViewModel()
        {
            return (CharacterViewModel)DataContext;
        }

        private Window GetOwnerWindow()
        {
            return Window.GetWindow(this);
        }

        /// <summary>
        /// Does nothing while the panel is not visible or no source character is loaded. A null
        /// bone name clears the scene selection instead of looking up a bone.
        /// </summary>
        private void SelectSourceBone(Character3D character, string sourceBoneName)
        {
            if (!IsVisible)
                return;
            
            if (character != null)
            {
                if (sourceBoneName != null)
                {
                    Bone3D bone = character[sourceBoneName];
                    GetViewModel().Scene.SelectedBone = bone;
                }
                else
                {
                    GetViewModel().Scene.SelectedBone = null;
                }
            }
        }

        /// <summary>
        /// A new project or source character only needs the toggles refreshed, while a new target
        /// character is recorded in the MRU list.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Project":
                    UpdateToggleStates();
                    break;
                case "Character3D":
                    UpdateToggleStates();
                    break;
                case "TargetCharacter3D":
                    AddTargetCharacterToMru();
                    break;
            }
        }

        private void OnScenePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedBone":
                    var selectedBone = GetViewModel().Scene.SelectedBone;
                    // Only bones that belong to the source character are copied into the mapping
                    // view, so selecting a bone of another character in the scene leaves the
                    // source selection as it was.
                    if (selectedBone != null && selectedBone.Character == GetViewModel().Scene.Character3D)
                    {
                        boneMappingView.SelectedSourceBoneName = selectedBone.Name;
                    }
                    break;
                case "SelectedImportedBone":
                    // An imported bone picked in the scene is applied as the target bone only
                    // while the mapping view allows changing the target bone.
                    if (GetViewModel().Scene.SelectedImportedBone != null
                        && boneMappingView.CanChangeTargetBone)
                    {
                        boneMappingView.SelectedTargetBoneName = GetViewModel().Scene.SelectedImportedBone.Name;
                    }
                    break;
                case "TargetCharacter3D":
                    UpdateControlsEnabled();
                    break;
            }
        }

        /// <summary>
        /// The enclosing tab is selected first; if it is hidden the call beeps and stops. A load
        /// failure shows the localized error with the innermost message and leaves the MRU list
        /// untouched. Only a successful load is recorded.
        /// </summary>
        public void OpenProfileFile(string fileName)
        {
            if (!SelectOwnerTab()) 
                return;
            try
            {
                GetViewModel().LoadMotionProfile(fileName);
            }
            catch (Exception ex)
            {
                var message = String.Format(
                    CultureInfo.CurrentCulture,
                    Localization.Instance["InvalidTargetCharacterFormat"],
                    fileName,
                    ex.UnwrapOne().Message);
                Window w = this.GetOwnerWindow();
                String checkMessage = Localization.Instance["InvalidTargetCharacter"];
                string message1 = message;
                DialogHelper.ShowMessage(w, checkMessage, message1);
                return;
            }

            AddTargetCharacterToMru();
        }

        /// <summary>
        /// The IsEnabled guard keeps programmatic IsChecked changes made while there is no target
        /// character (UpdateToggleStates) from being written to the view model. The value is read
        /// from the side-by-side button whatever the sender is.
        /// </summary>
        private void OnViewModeChecked(object sender, RoutedEventArgs e)
        {
            if (GetViewModel() != null && sideBySideRadioButton.IsEnabled)
            {
                if (sideBySideRadioButton.IsChecked != null)
                    GetViewModel().SideBySideEnabled = (bool)sideBySideRadioButton.IsChecked;
            }
        }

        /// <summary>
        /// Same guard as OnViewModeChecked: the checkbox value reaches the view model only while
        /// the checkbox is enabled.
        /// </summary>
        private void OnAdvancedMotionTransferChanged(object sender, RoutedEventArgs e)
        {
            if (GetViewModel() != null && advancedMotionTransferCheckBox.IsEnabled)
            {
                if (advancedMotionTransferCheckBox.IsChecked != null)
                    GetViewModel().AdvancedMotionTransferEnabled = (bool)advancedMotionTransferCheckBox.IsChecked;
            }
        }

        /// <summary>
        /// Rebuilds the menu from scratch on every open. With two MRU entries A and B the final
        /// order is: Bvh item, Fatbvh caption, the 30, 60, 120 and 240 items, single-paste caption,
        /// A, B, separator, then the timeline toggle item. With an empty MRU list the caption and
        /// separator are left out, giving the six fixed items followed by the toggle item.
        /// </summary>
        private void PopulateMenu(ItemCollection items)
        {
            items.Clear();

            // Picking an entry reloads the file together with its stored profile text. If the file
            // no longer exists, the user is told and the entry is dropped, so it is gone the next
            // time the menu opens.
            targetCharacterMru.PopulateMenu(items, (TargetCharacterMruListEntry entry) =>
            {
                if (entry.FileExists)
                {
                    LoadTargetCharacter(entry.FilePath, entry.MotionProfileData);
                }
                else
                {
                    DialogHelper.ShowMessage(GetOwnerWindow(), Localization.Instance["InvalidMruEntryCaption"], String.Format(Localization.Instance["InvalidMruEntryMessageFormat"], entry.FilePath));
                    targetCharacterMru.Remove(entry.FilePath);
                }
            }, int.MaxValue);

            // The caption and trailing separator are added only when the MRU list produced items.
            // They must be added before the fixed items, because those are then inserted at
            // positions 0 to 5 above them.
            var count = items.Count;

            if (count > 0)
            {
                items.Insert(0, new MenuItem
                {
                    Header = Localization.Instance["CharacterSinglePasteMenuCaption"],
                    Style = MenuItemStyle
                });
                items.Add(new Separator());
            }

            // One command serves all predefined-character items. Each item's CommandParameter
            // carries the CharacterDescriptor that OnPredefinedCharacterSelected applies.
            var selectCommand = new DelegateCommand(OnPredefinedCharacterSelected, null);
            items.Insert(0, new MenuItem
            {
                Header = Localization.Instance["BvhPasteMenuItemCaption"],
                Command = selectCommand,
                CommandParameter = CharacterDescriptor.DefaultBvh
            });
            items.Insert(1, new MenuItem
            {
                Header = Localization.Instance["FatbvhPasteMenuCaption"],
                Style = MenuItemStyle
            });
            items.Insert(2, new MenuItem
            {
                Header = Localization.Instance["FatbvhPaste30MenuItemCaption"],
                Command = selectCommand,
                CommandParameter = CharacterDescriptor.FatBvh30Fps
            });
            items.Insert(3, new MenuItem
            {
                Header = Localization.Instance["FatbvhPaste60MenuItemCaption"],
                Command = selectCommand,
                CommandParameter = CharacterDescriptor.FatBvh60Fps
            });
            items.Insert(4, new MenuItem
            {
                Header = Localization.Instance["FatbvhPaste120MenuItemCaption"],
                Command = selectCommand,
                CommandParameter = CharacterDescriptor.FatBvh120Fps
            });
            items.Insert(5, new MenuItem
            {
                Header = Localization.Instance["FatbvhPaste240MenuItemCaption"],
                Command = selectCommand,
                CommandParameter = CharacterDescriptor.FatBvh240Fps
            });

            items.Add(new MenuItem
            {
                Header = Localization.Instance["CharacterPasteMenuCaption"],
                Command = MainWindow3.ToggleTimelineCommand
            });
        }

        /// <summary>
        /// The parameter is always one of the CharacterDescriptor values set as CommandParameter in
        /// PopulateMenu.
        /// </summary>
        private void OnPredefinedCharacterSelected(object parameter)
        {
            var descriptor = (CharacterDescriptor)parameter;
            GetViewModel().SetTargetCharacter(descriptor);
        }

        /// <summary>
        /// The menu is repopulated on every open so that entries added or removed since the last
        /// open show up.
        /// </summary>
        public void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            var items = (ItemsControl)sender;
            PopulateMenu(items.Items);
        }

        /// <summary>
        /// A file picked here has no stored profile text, so null is passed and the character keeps
        /// the profile left by ResetMotionProfile.
        /// </summary>
        public void OnLoadProfileClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;
            using (var ofd = FileOpenDialog.Create<FileType>(
                            ProfileFileTypes.TargetCharacters,
                            Localization.Instance["CharacterMotionFileOpenDialogCaption"]))
            {
                result = ofd.ShowDialog(GetOwnerWindow());
                fileName = ofd.GetFileName();
            }
            if (result == true)
                LoadTargetCharacter(fileName, null);
        }

        /// <summary>
        /// Order of steps: select the tab, reset the motion profile, set the character, apply any
        /// stored profile text, start auto play unless suppressed, then record the result in the
        /// MRU list. Any failure removes the path from the MRU list and shows an error. The reset
        /// has already happened by then.
        /// </summary>
        public void LoadTargetCharacter(string filePath, string motionProfileData)
        {
            if (!SelectOwnerTab())
                return;

            GetViewModel().ResetMotionProfile();

            try
            {
                var descriptor = CharacterDescriptor.FromFile(filePath);
                GetViewModel().SetTargetCharacter(descriptor);

                if (!string.IsNullOrEmpty(motionProfileData))
                {
                    // For .fbvh files (extension checked case-insensitively), stored profile text
                    // is applied only if its format version is at least the current reader's. For
                    // example, stored version 2 against current version 3 is skipped and the reset
                    // profile stays. Other file types always get the stored text.
                    if (descriptor.GetFileName() != null && descriptor.GetFileName().EndsWith(".fbvh", StringComparison.CurrentCultureIgnoreCase))
                    {
                        int profileVersion = MotionProfileReader.ReadFormatVersion(new StringReader(motionProfileData));
                        MotionProfileReader currentProfile = GetViewModel().GetMotionProfileReader(GetViewModel().SelectedCharacterIndex);
                        if (profileVersion >= currentProfile.FormatVersion)
                        {
                            GetViewModel().LoadMotionProfile(new StringReader(motionProfileData));
                        }
                    }
                    else
                    {
                        GetViewModel().LoadMotionProfile(new StringReader(motionProfileData));
                    }
                }

                if (!GetViewModel().SupressAutoPlay)
                {
                    GetViewModel().StartAutoPlay(false);
                }
            }
            catch (Exception ex)
            {
                targetCharacterMru.Remove(filePath);
                string message = String.Format(
                    CultureInfo.CurrentCulture,
                    Localization.Instance["InvalidTargetCharacterFormat"],
                    filePath,
                    ex.UnwrapOne().Message);
                DialogHelper.ShowMessage(GetOwnerWindow(), Localization.Instance["InvalidTargetCharacter"], message);
                return;
            }
            AddTargetCharacterToMru();
        }

        /// <summary>
        /// Only characters loaded from a file are recorded. The profile text is stored only when
        /// WriteMotionProfile reports data; otherwise it stays null, and LoadTargetCharacter later
        /// skips the profile step for that entry.
        /// </summary>
        private void AddTargetCharacterToMru()
        {
            var targetCharacterDescriptor = GetViewModel().TargetCharacterDescriptor;
            if (targetCharacterDescriptor == null || !targetCharacterDescriptor.IsLoadedFromFile())
                return;
            var stringWriter = new StringWriter();
            var haveData = GetViewModel().WriteMotionProfile(stringWriter);

            var targetCharacterMruListEntry = new TargetCharacterMruListEntry
            {
                FilePath = targetCharacterDescriptor.GetFileName(),
                MotionProfileData = haveData ? stringWriter.ToString() : null
            };
            targetCharacterMru.Add(targetCharacterMruListEntry);
        }

        /// <summary>
        /// The bone mapping expander opens when a target character appears and collapses when it
        /// goes away.
        /// </summary>
        private void UpdateControlsEnabled()
        {
            var hasTargetCharacter = GetViewModel().Scene.TargetCharacter3D != null;
            viewModePanel.IsEnabled = hasTargetCharacter;
            advancedMotionTransferCheckBox.IsEnabled = hasTargetCharacter;
            boneMappingExpander.IsExpanded = hasTargetCharacter;
            UpdateToggleStates();
        }

        /// <summary>
        /// With no target character all three controls are cleared. When this is reached through
        /// UpdateControlsEnabled the controls have just been disabled, so the checked handlers do
        /// not push these false values back to the view model.
        /// </summary>
        private void UpdateToggleStates()
        {
            var hasTargetCharacter = GetViewModel().Scene.TargetCharacter3D != null;
            if (hasTargetCharacter)
            {
                sideBySideRadioButton.IsChecked = GetViewModel().SideBySideEnabled;
                overlayRadioButton.IsChecked = !GetViewModel().SideBySideEnabled;
                advancedMotionTransferCheckBox.IsChecked = GetViewModel().AdvancedMotionTransferEnabled;
            }
            else
            {
                sideBySideRadioButton.IsChecked = false;
                overlayRadioButton.IsChecked = false;
                advancedMotionTransferCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Beeps and stops when there is no view model or the project cannot export. The view model
        /// drives the export through two callbacks: one asks for the target path, the other shows
        /// the options window. A false result means the user cancelled and ends quietly. On success
        /// the MRU entry is refreshed and the completion dialog is shown.
        /// </summary>
        public void ExportMotion(TimelineClip clip)
        {
            if (GetViewModel() == null || !GetViewModel().ProjectDescriptor.CanExport())
            {
                Console.Beep();
                return;
            }

            var exportDialog = CreateExportDialog(clip);

            try
            {
                bool exported = GetViewModel().ExportMotion(
                    clip,
                    () =>
                    {
                        var value = exportDialog.ShowDialog(GetOwnerWindow());
                        // The path is returned only when the dialog reported true; false or null
                        // gives null, which the view model receives as the file callback's result.
                        return !value.GetValueOrDefault() || !value.HasValue ? null : exportDialog.GetFileName();
                    },
                    (TimelineClipView view, bool cameraExportAvailable) =>
                    {
                        // The preview is detached so the options window can host it; it is
                        // attached back to the view once the options window closes.
                        UIElement preview = view == null ? null : view.DetachPreview();
                        // Both rates are rounded to whole frames. An export rate of zero or less
                        // falls back to the project rate, so a project at 29.97 fps with an unset
                        // export rate of 0 offers 30.
                        int projectFrameRate = (int)Math.Round(GetViewModel().Project.FrameRate);
                        int exportFrameRate = (int)Math.Round((double)GetViewModel().Project.GetExportSettings().ExportFramesPerSecond);
                        if (exportFrameRate <= 0)
                        {
                            exportFrameRate = projectFrameRate;
                        }

                        var optionsWindow = new ExportOptionsWindow();
                        optionsWindow.RecenterCoordinates = GetViewModel().Project.GetExportSettings().RecenterOnExportEnabled;
                        optionsWindow.TPoseInFirstFrame = GetViewModel().Project.GetExportSettings().ExportTPoseEnabled;
                        optionsWindow.ExportCameras = GetViewModel().Project.GetExportSettings().ExportCamerasEnabled;
                        optionsWindow.SetCameraExportAvailable(cameraExportAvailable);
                        optionsWindow.ExportFramesPerSecond = exportFrameRate;
                        optionsWindow.SetProjectFrameRate(projectFrameRate);
                        optionsWindow.SetPreview(preview);
                        optionsWindow.Owner = GetOwnerWindow();

                        bool accepted = optionsWindow.ShowDialog() == true;
                        // Export settings are written back to the project only when the options
                        // window is accepted; on cancel they keep their old values.
                        if (accepted)
                        {
                            GetViewModel().Project.GetExportSettings().RecenterOnExportEnabled = optionsWindow.RecenterCoordinates;
                            GetViewModel().Project.GetExportSettings().ExportTPoseEnabled = optionsWindow.TPoseInFirstFrame;
                            GetViewModel().Project.GetExportSettings().ExportCamerasEnabled = optionsWindow.ExportCameras;
                            GetViewModel().Project.GetExportSettings().ExportFramesPerSecond = optionsWindow.ExportFramesPerSecond;
                        }
                        // The preview is reattached whether or not the options were accepted, so
                        // the clip view gets it back before the view model continues.
                        if (view != null)
                        {
                            view.AttachPreview(preview);
                        }
                        return accepted;
                    },
                    false);

                if (!exported)
                    return;
            }
            catch (Exception ex)
            {
                var message = String.Format(CultureInfo.CurrentCulture, Localization.Instance["FailedToExportSingleMotionClipToTrackFormat"], exportDialog.GetFileName(), ex.UnwrapOne().Message);
                DialogHelper.ShowMessage(GetOwnerWindow(), Localization.Instance["FailedToExportMotionPastToTrackCaption"], message);
                return;
            }

            AddTargetCharacterToMru();
            ShowExportCompleteDialog(exportDialog.GetFileName());
        }

        /// <summary>
        /// Filter strings come in "description|pattern" pairs, so only the odd-index parts are
        /// tested. For example, with "A|*.bvh|B|*.fbx" and extension "fbx", i=0 tests "*.bvh" and
        /// fails, then i=1 tests "*.fbx" and sets index 2. If nothing matches, no index is set.
        /// </summary>
        private ExportDialog CreateExportDialog(TimelineClip clip)
        {
            var filter = Localization.Instance["CharacterMotionTargetFileDialogFilter"];
            var extension = GetViewModel().GetDefaultExportExtension();

            var dialog = new ExportDialog();
            dialog.Title = Localization.Instance["ExportBvhOpenFileDialogCaption"];
            dialog.SetFilter(filter);
            dialog.SetDefaultExtension(extension);
            // The suggested name gets the default extension appended so it agrees with the filter
            // chosen below.
            dialog.SetFileName(GetViewModel().GetSuggestedExportName(clip) + "." + extension);

            var filterParts = filter.Split('|');
            for (var i = 0; i * 2 + 1 < filterParts.Length; i++)
            {
                //  SelectedFilter is 1 based
                if (filterParts[i * 2 + 1].EndsWith("." + extension, StringComparison.InvariantCultureIgnoreCase))
                {
                    dialog.SetFilterIndex(i + 1);
                    break;
                }
            }

            return dialog;
        }

        /// <summary>
        /// When no program is registered for the extension, the Open button is still added but
        /// disabled with an explanatory tooltip. This keeps button indices stable: 0 opens the
        /// file, 1 opens its folder and 2 copies the path. No result or any other index (such as
        /// cancel) does nothing.
        /// </summary>
        private void ShowExportCompleteDialog(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            var hasAssociation = RegistryHelper.GetExtensionOpenCommand(extension) != null;

            var options = new DialogHelper.DialogOptions();
            options.SetMainInstruction(Localization.Instance["ExportMotionCompleteInfoMessageBoxInfo"]);
            options.SetCaption(Localization.Instance["ExportMotionCompleteInfoMessageBoxCaption"]);
            options.SetContent(string.Format(CultureInfo.CurrentCulture, Localization.Instance["ExportMotionCompleteInfoMessageBoxTextFormat"], filePath));

            IList<DialogHelper.DialogButton> buttons = options.GetButtons();
            DialogHelper.DialogButton openButton;
            if (!hasAssociation)
            {
                openButton = new DialogHelper.DialogButton();
                openButton.SetText(Localization.Instance["OpenButton"]);
                openButton.SetToolTip(String.Format(Localization.Instance["SwitchDefaultAppToolTipFormat"], extension));
                openButton.SetEnabled(false);
            }
            else
            {
                openButton = new DialogHelper.DialogButton(Localization.Instance["OpenButton"], Localization.Instance["OpenButtonToolTip"]);
            }
            buttons.Add(openButton);
            options.GetButtons().Add(new DialogHelper.DialogButton(Localization.Instance["OpenFolderButton"], Localization.Instance["OpenFolderButtonToolTip"]));
            options.GetButtons().Add(new DialogHelper.DialogButton(Localization.Instance["CopyPathButton"], Localization.Instance["CopyPathButtonToolTip"]));
            options.GetButtons().Add(DialogHelper.DialogButton.CreateCancel(Localization.Instance["CancelButton"], Localization.Instance["CancelButtonToolTip"]));

            var result = DialogHelper.Show(options);
            if (!result.HasValue)
                return;

            switch (result.Value)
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

        /// <summary>
        /// Walks up the logical tree, testing each parent, until a TabItem is found or the root is
        /// passed. A missing tab, or one that is Hidden or Collapsed, beeps and returns false.
        /// Otherwise the tab is selected so the panel is shown before loading.
        /// </summary>
        private bool SelectOwnerTab()
        {
            var frameworkElement = (DependencyObject)this;
            TabItem tabItem = null;

            for (; tabItem == null && frameworkElement != null;
                    frameworkElement = System.Windows.LogicalTreeHelper.GetParent(frameworkElement),
                    tabItem = frameworkElement as TabItem)
            { }

            if (tabItem == null || tabItem.Visibility != System.Windows.Visibility.Visible)
            {
                Console.Beep();
                return false;
            }

            tabItem.IsSelected = true;
            return true;
        }

        private void OnSaveMotionProfileClick(object sender, RoutedEventArgs e)
        {
            String suggestedName;
            bool? result;
            string fileName;
            using (var dialog = ExportDialog.Create<FileType>(
                ExportFileTypes.MotionProfiles,
                Localization.Instance["CharacterMotionFileOpenDialogCaption"]))
            {
                // The suggested file name is the descriptor's name without its extension, or
                // "Character" when the descriptor has no name.
                suggestedName = GetViewModel().TargetCharacterDescriptor.Name;
                if (suggestedName != null)
                {
                    suggestedName = Path.GetFileNameWithoutExtension(suggestedName);
                }
                else
                {
                    suggestedName = "Character";
                }

                dialog.SetFileName(ExportFileTypes.MotionProfile.SetExtension(suggestedName));
                result = dialog.ShowDialog(this.GetOwnerWindow());
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                try
                {
                    // The MRU entry is refreshed only after the save succeeds. A failure shows the
                    // error and leaves the list as it was.
                    GetViewModel().SaveMotionProfile(fileName);
                    AddTargetCharacterToMru();
                }
                catch (Exception ex)
                {
                    var message = string.Format(Localization.Instance["ExportKeyFrameMotionFrompmtFormat"], fileName, ex.UnwrapOne().Message);
                    DialogHelper.ShowMessage(GetOwnerWindow(), Localization.Instance["FailedToExportkf2Caption"], message);
                }
            }
        }

        private void OnLoadMotionProfileClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string fileName;
            using (var ofd = FileOpenDialog.Create<FileType>(
                ExportFileTypes.MotionProfiles,
                Localization.Instance["CharacterMotionFileOpenDialogCaption"]))
            {
                result = ofd.ShowDialog(GetOwnerWindow());
                fileName = ofd.GetFileName();
            }

            if (result == true)
            {
                // Goes through OpenProfileFile, so the tab check, error dialog and MRU update
                // apply here too.
                OpenProfileFile(fileName);
            }
        }

        /// <summary>
        /// Mapping edits are applied only while a project is loaded. The MRU entry is then
        /// rewritten with the profile text as it now stands.
        /// </summary>
        private void OnBoneChanged(object sender, EventArgs e)
        {
            if (GetViewModel().Project != null)
            {
                GetViewModel().UpdateTargetCharacter();
                AddTargetCharacterToMru();
            }
        }
    }
}
