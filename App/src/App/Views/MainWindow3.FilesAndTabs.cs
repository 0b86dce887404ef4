/*
 * Drives MainWindow3's playback buttons, command enablement, animation slot buttons, file opening,
 * the recent-files menu, tab selection and the camera and character toolbars, all through the
 * shared editorSession. Every open path first passes ConfirmSaveChanges, which may prompt and can
 * cancel the open. Once a project changes, OnProjectChanged records its path in the recent lists,
 * rebuilds the toolbars and rebinds the scene to the view controls, selects a tab from the project
 * title, and has WPF re-query command state. Most handlers call editorSession.lpe() before they
 * change the frame or load anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cytaRia;
using dorvoVio;
using zensaNix;

namespace App.Views
{
    internal sealed partial class MainWindow3 : ObservableDialog
    {
        private void _animationEditorControl_KeyDataModifyingCompleted(object sender, EventArgs e)
        {
            // Passes true here, whereas LoadSceneFile and OnTogglePlayback pass false to the same
            // call.
            editorSession.lqe(true);
        }

        private void OnStepForward(object sender, RoutedEventArgs e)
        {
            // Makes the same call OnStop makes on its own, before the frame advances.
            editorSession.lpe();
            editorSession.FixedCurrentFrame += 1;
        }

        private void OnSeekToRegion(object sender, RoutedEventArgs e)
        {
            editorSession.lpe();

            // Takes the region branch only when the current frame lies in [BeginFrame, EndFrame).
            // With a region of 10..50, frame 20 jumps to 50, while frame 50 or frame 5 falls
            // through to the last frame.
            if (editorSession.Project.RegionOfInterest.BeginFrame <= editorSession.FixedCurrentFrame)
            {
                if (editorSession.Project.RegionOfInterest.EndFrame > editorSession.FixedCurrentFrame)
                {
                    editorSession.FixedCurrentFrame = editorSession.Project.RegionOfInterest.EndFrame;
                    playback.aamo(editorSession.Project.RegionOfInterest.EndFrame);
                    return;
                }
            }

            // FramesCount - 1 is the index of the last frame, so the seek lands on the final frame
            // rather than one past it.
            editorSession.FixedCurrentFrame = editorSession.FramesCount - 1;
            playback.aamn();
        }

        private void OnStop(object sender, RoutedEventArgs e)
        {
            editorSession.lpe();
        }

        /// <summary>
        /// Returns false while no session exists, so every command gated on this stays disabled
        /// until a session is created.
        /// </summary>
        private bool IsIdle()
        {
            if (editorSession == null)
                return false;

            return !editorSession.IsProcessing;
        }

        /// <summary>
        /// Requires an idle session with a video open, so it is stricter than IsIdle.
        /// </summary>
        private bool IsReadyForVideo()
        {
            if (!IsIdle())
                return false;

            return editorSession.IsVideoOpen;
        }

        private void OnCanExecuteVideo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsReadyForVideo();
        }

        private void OnCanExecuteIdle(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsIdle();
        }

        private void OnDisplayVideoInfo(object sender, RoutedEventArgs e)
        {
            // Repeats the CanExecute test, so calling the handler directly when it is not ready
            // does nothing.
            if (!IsReadyForVideo())
                return;

            editorSession.lox();
        }

        private void OnResetVideo(object sender, RoutedEventArgs e)
        {
            if (!IsReadyForVideo())
                return;

            editorSession.loy();
        }

        private void OnSelectAnimationSlot0(object sender, RoutedEventArgs e)
        {
            editorSession.AnimationEditor.__n3dc439040c5d247dc893d345(AnimationSlot.Slot0);
            // Each slot handler clears the bones toggle after it switches slots, so the toggle
            // never stays checked across a slot change.
            showBonesToggle.IsChecked = false;
        }

        public void UpdateEnabledToggles()
        {
            // Does nothing while the first mode radio is disabled. Otherwise it returns the window
            // to the first mode and clears the bones toggle.
            if (!firstModeRadio.IsEnabled)
                return;

            firstModeRadio.IsChecked = true;
            showBonesToggle.IsChecked = false;
        }

        private void OnSelectAnimationSlot1(object sender, RoutedEventArgs e)
        {
            editorSession.AnimationEditor.__n3dc439040c5d247dc893d345(AnimationSlot.Slot1);
            showBonesToggle.IsChecked = false;
        }

        private void OnSelectAnimationSlot2(object sender, RoutedEventArgs e)
        {
            editorSession.AnimationEditor.__n3dc439040c5d247dc893d345(AnimationSlot.Slot2);
            showBonesToggle.IsChecked = false;
        }

        private void OnSelectAnimationSlot3(object sender, RoutedEventArgs e)
        {
            editorSession.AnimationEditor.__n3dc439040c5d247dc893d345(AnimationSlot.Slot3);
            showBonesToggle.IsChecked = false;
        }

        private void OnSelectAnimationSlot4(object sender, RoutedEventArgs e)
        {
            editorSession.AnimationEditor.__n3dc439040c5d247dc893d345(AnimationSlot.Slot4);
            showBonesToggle.IsChecked = false;
        }

        private void OnClearVideoOverlays(object sender, RoutedEventArgs e)
        {
            if (!IsReadyForVideo())
                return;

            editorSession.loj();
        }

        private void OnToggleVideoMode(object sender, RoutedEventArgs e)
        {
            if (!IsReadyForVideo())
                return;

            editorSession.lom();
        }

        private void OnRefreshVideoView(object sender, RoutedEventArgs e)
        {
            if (!IsReadyForVideo())
                return;

            editorSession.lon();
        }

        private void OnToggleSkeleton(object sender, RoutedEventArgs e)
        {
            if (!IsReadyForVideo())
                return;

            editorSession.ShowSkeletonData = !editorSession.ShowSkeletonData;
        }

        private void OnOpenSceneFile(object sender, RoutedEventArgs e)
        {
            if (!ConfirmSaveChanges())
                return;

            bool? dialogResult;
            string filePath;

            // The result and the chosen path are read inside the using block, before the dialog is
            // disposed. A chosen file is passed to LoadProject.
            using (FileSelectionDialog dialog = FileSelectionDialog.dqm(FileFilters.gvw, StringTable.pxg(1110995003)))
            {
                dialogResult = dialog.dqt(this);
                filePath = dialog.dqn();
            }

            if (dialogResult == true)
                LoadProject(filePath);
        }

        public MruListStore<MruList.MruListEntry> GetRecentFiles()
        {
            return recentFiles;
        }

        private void OnRecentMenuOpening(object sender, RoutedEventArgs e)
        {
            // The menu is cleared and rebuilt each time it opens, so it reflects the current
            // contents of recentFiles.
            var items = ((ItemsControl)sender).Items;
            items.Clear();

            recentFiles.fde(items, OpenRecentEntry, 10);

            // The separator is added only when recent entries were inserted, so an empty list
            // shows just the final item.
            if (items.Count > 0)
                items.Add(new Separator());

            var clearRecentFilesListMenuItem = new MenuItem();
            clearRecentFilesListMenuItem.Header = StringTable.pxg(1110994971);
            // The trailing item runs OpenProjectCommand rather than opening one of the listed
            // entries.
            clearRecentFilesListMenuItem.Command = OpenProjectCommand;

            items.Add(clearRecentFilesListMenuItem);
        }

        private void OpenRecentEntry(MruList.MruListEntry entry)
        {
            // An existing file goes through OpenProject, so the unsaved-changes prompt still
            // applies.
            if (entry.FileExists)
            {
                OpenProject(entry.FilePath);
                return;
            }

            // Shows the missing path appended to the message, then passes that path to fcx, the
            // same call AddToRecentFiles makes before it inserts an entry.
            DialogService.xxi(this, StringTable.pxg(1110994837), StringTable.pxg(1110995952) + entry.FilePath);

            recentFiles.fcx(entry.FilePath);
        }

        private void OnOpenProjectFile(object sender, RoutedEventArgs e)
        {
            if (!ConfirmSaveChanges())
                return;

            bool? dialogResult;
            string filePath;

            using (FileSelectionDialog dialog = FileSelectionDialog.dqm<ExtensionMatcher>(FileKindMatcher.vzg, StringTable.pxg(1110995916)))
            {
                dialogResult = dialog.dqt(this);
                filePath = dialog.dqn();
            }

            // Unlike the scene dialog, a chosen project goes through OpenProjectWithProgress
            // rather than LoadProject.
            if (dialogResult == true)
                OpenProjectWithProgress(filePath);
        }

        internal void OpenProject(string path)
        {
            // Stops the open when the user cancels at the unsaved-changes prompt.
            if (!ConfirmSaveChanges())
                return;

            OpenProjectWithProgress(path);
        }

        private void OpenProjectWithProgress(string path)
        {
            // The request carries the path and this window, and is then run through
            // MainWindow2.TraceCall with both flags set to true.
            LoadRequest loadRequest = new LoadRequest();
            loadRequest.abax = path;
            loadRequest.abaw = this;

            editorSession.lpe();

            MainWindow2.TraceCall(loadRequest.SaveAndWait, StringTable.pxg(1110995898), true, true);
        }

        private void OnProjectChanged(object sender, EventArgs e)
        {
            // The order matters: the scene is rebound to the views before the title tab and
            // toggles are updated, and InvalidateRequerySuggested runs last so WPF re-evaluates
            // OnCanExecuteVideo and OnCanExecuteIdle against the new state.
            AddToRecentFiles(editorSession.Project.ProjectPath);
            RebuildViewsAndCameras();
            RefreshProjectTitle();
            UpdateEnabledToggles();
            IsVideoOpen = editorSession != null && editorSession.IsVideoOpen;

            CommandManager.InvalidateRequerySuggested();
        }

        private void RefreshProjectTitle()
        {
            // The descriptor's string is used as a tab name, so the matching tab is selected, or
            // the fallback rules in SelectTabByName apply.
            string title = editorSession.ProjectDescriptor.__n286567c0e7c9326cc5b504db();
            SelectTabByName(title);
        }

        private bool SelectTab(TabItem tabItem)
        {
            var tabName = tabItem == null ? null : tabItem.Name;

            return SelectTabByName(tabName);
        }

        internal bool SelectTabByName(string tabName)
        {
            // First pass: select the first visible tab whose Name equals tabName, ignoring case.
            // Hidden tabs never match.
            if (!string.IsNullOrEmpty(tabName))
            {
                foreach (TabItem tab in _TabsControlMainWindow.Items)
                {
                    if (tab == null)
                        continue;

                    if (tab.Visibility == Visibility.Visible && tabName.Equals(tab.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _TabsControlMainWindow.SelectedItem = tab;
                        return true;
                    }
                }
            }

            // Fallback: the current selection is replaced only if it is missing or hidden. The
            // first visible tab is then chosen, and the result is true only if that tab's name
            // equals tabName. For example, asking for a hidden "projectTab" while the selected tab
            // is also hidden selects the first visible tab and returns false.
            var selectedTab = _TabsControlMainWindow.SelectedItem as TabItem;
            if (selectedTab == null || selectedTab.Visibility != Visibility.Visible)
            {
                foreach (TabItem tab in _TabsControlMainWindow.Items)
                {
                    if (tab != null && tab.Visibility == Visibility.Visible)
                    {
                        _TabsControlMainWindow.SelectedItem = tab;
                        return string.Equals(tabName, tab.Name, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }

            // Reached when no tab matched and a visible tab was already selected, or when no tab
            // is visible. The selection stays as it was.
            return false;
        }

        internal void SelectTabContaining(DependencyObject element)
        {
            // The walk checks the element's ancestors, not the element itself, because GetParent
            // runs before each test. It stops at the first ancestor that is a direct item of the
            // tab control, or when the tree ends.
            DependencyObject parent = element;
            while (parent != null)
            {
                parent = LogicalTreeHelper.GetParent(parent);

                if (_TabsControlMainWindow.Items.Contains(parent))
                {
                    SelectTab(parent as TabItem);
                    return;
                }
            }
        }

        private void OnSelectMainTab(object sender, EventArgs e)
        {
            SelectTab(mainTab);
        }

        private void OnSelectSecondTab(object sender, EventArgs e)
        {
            SelectTab(projectTab);
        }

        private void AddToRecentFiles(string projectFilePath)
        {
            // Paths rejected by FileValidator.udc are never recorded.
            if (!FileValidator.udc(projectFilePath, false))
                return;

            var recentFilesListEntry = new MruList.MruListEntry {FilePath = projectFilePath};

            // fcx is called with the path before the new entry is added through fcy, and the path
            // also goes to the Windows recent list.
            recentFiles.fcx(projectFilePath);
            recentFiles.fcy(recentFilesListEntry);

            WindowsRecentFilesList.Add(projectFilePath);
        }

        private bool ConfirmSaveChanges()
        {
            // With no session there is nothing to lose, so the caller may proceed.
            if (editorSession != null)
            {
                editorSession.lpe();

                // lqy runs before the unsaved flag is read, so the flag reflects the state after
                // that call.
                editorSession.lqy();

                if (editorSession.ProjectHasUnsavedChanges)
                {
                    var dlg = new DialogService.DialogOptions();
                    dlg.xyl(this);
                    dlg.xyn(StringTable.pxg(1110995859));
                    dlg.xyr(StringTable.pxg(1110995817));
                    dlg.xyp(StringTable.pxg(1110995791));

                    dlg.xza().Add(DialogService.DialogButton.xzp(StringTable.pxg(1110995768), StringTable.pxg(1110995715)));
                    dlg.xza().Add(new DialogService.DialogButton(StringTable.pxg(1110995694), StringTable.pxg(1110995711)));
                    dlg.xza().Add(new DialogService.DialogButton(StringTable.pxg(1111078002), StringTable.pxg(1110995678)));

                    // Result 1 proceeds unchanged. Result 0 calls lpe and then OnTogglePlayback,
                    // which runs ExportProjectClick instead when Project.ubw() is false, and then
                    // proceeds. Any other result, such as closing the dialog, returns false and
                    // cancels the caller's open.
                    switch (DialogService.xxm(dlg))
                    {
                        case 1:
                            break;

                        case 0:
                            editorSession.lpe();
                            OnTogglePlayback(this, new RoutedEventArgs());
                            break;

                        default:
                            return false;
                    }
                }
            }

            return true;
        }

        private void LoadProject(string path)
        {
            editorSession.lpe();

            try
            {
                editorSession.__n0a3416b752d28081d46aa173(path);
                ProjectLoader.qra(path);
            }
            catch (FileNotFoundException exc)
            {
                // For a missing file the message names exc.FileName, which can differ from the
                // requested path. Errors are shown in a dialog and are not rethrown.
                string message = string.Format(StringTable.pxg(1110986507), exc.FileName, exc.Message);
                DialogService.xxi(this, StringTable.pxg(1110986477), message);
            }
            catch (Exception exc)
            {
                // Other failures report the requested path with the message of the exception
                // UnwrapOne returns.
                string message = string.Format(StringTable.pxg(1110986507), path, exc.UnwrapOne().Message);
                DialogService.xxi(this, StringTable.pxg(1110986477), message);
            }
        }

        private void LoadSceneFile(string path)
        {
            editorSession.lpe();

            try
            {
                // The scene is loaded with false and then lqe(false) runs. Any exception from
                // either call is reported the same way LoadProject reports it.
                editorSession.llg(path, false);
                editorSession.lqe(false);
            }
            catch (Exception exc)
            {
                string message = string.Format(StringTable.pxg(1110986507), path, exc.UnwrapOne().Message);
                DialogService.xxi(this, StringTable.pxg(1110986477), message);
            }
        }

        private void RebuildViewsAndCameras()
        {
            RebuildCharacterButtons();

            cameraToolBar.Items.Clear();
            // Camera and character buttons share the style stored in this window's resources under
            // SyncRoot.
            Style buttonStyle = (Style)this.Resources[SyncRoot];

            for (int i = 0; i < editorSession.Scene.Cameras.Count; i++)
            {
                var cameraButton = new RadioButton();
                cameraButton.Style = buttonStyle;
                // DataContext holds the zero-based camera index that OnCameraRadioClicked reads
                // back. The tooltip shows i + 1, so camera 0 is labelled 1.
                cameraButton.DataContext = i;
                cameraButton.ToolTip = String.Format(StringTable.pxg(1110995615), i + 1);
                cameraButton.IsChecked = (i == 0);
                cameraButton.Click += OnCameraRadioClicked;

                cameraToolBar.Items.Add(cameraButton);
            }

            // Selecting camera 0 keeps the session in step with the first button, which is
            // checked. This call is made even when the scene has no cameras and no buttons were
            // added.
            editorSession.loi(0);

            propertyEditor.zty = editorSession.Scene;
            sceneViewport.zdm = editorSession.Scene;
            sceneOutliner.zlf = editorSession.Scene;
            sceneInspector.zkx = editorSession.Scene;

            // With two or more cameras, the fifth mode and the reset button are hidden. With
            // fewer, they are shown only when a video texture exists and the scene is not depth
            // video. For example, one camera with a non-depth video shows both controls.
            if (editorSession.Scene.Cameras.Count >= 2)
            {
                fifthModeRadio.Visibility = Visibility.Collapsed;
                resetButton.Visibility = Visibility.Collapsed;
            }
            else if (editorSession.VideoTexture != null && !editorSession.Scene.IsDepthVideo)
            {
                fifthModeRadio.Visibility = Visibility.Visible;
                resetButton.Visibility = Visibility.Visible;
            }
            else
            {
                fifthModeRadio.Visibility = Visibility.Collapsed;
                resetButton.Visibility = Visibility.Collapsed;
            }

            editorSession.AnimationEditor.__n056de1c39f1e7b2e4c179ffc();
            timelineControl.zjp();
            shortcutList.zye();
            boneChooser.zss();
        }

        private void OnCameraRadioClicked(object sender, RoutedEventArgs e)
        {
            // Exclusivity is enforced by hand over every radio button in the toolbar, so only the
            // clicked button stays checked.
            foreach (RadioButton item in cameraToolBar.Items.OfType<RadioButton>())
            {
                item.IsChecked = (item == sender);
            }

            // Unboxes the int index stored in DataContext by RebuildViewsAndCameras.
            int cameraIndex = (int)(((RadioButton)sender).DataContext);
            editorSession.loi(cameraIndex);
            editorSession.AnimationEditor.__n056de1c39f1e7b2e4c179ffc();
        }

        private void RebuildCharacterButtons()
        {
            characterToolBar.Items.Clear();
            Style buttonStyle = (Style)this.Resources[SyncRoot];

            for (int i = 0; i < editorSession.CharacterCount; i++)
            {
                var characterButton = new RadioButton();
                characterButton.Style = buttonStyle;
                characterButton.DataContext = i;
                characterButton.ToolTip = String.Format(StringTable.pxg(1110995575), i + 1);
                characterButton.IsChecked = (i == 0);

                // Each character button uses the same exclusivity pattern as the camera buttons
                // and writes its stored index to SelectedCharacterIndex.
                characterButton.Click += delegate (object characterSender, RoutedEventArgs characterE)
                {
                    foreach (RadioButton item in characterToolBar.Items.OfType<RadioButton>())
                    {
                        item.IsChecked = (item == characterSender);
                    }

                    int characterIndex = (int)(((RadioButton)characterSender).DataContext);
                    editorSession.SelectedCharacterIndex = characterIndex;
                };

                characterToolBar.Items.Add(characterButton);
            }
        }

        private void OnTogglePlayback(object sender, RoutedEventArgs e)
        {
            // When Project.ubw() returns false, playback is not toggled and the export handler
            // runs instead.
            if (!editorSession.Project.ubw())
            {
                ExportProjectClick(sender, e);
                return;
            }

            // The playing state is captured before the toggle call, so lqe(false) runs only when
            // playback was active beforehand.
            bool wasPlaying = editorSession.IsPlaying;
            editorSession.__n378b64dfbcbad5a40834f93f();

            // When lkw returns true, ResetPlayer runs through MainWindow2.TraceCall with both
            // flags set.
            if (editorSession.lkw())
                MainWindow2.TraceCall(ResetPlayer, StringTable.pxg(1110991105), true, true);

            if (wasPlaying)
                editorSession.lqe(false);
        }
    }
}
