/*
 * Code-behind for the main window that turns toolbar, menu and dialog events into calls on the
 * shared session object. Transport buttons pause the session and then move its current frame, or
 * scroll the hand-pose panel to the edge of the project's frame range. Open and save handlers
 * first call ConfirmDiscardChanges, then collect a path through a file dialog, and hand the load
 * or save to the progress window or run it directly. Camera and character toolbars are rebuilt
 * from the scene, with one radio button per item whose DataContext holds its zero-based index.
 * Recent-file menus are rebuilt from the MRU lists each time they open.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Ui {
    public sealed partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Jumps to the start of the frame range only when the current frame lies in (BeginFrame,
        /// EndFrame]; otherwise goes to frame 0. With a range of 10..50, frame 30 goes to 10, while
        /// frame 10 or frame 5 goes to 0, so a second click leaves the range.
        /// </summary>
        private void OnRewindClick(object sender, System.Windows.RoutedEventArgs e) {
            // Pausing first keeps playback from moving the frame right after it is set.
            this.session.Pause();
            int beginFrame = this.session.Project.GetFrameRange().BeginFrame;
            if (beginFrame < this.session.FixedCurrentFrame && this.session.Project.GetFrameRange().EndFrame >= this.session.FixedCurrentFrame) {
                this.session.FixedCurrentFrame = this.session.Project.GetFrameRange().BeginFrame;
                this.handPosePanel.ScrollToFrame(this.session.Project.GetFrameRange().BeginFrame);
                return;
            }
            this.session.FixedCurrentFrame = 0;
            this.handPosePanel.ScrollToStart();
        }

        /// <summary>
        /// Pauses first so the single-frame step is not overtaken by playback; any range limit on
        /// the frame is left to the session's FixedCurrentFrame setter.
        /// </summary>
        private void OnPreviousFrameClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.Pause();
            this.session.FixedCurrentFrame -= 1;
        }

        private void OnStopClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.Pause();
        }

        private void OnPauseClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.Pause();
        }

        private void OnNextFrameClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.Pause();
            this.session.FixedCurrentFrame += 1;
        }

        /// <summary>
        /// Mirror of OnRewindClick: jumps to EndFrame when the current frame lies in [BeginFrame,
        /// EndFrame), otherwise to the last frame. With a range of 10..50, frame 30 goes to 50, and
        /// frame 50 goes to FramesCount - 1.
        /// </summary>
        private void OnForwardClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.Pause();
            int beginFrame = this.session.Project.GetFrameRange().BeginFrame;
            if (beginFrame <= this.session.FixedCurrentFrame && this.session.Project.GetFrameRange().EndFrame > this.session.FixedCurrentFrame) {
                this.session.FixedCurrentFrame = this.session.Project.GetFrameRange().EndFrame;
                this.handPosePanel.ScrollToFrame(this.session.Project.GetFrameRange().EndFrame);
                return;
            }
            this.session.FixedCurrentFrame = this.session.FramesCount - 1;
            this.handPosePanel.ScrollToEnd();
        }

        private void OnPlayClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.Play();
        }

        private void OnResetClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.Reset();
        }

        /// <summary>
        /// Any exception from the action is shown in an error dialog with its message, so it never
        /// leaves the click handler.
        /// </summary>
        private void OnFirstActionClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                this.session.RunPrimaryAction();
            } catch (System.Exception ex) {
                Dialogs.ShowError(this, LookupStrings.Get(-1053668264), ex.Message);
            }
        }

        private void OnSecondActionClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                this.session.RunSecondaryAction();
            } catch (System.Exception ex) {
                Dialogs.ShowError(this, LookupStrings.Get(-1053668264), ex.Message);
            }
        }

        private void OnViewModeOneClick(object sender, System.Windows.RoutedEventArgs e) {
            this.Context.FrontViewRadio.IsChecked = true;
        }

        /// <summary>
        /// GetValueOrDefault treats an indeterminate (null) IsChecked as false, so only a real
        /// check forwards to PerspectiveViewRadio; the Context null test keeps the handler from
        /// failing when Context is not set.
        /// </summary>
        private void OnViewRadioChecked(object sender, System.Windows.RoutedEventArgs e) {
            bool? isChecked = ((RadioButton)sender).IsChecked;
            if (isChecked.GetValueOrDefault() && this.Context != null)
                this.Context.PerspectiveViewRadio.IsChecked = true;
        }

        private void OnAltViewRadioClick(object sender, System.Windows.RoutedEventArgs e) {
            this.Context.SideViewRadio.IsChecked = true;
        }

        private void OnFitViewClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.FitView();
        }

        private void OnZoomClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.ZoomToSelection();
        }

        private void OnCenterClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.CenterView();
        }

        private void OnCloseViewClick(object sender, System.Windows.RoutedEventArgs e) {
            this.session.CloseView();
        }

        /// <summary>
        /// After the unsaved-changes prompt, shows a file dialog filtered by ProjectNames
        /// extensions and loads the chosen file synchronously through LoadProject.
        /// </summary>
        private void OnSaveAsClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!ConfirmDiscardChanges())
                return;
            // The extension list is ';'-separated; its first entry, stripped of '*', becomes the
            // default extension, so "*.abc;*.def" gives ".abc".
            string extensions = ProjectNames.GetExtensions();
            bool? result;
            string fileName;
            using (FileDialog dialog = new FileDialog()) {
                dialog.Title = LookupStrings.Get(-1053685561);
                dialog.SetFilter(string.Format(LookupStrings.Get(-1053685585), (object)extensions));
                dialog.SetDefaultExtension(extensions.Split(new char[] { ';' })[0].Trim(new char[] { '*' }));
                result = dialog.ShowDialog((Window)this);
                // The file name is read before the dialog is disposed; the result is tested only
                // after focus is returned to Context, so focus comes back even on cancel.
                fileName = dialog.GetFileName();
            }
            this.Context.Focus();
            if (!result.GetValueOrDefault())
                return;
            this.LoadProject(fileName);
        }

        /// <summary>
        /// Rebuilds the menu on every open, so changes to recentScenes show up without any extra
        /// refresh step.
        /// </summary>
        private void OnRecentFilesMenuOpened(object sender, System.Windows.RoutedEventArgs e) {
            ItemCollection items = ((System.Windows.Controls.ItemsControl)sender).Items;
            items.Clear();
            this.recentScenes.PopulateMenu(items, new Action<dorvoVio.MruList.MruListEntry>(this.OpenRecentEntry));

            // A drop-down MenuItem always ends with an entry bound to OpenCommand, with a
            // separator only when recent entries exist. A ContextMenu instead gets a disabled
            // placeholder, and only when it has no entries.
            if (sender is MenuItem) {
                if (items.Count > 0)
                    items.Add((object)new Separator());
                MenuItem local = new MenuItem();
                local.Header = (object)LookupStrings.Get(-1053685617);
                local.Command = (ICommand)OpenCommand;
                MenuItem newItem = local;
                items.Add((object)newItem);
            } else {
                if (!(sender is ContextMenu) || items.Count != 0)
                    return;
                MenuItem local = new MenuItem();
                local.Header = (object)LookupStrings.Get(-1053685388);
                local.IsEnabled = false;
                MenuItem newItem = local;
                items.Add((object)newItem);
            }
        }

        /// <summary>
        /// A missing file is reported with its path and removed from recentScenes, so a stale entry
        /// is shown once; an existing file goes through OpenProjectFile, which still asks about
        /// unsaved changes.
        /// </summary>
        private void OpenRecentEntry(
          dorvoVio.MruList.MruListEntry entry) {
            if (entry.FileExists) {
                this.OpenProjectFile(entry.FilePath);
                return;
            }
            Dialogs.ShowError(this, LookupStrings.Get(-1053684797), LookupStrings.Get(-1053685409) + entry.FilePath);
            this.recentScenes.Remove(entry.FilePath);
        }

        /// <summary>
        /// Same flow as OnSaveAsClick but filtered by ModelFiles extensions, and the chosen file is
        /// loaded through QueueLoadProject and the progress window instead of directly.
        /// </summary>
        private void OnSaveCopyClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!ConfirmDiscardChanges())
                return;
            string extensions = ModelFiles.GetExtensions();
            bool? result;
            string fileName;
            using (FileDialog dialog = new FileDialog()) {
                dialog.Title = LookupStrings.Get(-1053685437);
                dialog.SetFilter(string.Format(LookupStrings.Get(-1053685465), (object)extensions));
                dialog.SetDefaultExtension(extensions.Split(new char[] { ';' })[0].Trim(new char[] { '*' }));
                result = dialog.ShowDialog((Window)this);
                fileName = dialog.GetFileName();
            }
            this.Context.Focus();
            if (result.GetValueOrDefault())
                this.QueueLoadProject(fileName);
        }

        /// <summary>
        /// Entry point for opening a path from outside this file; nothing is loaded if the user
        /// cancels the unsaved-changes prompt.
        /// </summary>
        internal void OpenProjectFile(string path) {
            if (!this.ConfirmDiscardChanges())
                return;
            this.QueueLoadProject(path);
        }

        /// <summary>
        /// ProjectLoader carries the path and owner window into the progress window's action; the
        /// session is paused before the load starts.
        /// </summary>
        private void QueueLoadProject(string path) {
            ProjectLoader loader = new ProjectLoader();
            loader.ProjectPath = path;
            loader.Owner = this;
            this.session.Pause();
            this.progressWindow.Run(LookupStrings.Get(-1053685250), new Action(loader.LoadProject));
        }

        /// <summary>
        /// BeginInvoke queues BuildErrorReport on the window's dispatcher and returns at once, so
        /// the report is built after the current handler finishes rather than inside it.
        /// </summary>
        private void ReportErrorAsync(string path, System.Exception error) {
            ErrorReportBuilder report = new ErrorReportBuilder();
            report.FilePath = path;
            report.Error = error;
            report.Owner = this;
            this.Dispatcher.BeginInvoke((Delegate)new Action(report.BuildErrorReport), new object[0]);
        }

        /// <summary>
        /// Loops until model.VideoFilePath names an existing file and then returns true. Returns
        /// false when the warning dialog is dismissed or a button other than the first is chosen.
        /// </summary>
        private bool LocateVideoFile(ModelFiles model) {
            while (!File.Exists(model.VideoFilePath)) {
                DialogOptions options = new DialogOptions();
                options.SetOwner((Window)this);
                options.SetTitle(LookupStrings.Get(-1053685276));
                options.SetInstruction(LookupStrings.Get(-1053685294));
                options.SetContent(string.Format(LookupStrings.Get(-1053685331), (object)model.VideoFilePath));
                options.SetIcon(DialogResultKind.Warning);
                options.Buttons().Add(DialogButton.CreateDefault(LookupStrings.Get(-1053682130), LookupStrings.Get(-1053682154)));
                options.Buttons().Add(new DialogButton(LookupStrings.Get(-1053660786), LookupStrings.Get(-1053655963)));
                // Button 0 is the default button added first; a null result means the dialog was
                // closed without a choice.
                int? choice = Dialogs.ShowDialog(options);
                if (!choice.HasValue || choice.GetValueOrDefault() != 0)
                    return false;
                using (FileDialog dialog = new FileDialog()) {
                    dialog.SetFileName(Path.GetFileName(model.VideoFilePath));
                    dialog.SetFilter(string.Format(LookupStrings.Get(-1053685585), (object)ProjectNames.GetExtensions()));
                    dialog.SetDefaultExtension(Path.GetExtension(model.VideoFilePath));
                    // Cancelling the file dialog leaves the path unchanged, so the loop shows the
                    // warning again rather than returning.
                    bool? result = dialog.ShowDialog((Window)this);
                    if (result.GetValueOrDefault())
                        model.VideoFilePath = Path.GetFullPath(dialog.GetFileName());
                }
            }
            return true;
        }

        /// <summary>
        /// Setup order on load: record the project in the recent list, build the camera and
        /// character toolbars, sync the checks, restore the saved tab, then set the view mode and
        /// focus.
        /// </summary>
        private void OnWindowLoaded(object sender, System.EventArgs e) {
            this.AddToRecentFiles(this.session.Project.ProjectPath);
            this.RebuildCameraList();
            this.SyncClothingAndGenderChecks();
            this.SelectProjectTab();
            this.ViewModeRadioA.IsChecked = new bool?(true);
            this.Context.Focus();
        }

        private void SelectProjectTab() {
            string str = this.session.ProjectDescriptor.GetSelectedTabName();
            this.SelectTabByName(str);
        }

        /// <summary>
        /// Prefers a visible tab whose Name matches tabName, ignoring case with invariant culture.
        /// If there is none, or the name is empty, it keeps the current selection when that tab is
        /// visible, and otherwise selects the first visible tab. With no visible tabs the selection
        /// is left alone.
        /// </summary>
        internal void SelectTabByName(string tabName) {
            if (!string.IsNullOrEmpty(tabName)) {
                foreach (TabItem tabItem in (System.Collections.IEnumerable)this.MainTabs.Items) {
                    if (tabItem != null && tabItem.Visibility == Visibility.Visible && tabName.Equals(tabItem.Name, StringComparison.InvariantCultureIgnoreCase)) {
                        this.MainTabs.SelectedItem = (object)tabItem;
                        return;
                    }
                }
            }
            TabItem selectedTab = this.MainTabs.SelectedItem as TabItem;
            if (selectedTab == null || selectedTab.Visibility != Visibility.Visible) {
                foreach (TabItem tabItem2 in (System.Collections.IEnumerable)this.MainTabs.Items) {
                    if (tabItem2 != null && tabItem2.Visibility == Visibility.Visible) {
                        this.MainTabs.SelectedItem = (object)tabItem2;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Invalid paths are skipped; removing before adding keeps each path in the list once and
        /// moves a reopened path to wherever Add places new entries.
        /// </summary>
        private void AddToRecentFiles(string path) {
            if (!ModelFiles.IsValidPath(path))
                return;
            dorvoVio.MruList.MruListEntry mruListEntry = new dorvoVio.MruList.MruListEntry();
            mruListEntry.FilePath = path;
            dorvoVio.MruList.MruListEntry entry = mruListEntry;
            this.recentScenes.Remove(path);
            this.recentScenes.Add(entry);
        }

        /// <summary>
        /// Returns true when it is fine to go on: no session, no unsaved changes, or the user chose
        /// save (0) or discard (1). Returns false on the third button or when the dialog is
        /// dismissed.
        /// </summary>
        private bool ConfirmDiscardChanges() {
            if (this.session != null) {
                // Pending edits are committed first so ProjectHasUnsavedChanges reflects them.
                this.session.CommitPendingChanges();
                if (this.session.ProjectHasUnsavedChanges) {
                    DialogOptions options = new DialogOptions();
                    options.SetOwner((Window)this);
                    options.SetTitle(LookupStrings.Get(-1053681949));
                    options.SetInstruction(LookupStrings.Get(-1053681975));
                    options.SetContent(LookupStrings.Get(-1053682009));
                    options.Buttons().Add(DialogButton.CreateDefault(LookupStrings.Get(-1053681800), LookupStrings.Get(-1053681805)));
                    options.Buttons().Add(new DialogButton(LookupStrings.Get(-1053681850), LookupStrings.Get(-1053681865)));
                    options.Buttons().Add(new DialogButton(LookupStrings.Get(-1053660786), LookupStrings.Get(-1053681898)));
                    int? choice = Dialogs.ShowDialog(options);
                    int num = choice.GetValueOrDefault();
                    if (choice.HasValue) {
                        switch (num) {
                            case 0:
                                this.session.Pause();
                                // Saving goes through OnSaveClick, which falls back to
                                // OnSaveProjectAsClick when the project has no path yet; true is
                                // returned whatever that save does.
                                this.OnSaveClick((object)this, new RoutedEventArgs());
                                return true;
                            case 1:
                                return true;
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Registers the path with RecentProjects only after OpenProject succeeds. Failures are
        /// reported and not rethrown, and the session stays paused.
        /// </summary>
        private void LoadProject(string path) {
            this.session.Pause();
            try {
                this.session.OpenProject(path);
                RecentProjects.Register(path);
            } catch (FileNotFoundException ex) {
                // For a missing file the message names ex.FileName, which can be a file other than
                // path, such as one the project refers to.
                string message = string.Format(LookupStrings.Get(-1053681705), (object)ex.FileName, (object)ex.Message);
                Dialogs.ShowError((Window)this, LookupStrings.Get(-1053681743), message);
            } catch (System.Exception ex) {
                string message = string.Format(LookupStrings.Get(-1053681705), (object)path, (object)ex.Message);
                Dialogs.ShowError((Window)this, LookupStrings.Get(-1053681743), message);
            }
        }

        /// <summary>
        /// Resume runs only after a successful SaveToFile; on an error the session stays paused and
        /// the message is shown.
        /// </summary>
        private void SaveProject(string path) {
            this.session.Pause();
            try {
                this.session.SaveToFile(path);
                this.session.Resume();
            } catch (System.Exception ex) {
                string message = string.Format(LookupStrings.Get(-1053681705), (object)path, (object)ex.Message);
                Dialogs.ShowError((Window)this, LookupStrings.Get(-1053681743), message);
            }
        }

        /// <summary>
        /// Also rebuilds the character toolbar. Item 0 of MainToolBar is a label, so camera i sits
        /// at item i + 1, which OnCameraSelected relies on. The toolbar is collapsed while it is
        /// being filled, and camera 0 is checked and selected.
        /// </summary>
        private void RebuildCameraList() {
            this.RebuildCharacterList();
            this.MainToolBar.Visibility = Visibility.Collapsed;
            this.MainToolBar.Items.Clear();
            this.MainToolBar.Items.Add((object)new Label() {
                Content = (object)LookupStrings.Get(-1053681768)
            }
            );
            for (int idx = 0; idx < this.session.Scene.Cameras.Count; ++idx) {
                TextBlock content = new TextBlock();
                content.Inlines.Add(LookupStrings.Get(-1053636116));
                // Buttons show one-based numbers, while DataContext keeps the zero-based index
                // passed to SelectCamera.
                content.Inlines.Add((idx + 1).ToString());
                content.Inlines.Add(LookupStrings.Get(-1053636116));
                RadioButton radioButton = new RadioButton();
                radioButton.Content = (object)content;
                radioButton.DataContext = (object)idx;
                radioButton.IsChecked = new bool?(idx == 0);
                RadioButton newItem = radioButton;
                newItem.Click += new RoutedEventHandler(this.OnCameraSelected);
                this.MainToolBar.Items.Add((object)newItem);
            }
            this.session.SelectCamera(0);
            this.MainToolBar.Visibility = Visibility.Visible;
            this.CameraSettings.Scene = this.session.Scene;
            this.LightSettings.Scene = this.session.Scene;
            this.FloorSettings.Scene = this.session.Scene;
            this.MarkerSettings.Scene = this.session.Scene;
            // With two or more cameras ScaleCheckA is shown and the overlay and reset buttons are
            // hidden. With one camera, ScaleCheckA shows only for depth video, and overlay and
            // reset only when a video texture exists and the video is not depth.
            if (this.session.Scene.Cameras.Count >= 2) {
                this.ScaleCheckA.Visibility = Visibility.Visible;
                this.VideoOverlayButton.Visibility = Visibility.Collapsed;
                this.ResetButton.Visibility = Visibility.Collapsed;
            } else {
                this.ScaleCheckA.Visibility = !this.session.Scene.IsDepthVideo ? Visibility.Collapsed : Visibility.Visible;
                this.VideoOverlayButton.Visibility = this.session.VideoTexture == null || this.session.Scene.IsDepthVideo ? Visibility.Collapsed : Visibility.Visible;
                this.ResetButton.Visibility = this.session.VideoTexture == null || this.session.Scene.IsDepthVideo ? Visibility.Collapsed : Visibility.Visible;
            }
            // LoopCheckBox needs at least three cameras and non-depth video.
            this.LoopCheckBox.Visibility = this.session.Scene.Cameras.Count < 3 || this.session.Scene.IsDepthVideo ? Visibility.Collapsed : Visibility.Visible;
            this.Context.Viewport.Invalidate();
            this.BoneSelection.Refresh();
        }

        /// <summary>
        /// Clears the check on the camera buttons by offsetting past the label at item 0, then
        /// checks the clicked button and selects the camera index stored in its DataContext.
        /// </summary>
        private void OnCameraSelected(object sender, System.Windows.RoutedEventArgs e) {
            int index;
            if (this.session.Project.VideoStreams != null) {
                for (index = 0; index < this.session.Project.VideoStreams.Count; ++index) {
                    RadioButton Item = (RadioButton)this.MainToolBar.Items[index + 1];
                    Item.IsChecked = new bool?(false);
                }
            }
            RadioButton radioButton = (RadioButton)sender;
            radioButton.IsChecked = new bool?(true);
            int cameraIndex = (int)radioButton.DataContext;
            this.session.SelectCamera(cameraIndex);
            this.Context.Viewport.Invalidate();
        }

        /// <summary>
        /// Same layout as the camera toolbar: a label at item 0 and then one radio button per
        /// character, numbered from 1, with the first one checked.
        /// </summary>
        private void RebuildCharacterList() {
            this.CharacterToolBar.Items.Clear();
            this.CharacterToolBar.Items.Add((object)new Label() {
                Content = (object)LookupStrings.Get(-1053681778)
            }
            );
            for (int idx = 0; idx < this.session.CharacterCount; ++idx) {
                TextBlock content = new TextBlock();
                content.Inlines.Add(LookupStrings.Get(-1053636116));
                content.Inlines.Add((idx + 1).ToString());
                content.Inlines.Add(LookupStrings.Get(-1053636116));
                RadioButton radioButton = new RadioButton();
                radioButton.Content = (object)content;
                radioButton.DataContext = (object)idx;
                radioButton.IsChecked = new bool?(idx == 0);
                RadioButton newItem = radioButton;
                newItem.Click += new RoutedEventHandler(this.OnCharacterSelected);
                this.CharacterToolBar.Items.Add((object)newItem);
            }
        }

        /// <summary>
        /// Clears every character button (offset by one for the label), checks the clicked one, and
        /// sets SelectedCharacterIndex from its DataContext.
        /// </summary>
        private void OnCharacterSelected(object sender, System.Windows.RoutedEventArgs e) {
            for (int index = 0; index < this.session.Project.GetCharacters().Length; ++index) {
                RadioButton Item = (RadioButton)this.CharacterToolBar.Items[index + 1];
                Item.IsChecked = new bool?(false);
            }
            RadioButton radioButton = (RadioButton)sender;
            radioButton.IsChecked = new bool?(true);
            int selectedCharacterIndex = (int)radioButton.DataContext;
            this.session.SelectedCharacterIndex = selectedCharacterIndex;
        }

        /// <summary>
        /// With no ProjectPath it uses the Save As flow. Otherwise it remembers whether playback
        /// was running, suspends it, runs Save in the progress window, and resumes only if it was
        /// playing before.
        /// </summary>
        private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e) {
            if (this.session.Project.ProjectPath == null) {
                this.OnSaveProjectAsClick(sender, e);
            } else {
                bool isPlaying = this.session.IsPlaying;
                this.session.SuspendPlayback();
                this.progressWindow.Run(LookupStrings.Get(-1053687630), new Action(this.session.Save));
                if (!isPlaying)
                    return;
                this.session.Resume();
            }
        }

        /// <summary>
        /// The dialog is prefilled with the project title and description. The edited text is read
        /// into TextSaveActions even on cancel, but SaveText runs only when the dialog is accepted.
        /// </summary>
        private void OnSaveProjectAsClick(object sender, System.Windows.RoutedEventArgs e) {
            TextSaveActions saveActions = new TextSaveActions();
            saveActions.owner = this;
            bool isPlaying = this.session.IsPlaying;
            this.session.SuspendPlayback();
            string projectTitle = this.session.Project.GetTitle();
            bool? result;
            using (ExportDialog dialog = new ExportDialog()) {
                dialog.Title = LookupStrings.Get(-1053681789);
                dialog.SetMultiline(true);
                dialog.SetAcceptsReturn(true);
                dialog.SetPrompt(string.Format(LookupStrings.Get(-1053687442), (object)projectTitle));
                dialog.SetCaption(projectTitle);
                dialog.SetText(this.session.Project.GetDescription());
                result = dialog.ShowDialog((Window)this);
                saveActions.text = dialog.GetText();
            }
            if (result.GetValueOrDefault()) {
                this.progressWindow.Run(LookupStrings.Get(-1053687630), new Action(saveActions.SaveText));
                // The recent-files entry uses ProjectPath as it stands after the save action has
                // run.
                this.AddToRecentFiles(this.session.Project.ProjectPath);
            }
            // Playback resumes only if it was running before the dialog, whether the dialog was
            // accepted or not.
            if (!isPlaying)
                return;
            this.session.Resume();
        }

        private void OnExportClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!this.ConfirmDiscardChanges())
                return;
            this.session.Export();
        }

        /// <summary>
        /// After the unsaved-changes prompt, asks for a target file and writes the project there
        /// through SaveProject. The filter is built by appending several LookupStrings entries in
        /// order.
        /// </summary>
        private void OnEditDescriptionClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!this.ConfirmDiscardChanges())
                return;
            bool? nullable;
            string str;
            using (FileDialog dialog = new FileDialog()) {
                dialog.Title = LookupStrings.Get(-1053682595);
                dialog.SetFilter(LookupStrings.Get(-1053682617));
                dialog.SetFilter(dialog.GetFilter() + LookupStrings.Get(-1053682433));
                dialog.SetFilter(dialog.GetFilter() + LookupStrings.Get(-1053682471));
                dialog.SetFilter(dialog.GetFilter() + LookupStrings.Get(-1053682494));
                dialog.SetFilter(dialog.GetFilter() + LookupStrings.Get(-1053682521));
                dialog.SetDefaultExtension(LookupStrings.Get(-1053645832));
                nullable = dialog.ShowDialog((Window)this);
                str = dialog.GetFileName();
            }

            bool? nullable1 = nullable;
            if (!nullable1.GetValueOrDefault())
                return;
            this.SaveProject(str);
        }

        /// <summary>
        /// Rebuilt on every open from recentList, with a separator when entries exist and a final
        /// item bound to TimelineCommand.
        /// </summary>
        private void BuildTargetCharacterMenu(ItemCollection items) {
            items.Clear();
            this.recentList.PopulateMenu(items, new Action<dorvoVio.MruList.TargetCharacterMruListEntry>(this.LoadRecentEntry));
            if (items.Count > 0)
                items.Add((object)new Separator());

            MenuItem local = new MenuItem();
            local.Header = (object)LookupStrings.Get(-1053685617);
            local.Command = (ICommand)TimelineCommand;
            MenuItem newItem = local;
            items.Add((object)newItem);
        }

        private void OnTargetCharacterMenuOpened(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.ItemsControl itemsControl = (System.Windows.Controls.ItemsControl)sender;
            this.BuildTargetCharacterMenu(itemsControl.Items);
        }
    }
}
