/*
 * Drives a WPF panel for choosing the target character a captured motion is transferred onto,
 * picking or restoring a motion-transfer profile for it, toggling how the two characters are
 * displayed, and exporting timeline clips. Its state comes from the MocapContext held in
 * DataContext plus the recent-profile list in _motionProfilesMruList. Browsing for a motion file
 * and picking a recent entry both lead to LoadMotionWithProfile, which sets the character, may ask
 * the user for a template profile through SelectMotionProfileDataFrom, and then records the result
 * through UpdateMruLists. Context and scene handlers are attached on Loaded and detached on
 * Unloaded, and bone selection is mirrored both ways between the bone selection panel and the
 * scene.
 */
namespace ActorWardrobe
{
    using cytaRia;
    using evveTix;
    using evveTix.CharacterAnimation;
    using evveTix.MotionCapture;
    using evveTix.Project;
    using ixmeDex;
    using ixmeDex.Dialogs;
    using ixmeDex.MruList;
    using zensaNix;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using WPFHelpers;



    public sealed partial class TargetCharacterPanel : UserControl
    {
        /// <summary>
        /// Ten is handed to the recent-list collection as its capacity.
        /// </summary>
        private const int c_MaximumMotionProfilesInMruList = 10;
        private readonly MruCollection<TargetCharacterMruListEntry> _motionProfilesMruList =
            new MruCollection<TargetCharacterMruListEntry>("TargetCharacterMruList", c_MaximumMotionProfilesInMruList);

        public TargetCharacterPanel()
        {
            // Bone selection handlers are hooked here, before any DataContext exists, so each
            // handler reads Context only when it fires rather than capturing it now.
            InitializeComponent();
            LinkToStudioPropertiesRelatedToTargetBoneSelection();
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A new view model is built on every load, so the OnClose subscription belongs to that
            // instance and TextureButton always points at the latest one.
            var udpPortConfiguration = new ReceiverViewModel(Context);
            udpPortConfiguration.OnClose += OnUdpPortConfigurationClose;
            TextureButton.DataContext = udpPortConfiguration;

            // In the designer the context-based handlers and the initial button update are
            // skipped; the view model above is still created.
            if (!ControlHelper.IsInDesignMode(this))
            {
                // These subscriptions are paired with the removals in OnUnloaded; without that
                // pairing a control that is loaded, unloaded and loaded again would handle each
                // change twice.
                Context.PropertyChanged += OnMocapContext_PropertyChanged;
                Context.Scene.PropertyChanged += OnScene_PropertyChanged;
                // Sets the initial button state, since the scene handler only reacts to later
                // changes.
                UpdateStateOfTargetCharacterRelatedButtonsAndRadioButtons();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!ControlHelper.IsInDesignMode(this))
            {
                Context.PropertyChanged -= OnMocapContext_PropertyChanged;
                Context.Scene.PropertyChanged -= OnScene_PropertyChanged;
            }
        }

        private void LinkToStudioPropertiesRelatedToTargetBoneSelection()
        {
            // Pushes a source bone chosen in the selection panel into the scene's selection,
            // looking it up on the scene's Character3D.
            ControlHelper.AddPropertyValueChangedHandler(TargetCharacterBoneSelectionPanel, MotionTransferEditor.SelectedSourceBoneNameProperty, (sender, args) =>
            {
                var selectedSourceBoneName = TargetCharacterBoneSelectionPanel.SelectedSourceBoneName;
                var targetCharacter = Context.Scene.Character3D;
                UpdateSelectedSourceBoneNameInStudio(targetCharacter, selectedSourceBoneName);
            });

            ControlHelper.AddPropertyValueChangedHandler(TargetCharacterBoneSelectionPanel, MotionTransferEditor.HighlightedTargetBoneNameProperty, (sender, args) =>
            {
                // A null highlighted name, or no target character in the scene, leaves targetBone
                // null, so the highlight call receives null in those cases.
                BoneNode targetBone = null;
                var highlightedTargetBoneName = TargetCharacterBoneSelectionPanel.HighlightedTargetBoneName;
                if (highlightedTargetBoneName != null)
                {
                    if (Context.Scene.TargetCharacter3D != null)
                        targetBone = Context.Scene.TargetCharacter3D[highlightedTargetBoneName];
                }

                Context.Scene.HighlightTargetBone(targetBone, false);
            });

            ControlHelper.AddPropertyValueChangedHandler(TargetCharacterBoneSelectionPanel, MotionTransferEditor.CanChangeTargetBoneProperty, CanChangeTargetBone_ValueChanged);
        }

