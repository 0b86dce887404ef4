/*
 * Code-behind for the main window, routing menu, toolbar and tab events to the shared
 * mocapContext, which holds the project, scene, video and playback state. Most ways of opening
 * something (project dialog, import dialog, recent-files menu, a finished recording) first pass
 * ConfirmDiscardChanges, then call LoadProject or OpenProject. After a load, OnProjectLoaded
 * rebuilds the camera and character selectors and the panels, picks the project's tab, and records
 * the path in the recent lists. Command availability comes from the CanExecute handlers, based on
 * IsIdle and whether video is open. UpdateTabVisibility hides, disables or re-enables tabs
 * according to live-session and processing state.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using evveTix.MotionCapture;
using ixmeDex.MruList;

using Action = System.Action;

namespace App.CameraControls
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	internal sealed partial class MainWindow
	{

        /// <summary>
        /// True only when the window is idle and the context reports an open video. Both the video
        /// CanExecute handler and every video action handler use it.
        /// </summary>
        private bool IsVideoAvailable()
        {
            return IsIdle() && this.mocapContext.IsVideoOpen;
        }

        /// <summary>
        /// WPF re-queries this whenever it suggests a requery, such as after
        /// CommandManager.InvalidateRequerySuggested in OnProjectLoaded. Video commands stay
        /// disabled until a project with open video has loaded.
        /// </summary>
        private void OnCanExecuteVideo(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteRoutedEventArgs canExecuteRoutedEventArgs = e;
            canExecuteRoutedEventArgs.CanExecute = this.IsVideoAvailable();
        }

        /// <summary>
        /// Session commands need only idleness, not open video.
        /// </summary>
        private void OnCanExecuteSession(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteRoutedEventArgs canExecuteRoutedEventArgs = e;
            canExecuteRoutedEventArgs.CanExecute = this.IsIdle();
        }

        /// <summary>
        /// The availability check is repeated here because state may change between the last
        /// CanExecute query and the click. Without it, the call could run while busy or with no
        /// video open. The other video action handlers follow the same pattern.
        /// </summary>
        private void OnVideoFirstAction(object sender, RoutedEventArgs e)
        {
            if (this.IsVideoAvailable())
            {
                this.mocapContext.afoc();
            }
        }

        private void OnVideoSecondAction(object sender, RoutedEventArgs e)
        {
            if (this.IsVideoAvailable())
            {
                this.mocapContext.afod();
            }
        }

        /// <summary>
        /// Each animation-mode handler passes one AnimationMode value to the AnimationEditor and
        /// then unchecks AnimationToggle, so the toggle never stays checked after a mode is picked.
        /// </summary>
        private void OnAnimationModeZero(object sender, RoutedEventArgs e)
        {
            this.mocapContext.AnimationEditor.__nc8cdfa95ebd2cd3a6c314eb8(AnimationMode.blend);
            this.AnimationToggle.IsChecked = new bool?(false);
        }

        /// <summary>
        /// Does nothing when abyl is disabled, so after a load the previous mode selection stays as
        /// it was in that case.
        /// </summary>
        public void SelectDefaultMode()
        {
            if (this.abyl.IsEnabled)
            {
                this.abyl.IsChecked = new bool?(true);
                this.AnimationToggle.IsChecked = new bool?(false);
            }
        }

        private void OnAnimationModeOne(object sender, RoutedEventArgs e)
        {
            this.mocapContext.AnimationEditor.__nc8cdfa95ebd2cd3a6c314eb8(AnimationMode.full);
            this.AnimationToggle.IsChecked = new bool?(false);
        }

        private void OnAnimationModeTwo(object sender, RoutedEventArgs e)
        {
            this.mocapContext.AnimationEditor.__nc8cdfa95ebd2cd3a6c314eb8(AnimationMode.tracksOnly);
            this.AnimationToggle.IsChecked = new bool?(false);
        }

        private void OnAnimationModeThree(object sender, RoutedEventArgs e)
        {
            this.mocapContext.AnimationEditor.__nc8cdfa95ebd2cd3a6c314eb8(AnimationMode.fileBrowser);
            this.AnimationToggle.IsChecked = new bool?(false);
        }

        private void OnAnimationModeFour(object sender, RoutedEventArgs e)
        {
            this.mocapContext.AnimationEditor.__nc8cdfa95ebd2cd3a6c314eb8(AnimationMode.settings);
            this.AnimationToggle.IsChecked = new bool?(false);
        }

        private void OnVideoThirdAction(object sender, RoutedEventArgs e)
        {
            if (this.IsVideoAvailable())
            {
                this.mocapContext.afnn();
            }
        }

        private void OnVideoFourthAction(object sender, RoutedEventArgs e)
        {
            if (this.IsVideoAvailable())
            {
                this.mocapContext.afnm();
            }
        }

        private void OnVideoFifthAction(object sender, RoutedEventArgs e)
        {
            if (this.IsVideoAvailable())
            {
                this.mocapContext.afnq();
            }
        }

        private void OnVideoSixthAction(object sender, RoutedEventArgs e)
        {
            if (this.IsVideoAvailable())
            {
                this.mocapContext.afnr();
            }
        }

        /// <summary>
        /// In calibration projects the display cycles through three states: none, then raw, then
        /// camera-to-camera difference, then back to none. Any other value also returns to none.
        /// Elsewhere it toggles between none and raw, so a leftover difference mode goes to none.
        /// </summary>
        private void OnToggleSkeleton(object sender, RoutedEventArgs e)
        {
            if (this.mocapContext.Project.sbn() == ProjectSubKind.Calibration)
            {
                CharacterEditor.SkeletonDisplayMode showSkeletonData = this.mocapContext.ShowSkeletonData;
                if (showSkeletonData == CharacterEditor.SkeletonDisplayMode.noSkeletonData)
                {
                    this.mocapContext.ShowSkeletonData = CharacterEditor.SkeletonDisplayMode.rawData;
                }
                else if (showSkeletonData == CharacterEditor.SkeletonDisplayMode.rawData)
                {
                    this.mocapContext.ShowSkeletonData = CharacterEditor.SkeletonDisplayMode.cameraToCameraDifference;
                }
                else
                {
                    this.mocapContext.ShowSkeletonData = CharacterEditor.SkeletonDisplayMode.noSkeletonData;
                }
            }
            else
            {
                this.mocapContext.ShowSkeletonData = ((this.mocapContext.ShowSkeletonData == CharacterEditor.SkeletonDisplayMode.noSkeletonData) ? CharacterEditor.SkeletonDisplayMode.rawData : CharacterEditor.SkeletonDisplayMode.noSkeletonData);
            }
        }

        /// <summary>
        /// A cancelled discard prompt aborts before the dialog appears. The path is read before the
        /// dialog is disposed, and the project is opened only if the dialog returned true.
        /// </summary>
        private void OnOpenProjectFile(object sender, RoutedEventArgs e)
        {
            if (!this.ConfirmDiscardChanges())
            {
                return;
            }
            bool? flag;
            string filePath;
            using (FileOpenDialog openFile = FileOpenDialog.rou(DialogFilters.tmu, ResourceStrings.dqn(563285888)))
            {
                flag = openFile.rpb(this);
                filePath = openFile.rov();
            }
            bool? flag2 = flag;
            bool flag3 = true;
            // The nullable comparison is true only for a result of exactly true; false or null
            // (the dialog was closed) both skip the open.
            if ((flag2.GetValueOrDefault() == flag3) & (flag2 != null))
            {
                this.OpenProject(filePath);
            }
        }

        /// <summary>
        /// The live-session flag picks which of the two context calls runs. Each is passed false.
        /// </summary>
        private void OnToggleLiveSession(object sender, RoutedEventArgs e)
        {
            if (!this.ConfirmDiscardChanges())
            {
                return;
            }
            if (this.mocapContext.Scene.ProjectDescriptor.IsLiveSession)
            {
                this.mocapContext.afis(false);
                return;
            }
            this.mocapContext.afip(false);
        }

        /// <summary>
        /// Unlike the project openers, this handler shows no discard prompt. It uses the standard
        /// Win32 open dialog and passes the chosen file name to the context only when the dialog
        /// returns true.
        /// </summary>
        private void OnOpenMotionFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ResourceStrings.dqn(563285088);
            openFileDialog.Filter = ResourceStrings.dqn(563285106);
            openFileDialog.FilterIndex = 0;
            bool? flag = openFileDialog.ShowDialog(this);
            bool flag2 = true;
            if ((flag.GetValueOrDefault() == flag2) & (flag != null))
            {
                this.mocapContext.afkw(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// The options window is modal and owned by the context's main window. Its data context
        /// comes from the context, so edits go to that view model, not to this window.
        /// </summary>
        private void OnShowOptionsWindow(object sender, RoutedEventArgs e)
        {
            MainWindow2 myPreferences = new MainWindow2
            {
                Owner = this.mocapContext.MainWindow
            };
            zensaNix.ViewModelBase dataContext = this.mocapContext.aflp();
            myPreferences.DataContext = dataContext;
            myPreferences.ShowDialog();
        }

        public RecentItemList<MruListEntry> GetRecentFiles()
        {
            return this.recentFiles;
        }

        /// <summary>
        /// The submenu is rebuilt from scratch each time it opens, so it always reflects the
        /// current list. The recent-list call receives the item collection, the selection callback
        /// and 10. A separator is added only if that call added at least one item, so an empty list
        /// shows just the final item bound to OpenCommand.
        /// </summary>
        private void OnRecentMenuOpening(object sender, RoutedEventArgs e)
        {
            ItemsControl menuItem = (ItemsControl)sender;
            ItemCollection items = menuItem.Items;
            items.Clear();
            this.recentFiles.zhn(items, new Action<MruListEntry>(this.OnRecentFileSelected), 10);
            if (items.Count > 0)
            {
                items.Add(new Separator());
            }
            MenuItem newProItem = new MenuItem
            {
                Header = ResourceStrings.dqn(563285054),
                Command = OpenCommand
            };
            items.Add(newProItem);
        }

        /// <summary>
        /// Existing files go through OpenFile and so get the discard prompt. For a missing file,
        /// the message shows the path appended to a resource string, and the path is passed to the
        /// same recentFiles.zhe call that AddToRecentFiles makes before adding an entry.
        /// </summary>
        private void OnRecentFileSelected(MruListEntry entry)
        {
            if (entry.FileExists)
            {
                this.OpenFile(entry.FilePath);
                return;
            }
            DialogService.ypp(this, ResourceStrings.dqn(563284871), ResourceStrings.dqn(563284997) + entry.FilePath);
            this.recentFiles.zhe(entry.FilePath);
        }

        /// <summary>
        /// Shares the open-project pattern but uses a different filter and title, and loads the
        /// chosen file through LoadProject rather than OpenProject.
        /// </summary>
        private void OnImportMotionFile(object sender, RoutedEventArgs e)
        {
            if (!this.ConfirmDiscardChanges())
            {
                return;
            }
            bool? flag;
            string filePath;
            using (FileOpenDialog openFile = FileOpenDialog.rou<FileExtensionMatcher>(FileTypeRegistry.tqe, ResourceStrings.dqn(563285217)))
            {
                flag = openFile.rpb(this);
                filePath = openFile.rov();
            }
            bool? flag2 = flag;
            bool flag3 = true;
            if ((flag2.GetValueOrDefault() == flag3) & (flag2 != null))
            {
                this.LoadProject(filePath);
            }
        }

        /// <summary>
        /// Entry point for callers outside the window. The discard prompt runs before loading, and
        /// cancelling it leaves the current project untouched.
        /// </summary>
        internal void OpenFile(string filePath)
        {
            if (!this.ConfirmDiscardChanges())
            {
                return;
            }
            this.LoadProject(filePath);
        }

        /// <summary>
        /// Runs only when the live status holds a last recording. The recording's path is read
        /// first; if the user cancels the discard prompt, the recording is not loaded.
        /// </summary>
        private void OnRecordingCompleted(object sender, EventArgs e)
        {
            if (this.mocapContext.LiveStatus.HasLastRecording)
            {
                string path = this.mocapContext.LiveStatus.LastRecordingResult.glw();
                if (this.ConfirmDiscardChanges())
                {
                    this.LoadProject(path);
                }
            }
        }

        /// <summary>
        /// The window and path are packed into a ProjectLoadContext so its method can run as a
        /// parameterless Action. The context's afok is called before the BusyActionRunner starts
        /// that action, with a resource caption and two true flags.
        /// </summary>
        private void LoadProject(string path)
        {
            ProjectLoadContext context = new ProjectLoadContext();
            context.ackk = this;
            context.ackl = path;
            this.mocapContext.afok();
            Action openOriginal = new Action(context.ackm);
            BusyActionRunner.adtk(openOriginal, ResourceStrings.dqn(563285215), true, true);
        }

        /// <summary>
        /// Order matters: the selectors and panels are rebuilt for the new scene before a tab is
        /// chosen and the default mode set. InvalidateRequerySuggested comes last so the CanExecute
        /// handlers see the new video state.
        /// </summary>
        private void OnProjectLoaded(object sender, EventArgs e)
        {
            this.AddToRecentFiles(this.mocapContext.Project.ProjectPath);
            this.RefreshSceneViews();
            this.SelectProjectTab();
            this.SelectDefaultMode();
            this.IsVideoOpen = (this.mocapContext != null && this.mocapContext.IsVideoOpen);
            CommandManager.InvalidateRequerySuggested();
        }

        private void SelectProjectTab()
        {
            string text = this.mocapContext.ProjectDescriptor.__n4f7a434f36db0cf1a3d70420();
            this.SelectTabByName(text);
        }

        /// <summary>
        /// A null tab becomes a null name, which sends SelectTabByName straight to its fallback.
        /// </summary>
        private bool SelectTabItem(TabItem tabItem)
        {
            return this.SelectTabByName((tabItem != null) ? tabItem.Name : null);
        }

        /// <summary>
        /// A visible tab whose name matches ignoring case is selected, returning true. Otherwise,
        /// if the current selection is missing or not visible, the first visible tab is selected
        /// instead, and true comes back only if its name matches. An empty name with a visible
        /// current tab changes nothing and returns false.
        /// </summary>
        internal bool SelectTabByName(string tabName)
        {
            if (!string.IsNullOrEmpty(tabName))
            {
                foreach (TabItem tabItem in this.MainTabs.Items.OfType<TabItem>())
                {
                    if (tabItem != null && tabItem.Visibility == Visibility.Visible && string.Equals(tabName, tabItem.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.MainTabs.SelectedItem = tabItem;
                        return true;
                    }
                }
            }
            TabItem tabItem2 = this.MainTabs.SelectedItem as TabItem;
            if (tabItem2 == null || tabItem2.Visibility != Visibility.Visible)
            {
                foreach (TabItem tabItem3 in this.MainTabs.Items.OfType<TabItem>())
                {
                    if (tabItem3 != null && tabItem3.Visibility == Visibility.Visible)
                    {
                        this.MainTabs.SelectedItem = tabItem3;
                        return string.Equals(tabName, tabItem3.Name, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The walk starts at the element's logical parent, not the element itself, and stops at
        /// the first ancestor that is one of MainTabs' items. If no ancestor is a tab, nothing is
        /// selected.
        /// </summary>
        internal void SelectTabForElement(DependencyObject element)
        {
            DependencyObject dependencyObject = element;
            while (dependencyObject != null)
            {
                dependencyObject = LogicalTreeHelper.GetParent(dependencyObject);
                if (this.MainTabs.Items.Contains(dependencyObject))
                {
                    this.SelectTabItem(dependencyObject as TabItem);
                    return;
                }
            }
        }

        /// <summary>
        /// In a live session, the calibration and file tabs are collapsed while recording is in
        /// progress and shown otherwise. The early return leaves enabled states untouched there.
        /// Outside live sessions, processing disables every tab and its content, and finishing
        /// re-enables them all.
        /// </summary>
        private void UpdateTabVisibility()
        {
            MocapProject project = this.mocapContext.Project;
            bool isLiveSession = project != null && project.ProjectDescriptor?.IsLiveSession == true;
            if (isLiveSession)
            {
                bool inProgress = this.mocapContext.LiveStatus.InProgress;
                this.SetTabVisible(this.CalibrationTab, inProgress);
                this.SetTabVisible(this.FileTab, inProgress);
                return;
            }
            if (this.mocapContext.IsProcessing)
            {
                foreach (TabItem tab in this.MainTabs.Items.OfType<TabItem>())
                {
                    this.SetTabEnabled(tab, false);
                }
                return;
            }
            foreach (TabItem tab2 in this.MainTabs.Items.OfType<TabItem>())
            {
                this.SetTabEnabled(tab2, true);
            }
        }

        /// <summary>
        /// The content is disabled as well as the header, so a tab already selected when processing
        /// starts also stops taking input.
        /// </summary>
        private void SetTabEnabled(TabItem tab, bool enabled)
        {
            tab.IsEnabled = enabled;
            UIElement uielement = tab.Content as UIElement;
            if (uielement != null)
            {
                uielement.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// A true argument collapses the tab and false shows it. For example, inProgress = true in
        /// UpdateTabVisibility hides the calibration and file tabs.
        /// </summary>
        private void SetTabVisible(TabItem tab, bool collapsed)
        {
            tab.Visibility = (collapsed ? Visibility.Collapsed : Visibility.Visible);
        }

        /// <summary>
        /// These three handlers bring a fixed tab forward when their source changes. SelectTabItem
        /// only switches to a visible tab, and its return value is not used.
        /// </summary>
        private void OnAnalysisTabChanged(object sender, EventArgs e)
        {
            bool flag = this.SelectTabItem(this.AnalysisTab);
        }

        private void OnRecordingTabChanged(object sender, EventArgs e)
        {
            bool flag = this.SelectTabItem(this.FileTab);
        }

        private void OnExportTabChanged(object sender, EventArgs e)
        {
            bool flag = this.SelectTabItem(this.ExportTab);
        }

        /// <summary>
        /// Paths that fail the MocapProject.sdn check are not recorded. Otherwise the path is
        /// passed to zhe, then a new entry is added, then the path is added to the Windows
        /// recent-files list.
        /// </summary>
        private void AddToRecentFiles(string filePath)
        {
            if (!MocapProject.sdn(filePath, false))
            {
                return;
            }
            MruListEntry item = new MruListEntry
            {
                FilePath = filePath
            };
            this.recentFiles.zhe(filePath);
            this.recentFiles.zhf(item);
            zensaNix.WindowsRecentFilesList.Add(filePath);
        }

        /// <summary>
        /// The context's afok and afqj run before the unsaved-changes flag is read. With no context
        /// or no unsaved changes it returns true without a prompt. Of the three buttons, index 0
        /// saves and then returns true, index 1 discards and returns true, and any other result,
        /// including a closed dialog (null), returns false, which callers treat as cancel.
        /// </summary>
        private bool ConfirmDiscardChanges()
        {
            if (this.mocapContext != null)
            {
                this.mocapContext.afok();
                this.mocapContext.afqj();
                if (this.mocapContext.ProjectHasUnsavedChanges)
                {
                    DialogService.ConfirmDialogBuilder dialog = new DialogService.ConfirmDialogBuilder();
                    dialog.yql(this);
                    dialog.yqn(ResourceStrings.dqn(563285158));
                    dialog.yqr(ResourceStrings.dqn(563285132));
                    dialog.yqp(ResourceStrings.dqn(563285346));
                    dialog.yra().Add(DialogService.DialogButton.yrq(ResourceStrings.dqn(563285341), ResourceStrings.dqn(563285334)));
                    dialog.yra().Add(new DialogService.DialogButton(ResourceStrings.dqn(563285251), ResourceStrings.dqn(563285266)));
                    dialog.yra().Add(new DialogService.DialogButton(ResourceStrings.dqn(563222356), ResourceStrings.dqn(563285491)));
                    int? num = DialogService.ypv(dialog);
                    if (num != null)
                    {
                        switch (num.GetValueOrDefault())
                        {
                        case 0:
                            this.mocapContext.afok();
                            this.OnSaveProject(this, new RoutedEventArgs());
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
        /// FileHistory records the path only if opening did not throw. A FileNotFoundException
        /// reports its own FileName, which may differ from the requested path. Other errors report
        /// the requested path with the message of the exception returned by UnwrapOne.
        /// </summary>
        private void OpenProject(string path)
        {
            this.mocapContext.afok();
            try
            {
                this.mocapContext.__n1622050662b6d26a71197528(path);
                FileHistory.ewl(path);
            }
            catch (FileNotFoundException ex)
            {
                string text = string.Format(ResourceStrings.dqn(563336159), ex.FileName, ex.Message);
                DialogService.ypp(this, ResourceStrings.dqn(563336113), text);
            }
            catch (Exception ex2)
            {
                string text2 = string.Format(ResourceStrings.dqn(563336159), path, cytaRia.ExceptionExtensions.UnwrapOne(ex2).Message);
                DialogService.ypp(this, ResourceStrings.dqn(563336113), text2);
            }
        }

        /// <summary>
        /// Import failures use the same message format and title as OpenProject. The afpo call
        /// follows only a successful afin.
        /// </summary>
        private void ImportProject(string path)
        {
            this.mocapContext.afok();
            try
            {
                this.mocapContext.afin(path, false);
                this.mocapContext.afpo(false);
            }
            catch (Exception ex)
            {
                string text = string.Format(ResourceStrings.dqn(563336159), path, cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
                DialogService.ypp(this, ResourceStrings.dqn(563336113), text);
            }
        }

        /// <summary>
        /// One radio button is made per camera. Its DataContext is the zero-based index, and the
        /// tooltip shows the one-based number: camera index 2 shows 3. The first is checked,
        /// matching the afnl(0) call below. abyp and abyq are shown only with fewer than two
        /// cameras, a video texture present and no depth video. For example, one color-video camera
        /// shows them, while three cameras hide them.
        /// </summary>
        private void RefreshSceneViews()
        {
            this.RebuildCharacterSelector();
            this.abys.Items.Clear();
            Style style = (Style)base.Resources[RadioStyleKey];
            for (int i = 0; i < this.mocapContext.Scene.Cameras.Count; i++)
            {
                RadioButton radioButton = new RadioButton
                {
                    Style = style,
                    DataContext = i,
                    ToolTip = string.Format(ResourceStrings.dqn(563285426), i + 1),
                    IsChecked = new bool?(i == 0)
                };
                radioButton.Click += this.OnCameraSelected;
                this.abys.Items.Add(radioButton);
            }
            this.mocapContext.afnl(0);
            this.ViewportPanel.adpp = this.mocapContext.Scene;
            this.SkeletonPanel.adyv = this.mocapContext.Scene;
            this.TimelinePanel.adfo = this.mocapContext.Scene;
            this.MotionPanel.abrs = this.mocapContext.Scene;
            if (this.mocapContext.Scene.Cameras.Count >= 2)
            {
                this.abyp.Visibility = Visibility.Collapsed;
                this.abyq.Visibility = Visibility.Collapsed;
            }
            else if (this.mocapContext.VideoTexture != null && !this.mocapContext.Scene.IsDepthVideo)
            {
                this.abyp.Visibility = Visibility.Visible;
                this.abyq.Visibility = Visibility.Visible;
            }
            else
            {
                this.abyp.Visibility = Visibility.Collapsed;
                this.abyq.Visibility = Visibility.Collapsed;
            }
            this.mocapContext.AnimationEditor.__ncec54293be66ea02f0017afa();
            this.EditorPanel.acyz();
            this.SummaryPanel.abwz();
            this.acab.RefreshProject();
        }

        /// <summary>
        /// Exclusivity is kept by hand: only the clicked button stays checked. The DataContext cast
        /// relies on the int index set when the buttons were built.
        /// </summary>
        private void OnCameraSelected(object sender, RoutedEventArgs e)
        {
            foreach (RadioButton radioButton in this.abys.Items.OfType<RadioButton>())
            {
                radioButton.IsChecked = new bool?(radioButton == sender);
            }
            int num = (int)((RadioButton)sender).DataContext;
            this.mocapContext.afnl(num);
            this.mocapContext.AnimationEditor.__ncec54293be66ea02f0017afa();
        }

        /// <summary>
        /// Same layout as the camera selector, but over CharacterCount. The first character's
        /// button is checked, though SelectedCharacterIndex is not set here.
        /// </summary>
        private void RebuildCharacterSelector()
        {
            this.abyr.Items.Clear();
            Style style = (Style)base.Resources[RadioStyleKey];
            for (int i = 0; i < this.mocapContext.CharacterCount; i++)
            {
                RadioButton radioButton = new RadioButton
                {
                    Style = style,
                    DataContext = i,
                    ToolTip = string.Format(ResourceStrings.dqn(563285402), i + 1),
                    IsChecked = new bool?(i == 0)
                };
                radioButton.Click += this.OnCharacterSelected;
                this.abyr.Items.Add(radioButton);
            }
        }

        /// <summary>
        /// Keeps a single checked button and sets the selected character from the boxed index
        /// stored in the button's DataContext.
        /// </summary>
        private void OnCharacterSelected(object sender, RoutedEventArgs e)
        {
            foreach (RadioButton radioButton in this.abyr.Items.OfType<RadioButton>())
            {
                radioButton.IsChecked = new bool?(radioButton == sender);
            }
            int num = (int)((RadioButton)sender).DataContext;
            this.mocapContext.SelectedCharacterIndex = num;
        }

        /// <summary>
        /// When sbt() is false, saving goes to SaveProject. Otherwise the playing state is captured
        /// before the next context call, and if afid() is true achp runs under the
        /// BusyActionRunner. afpo(false) is called afterwards only when playback had been running.
        /// </summary>
        private void OnSaveProject(object sender, RoutedEventArgs e)
        {
            if (!this.mocapContext.Project.sbt())
            {
                this.SaveProject(sender, e);
                return;
            }
            bool isPlaying = this.mocapContext.IsPlaying;
            this.mocapContext.__n3175d6b3d3c7c4c6cd084b2c();
            if (this.mocapContext.afid())
            {
                Action openOriginalFolder = new Action(this.achp);
                BusyActionRunner.adtk(openOriginalFolder, ResourceStrings.dqn(563297028), true, true);
            }
            if (isPlaying)
            {
                this.mocapContext.afpo(false);
            }
        }
	}
}
