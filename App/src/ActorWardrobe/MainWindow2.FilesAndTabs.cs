/*
 * Wires the editor window's menu, toolbar and tab handlers to the shared motion-capture context
 * held in mocapContext. Opening, importing and recording all pass first through
 * ConfirmSaveIfNeeded, which pauses playback and may stop the action. Project paths then reach
 * ScheduleLoad, LoadProjectFile2 or the recording handlers, and OnProjectLoaded later rebuilds the
 * camera and character buttons, the tab selection and the recent-files list. Tab state comes from
 * the project descriptor and the live or processing status, and the camera and character radio
 * buttons keep their index in DataContext so their click handlers can hand it back to the context.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using cytaRia;
using ixmeDex;
using zensaNix;

namespace ActorWardrobe
{
    internal sealed partial class MainWindow2 : EditorWindowBase, IComponentConnector
    {
        #region Event Handlers

        private void OnQueryCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands bound to this handler can run only while the window is idle.
            // CommandManager.InvalidateRequerySuggested in OnProjectLoaded makes WPF ask again
            // after a load.
            e.CanExecute = IsIdle();
        }

        private void RunGuardedAfofCommand(object sender, RoutedEventArgs e)
        {
            // This handler and the other RunGuarded handlers do nothing when no video is open, so
            // timeline navigation never runs against an empty scene.
            if (HasOpenVideo())
                mocapContext.PreviousKey();
        }
        private void RunGuardedAfogCommand(object sender, RoutedEventArgs e)
        {
            if (HasOpenVideo())
                mocapContext.NextKey();
        }

        private void OnAnimationModeZeroClick(object sender, RoutedEventArgs e)
        {
            mocapContext.AnimationEditor.SetEditorMode(EditorMode.Simple);
            // Each mode handler clears ToolMenu's checked state after switching the editor mode.
            ToolMenu.IsChecked = false;
        }
        public void RefreshModeToggles()
        {
            // The toggles are reset only when the first mode button is enabled, so a disabled
            // button is never forced on.
            if (ModeRadioButton0.IsEnabled)
            {
                ModeRadioButton0.IsChecked = true;
                ToolMenu.IsChecked = false;
            }
        }
        private void OnAnimationModeOneClick(object sender, RoutedEventArgs e)
        {
            mocapContext.AnimationEditor.SetEditorMode(EditorMode.Position);
            ToolMenu.IsChecked = false;
        }
        private void OnAnimationModeTwoClick(object sender, RoutedEventArgs e)
        {
            mocapContext.AnimationEditor.SetEditorMode(EditorMode.Position2);
            ToolMenu.IsChecked = false;
        }
        private void OnAnimationModeThreeClick(object sender, RoutedEventArgs e)
        {
            mocapContext.AnimationEditor.SetEditorMode(EditorMode.Add);
            ToolMenu.IsChecked = false;
        }
        private void OnAnimationModeFourClick(object sender, RoutedEventArgs e)
        {
            mocapContext.AnimationEditor.SetEditorMode(EditorMode.Delete);
            ToolMenu.IsChecked = false;
        }

        private void RunGuardedAfnqCommand(object sender, RoutedEventArgs e)
        {
            if (HasOpenVideo())
                mocapContext.GoToEnd();
        }
        private void RunGuardedAfnpCommand(object sender, RoutedEventArgs e)
        {
            if (HasOpenVideo())
                mocapContext.GoToStart();
        }
        private void RunGuardedAfntCommand(object sender, RoutedEventArgs e)
        {
            if (HasOpenVideo())
                mocapContext.StepBackward();
        }
        private void RunGuardedAfnuCommand(object sender, RoutedEventArgs e)
        {
            if (HasOpenVideo())
                mocapContext.StepForward();
        }

        private void OnToggleSkeletonData(object sender, RoutedEventArgs e)
        {
            // Calibration projects cycle through three display modes, None to SnapShot to
            // Interactive and back to None. Other projects toggle only between None and SnapShot.
            if (mocapContext.Project.GetProjectKind() == evveTix.MotionCapture.ProjectSubKind.Calibration)
            {
                switch (mocapContext.ShowSkeletonData)
                {
                    case MocapScene.SkeletonDisplayMode.None:
                        mocapContext.ShowSkeletonData = MocapScene.SkeletonDisplayMode.SnapShot;
                        break;
                    case MocapScene.SkeletonDisplayMode.SnapShot:
                        mocapContext.ShowSkeletonData = MocapScene.SkeletonDisplayMode.Interactive;
                        break;
                    default:
                        // Interactive, and any other value, wraps back to None.
                        mocapContext.ShowSkeletonData = MocapScene.SkeletonDisplayMode.None;
                        break;
                }
            }
            else
            {
                // Any mode other than None, including Interactive left over from a calibration
                // project, switches off to None.
                if (mocapContext.ShowSkeletonData == MocapScene.SkeletonDisplayMode.None)
                    mocapContext.ShowSkeletonData = MocapScene.SkeletonDisplayMode.SnapShot;
                else
                    mocapContext.ShowSkeletonData = MocapScene.SkeletonDisplayMode.None;
            }
        }
        private void OnImportSelectedFile(object sender, RoutedEventArgs e)
        {
            bool? result;
            string name;
            // The import is abandoned if the user cancels the save prompt.
            if (!ConfirmSaveIfNeeded())
                return;
            using (var dlg = FileOpenDialog.Create(ImportFileTypes.SupportedFiles, StringLookup.Get(-2113618345)))
            {
                // The file name is read inside the using block because the dialog is disposed once
                // the block ends. It is used only when ShowDialog returned true.
                result = dlg.ShowDialog(this);
                name = dlg.GetFileName();
            }
            if (result == true)
            {
                // Imports run directly on this thread through LoadProjectFile2, not through the
                // loading window that ScheduleLoad uses.
                LoadProjectFile2(name);
            }
        }
        private void OnLiveSessionCheck(object sender, RoutedEventArgs e)
        {
            if (!ConfirmSaveIfNeeded())
                return;

            // The same handler starts or stops a live session depending on the current descriptor,
            // so it works as a toggle.
            if (mocapContext.Scene.ProjectDescriptor.IsLiveSession)
                mocapContext.StopLiveSession(false);
            else
                mocapContext.StartLiveSession(false);
        }
        private void OnBrowseFileClick(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    DefaultExt = Properties.Resources.ProjectFilesDefaultExtension, 
                    Filter =  Properties.Resources.ProjectFilesFilter,
                    FilterIndex = 0
                };

            var result = dlg.ShowDialog(this);
            if (result == true)
            {
                // Unlike the other open paths, this one does not call ConfirmSaveIfNeeded before
                // loading the chosen file.
                mocapContext.LoadProject(dlg.FileName);
            }
        }
        private void OnShowDialogClick(object sender, RoutedEventArgs e)
        {
            // The viewer is modal and owned by the context's main window. It gets a fresh view
            // model from the context each time it opens.
            var win = new DataViewerWindow { Owner = mocapContext.MainWindow };
            ViewModelBase viewModel = mocapContext.CreateViewModel();
            win.DataContext = viewModel;
            win.ShowDialog();
        }

        public MruCollection<MruList.MruListEntry> GetRecentFiles()
        {
            return recentFiles;
        }

        private void OnRecentMenuOpening(object sender, RoutedEventArgs e)
        {
            var menuItems = ((ItemsControl)sender).Items;
            // The submenu is rebuilt from recentFiles every time it opens, so removals made in
            // OpenRecentEntry2 show up on the next opening.
            menuItems.Clear();
            // Each recent entry is bound to OpenRecentEntry2, with 10 passed to EnumerateAspect.
            recentFiles.EnumerateAspect(menuItems, OpenRecentEntry2, 10);
            // The separator is added only when at least one recent entry was listed, so an empty
            // list shows just the final item.
            if (menuItems.Count > 0)
                menuItems.Add(new Separator());
            var menuItem = new MenuItem
            {
                Header = Properties.Resources.MenuClearRecent,
                Command = OpenProjectCommand
            };
            menuItems.Add(menuItem);
        }
        private void OpenRecentEntry2(MruList.MruListEntry entry)
        {
            // A missing file is not opened. The user is warned and the stale path is removed from
            // the recent list.
            if (entry.FileExists)
            {
                OpenFile(entry.FilePath);
                return;
            }
            MessageService.ShowWarning(this,
                Properties.Resources.ApplicationTitle,
                Properties.Resources.FileNotFoundError + entry.FilePath);
            recentFiles.RemoveItem(entry.FilePath);
        }

        private void OnImportFileTypeClick(object sender, RoutedEventArgs e)
        {
            bool? result;
            string name;
            if (!ConfirmSaveIfNeeded())
                return;

            // This open dialog filters on the project file formats, while OnImportSelectedFile
            // uses the import file types.
            using (var dlg = FileOpenDialog.Create<ExtensionMatcher>(FileFormats.ProjectFiles, Properties.Resources.OpenFileOrFolder))
            {
                result = dlg.ShowDialog(this);
                name = dlg.GetFileName();
            }
            if (result == true)
                ScheduleLoad(name);
        }
        /// <summary>
        /// External callers such as the recent-files menu come through here, so the save prompt
        /// always comes before ScheduleLoad.
        /// </summary>
        internal void OpenFile(string projectNameAndPath)
        {
            if (!ConfirmSaveIfNeeded())
                return;

            ScheduleLoad(projectNameAndPath);
        }

        private void OnRecordingFinished(object sender, EventArgs e)
        {
            // A reload is offered only when the live status holds a finished recording. The
            // recorded project is loaded only if the save prompt is not cancelled.
            if (mocapContext.LiveStatus.HasLastRecording)
            {
                string name = mocapContext.LiveStatus.LastRecordingResult.GetProjectPath();
                if (ConfirmSaveIfNeeded())
                    ScheduleLoad(name);
            }
        }
        private void ScheduleLoad(string projectNameAndPath)
        {
            var request = new LoadRequest();
            request.Owner = this;
            request.Path = projectNameAndPath;
            // Playback is paused before the loading window runs the request, so the scene is not
            // advancing while the project is replaced.
            mocapContext.Pause();
            LoadingWindow.ShowAndRun(request.RunAndWait, StringLookup.Get(-2113618590), true, true);
        }

        private void OnProjectLoaded(object sender, EventArgs e)
        {
            // The order matters here. RefreshCameraButtons also rebuilds the character buttons and
            // points the child editors at the new scene before the tab and mode toggles are
            // refreshed.
            AddToRecentFiles(mocapContext.Project.ProjectPath);
            RefreshCameraButtons();
            SelectTabForProjectDescriptor();
            RefreshModeToggles();
            IsVideoOpen = mocapContext != null && mocapContext.IsVideoOpen;
            // Forces WPF to re-run CanExecute handlers such as OnQueryCanExecute, which would
            // otherwise keep stale states until the next input event.
            CommandManager.InvalidateRequerySuggested();
        }
        private void SelectTabForProjectDescriptor()
        {
            // The descriptor's scope name is matched against TabItem names, so the tab names in
            // the markup act as scope keys.
            string name = mocapContext.ProjectDescriptor.GetScopeName();
            SelectTabByName(name);
        }
        private bool SelectTab(TabItem tabItem)
        {
            // A null tab gives a null name, which SelectTabByName treats like an unknown name and
            // falls back to the first visible tab.
            string targetTab = tabItem?.Name;
            return SelectTabByName(targetTab);
        }
        internal bool SelectTabByName(string targetTab)
        {
            // First pass: only a visible tab whose Name matches, ignoring case, is selected. For
            // example "tabfilter" matches a tab named "TabFilter" unless that tab is collapsed.
            if (!string.IsNullOrEmpty(targetTab))
            {
                foreach (TabItem tabItem in TabView.Items)
                {
                    if (tabItem == null)
                        continue;
                    if (tabItem.Visibility == Visibility.Visible && targetTab.Equals(tabItem.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        TabView.SelectedItem = tabItem;
                        return true;
                    }
                }
            }
            var current = TabView.SelectedItem as TabItem;
            // Second pass, reached when no match was found: the current selection is kept if it is
            // still visible. Otherwise the first visible tab is selected.
            if (current == null || current.Visibility != Visibility.Visible)
            {
                foreach (TabItem tabItem in TabView.Items)
                {
                    if (tabItem != null && tabItem.Visibility == Visibility.Visible)
                    {
                        TabView.SelectedItem = tabItem;
                        // After a fallback this reports true only if the chosen tab happens to
                        // carry the requested name, so callers can tell whether their target tab
                        // was reached.
                        return string.Equals(targetTab, tabItem.Name, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }
            return false;
        }
        internal void SelectTabForElement(DependencyObject e)
        {
            // The walk starts at the element's logical parent, not the element itself, and stops
            // at the first ancestor that is a TabView item. When the walk reaches the root, d
            // becomes null and the loop ends without changing the selection.
            var d = e;
            while (d != null)
            {
                d = LogicalTreeHelper.GetParent(d);
                if (TabView.Items.Contains(d))
                {
                    SelectTab(d as TabItem);
                    return;
                }
            }
        }

        private void UpdateTabStates()
        {
            // During a live session the tracking and filter tabs are handled apart from the other
            // tabs. The enabled state of the other tabs is left as it was.
            if (mocapContext.Project?.ProjectDescriptor?.IsLiveSession == true)
            {
                // SetTabVisibility collapses a tab when its flag is true, so these two tabs are
                // hidden while a live recording is in progress and shown otherwise.
                SetTabVisibility(TabTracking, mocapContext.LiveStatus.InProgress);
                SetTabVisibility(TabFilter, mocapContext.LiveStatus.InProgress);
            }
            else
            {
                // Outside live sessions every tab, and its content, is disabled while the context
                // is processing and enabled again once it finishes.
                if (mocapContext.IsProcessing == false)
                {
                    foreach (TabItem item in TabView.Items)
                    {
                        SetTabEnabled(item, true);
                    }
                }
                else
                {
                    foreach (TabItem item in TabView.Items)
                    {
                        SetTabEnabled(item, false);
                    }
                }
            }
        }
        private void SetTabEnabled(TabItem tabItem, bool enable)
        {
            tabItem.IsEnabled = enable;
            // The tab content is disabled as well, because disabling only the header would leave
            // an already selected tab's controls usable.
            var uiElement = tabItem.Content as UIElement;
            if (uiElement != null)
                uiElement.IsEnabled = enable;
        }
        private void SetTabVisibility(TabItem tabItem, bool hidden)
        {
            // True collapses the tab rather than hiding it, so it also takes no space in the tab
            // strip.
            tabItem.Visibility = hidden ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnFirstTabLoaded(object sender, EventArgs e)
        {
            // Each loaded handler selects its own tab through SelectTab, which falls back to a
            // visible tab if the named one is collapsed.
            SelectTab(TabScene);
        }
        private void OnSecondTabLoaded(object sender, EventArgs e)
        {
            SelectTab(TabFilter);
        }
        private void OnThirdTabLoaded(object sender, EventArgs e)
        {
            SelectTab(TabExport);
        }

        private void AddToRecentFiles(string files)
        {
            // Only paths that MocapProject accepts as loadable enter the recent lists.
            if (!MocapProject.IsLoadableFile(files, false)) return;

            MruList.MruListEntry entry = new MruList.MruListEntry()
            {
                FilePath = files,
            };
            // Removing the path before adding it keeps each path in the list only once. Reopening
            // a file replaces its old entry instead of adding a second one.
            recentFiles.RemoveItem(files);
            recentFiles.AddItem(entry);

            // The path is also passed to WindowsRecentFilesList, separately from the in-app recent
            // list.
            WindowsRecentFilesList.Add(files);
        }

        private bool ConfirmSaveIfNeeded()
        {
            // With no context there is nothing to save, and the method returns true.
            if (mocapContext != null)
            {
                // Playback is paused and the pipelines are updated before ProjectHasUnsavedChanges
                // is read.
                mocapContext.Pause();
                mocapContext.UpdatePipelines();

                if (mocapContext.ProjectHasUnsavedChanges)
                {
                    var dlg = new MessageService.ContextMenuBuilder();
                    dlg.SetOwner(this);
                    dlg.SetWindowTitle(Properties.Resources.ApplicationTitle);
                    dlg.SetTitle(Properties.Resources.SaveChangesDialogTitle);
                    dlg.SetContent(Properties.Resources.SaveChangesDialogMessage);
                    dlg.GetButtons().Add(MessageService.DialogOption.CreateDefault(Properties.Resources.ButtonSave, Properties.Resources.ButtonSaveChanges));
                    dlg.GetButtons().Add(new MessageService.DialogOption(Properties.Resources.ButtonDiscard, Properties.Resources.ButtonDiscardChanges));
                    dlg.GetButtons().Add(new MessageService.DialogOption(Properties.Resources.ButtonCancel, Properties.Resources.ButtonCancelChanges));
                    // The result is the index of the chosen button in the order added: 0 Save, 1
                    // Discard, 2 Cancel. Closing the dialog without a choice falls to the default
                    // branch.
                    int? result = MessageService.ShowDialog(dlg);

                    switch (result)
                    {
                        case 0:
                            mocapContext.Pause();
                            // Save goes through OnStartRecording, which falls back to
                            // OnExportRecording and a save dialog when the project has no path
                            // yet. The caller then continues whatever the outcome.
                            OnStartRecording(this, new RoutedEventArgs());
                            return true;
                        case 1:
                            return true;
                        default:
                            // Cancel, or any result other than 0 or 1, makes the caller abandon
                            // its open, import or session change.
                            return false;
                    }
                }
            }

            return true;
        }

        private void LoadProjectFile2(string projectNameAndPath)
        {
            mocapContext.Pause();
            try
            {
                mocapContext.ImportFile(projectNameAndPath);
                // The path is registered in RecentDocuments only after ImportFile returns without
                // throwing.
                RecentDocuments.Register(projectNameAndPath);
            }
            catch (FileNotFoundException ex)
            {
                // For a missing file the message names ex.FileName, which can be a file other than
                // the one chosen, for example a file the project refers to.
                string errorMessage = string.Format(Properties.Resources.ProjectFileError, ex.FileName, ex.Message);
                MessageService.ShowWarning(this, Properties.Resources.ApplicationTitle, errorMessage);
            }
            catch (Exception ex)
            {
                // Other failures show the chosen path with the message of the exception after
                // UnwrapOne.
                string errorMessage = string.Format(Properties.Resources.ProjectFileError, projectNameAndPath, ex.UnwrapOne().Message);
                MessageService.ShowWarning(this, Properties.Resources.ApplicationTitle, errorMessage);
            }
        }
        private void OpenProjectFile(string projectNameAndPath)
        {
            mocapContext.Pause();
            try
            {
                mocapContext.OpenProject(projectNameAndPath, false);
                // Playback restarts only after the project opened without an exception. A failure
                // leaves the context paused.
                mocapContext.Play(false);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Properties.Resources.ProjectFileError, projectNameAndPath, ex.UnwrapOne().Message);
                MessageService.ShowWarning(this, Properties.Resources.ApplicationTitle, errorMessage);
            }
        }

        #region "Cameras"

        private void RefreshCameraButtons()
        {
            // Character buttons are rebuilt first. Both sets of buttons use the same style, looked
            // up in the window resources with the SyncRoot key.
            RefreshCharacterButtons();
            modeToolBar.Items.Clear();
            Style style = (Style)Resources[SyncRoot];
            for (int i = 0; i < mocapContext.Scene.Cameras.Count; i++)
            {
                var button = new RadioButton
                {
                    Style = style,
                    DataContext = i,
                    ToolTip = string.Format(Properties.Resources.CameraSelectorToolTip, i + 1),
                    IsChecked = i == 0
                };
                button.Click += OnCameraSelected;
                modeToolBar.Items.Add(button);
            }

            // Camera 0 is selected even when the scene has no cameras, in which case the toolbar
            // is left empty.
            mocapContext.SelectCameraIndex(0);

            ChartSelector.Scene = mocapContext.Scene;
            FilterControl.Scene = mocapContext.Scene;
            TrackSetup.Scene = mocapContext.Scene;
            DataTextureViewer.Scene = mocapContext.Scene;

            // The side 2D view and the fifth mode button are shown only for a scene with fewer
            // than two cameras that has a video texture and is not depth video.
            if (mocapContext.Scene.Cameras.Count >= 2)
            {
                ModeRadioButton4.Visibility = Visibility.Collapsed;
                Side2DView.Visibility = Visibility.Collapsed;
            }
            else
          if (mocapContext.VideoTexture != null && !mocapContext.Scene.IsDepthVideo)
            {
                ModeRadioButton4.Visibility = Visibility.Visible;
                Side2DView.Visibility = Visibility.Visible;
            }
            else
            {
                ModeRadioButton4.Visibility = Visibility.Collapsed;
                Side2DView.Visibility = Visibility.Collapsed;
            }
            // Filters, ground and meshes are refreshed last, so they are rebuilt against the scene
            // and camera selection set up above.
            mocapContext.AnimationEditor.InvalidateFilters();
            GroundEditor.UpdateGround();
            ExportPolygons.UpdateMesh();
            Export3DScene.UpdateMesh();
        }
        private void OnCameraSelected(object sender, RoutedEventArgs e)
        {
            foreach (var button in modeToolBar.Items.OfType<RadioButton>())
            {
                // The buttons are unchecked by hand rather than through a shared group, so only
                // the clicked button ends up checked.
                button.IsChecked = button == sender;
            }
            // The index comes from the button's DataContext, set when the button was created.
            // Filters are invalidated because they depend on the selected camera.
            var context = (int)((RadioButton)sender).DataContext;
            mocapContext.SelectCameraIndex(context);
            mocapContext.AnimationEditor.InvalidateFilters();
        }

        #endregion

        #region "Characters"

        private void RefreshCharacterButtons()
        {
            CharacterPanel.Items.Clear();

            var style = (Style)Resources[SyncRoot];

            for (int i = 0; i < mocapContext.CharacterCount; i++)
            {
                var button = new RadioButton
                {
                    Style = style,
                    DataContext = i,
                    ToolTip = string.Format(Properties.Resources.CharacterSelectorToolTip, i + 1),
                    IsChecked = i == 0
                };
                // Each character button's handler uses the same exclusive-check logic as
                // OnCameraSelected, but it sets SelectedCharacterIndex instead of selecting a
                // camera.
                button.Click += (object sender, RoutedEventArgs e) =>
                {
                    foreach (var btn in CharacterPanel.Items.OfType<RadioButton>())
                    {
                        btn.IsChecked = btn == sender;
                    }
                    var context = (int)((RadioButton)sender).DataContext;
                    mocapContext.SelectedCharacterIndex = context;
                };

                CharacterPanel.Items.Add(button);
            }
        }

        #endregion

        private void OnStartRecording(object sender, RoutedEventArgs e)
        {
            // A project without a path cannot be recorded in place, so the export path with its
            // save dialog is used instead.
            if (!mocapContext.Project.HasProjectPath())
            {
                OnExportRecording(sender, e);
                return;
            }
            // The playing state is captured before the clone is saved and recording starts, so
            // playback can be resumed afterwards.
            var wasPlaying = mocapContext.IsPlaying;
            mocapContext.SaveActiveCloneForOperation();
            if (mocapContext.RecordFromScene())
            {
                // StartRecord runs only when RecordFromScene returns true, and it runs inside the
                // loading window.
                LoadingWindow.ShowAndRun(
                        () => { mocapContext.StartRecord(false); },
                        Properties.Resources.StartRecordInvokeRequest,
                        true,
                        true);
            }
            if (wasPlaying)
                mocapContext.Play(false);
        }

        private void OnExportRecording(object sender, RoutedEventArgs e)
        {
            bool? result;
            var action = new ApplyAction();
            action.owner = this;
            var wasPlaying = mocapContext.IsPlaying;
            mocapContext.SaveActiveCloneForOperation();
            // With no recording file type the handler only beeps and returns early, before the
            // playing state is restored.
            ExtensionMatcher fileType = mocapContext.Project.GetRecordingFileType();
            if (fileType == null)
            {
                Console.Beep();
                return;
            }
            if (mocapContext.RecordFromScene())
            {
                using (var dlg = FileSaveDialog.Create(fileType, Properties.Resources.SaveProjectAs))
                {
                    dlg.SetInitialPath(mocapContext.Project.GetDefaultProjectPath());
                    result = dlg.ShowDialog(this);
                    // The chosen name is stored on the ApplyAction. Apply then runs in the loading
                    // window only if the dialog returned true.
                    action.name = dlg.GetFileName();
                }

                if (result == true)
                {
                    LoadingWindow.ShowAndRun(action.Apply, Properties.Resources.StartRecordInvokeRequest, true, true);
                    // The recent entry is taken from the project's path after Apply, not from the
                    // name typed in the dialog.
                    AddToRecentFiles(mocapContext.Project.ProjectPath);
                }
            }
            if (wasPlaying)
                mocapContext.Play(false);
        }

        private void OnStopLiveSession(object sender, RoutedEventArgs e)
        {
            // Stopping a live session also goes through the save prompt, and a cancel keeps the
            // session running.
            if (!ConfirmSaveIfNeeded())
                return;

            mocapContext.StopLiveSession(false);
        }

        #endregion
    }
}