        public Style MenuItemStyle { get; set; }

        /// <summary>
        /// Direct cast of DataContext: a null DataContext yields null, and any object that is not a
        /// MocapContext throws InvalidCastException on access.
        /// </summary>
        private MocapContext Context
        {
            get { return (MocapContext)DataContext; }
        }

        /// <summary>
        /// Null when the control is not hosted in a window; it is used as the owner for the dialogs
        /// shown here.
        /// </summary>
        private Window ParentWindow
        {
            get { return Window.GetWindow(this); }
        }

        private void OnNewProject_Executed(object sender, EventArgs e)
        {
            // Nothing happens without a project; with one, the transfer is applied before the
            // recent list is updated.
            if (Context.Project != null)
            {
                Context.ApplyMotionTransfer();
                UpdateMruLists();
            }
        }

        private void CanChangeTargetBone_ValueChanged(object sender, EventArgs args)
        {
            // Bones are refreshed only when the flag turns true, and only if the hosting window is
            // a MainWindow2; otherwise the null-conditional call does nothing.
            if (TargetCharacterBoneSelectionPanel.CanChangeTargetBone)
            {
                var mainWindow = Window.GetWindow(this) as MainWindow2;
                mainWindow?.RefreshVisibilityOfBones();
            }
        }

        private void UpdateSelectedSourceBoneNameInStudio(Character3D targetCharacter, string selectedSourceBoneName)
        {
            // A hidden panel does not touch the scene selection. A null name clears
            // Context.Scene.SelectedBone, while a name is resolved through the character's
            // indexer.
            if (IsVisible && targetCharacter != null)
            {
                if (selectedSourceBoneName != null)
                {
                    var sourceBone = targetCharacter[selectedSourceBoneName];
                    Context.Scene.SelectedBone = sourceBone;
                }
                else
                    Context.Scene.SelectedBone = null;
            }
        }

        private void OnMocapContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Descriptor or source character changes only refresh the checkbox states; a new
            // TargetCharacter3D on the context records the current profile in the recent list.
            switch (e.PropertyName)
            {
                case nameof(MocapContext.TargetCharacterDescriptor):
                case nameof(MocapContext.Character3D):
                    UpdateCheckBoxesCheckedState();
                    break;
                case nameof(MocapContext.TargetCharacter3D):
                    UpdateMruLists();
                    break;
            }
        }

