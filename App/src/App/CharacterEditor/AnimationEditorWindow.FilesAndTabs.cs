/*
 * Connects the animation editor window's buttons, menus and tabs to the shared document object,
 * which does the real opening, saving, playback and live-session work. Most handlers check a guard
 * first, such as IsVideoLoaded or ConfirmDiscardChanges, and then make one call on the document.
 * Projects open either directly through LoadProject or through LoadProjectAsync, which runs a
 * conversion under OperationRunner. When a load completes, OnProjectLoaded rebuilds the character
 * and camera toolbars, picks the start tab and records the path in the recent-files store. The tab
 * helpers show, hide, enable or disable tabs based on the document's live-session and processing
 * state.
 */
namespace App.CharacterEditor
{
    using cytaRia;
    using evveTix.MotionCapture;
    using zensaNix;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal sealed partial class AnimationEditorWindow : StudioWindowBase, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Every command routed here is enabled only while IsIdle reports true, so a busy window
        /// greys them all out together.
        /// </summary>
        private void OnCanExecuteStudioCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsIdle();
        }

        private void OnPrimaryActionClick(object sender, RoutedEventArgs e)
        {
            // Without a loaded video the click does nothing, so the document method never runs on
            // an empty project.
            if (IsVideoLoaded() == false)
            {
                return;
            }
            this.document.PerformPrimaryAction();
        }

        private void OnSecondaryActionClick(object sender, RoutedEventArgs e)
        {
            if (IsVideoLoaded() == false)
            {
                return;
            }
            this.document.PerformSecondaryAction();
        }

        private void OnAnimationFirstClick(object sender, RoutedEventArgs e)
        {
            // Each tool button selects one tool and always unchecks the overlay toggle, so no
            // overlay stays active after a tool change.
            this.document.AnimationEditor.SelectTool(ToolIndex.First);
            this.overlayToggle.IsChecked = false;
        }

        public void ResetModeSelection()
        {
            // A disabled first-mode radio makes this a no-op, so neither the mode nor the overlay
            // toggle is changed.
            if (this.FirstModeRadio.IsEnabled == false)
            {
                return;
            }

            this.FirstModeRadio.IsChecked = true;
            this.overlayToggle.IsChecked = false;
        }

        private void OnAnimationSecondClick(object sender, RoutedEventArgs e)
        {
            this.document.AnimationEditor.SelectTool(ToolIndex.Second);
            this.overlayToggle.IsChecked = false;
        }

        private void OnAnimationThirdClick(object sender, RoutedEventArgs e)
        {
            this.document.AnimationEditor.SelectTool(ToolIndex.Third);
            this.overlayToggle.IsChecked = false;
        }

        private void OnAnimationFourthClick(object sender, RoutedEventArgs e)
        {
            this.document.AnimationEditor.SelectTool(ToolIndex.Fourth);
            this.overlayToggle.IsChecked = false;
        }

        private void OnAnimationFifthClick(object sender, RoutedEventArgs e)
        {
            this.document.AnimationEditor.SelectTool(ToolIndex.Fifth);
            this.overlayToggle.IsChecked = false;
        }

        private void OnSaveProjectClick(object sender, RoutedEventArgs e)
        {
            // Save, revert, reload and discard all share the same loaded-video guard and then hand
            // off to the matching document method.
            if (IsVideoLoaded() == false)
            {
                return;
            }
            this.document.SaveChanges();
        }

        private void OnRevertClick(object sender, RoutedEventArgs e)
        {
            if (IsVideoLoaded() == false)
            {
                return;
            }
            this.document.RevertChanges();
        }

        private void OnReloadClick(object sender, RoutedEventArgs e)
        {
            if (IsVideoLoaded() == false)
            {
                return;
            }
            this.document.ReloadData();
        }

        private void OnDiscardClick(object sender, RoutedEventArgs e)
        {
            if (IsVideoLoaded() == false)
            {
                return;
            }
            this.document.DiscardChanges();
        }

        private void OnToggleSkeletonClick(object sender, RoutedEventArgs e)
        {
            // Calibration projects cycle through three states, Off to SingleChar to MultiChars and
            // back to Off. The default branch turns MultiChars, and any other value, back to Off.
            if (this.document.Project.GetSubKind() == ProjectSubKind.Calibration)
            {
                CharacterRig.SkeletonDataFlag skeleton = this.document.ShowSkeletonData;
                switch (skeleton)
                {
                    case CharacterRig.SkeletonDataFlag.Off:
                        this.document.ShowSkeletonData = CharacterRig.SkeletonDataFlag.SingleChar;
                        break;
                    case CharacterRig.SkeletonDataFlag.SingleChar:
                        this.document.ShowSkeletonData = CharacterRig.SkeletonDataFlag.MultiChars;
                        break;
                    default:
                        this.document.ShowSkeletonData = CharacterRig.SkeletonDataFlag.Off;
                        break;
                }
            }
            else if (this.document.ShowSkeletonData == CharacterRig.SkeletonDataFlag.Off)
            {
                //Toggle skeleton
                this.document.ShowSkeletonData = CharacterRig.SkeletonDataFlag.SingleChar;
            }
            else
            {
                this.document.ShowSkeletonData = CharacterRig.SkeletonDataFlag.Off;
            }
        }

        private void OnOpenProjectClick(object sender, RoutedEventArgs e)
        {
            // Unsaved changes get a chance to be saved, or the open is cancelled, before the
            // dialog is shown.
            if (ConfirmDiscardChanges() == false)
            {
                return;
            }

            bool? result;
            string fileName;
            using (FileOpenDialog dialog = FileOpenDialog.Create(ProjectFormats.ProjectFiles, StringTable.Get(-271337587)))
            {
                // Result and file name are both read inside the using block so they are taken
                // before the dialog is disposed.
                result = dialog.ShowDialog(this);
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                // Unlike import, recent files and finished recordings, this path loads
                // synchronously through LoadProject rather than LoadProjectAsync.
                LoadProject(fileName);
            }
        }

        private void OnLiveSessionClick(object sender, RoutedEventArgs e)
        {
            if (ConfirmDiscardChanges() == false)
            {
                return;
            }

            // The same button stops a running live session or starts one, depending on the current
            // project descriptor.
            if (this.document.Scene.ProjectDescriptor.IsLiveSession)
            {
                this.document.StopLiveSession(false);
                return;
            }

            this.document.StartLiveSession(false);
        }

        private void OnOpenVideoClick(object sender, RoutedEventArgs e)
        {
            // Opening a video skips ConfirmDiscardChanges and passes the chosen path straight to
            // the document.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = StringTable.Get(-271337875);
            dialog.Filter = StringTable.Get(-271337857);
            dialog.FilterIndex = 0;

            bool? result = dialog.ShowDialog(this);
            if (result == true)
            {
                this.document.OpenVideo(dialog.FileName);
            }
        }

        private void OnShowProjectInfoClick(object sender, RoutedEventArgs e)
        {
            // The dialog is owned by the document's MainWindow rather than by this window, and it
            // runs modally over a view model supplied by the document.
            ProjectInfoDialog dialog = new ProjectInfoDialog() { Owner = this.document.MainWindow };
            ViewModelBase viewModel = this.document.GetProjectInfoViewModel();
            dialog.DataContext = viewModel;
            dialog.ShowDialog();
        }

        public RecentItemsStore<ixmeDex.MruList.MruListEntry> GetRecentFiles()
        {
            // Callers receive the window's own store, so changes they make affect the recent menu
            // directly.
            return this.recentFiles;
        }

        private void OnRecentMenuOpening(object sender, RoutedEventArgs e)
        {
            // The menu is rebuilt from the recent-files store every time it opens, so entries
            // removed or added elsewhere show up without further syncing.
            ItemCollection items = ((ItemsControl)sender).Items;

            //Remove existing items
            items.Clear();

            //Re-add items from MRU
            recentFiles.FillMenu(items, new Action<ixmeDex.MruList.MruListEntry>(entry =>
            {
                // An entry whose file still exists opens through OpenProject2, which asks about
                // unsaved changes first.
                if (entry.FileExists)
                {
                    OpenProject2(entry.FilePath);
                    return;
                }

                // A missing file triggers an error message and is dropped from the store, so it
                // will not appear the next time the menu opens.
                DialogHelper.ShowError(this, StringTable.Get(-271341009), StringTable.Get(-271337970) + entry.FilePath);
                recentFiles.Remove(entry.FilePath);
            }), 10);

            // The separator is added only when at least one recent entry was added, so an empty
            // history shows just the open item.
            if (items.Count > 0)
            {
                items.Add(new Separator());
            }

            // The open-project item is always the last entry and is bound to OpenProjectCommand.
            MenuItem openItem = new MenuItem() { Header = StringTable.Get(-271337933), Command = OpenProjectCommand };
            items.Add(openItem);
        }

        private void OnImportProjectClick(object sender, RoutedEventArgs e)
        {
            if (ConfirmDiscardChanges() == false)
            {
                return;
            }

            bool? result;
            string fileName;
            using (FileOpenDialog dialog = FileOpenDialog.Create<ProjectFileType>(ImportFormats.ProjectFiles, StringTable.Get(-271337758)))
            {
                result = dialog.ShowDialog(this);
                fileName = dialog.GetFileName();
            }

            if (result == true)
            {
                LoadProjectAsync(fileName);
            }
        }

        /// <summary>
        /// The external entry point for opening a path; it asks about unsaved changes and then uses
        /// the conversion-based load.
        /// </summary>
        internal void OpenProject2(string filePath)
        {
            if (ConfirmDiscardChanges() == false)
            {
                return;
            }

            LoadProjectAsync(filePath);
        }

        private void OnRecordingCompleted(object sender, EventArgs e)
        {
            // Only a completed recording with a result is loaded, and only after the user agrees
            // to leave the current project.
            if (this.document.LiveStatus.HasLastRecording)
            {
                string filePath = this.document.LiveStatus.LastRecordingResult.GetFilePath();
                if (ConfirmDiscardChanges())
                {
                    LoadProjectAsync(filePath);
                }
            }
        }

        private void LoadProjectAsync(string filePath)
        {
            // The starter holds the owner window and path that RunConversion needs, so both are
            // set before the work is queued.
            ConversionStarter starter = new ConversionStarter();
            starter.Owner = this;
            starter.FilePath = filePath;

            // Active operations are stopped before the conversion starts so they do not run
            // against the project being replaced.
            this.document.StopActiveOperations();

            //Message and work
            Action work = new Action(starter.RunConversion);
            string message = StringTable.Get(-271337776);
            bool waitForAction = true;
            bool closeAfterAction = true;
            OperationRunner.Run(work, message, waitForAction, closeAfterAction);
        }

        private void OnProjectLoaded(object sender, EventArgs e)
        {
            // The order matters. The path is recorded, the toolbars and panels are rebuilt for the
            // new scene, the start tab is chosen, and the mode is reset. IsVideoOpen is updated,
            // and finally WPF is asked to query CanExecute again so command states match the
            // loaded project.
            AddRecentFile(this.document.Project.ProjectPath);
            RefreshSceneView();
            SelectProjectTab();
            ResetModeSelection();
            IsVideoOpen = this.document != null && this.document.IsVideoOpen;
            CommandManager.InvalidateRequerySuggested();
        }

        private void SelectProjectTab()
        {
            // The project descriptor names the tab to show first, and SelectTabByName falls back
            // to a visible tab if that name is not found.
            string tabName = this.document.ProjectDescriptor.GetStartTabName();
            SelectTabByName(tabName);
        }

        private bool SelectTabItem(TabItem tab)
        {
            // A null tab becomes a null name, which skips the name search and goes straight to the
            // visible-tab fallback.
            string name = tab != null ? tab.Name : null;
            return SelectTabByName(name);
        }

        internal bool SelectTabByName(string name)
        {
            if (string.IsNullOrEmpty(name) == false)
            {
                // The name is matched case-insensitively, with the invariant culture, against
                // visible tabs only. For example, "settings" selects a visible tab named
                // "Settings" and returns true, while a hidden tab with that name is passed over.
                foreach (TabItem tab in MainTabControl.Items)
                {
                    if (tab == null)
                    {
                        continue;
                    }

                    if (tab.Visibility == Visibility.Visible && name.Equals(tab.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        MainTabControl.SelectedItem = tab;
                        return true;
                    }
                }
            }

            //Fall back to the first visible tab when the selected one is hidden.
            TabItem selected = MainTabControl.SelectedItem as TabItem;
            // The current selection is replaced only when nothing is selected or the selected tab
            // is hidden. A visible selection is kept and the method returns false.
            if (selected == null || selected.Visibility != Visibility.Visible)
            {
                foreach (TabItem tab in MainTabControl.Items)
                {
                    if (tab != null && tab.Visibility == Visibility.Visible)
                    {
                        MainTabControl.SelectedItem = tab;
                        // After the fallback, true is returned only if the first visible tab
                        // happens to match the requested name.
                        return string.Equals(name, tab.Name, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }

            return false;
        }

        internal void SelectTabForElement(DependencyObject element)
        {
            // The search starts at the element's logical parent, not at the element itself, and
            // climbs until an ancestor is one of the main tab items. If no ancestor matches, no
            // tab changes.
            DependencyObject current = element;
            while (current != null)
            {
                current = LogicalTreeHelper.GetParent(current);
                if (MainTabControl.Items.Contains(current))
                {
                    SelectTabItem(current as TabItem);
                    return;
                }
            }
        }

        private void UpdateTabAvailability()
        {
            MediaFileHelper project = this.document.Project;
            // A missing project or a missing descriptor counts as not being in a live session.
            bool isLiveSession = project != null && project.ProjectDescriptor?.IsLiveSession == true;

            if (isLiveSession)
            {
                // In a live session, SetTabVisible's second argument collapses the tab when true,
                // so capture and load are collapsed while LiveStatus.InProgress is true and shown
                // otherwise. This branch returns without changing any tab's enabled state.
                SetTabVisible(captureTab, this.document.LiveStatus.InProgress);
                SetTabVisible(LoadTab, this.document.LiveStatus.InProgress);
                return;
            }

            // Outside live sessions, every tab is enabled or disabled together according to
            // whether the document is processing.
            if (this.document.IsProcessing == false)
            {
                foreach (TabItem tab in MainTabControl.Items)
                {
                    SetTabEnabled(tab, true);
                }
            }
            else
            {
                foreach (TabItem tab in MainTabControl.Items)
                {
                    SetTabEnabled(tab, false);
                }
            }
        }

        private void SetTabEnabled(TabItem tab, bool enabled)
        {
            tab.IsEnabled = enabled;
            // The content is set separately because WPF shows a tab's content in the TabControl's
            // content area, outside the TabItem's visual tree, so disabling the TabItem does not
            // reach it.
            UIElement content = tab.Content as UIElement;
            if (content != null)
            {
                content.IsEnabled = enabled;
            }
        }

        private void SetTabVisible(TabItem tab, bool hidden)
        {
            // True collapses the tab and false makes it visible.
            tab.Visibility = hidden ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnResultsTabRequested(object sender, EventArgs e)
        {
            SelectTabItem(ImportTab);
        }

        private void OnLoadTabRequested(object sender, EventArgs e)
        {
            SelectTabItem(LoadTab);
        }

        private void OnSettingsTabRequested(object sender, EventArgs e)
        {
            SelectTabItem(settingsTab);
        }

        private void AddRecentFile(string filePath)
        {
            // Only paths that MediaFileHelper recognises as project files are recorded, so other
            // files never enter the recent list.
            if (MediaFileHelper.IsProjectFile(filePath, false) == false)
            {
                return;
            }

            ixmeDex.MruList.MruListEntry entry = new ixmeDex.MruList.MruListEntry() { FilePath = filePath };
            // Removing the path before adding it keeps each path in the store only once.
            recentFiles.Remove(filePath);
            recentFiles.Add(entry);
            WindowsRecentFilesList.Add(filePath);
        }

        private bool ConfirmDiscardChanges()
        {
            // With no document there is nothing to lose, so the method returns true at once.
            if (this.document != null)
            {
                this.document.StopActiveOperations();
                // Stopping operations and committing pending edits come before the unsaved check
                // so edits still in progress are counted.
                this.document.CommitPendingChanges();

                if (this.document.ProjectHasUnsavedChanges)
                {
                    DialogHelper.MenuBuilder messenger = new DialogHelper.MenuBuilder();
                    messenger.SetOwner(this);
                    messenger.SetCaption(StringTable.Get(-271337813));
                    messenger.SetText(StringTable.Get(-271337855));
                    messenger.SetInstruction(StringTable.Get(-271339153));
                    messenger.GetButtons().Add(DialogHelper.MenuItemModel.CreateDefault(StringTable.Get(-271339178), StringTable.Get(-271339173)));
                    messenger.GetButtons().Add(new DialogHelper.MenuItemModel(StringTable.Get(-271339252), StringTable.Get(-271339233)));
                    messenger.GetButtons().Add(new DialogHelper.MenuItemModel(StringTable.Get(-271397426), StringTable.Get(-271339012)));
                    int? result = DialogHelper.Show(messenger);

                    if (result.HasValue)
                    {
                        // A result of 1 continues without saving and 0 saves first. Any other
                        // value, or no value when the dialog is closed, cancels by returning
                        // false.
                        switch (result.GetValueOrDefault())
                        {
                            case 1:
                                return true;
                            case 0:
                                //Save before continuing.
                                this.document.StopActiveOperations();
                                // Saving goes through OnRecordClick, which writes to the existing
                                // project path or asks for one if the project has none.
                                OnRecordClick(this, new RoutedEventArgs());
                                return true;
                        }
                    }

                    return false;
                }
            }

            return true;
        }

        private void LoadProject(string filePath)
        {
            // Active operations are stopped before the load so nothing keeps using the project
            // being replaced.
            this.document.StopActiveOperations();
            try
            {
                this.document.LoadProject(filePath);
                // The path is added to PathHistory only if the document load did not throw.
                PathHistory.Add(filePath);
            }
            catch (FileNotFoundException ex)
            {
                // For a missing file, the exception's FileName is reported, which can differ from
                // the requested path.
                string message = string.Format(StringTable.Get(-271351391), ex.FileName, ex.Message);
                DialogHelper.ShowError(this, StringTable.Get(-271351421), message);
            }
            catch (Exception ex)
            {
                // Other errors report the requested path together with the message from UnwrapOne,
                // using the same format and caption as the missing-file case.
                string message = string.Format(StringTable.Get(-271351391), filePath, ex.UnwrapOne().Message);
                DialogHelper.ShowError(this, StringTable.Get(-271351421), message);
            }
        }

        private void TryOpenProject(string filePath)
        {
            this.document.StopActiveOperations();
            try
            {
                // Opening and starting playback share one try block, so a failure in either shows
                // the same error message.
                this.document.OpenProject(filePath, false);
                this.document.Play(false);
            }
            catch (Exception ex)
            {
                string message = string.Format(StringTable.Get(-271351391), filePath, ex.UnwrapOne().Message);
                DialogHelper.ShowError(this, StringTable.Get(-271351421), message);
            }
        }

        private void RefreshSceneView()
        {
            // The main toolbar gets one button per character. The secondary toolbar below gets one
            // button per camera.
            RebuildCameraButtons();

            SecondaryToolBar.Items.Clear();
            Style style = (Style)this.Resources[LoadLock];
            for (int i = 0; i < this.document.Scene.Cameras.Count; i++)
            {
                // Each button stores its index in DataContext for the click handler. The tooltip
                // shows the index plus one, so camera 0 appears as 1. The first button starts
                // checked.
                RadioButton button = new RadioButton()
                {
                    Style = style,
                    DataContext = i,
                    ToolTip = string.Format(StringTable.Get(-271339073), i + 1),
                    IsChecked = i == 0
                };
                button.Click += new RoutedEventHandler(OnCameraSelected);
                SecondaryToolBar.Items.Add(button);
            }

            // Camera 0 is selected so the document matches the first button, which starts checked.
            this.document.SelectCamera(0);
            recordPanel.Scene = this.document.Scene;
            markerPanel.Scene = this.document.Scene;
            exportPanel.viewport = this.document.Scene;
            floorPanel.Scene = this.document.Scene;

            // The fifth mode is shown only for a single-camera scene that has a video texture and
            // is not depth video. Two or more cameras, no texture, or depth video all hide it.
            if (this.document.Scene.Cameras.Count >= 2)
            {
                FifthModeRadio.Visibility = Visibility.Collapsed;
                FifthModeButton.Visibility = Visibility.Collapsed;
            }
            else if (this.document.VideoTexture != null && !this.document.Scene.IsDepthVideo)
            {
                FifthModeRadio.Visibility = Visibility.Visible;
                FifthModeButton.Visibility = Visibility.Visible;
            }
            else
            {
                FifthModeRadio.Visibility = Visibility.Collapsed;
                FifthModeButton.Visibility = Visibility.Collapsed;
            }

            // Editor and panel refreshes run last, after the scene, cameras and mode visibility
            // have been set.
            this.document.AnimationEditor.Refresh();
            cameraSetupPanel.UpdateCalibrationVisibility();
            reviewPanel.UpdateControlStates();
            exportPanel2.ResetEditorState();
        }

        private void OnCameraSelected(object sender, RoutedEventArgs e)
        {
            // Only the clicked button is set as checked, and every other radio button in the
            // toolbar is unchecked.
            foreach (RadioButton button in SecondaryToolBar.Items.OfType<RadioButton>())
            {
                button.IsChecked = button == sender;
            }

            // The index comes from the int stored in DataContext when the buttons were built.
            int index = (int)((RadioButton)sender).DataContext;
            this.document.SelectCamera(index);
            this.document.AnimationEditor.Refresh();
        }

        private void RebuildCameraButtons()
        {
            // Despite the method name, these buttons select characters: one is built per
            // CharacterCount, and each click sets SelectedCharacterIndex.
            MainToolBar.Items.Clear();
            Style style = (Style)this.Resources[LoadLock];
            for (int i = 0; i < this.document.CharacterCount; i++)
            {
                RadioButton button = new RadioButton()
                {
                    Style = style,
                    DataContext = i,
                    ToolTip = string.Format(StringTable.Get(-271339113), i + 1),
                    IsChecked = i == 0
                };
                button.Click += new RoutedEventHandler(OnCharacterSelected);
                MainToolBar.Items.Add(button);
            }
        }

        private void OnCharacterSelected(object sender, RoutedEventArgs e)
        {
            foreach (RadioButton button in MainToolBar.Items.OfType<RadioButton>())
            {
                button.IsChecked = button == sender;
            }

            int index = (int)((RadioButton)sender).DataContext;
            this.document.SelectedCharacterIndex = index;
        }

        private void OnRecordClick(object sender, RoutedEventArgs e)
        {
            // A project without a path has nowhere to be written, so saving goes through the
            // save-as dialog in RecordToFile.
            if (this.document.Project.HasProjectPath() == false)
            {
                RecordToFile(sender, e);
                return;
            }

            // The playback state is recorded before pausing so playback can resume after the
            // write. The resume runs whether or not PrepareForSave succeeded.
            bool isPlaying = this.document.IsPlaying;
            this.document.Pause();

            if (this.document.PrepareForSave())
            {
                // The write runs through OperationRunner with a progress message, using the same
                // flags as the project conversion.
                Action work = () => this.document.WriteProject(false);
                string message = StringTable.Get(-271345272);
                bool waitForAction = true;
                bool closeAfterAction = true;
                OperationRunner.Run(work, message, waitForAction, closeAfterAction);
            }

            if (isPlaying)
            {
                this.document.Play(false);
            }
        }

        private void RecordToFile(object sender, RoutedEventArgs e)
        {
            PlaybackCommandHandlers handlers = new PlaybackCommandHandlers();
            handlers.Owner = this;

            bool isPlaying = this.document.IsPlaying;
            this.document.Pause();

            // Without a project file type there is no format to save as, so the method beeps and
            // returns. This return happens before the playback-resume step at the end.
            ProjectFileType fileType = this.document.Project.GetProjectFileType();
            if (fileType == null)
            {
                Console.Beep();
                return;
            }

            if (this.document.PrepareForSave())
            {
                bool? result;
                using (FileSaveDialog dialog = FileSaveDialog.Create(fileType, StringTable.Get(-271339418)))
                {
                    dialog.SetInitialPath(this.document.Project.GetDefaultSavePath());
                    result = dialog.ShowDialog(this);
                    // The chosen path is copied into the handlers before the dialog is disposed,
                    // because OpenFile runs later and reads it from there.
                    handlers.FilePath = dialog.GetFileName();
                }

                if (result == true)
                {
                    OperationRunner.Run(new Action(handlers.OpenFile), StringTable.Get(-271345272), true, true);
                    // The recent entry uses the document's ProjectPath after the run, not the path
                    // returned by the dialog.
                    AddRecentFile(this.document.Project.ProjectPath);
                }
            }

            if (isPlaying)
            {
                this.document.Play(false);
            }
        }

        private void OnStopSessionClick(object sender, RoutedEventArgs e)
        {
            // Stopping the session asks about unsaved changes first, and a cancel leaves the
            // session running.
            if (ConfirmDiscardChanges() == false)
            {
                return;
            }

            this.document.StopLiveSession(false);
        }
    }
}