        private void OnScene_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OpenGLScene.SelectedBone):
                    var selectedBone = Context.Scene.SelectedBone;
                    // Only a bone of the scene's Character3D is copied into the panel as the
                    // source bone; bones of other characters fall through to break and change
                    // nothing. The early return and the break end the handler the same way.
                    if (selectedBone != null && selectedBone.Character == Context.Scene.Character3D)
                    {
                        TargetCharacterBoneSelectionPanel.SelectedSourceBoneName = selectedBone.Name;
                        return;
                    }

                    break;
                case nameof(OpenGLScene.SelectedImportedBone):
                    // An imported bone becomes the panel's target bone only while the panel allows
                    // changing it; otherwise the scene selection is ignored.
                    if (Context.Scene.SelectedImportedBone != null && TargetCharacterBoneSelectionPanel.CanChangeTargetBone)
                        TargetCharacterBoneSelectionPanel.SelectedTargetBoneName = Context.Scene.SelectedImportedBone.Name;

                    break;
                case nameof(OpenGLScene.TargetCharacter3D):
                    UpdateStateOfTargetCharacterRelatedButtonsAndRadioButtons();
                    break;
            }
        }

        private void OnOpenCharacter_Executed(object sender, RoutedEventArgs e)
        {
            bool? dialogResult;
            string selectedFilePathName;
            // The result and path are read inside the using block so they stay available after the
            // dialog is disposed; only an explicit true result continues to loading, so false and
            // null both cancel.
            using (var fileDialog = FileOpenDialog
                .Create(FileDialogDefaults.MotionTransferProfileFileTypes, "TargetCharacterDirectory"))
            {
                dialogResult = fileDialog.TryShowDialog(ParentWindow);
                selectedFilePathName = fileDialog.SelectedFilePathName;
            }

            if (dialogResult == true)
                LoadMotionFile(selectedFilePathName);
        }

        private void OnLoadMotionProfile_Executed(object sender, RoutedEventArgs e)
        {
            Context.TryRefreshMotionTransfer();
        }

        private void SaveMotionProfile_Click(object sender, RoutedEventArgs e)
        {
            bool? dialogResult;
            string selectedFilePathName;
            using (var fileDialog = FileSaveDialog
                .Create(FileDialogDefaults.MotionTransferProfileFileTypes, "MotionTransferProfileDirectory"))
            {
                // Default file name: the descriptor name without its extension, or the untitled
                // text when there is no descriptor or name, then passed through SetExtension of
                // the profile file type.
                var profileName = Context.TargetCharacterDescriptor?.Name;
                profileName = profileName != null ? Path.GetFileNameWithoutExtension(profileName) : Texts.UntitledMotionTransferProfileName;
                fileDialog.FileName = FileDialogDefaults.MotionTransferProfileFileType.SetExtension(profileName);
                dialogResult = fileDialog.Show(ParentWindow);
                selectedFilePathName = fileDialog.SelectedFilePathName;
            }

            if (dialogResult == true)
            {
                // An exception from selecting the profile or updating the list is reported with
                // the message from UnwrapOne instead of propagating; the list update is skipped
                // when the selection throws.
                try
                {
                    Context.SelectMotionTransferProfile(selectedFilePathName);
                    UpdateMruLists();
                }
                catch (Exception ex)
                {
                    var errorMessage = string.Format(Texts.CouldNotSaveMotionTransferProfileError, selectedFilePathName, ex.UnwrapOne().Message);
                    MessageDialogs.ShowError(ParentWindow, Texts.CannotSaveMotionTransferProfile, errorMessage);
                }
            }
        }

        private void ResetMotionTransfer_Click(object sender, RoutedEventArgs e)
        {
            Context.ResetMotionTransfer();
        }

        public void LoadMotionFile(string filePathName)
        {
            // Loading is refused, with a beep inside TheMainWindowTabFocusing, unless the
            // enclosing tab is visible, and that tab is selected before loading starts.
            if (!TheMainWindowTabFocusing())
                return;

            try
            {
                Context.LoadMotionTransferProfile(filePathName);
            }
            catch (Exception e)
            {
                var errorMessage = string.Format(Texts.CouldNotLoadTargetCharacterError, filePathName, e.UnwrapOne().Message);
                MessageDialogs.ShowError(ParentWindow, Texts.CannotOpenTargetCharacter, errorMessage);
                return;
            }

            // Only reached on success, so a failed load leaves the recent list untouched.
            UpdateMruLists();
        }

        /// <summary>
        /// A stored profile counts as outdated only when data exists, the path ends with
        /// iSYBEVANProject.ProfileExt compared ignoring case, and its version is lower than the
        /// current profile's. For example stored version 2 against current version 3 returns true;
        /// equal versions or a different extension return false.
        /// </summary>
        private bool IsStoredMotionProfileOutdated(string path, string motionProfileData)
        {
            if (!String.IsNullOrEmpty(motionProfileData) && path.EndsWith(iSYBEVANProject.ProfileExt, StringComparison.CurrentCultureIgnoreCase))
            {
                var storedVersion = MotionProfile.ReadVersion(new StringReader(motionProfileData));
                // LoadMotionWithProfile calls this after SetTargetCharacter, so the current
                // profile is whatever the context reports once the new descriptor is set.
                var currentProfile = Context.GetTransferProfile(Context.SelectedCharacterIndex);
                if (storedVersion < currentProfile.Version)
                    return true;
            }

            return false;
        }

        private void SideBySideEnabled_Checked(object sender, RoutedEventArgs e)
        {
            // The IsEnabled check ignores Checked events raised while the control is disabled; a
            // null IsChecked, the indeterminate state, leaves the context setting as it was.
            if (Context != null && SideBySide.IsEnabled)
            {
                var sideBySideEnabled = SideBySide.IsChecked;
                if (sideBySideEnabled != null)
                    Context.SideBySideEnabled = sideBySideEnabled.Value;
            }
        }

        private void AdvancedMotionTransferEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (Context != null && AdvancedMotionTransfer.IsEnabled)
            {
                var advancedMotionTransferEnabled = AdvancedMotionTransfer.IsChecked;
                if (advancedMotionTransferEnabled != null)
                    Context.AdvancedMotionTransferEnabled = advancedMotionTransferEnabled.Value;
            }
        }

        /// <summary>
        /// Rebuilt from scratch each time the context menu opens: an Add entry with the default
        /// descriptor, a compatible-characters header, one entry per known descriptor, then recent
        /// profiles and finally a separator and the sample import command.
        /// </summary>
        private void CreateRecentTargetCharacterMenuItems(ItemCollection items)
        {
            items.Clear();
            // One command serves every character entry; its parameter is cast to
            // CharacterDescriptor, so each entry must carry a descriptor.
            var openTargetCharacterCommand = new DelegateCommand(o =>
            {
                CharacterDescriptor targetCharacterDescriptor = (CharacterDescriptor)o;
                Context.SetTargetCharacter(targetCharacterDescriptor);
            }, null);

            items.Add(new MenuItem
            {
                Header = Texts.Add_Menu_Text,
                Command = openTargetCharacterCommand,
                CommandParameter = CharacterDescriptor.Default
            });

            items.Add(new MenuItem { Header = Texts.MenuItem_Header_Compatible_Character, Style = MenuItemStyle });

            foreach (var targetCharacterDescriptor in CharacterDescriptor.Descriptors)
                items.Add(new MenuItem { Header = targetCharacterDescriptor.Name, Command = openTargetCharacterCommand, CommandParameter = targetCharacterDescriptor });

            // Remembered so the recent-profiles header can be inserted in front of the entries
            // UpdateItems adds. For example with three descriptors the count here is five (Add,
            // header, three characters), and the header goes in at index five only if UpdateItems
            // reported at least one item.
            var motionProfMenuItemBeforeLoadCompatible = items.Count;

            var motionProfilesMenuItemsCount = _motionProfilesMruList.UpdateItems(items, a => TryOpenMruMotionProfile(a), Int32.MaxValue);
            if (motionProfilesMenuItemsCount > 0)
                items.Insert(motionProfMenuItemBeforeLoadCompatible, new MenuItem { Header = Texts.MenuItem_Header_Previous_MotionProfiles, Style = MenuItemStyle });

            var importSampMotionProf = new MenuItem
            {
                Header = Texts.MenuItem_Header_Import_SampleMotionProfile,
                Command = MainWindow2.ImportSampleMotionProfileCommand
            };

            items.Add(new Separator());
            items.Add(importSampMotionProf);
        }

        public void HandleContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // The sender must be an ItemsControl; any other type throws on the cast.
            var contextMenu = (ItemsControl)sender;
            CreateRecentTargetCharacterMenuItems(contextMenu.Items);
        }

        private void TryOpenMruMotionProfile(TargetCharacterMruListEntry motionProfileEntry)
        {
            // A missing file is reported and its entry removed so it is not offered again;
            // otherwise the stored profile text is reused.
            if (motionProfileEntry.FileExists)
                LoadMotionWithProfile(motionProfileEntry.FilePath, motionProfileEntry.MotionProfileData);
            else
            {
                MessageDialogs.ShowError(ParentWindow, Texts.MissingMotionProfile, string.Format(Texts.UnableToReloadMotionProfile, motionProfileEntry.FilePath));
                _motionProfilesMruList.RemoveItemWithCorrespondingPath(motionProfileEntry.FilePath);
            }
        }

        public void BrowseAndLoadMotion(object sender, RoutedEventArgs e)
        {
            // If the chosen file is already in the recent list its stored profile text is reused;
            // otherwise null is passed and LoadMotionWithProfile decides which profile to use.
            string fullPath = default;
            var dialogResult = false;

            using (var fileDialog = FileOpenDialog
                .Create(FileTypeGroups.MotionFileTypes, "MotionProfilesDirectory"))
            {
                dialogResult = fileDialog.TryShowDialog(ParentWindow) == true;
                fullPath = fileDialog.SelectedFilePathName;
            }

            if (dialogResult)
            {
                var motionProfileEntry = _motionProfilesMruList.FindFirstMruListEntryWithMatchingPath(fullPath);
                LoadMotionWithProfile(fullPath, motionProfileEntry?.MotionProfileData);
            }
        }

        public void LoadMotionWithProfile(string fullPath, string motionProfileData)
        {
            if (!TheMainWindowTabFocusing())
                return;

            // Tracking stops only when the session is known not to be live; if the project or its
            // descriptor is null the comparison yields null and tracking continues.
            if (Context.Project?.ProjectDescriptor?.IsLiveSession == false)
                Context.StopAllTracking();

            try
            {
                // Order matters: the character is set first, stale stored data is dropped, then
                // the user may pick a template, the chosen text is loaded, and a refresh runs only
                // for choices flagged to need one.
                var descriptor = CharacterDescriptor.CreateFrom(fullPath);
                Context.SetTargetCharacter(descriptor);

                if (IsStoredMotionProfileOutdated(fullPath, motionProfileData))
                    motionProfileData = null;

                var refreshAfterLoading = false;
                // Empty data, whether none was stored or it was dropped as outdated, sends the
                // user to the template choice. SelectMotionProfileDataFrom may still return null
                // for the untitled choice, in which case nothing is loaded but the refresh flag
                // can be true.
                if (string.IsNullOrEmpty(motionProfileData))
                    motionProfileData = SelectMotionProfileDataFrom(out refreshAfterLoading);

                if (!string.IsNullOrEmpty(motionProfileData))
                    Context.LoadMotionTransferProfile(new StringReader(motionProfileData));

                if (refreshAfterLoading)
                    Context.TryRefreshMotionTransfer();

                if (!Context.SupressAutoPlay)
                    Context.PlayRegionOfInterest(false);
            }
            catch (Exception e)
            {
                // Any failure in the steps above removes the path from the recent list so a broken
                // file is not offered again, and the list is not refreshed afterward.
                _motionProfilesMruList.RemoveItemWithCorrespondingPath(fullPath);

                var errorMessage = string.Format(Texts.CouldNotLoadTargetCharacterError, fullPath, e.UnwrapOne().Message);
                MessageDialogs.ShowError(ParentWindow, Texts.CannotOpenTargetCharacter, errorMessage);
                return;
            }

            UpdateMruLists();
        }

        private string SelectMotionProfileDataFrom(out bool refreshAfterLoading)
        {
            // Candidates are gathered in a fixed order: the untitled option built from the current
            // profile, one option per descriptor whose profile is compatible with the current
            // character ids, then recent profiles with identical ids. A candidate whose data
            // matches the same target character as an earlier one is dropped, so the earlier entry
            // wins.
            var items = new List<(string motionProfileData, MessageDialogs.DialogOption dialog, bool refreshAfterLoading)>();
            var selectedProfile = Context.GetTransferProfile(Context.SelectedCharacterIndex);
            // The title comes from a DescriptionAttribute on the profile's runtime type, falling
            // back to the sample title when the profile holds a sample, and to the plain untitled
            // title when neither applies.
            var customTitle = selectedProfile.GetType().GetCustomAttribute<DescriptionAttribute>()?.Description;
            if (customTitle == null)
                customTitle = selectedProfile.ContainsSampleMotionProfile ? Texts.UntitledSampleMotionProfileTitle : null;

            var untitledOption = new MessageDialogs.DialogOption { IsDefault = true };
            untitledOption.Text = customTitle != null
                ? Texts.UntitledMotionProfileMenu_TitlePrefix + customTitle + ")"
                : Texts.UntitledMotionProfileMenu_Title;
            untitledOption.Description = Texts.UntitledMotionProfileMenu_Content;
            // Marked default and flagged for refresh; its serialized data is not returned, because
            // the method returns null when the default option is chosen.
            items.Add((selectedProfile.Serialize(), untitledOption, true));

            foreach (var targetCharacterDescriptor in CharacterDescriptor.Descriptors)
            {
                var compatibleProfile = targetCharacterDescriptor.CreateMotionProfile(Context.Character3D);
                if (!compatibleProfile.IsCompatibleWith(selectedProfile.CharacterIds))
                    continue;

                var compatibleProfileData = compatibleProfile.Serialize();
                if (!ContainsMatchingProfile(items.Select(item => item.motionProfileData), compatibleProfileData))
                {
                    var option = new MessageDialogs.DialogOption
                    {
                        Text = targetCharacterDescriptor.Name,
                        Description = Texts.CompatibleCharacterMenu_Content
                    };
                    items.Add((compatibleProfileData, option, true));
                }
            }

            // Walked oldest first, so among recent entries matching the same target character the
            // oldest is kept. Entries without data or without character ids are skipped, and these
            // options do not request a refresh.
            foreach (var mruItem in _motionProfilesMruList.OldestItemsFirst)
            {
                if (string.IsNullOrEmpty(mruItem.MotionProfileData))
                    continue;

                var characterIds = MotionProfile.ReadCharacterIds(new StringReader(mruItem.MotionProfileData));
                if (characterIds.Count > 0 && MotionProfile.AreCharacterIdsIdenticalInTwoLists(selectedProfile.CharacterIds, characterIds))
                {
                    if (!ContainsMatchingProfile(items.Select(item => item.motionProfileData), mruItem.MotionProfileData))
                    {
                        var option = new MessageDialogs.DialogOption
                        {
                            Text = Path.GetFileName(mruItem.FilePath),
                            Description = Texts.PreviousMotionProfileContent
                        };
                        items.Add((mruItem.MotionProfileData, option, false));
                    }
                }
            }

            (string motionProfileData, MessageDialogs.DialogOption dialog, bool refreshAfterLoading) selectedItem;
            // With only the untitled option there is nothing to ask. With a sample profile and
            // exactly two options the second is taken without asking; for example untitled plus
            // compatible character X returns X's data with refreshAfterLoading true.
            if (items.Count == 1)
                selectedItem = items.Single();
            else if (selectedProfile.ContainsSampleMotionProfile && items.Count == 2)
                selectedItem = items[1];
            else
            {
                var taskDialog = new MessageDialogs.ContextMenuBuilder
                {
                    Owner = ParentWindow,
                    WindowTitle = Texts.NewMotionProfileWindowTitle,
                    MainInstruction = Texts.NewMotionProfileWindowTitle,
                    Content = Texts.WhatTypeOfMotionProfileAsTemplateForANewOne
                };

                foreach (var item in items)
                    taskDialog.Buttons.Add(item.dialog);

                // The returned value indexes into items, relying on the buttons having been added
                // in the same order. No selection (null) falls back to the untitled option.
                var selectedButton = MessageDialogs.ShowTaskDialog(taskDialog);

                if (selectedButton != null)
                    selectedItem = items[selectedButton.Value];
                else
                    selectedItem = items[0];
            }

            refreshAfterLoading = selectedItem.refreshAfterLoading;
            // Only the untitled option is built with IsDefault set, so choosing it returns null
            // while other choices return their stored text.
            return !selectedItem.dialog.IsDefault ? selectedItem.motionProfileData : null;
        }

        private static bool ContainsMatchingProfile(IEnumerable<string> motionProfiles, string motionProfileData)
        {
            // Each comparison gets new readers over both strings, because a StringReader is
            // consumed as it is read; Any stops at the first match and returns false for an empty
            // sequence.
            return motionProfiles.Any(item =>
            {
                using (var expectedProfile = new StringReader(motionProfileData))
                using (var candidateProfile = new StringReader(item))
                    return MotionProfile.IsFromTheSameTargetCharacter(expectedProfile, candidateProfile);
            });
        }

        private void UpdateMruLists()
        {
            // Nothing is recorded when no loaded target descriptor exists, or when the
            // descriptor's file is the animation file that is currently open.
            var targetCharacterDescriptor = Context.TargetCharacterDescriptor;
            if (targetCharacterDescriptor == null || !targetCharacterDescriptor.IsLoaded)
                return;

            if (!String.IsNullOrEmpty(Context.OpenedAnimationFilePathName) && targetCharacterDescriptor.FilePath == Context.OpenedAnimationFilePathName)
                return;

            // The profile text is kept only when SaveMotionTransferProfile reports success;
            // otherwise the entry is stored with null data, which the template choice skips and
            // BrowseAndLoadMotion treats as no stored profile.
            var motionProfileDataWriter = new StringWriter();
            var motionProfileData = Context.SaveMotionTransferProfile(motionProfileDataWriter);
            var motionProfileEntry = new TargetCharacterMruListEntry
            {
                FilePath = targetCharacterDescriptor.FilePath,
                MotionProfileData = motionProfileData ? motionProfileDataWriter.ToString() : null
            };

            _motionProfilesMruList.AddItemToTheList(motionProfileEntry);
        }

        private void UpdateStateOfTargetCharacterRelatedButtonsAndRadioButtons()
        {
            // One flag drives the enabled and expanded states, so all three follow the presence of
            // a target character in the scene.
            bool isTargetCharacterLoaded = Context.Scene.TargetCharacter3D != null;
            TargetCharacterControls.IsEnabled = isTargetCharacterLoaded;
            AdvancedMotionTransfer.IsEnabled = isTargetCharacterLoaded;
            Expander.IsExpanded = isTargetCharacterLoaded;
            UpdateCheckBoxesCheckedState();
        }

        private void UpdateCheckBoxesCheckedState()
        {
            // Without a target character every option is shown unchecked regardless of the context
            // settings; with one, Overlaid is the inverse of SideBySide.
            if (Context.Scene.TargetCharacter3D == null)
            {
                SideBySide.IsChecked = false;
                Overlaid.IsChecked = false;
                AdvancedMotionTransfer.IsChecked = false;
            }
            else
            {
                SideBySide.IsChecked = Context.SideBySideEnabled;
                Overlaid.IsChecked = !Context.SideBySideEnabled;
                AdvancedMotionTransfer.IsChecked = Context.AdvancedMotionTransferEnabled;
            }
        }

        public void ExportTimelineClip(TimelineClip deeperClip)
        {
            // Without a context or with sessions disabled, the request ends with a beep.
            if (Context == null || !Context.ProjectDescriptor.SessionEnabled())
                Console.Beep();
            else
            {
                var saveFileDialog = CreateSaveFileDialog(deeperClip);
                try
                {
                    // ValidateClipExport receives the save dialog as a callback that returns the
                    // chosen path or null on cancel, plus SaveEmptyTakeCheck for the export
                    // settings; a false result ends the export silently, skipping the recent list
                    // and the follow-up dialog.
                    if (!Context.ValidateClipExport(deeperClip, () =>
                    {
                        var dialogResult = saveFileDialog.Show(ParentWindow);
                        return dialogResult == true ? saveFileDialog.SelectedFilePathName : null;
                    }, SaveEmptyTakeCheck, false))
                        return;
                }
                catch (Exception ex)
                {
                    // The path shown comes from the save dialog as it stands when the exception
                    // was caught.
                    var errorMessage = string.Format(Texts.TakeCreationError, saveFileDialog.SelectedFilePathName, ex.UnwrapOne().Message);
                    MessageDialogs.ShowError(ParentWindow, Texts.FileCreationErrorTitle, errorMessage);
                    return;
                }

                UpdateMruLists();
                ShowExportFileDialog(saveFileDialog.SelectedFilePathName);
            }
        }

        private FileSaveDialog CreateSaveFileDialog(TimelineClip deeperClip)
        {
            var fileTypes = TargetFileFilter.Simple.FileTypes;
            // The product edition label serves as the file extension for both the default
            // extension and the suggested file name.
            var fileExtension = Context.GetProductEditionLabel();
            var saveFileDialog = new FileSaveDialog()
            {
                Title = "Rename current take and create a new one:",
                Filter = fileTypes,
                DefaultExt = fileExtension,
                FileName = String.Concat(Context.GetClipDescription(deeperClip), ".", fileExtension)
            };

            // A filter string alternates descriptions and patterns, so odd indexes hold the
            // patterns and FilterIndex is one-based. For example with A|*.abc|B|*.xyz and
            // extension xyz, i=0 checks *.abc, i=1 checks *.xyz and sets FilterIndex 2; if no
            // pattern matches, FilterIndex is left unset.
            var allFileTypesArray = fileTypes.Split('|');
            for (var i = 0; i * 2 + 1 < allFileTypesArray.Length; i++)
            {
                if (allFileTypesArray[i * 2 + 1].EndsWith("." + fileExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    saveFileDialog.FilterIndex = i + 1;
                    break;
                }
            }

            return saveFileDialog;
        }

        /// <summary>
        /// The view element is detached so the dialog can preview it, and reattached once the
        /// dialog closes. An export rate of zero or below falls back to the project frame rate, for
        /// example 0 becomes 30 when the project runs at 30.
        /// </summary>
        private bool SaveEmptyTakeCheck(SceneViewHost p, bool v)
        {
            // Constant true, so the comparison below accepts only an explicit true result; false
            // and null both leave the stored export settings unchanged.
            var frontFrameCheck = true;

            var w = p == null ? null : p.DetachViewElement();
            var projFrameRate = (Single)Context.Project.FrameRate;
            var exportFrameRate = Context.Project.ExportSettings.ExportFramesPerSecond;
            if (exportFrameRate <= 0f)
                exportFrameRate = projFrameRate;

            ExportSettingsDialog FbxExport = new ExportSettingsDialog
            {
                RecenterCoordinates = Context.Project.ExportSettings.RecenterOnExportEnabled,
                TPoseInFirstFrame = Context.Project.ExportSettings.ExportTPoseEnabled,
                ExportCameras = Context.Project.ExportSettings.ExportCamerasEnabled
            };

            FbxExport.SetIsRegionExport(v);
            FbxExport.ExportFramesPerSecond = exportFrameRate;
            FbxExport.SetProjectFrameRate(projFrameRate);
            FbxExport.SetPreviewElement(w);
            FbxExport.Owner = ParentWindow;
            var FBXTakeProp = FbxExport;

            // ShowDialog is modal, so the view element stays detached until the dialog closes.
            var dialogResult = FBXTakeProp.ShowDialog();
            var fbxReady = dialogResult == frontFrameCheck;
            if (fbxReady)
            {
                // Project export settings change only on confirmation, so after a cancel the
                // fallback frame rate computed above is not written back.
                Context.Project.ExportSettings.RecenterOnExportEnabled = FBXTakeProp.RecenterCoordinates;
                Context.Project.ExportSettings.ExportTPoseEnabled = FBXTakeProp.TPoseInFirstFrame;
                Context.Project.ExportSettings.ExportCamerasEnabled = FBXTakeProp.ExportCameras;
                Context.Project.ExportSettings.ExportFramesPerSecond = FBXTakeProp.ExportFramesPerSecond;
            }

            // Reattachment runs whether or not the dialog was confirmed, so a cancelled dialog
            // still hands the element back.
            if (p != null)
                p.AttachViewElement(w);

            return fbxReady;
        }

        private void ShowExportFileDialog(string filePathName)
        {
            var fileExtension = Path.GetExtension(filePathName);
            // A missing open command for the extension disables the first option and explains why,
            // but the option stays in place so the indexes below still line up.
            var isFileTypeAssociationKnown = RegistryHelper.GetExtensionOpenCommand(fileExtension) != null;

            var taskDialog = new MessageDialogs.ContextMenuBuilder
            {
                WindowTitle = Texts.NewTakeCreatedWindowTitle,
                MainInstruction = Texts.NewTakeCreatedMainInstruction,
                Content = string.Format(Texts.SelectText, filePathName)
            };

            IList<MessageDialogs.DialogOption> buttons = taskDialog.Buttons;
            MessageDialogs.DialogOption button;
            if (!isFileTypeAssociationKnown)
            {
                button = new MessageDialogs.DialogOption();
                button.Text = Texts.OsDefaultAppSet_Content;
                button.Description = string.Format(Texts.OsDefaultAppNotSet_PlainText, fileExtension);
                button.IsEnabled = false;
            }
            else
                button = new MessageDialogs.DialogOption(Texts.OsDefaultAppSet_Content, Texts.OsDefaultAppSetPlainText);
            buttons.Add(button);

            taskDialog.Buttons.Add(new MessageDialogs.DialogOption(Texts.ShowInFolder_Content, Texts.ShowInFolder_PlainText));
            taskDialog.Buttons.Add(new MessageDialogs.DialogOption(Texts.CopyPathToClipboard_Content, Texts.CopyPathToClipboard_PlainText));
            taskDialog.Buttons.Add(MessageDialogs.DialogOption.CreateCancelOption(Texts.No_Content, Texts.No_PlainText));

            int? selectedButton = MessageDialogs.ShowTaskDialog(taskDialog);
            if (selectedButton != null)
            {
                // Indexes follow the order the buttons were added: 0 opens the file, 1 shows its
                // folder, 2 copies the path; the cancel option at index 3 and a null result do
                // nothing.
                switch (selectedButton.Value)
                {
                    case 0:
                        FileUtils.OpenByOS(filePathName);
                        break;
                    case 1:
                        FileUtils.OpenContainingFolder(filePathName);
                        break;
                    case 2:
                        ClipboardHelper.TrySetText(filePathName);
                        break;
                }
            }
        }

        private void OnUdpPortConfigurationClose(object sender, EventArgs e)
        {
            bool? dialogResult = null;
            // The port is edited on a separate settings object, so cancelling the dialog leaves
            // the view model's port unchanged; only a true result copies it back.
            var udpPort = (ReceiverViewModel)TextureButton.DataContext;
            var udpPortSettings = new UdpPortSettings { UdpPort = udpPort.UdpPort };
            var preventStutterDialog = new UdpPortConfigurationDialog { Owner = Window.GetWindow(this), DataContext = udpPortSettings };
            dialogResult = preventStutterDialog.ShowDialog();
            if (dialogResult == true)
                udpPort.UdpPort = udpPortSettings.UdpPort;
        }

        /// <summary>
        /// Climbs the logical tree from this control's parent until it meets the first TabItem. No
        /// tab, or a tab that is hidden or collapsed, gives a beep and false; otherwise the tab is
        /// selected and true is returned, which the load methods use as a gate.
        /// </summary>
        private bool TheMainWindowTabFocusing()
        {
            DependencyObject parent = this;
            TabItem mainTab = null;
            while (mainTab == null && parent != null)
            {
                parent = LogicalTreeHelper.GetParent(parent);
                mainTab = parent as TabItem;
            }
            if (mainTab == null || mainTab.Visibility != System.Windows.Visibility.Visible)
            {
                Console.Beep();
                return false;
            }
            mainTab.IsSelected = true;
            return true;
        }
    }
}
