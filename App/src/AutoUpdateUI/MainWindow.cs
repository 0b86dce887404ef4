using System.Linq;
using cytaRia;

namespace AutoUpdateUI {
    internal sealed partial class MainWindow : StudioWindowBase, System.Windows.Markup.IComponentConnector {
        
        private void OnGuardedCommand1Click(object sender, System.Windows.RoutedEventArgs e) {
            if (aezg()) {
                aewe.obs();
            }
            return;
        }
        
        private void OnGuardedCommand2Click(object sender, System.Windows.RoutedEventArgs e) {
            if (aezg()) {
                aewe.obt();
            }
            return;
        }
        
        private void OnAnimationMode1Click(object sender, System.Windows.RoutedEventArgs e) {
            aewe.AnimationEditor.__n1ef7270720a4d2db309ec332(AnimationMode.agjp);
            this.AutoPlayToggle.IsChecked = false;
            return;
        }
        
        public void SelectPrimaryView() {
            if (this.PrimaryViewRadio.IsEnabled) {
                this.PrimaryViewRadio.IsChecked = true;
                this.AutoPlayToggle.IsChecked = false;
            }
            return;
        }
        
        private void OnAnimationMode2Click(object sender, System.Windows.RoutedEventArgs e) {
            aewe.AnimationEditor.__n1ef7270720a4d2db309ec332(AnimationMode.agjq);
            this.AutoPlayToggle.IsChecked = false;
            return;
        }
        
        private void OnAnimationMode3Click(object sender, System.Windows.RoutedEventArgs e) {
            aewe.AnimationEditor.__n1ef7270720a4d2db309ec332(AnimationMode.agjr);
            this.AutoPlayToggle.IsChecked = false;
            return;
        }
        
        private void OnAnimationMode4Click(object sender, System.Windows.RoutedEventArgs e) {
            aewe.AnimationEditor.__n1ef7270720a4d2db309ec332(AnimationMode.agjs);
            this.AutoPlayToggle.IsChecked = false;
            return;
        }
        
        private void OnAnimationMode5Click(object sender, System.Windows.RoutedEventArgs e) {
            aewe.AnimationEditor.__n1ef7270720a4d2db309ec332(AnimationMode.agjt);
            this.AutoPlayToggle.IsChecked = false;
            return;
        }
        
        private void OnGuardedCommand3Click(object sender, System.Windows.RoutedEventArgs e) {
            if (aezg()) {
                aewe.obc();
            }
            return;
        }
        
        private void OnGuardedCommand4Click(object sender, System.Windows.RoutedEventArgs e) {
            if (aezg()) {
                aewe.obb();
            }
            return;
        }
        
        private void OnGuardedCommand5Click(object sender, System.Windows.RoutedEventArgs e) {
            if (aezg()) {
                aewe.obf();
            }
            return;
        }
        
        private void OnGuardedCommand6Click(object sender, System.Windows.RoutedEventArgs e) {
            if (aezg()) {
                aewe.obg();
            }
            return;
        }
        
        private void OnToggleSkeletonClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.aewe.Project.gjz() != evveTix.MotionCapture.ProjectSubKind.Calibration)) {
                if ((this.aewe.ShowSkeletonData == btp.SkeletonDisplayMode.agjv)) {
                    this.aewe.ShowSkeletonData = btp.SkeletonDisplayMode.agjw;
                }
                else {
                    this.aewe.ShowSkeletonData = btp.SkeletonDisplayMode.agjv;
                }
            }
            else {
                if ((this.aewe.ShowSkeletonData == btp.SkeletonDisplayMode.agjv)) {
                    this.aewe.ShowSkeletonData = btp.SkeletonDisplayMode.agjw;
                }
                else {
                    if ((this.aewe.ShowSkeletonData == btp.SkeletonDisplayMode.agjw)) {
                        this.aewe.ShowSkeletonData = btp.SkeletonDisplayMode.agjx;
                    }
                    else {
                        this.aewe.ShowSkeletonData = btp.SkeletonDisplayMode.agjv;
                    }
                }
            }
            return;
        }
        
        private void OnOpenMotionClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Nullable<bool> dialogOk = default(System.Nullable<bool>);
            string dialogFileName = default(string);
            if (!this.ConfirmDiscardChanges()) {
                return;
            }
            using (FileDialog dialog = FileDialog.ezr(FileFilters.accc, "Open Motion")) {
                System.Nullable<bool> loadDialogResult = dialog.ezy(this);
                string loadFileName = dialog.ezs();
                dialogOk = loadDialogResult;
                dialogFileName = loadFileName;
            }
            if ((dialogOk == true)) {
                this.LoadMotion(dialogFileName);
            }
            return;
        }
        
        private void OnNewProjectClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!this.ConfirmDiscardChanges()) {
                return;
            }
            if (this.aewe.Scene.ProjectDescriptor.IsLiveSession) {
                this.aewe.nws(false);
            }
            else {
                this.aewe.nwp(false);
            }
            return;
        }
        
        private void OnImportSettingsClick(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog() {
                    DefaultExt = ".ipz",
                    Filter = "Package(.ipz)|*.ipz|" +
                        "Settings(.ipp)|*.ipp",
                    FilterIndex = 0,
            };
            System.Nullable<bool> dialogOk = dialog.ShowDialog(this);
            if ((dialogOk == true)) {
                this.aewe.nyv(dialog.FileName);
            }
            return;
        }
        
        private void OnShowInfoClick(object sender, System.Windows.RoutedEventArgs e) {
            zensaNix.ViewModelBase vm = this.aewe.nzk();
            InfoDialog settingsWin = new InfoDialog() {
                    Owner = this.aewe.MainWindow,
            };
            settingsWin.DataContext = vm;
            settingsWin.ShowDialog();
            return;
        }
        
        public MruCollection<ixmeDex.MruList.MruListEntry> GetRecentFiles() {
            return this.aewh;
        }
        
        private void OnRecentFilesSubmenuOpened(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.ItemCollection items = ((System.Windows.Controls.ItemsControl)(sender)).Items;
            items.Clear();
            this.aewh.aahx(items, this.OnRecentFileChosen, 10);
            if ((items.Count > 0)) {
                items.Add(new System.Windows.Controls.Separator());
            }
            System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem() {
                    Header = "Open Archive...",
                    Command = ClearRecentCommand,
            };
            items.Add(mi);
            return;
        }
        
        private void OnRecentFileChosen(ixmeDex.MruList.MruListEntry item) {
            if (item.FileExists) {
                this.OpenFile(item.FilePath);
            }
            else {
                Dialogs.whi(this, "Open File", ("Unable to find the file: " + item.FilePath));
                this.aewh.aaho(item.FilePath);
            }
            return;
        }
        
        private void OnOpenProjectClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Nullable<bool> dialogOk = default(System.Nullable<bool>);
            string dialogFileName = default(string);
            if (!this.ConfirmDiscardChanges()) {
                return;
            }
            using (FileDialog dialog = FileDialog.ezr(FileTypeGroups.yhj, "Select Calibration File")) {
                System.Nullable<bool> loadDialogResult = dialog.ezy(this);
                string loadFileName = dialog.ezs();
                dialogOk = loadDialogResult;
                dialogFileName = loadFileName;
            }
            if ((dialogOk == true)) {
                this.LoadProject(dialogFileName);
            }
            return;
        }
        
        internal void OpenFile(string fileName) {
            if (!this.ConfirmDiscardChanges()) {
                return;
            }
            this.LoadProject(fileName);
            return;
        }
        
        private void OnOpenLastRecording(object sender, System.EventArgs e) {
            if (this.aewe.LiveStatus.HasLastRecording) {
                string fileName = this.aewe.LiveStatus.LastRecordingResult.hvh();
                if (this.ConfirmDiscardChanges()) {
                    this.LoadProject(fileName);
                }
            }
            return;
        }
        
        private void LoadProject(string fileName) {
            OpenRequest request = new OpenRequest();
            request.afgl = this;
            request.afgm = fileName;
            this.aewe.oca();
            BusyRunner.afju(new System.Action(request.afgn), "Loading...", true, true);
            return;
        }
        
        private void OnProjectChanged(object sender, System.EventArgs e) {
            this.AddToRecentFiles(this.aewe.Project.ProjectPath);
            this.InitializeSceneViews();
            this.SelectProjectTab();
            this.SelectPrimaryView();
            this.IsVideoOpen = ((this.aewe != null) 
                        && this.aewe.IsVideoOpen);
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            return;
        }
        
        private void SelectProjectTab() {
            string tabName = this.aewe.ProjectDescriptor.__n665a3d490f16893047d64291();
            this.SelectTabByName(tabName);
            return;
        }
        
        private bool SelectTab(System.Windows.Controls.TabItem tabItem) {
            return this.SelectTabByName((((tabItem != null) 
                            ? tabItem.Name : null)));
        }
        
        internal bool SelectTabByName(string tabName) {
            if (!string.IsNullOrEmpty(tabName)) {
                foreach (System.Windows.Controls.TabItem ti in this.MainTabs.Items) {
                    if ((ti != null)) {
                        if ((ti.Visibility == System.Windows.Visibility.Visible)) {
                            if (tabName.Equals(ti.Name, System.StringComparison.InvariantCultureIgnoreCase)) {
                                this.MainTabs.SelectedItem = ti;
                                return true;
                            }
                        }
                    }
                }
            }
            System.Windows.Controls.TabItem selectedTabItem = this.MainTabs.SelectedItem as System.Windows.Controls.TabItem;
            if (((selectedTabItem == null) 
                        || (selectedTabItem.Visibility != System.Windows.Visibility.Visible))) {
                foreach (System.Windows.Controls.TabItem ti in this.MainTabs.Items) {
                    if (((ti != null) 
                                && (ti.Visibility == System.Windows.Visibility.Visible))) {
                        this.MainTabs.SelectedItem = ti;
                        return string.Equals(tabName, ti.Name, System.StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }
            return false;
        }
        
        internal void SelectTabOwning(System.Windows.DependencyObject depObject) {
            System.Windows.DependencyObject levelUp = depObject;
            while ((levelUp != null)) {
                levelUp = System.Windows.LogicalTreeHelper.GetParent(levelUp);
                if (this.MainTabs.Items.Contains(levelUp)) {
                    this.SelectTab(levelUp as System.Windows.Controls.TabItem);
                    break;
                }
            }
            return;
        }
        
        private void UpdateTabsEnabled() {
            if (!this.aewe.IsProcessing) {
                foreach (System.Windows.Controls.TabItem ti in this.MainTabs.Items) {
                    this.SetTabEnabled(ti, true);
                }
            }
            else {
                if (this.aewe.LiveStatus.InProgress) {
                    foreach (System.Windows.Controls.TabItem ti in this.MainTabs.Items) {
                        this.SetTabEnabled(ti, (ti == this.RecordTab));
                    }
                }
                else {
                    foreach (System.Windows.Controls.TabItem ti in this.MainTabs.Items) {
                        this.SetTabEnabled(ti, false);
                    }
                }
            }
        }
        
        private void SetTabEnabled(System.Windows.Controls.TabItem tabItem, bool enable) {
            tabItem.IsEnabled = enable;
            System.Windows.UIElement tabContent = tabItem.Content as System.Windows.UIElement;
            if ((tabContent != null)) {
                tabContent.IsEnabled = enable;
            }
        }
        
        private void OnEditorTabRequested(object sender, System.EventArgs e) {
            this.SelectTab(this.EditorTab);
            return;
        }
        
        private void OnProcessingTabRequested(object sender, System.EventArgs e) {
            this.SelectTab(this.aext);
            return;
        }
        
        private void OnExportTabRequested(object sender, System.EventArgs e) {
            this.SelectTab(this.ExportTab);
            return;
        }
        
        private void AddToRecentFiles(string filePath) {
            if (!PathValidator.glz(filePath, false)) {
                return;
            }
            ixmeDex.MruList.MruListEntry item = new ixmeDex.MruList.MruListEntry() {
                    FilePath = filePath,
            };
            this.aewh.aaho(filePath);
            this.aewh.aahp(item);
            zensaNix.WindowsRecentFilesList.Add(filePath);
            return;
        }
        
        private bool ConfirmDiscardChanges() {
            if ((this.aewe != null)) {
                this.aewe.oca();
                this.aewe.ody();
                if (this.aewe.ProjectHasUnsavedChanges) {
                    Dialogs.MessageDialog ep = new Dialogs.MessageDialog();
                    ep.wip(this);
                    ep.wir("PiMocap Studio");
                    ep.wiv("Do you want to save your current project?\r\nAll unsaved project changes wil" +
                            "l be lost.");
                    ep.wit("Choose an option");
                    ep.wje().Add(Dialogs.DialogButton.wid("Save project and continue", ""));
                    ep.wje().Add(new Dialogs.DialogButton("Continue without saving", ""));
                    ep.wje().Add(new Dialogs.DialogButton("Cancel", ""));
                    System.Nullable<int> answer = Dialogs.whn(ep);
                    if (!answer.HasValue) {
                        return false;
                    }
                    switch (answer.GetValueOrDefault()) {
                        case 0:
                            this.aewe.oca();
                            this.OnSaveProjectClick(this, new System.Windows.RoutedEventArgs());
                            break;
                        case 1:
                            break;
                        default:
                            return false;
                    }
                }
            }
            return true;
        }
        
        private void LoadMotion(string fileName) {
            this.aewe.oca();
            try {
                this.aewe.__n54e312a5d30f5244abd74230(fileName);
                ShellRecent.kxs(fileName);
            }
            catch (System.IO.FileNotFoundException ex_1) {
                string message = string.Format("Error loading {0}\n{1}", ex_1.FileName, ex_1.Message);
                Dialogs.whi(this, "Load Error", message);
            }
            catch (System.Exception ex) {
                string message = string.Format("Error loading {0}\n{1}", fileName, ex.UnwrapOne().Message);
                Dialogs.whi(this, "Load Error", message);
            }
            return;
        }
        
        private void LoadProjectSetup(string fileName) {
            this.aewe.oca();
            try {
                this.aewe.nwn(fileName, false);
                this.aewe.ode(false);
            }
            catch (System.Exception ex) {
                string message = string.Format("Error loading {0}\n{1}", fileName, ex.UnwrapOne().Message);
                Dialogs.whi(this, "Load Error", message);
            }
            return;
        }
        
        private void InitializeSceneViews() {
            this.RebuildCharacterButtons();
            this.CameraToolBar.Items.Clear();
            System.Windows.Style cameraButtonStyle = ((System.Windows.Style)(this.Resources[RadioStyleKey]));
            for (int cameraIndex = 0; (cameraIndex < this.aewe.Scene.Cameras.Count); cameraIndex++) {
                System.Windows.Controls.RadioButton radioButton = new System.Windows.Controls.RadioButton() {
                        Style = cameraButtonStyle,
                        DataContext = cameraIndex,
                        ToolTip = string.Format("Select Camera {0}", (cameraIndex + 1)),
                        IsChecked = new System.Nullable<bool>((cameraIndex == 0)),
                };
                radioButton.Click += this.OnCameraButtonClick;
                this.CameraToolBar.Items.Add(radioButton);
            }
            this.aewe.oba(0);
            this.PrimaryViewport.adfh = this.aewe.Scene;
            this.SecondaryViewport.acyp = this.aewe.Scene;
            this.OverlayPanel.aepe = this.aewe.Scene;
            this.GraphPanel.aeom = this.aewe.Scene;
            if ((this.aewe.Scene.Cameras.Count >= 2)) {
                this.CameraSwitchRadio.Visibility = System.Windows.Visibility.Collapsed;
                this.CameraSwitchButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                if (((this.aewe.VideoTexture != null) 
                            && (this.aewe.Scene.IsDepthVideo == false))) {
                    this.CameraSwitchRadio.Visibility = System.Windows.Visibility.Visible;
                    this.CameraSwitchButton.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    this.CameraSwitchRadio.Visibility = System.Windows.Visibility.Collapsed;
                    this.CameraSwitchButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            this.aewe.AnimationEditor.__nc29eb05c29163c9f885e9684();
            this.aexs.adxm();
            this.TrackPanel.aefb();
            this.SummaryPanel.addg();
            return;
        }
        
        private void OnCameraButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            foreach (System.Windows.Controls.RadioButton radioButton in this.CameraToolBar.Items.OfType<System.Windows.Controls.RadioButton>()) {
                radioButton.IsChecked = (radioButton == sender);
            }
            int cameraIndex = ((int)(((System.Windows.Controls.RadioButton)(sender)).DataContext));
            this.aewe.oba(cameraIndex);
            this.aewe.AnimationEditor.__nc29eb05c29163c9f885e9684();
            return;
        }
        
        private void RebuildCharacterButtons() {
            this.CharacterToolBar.Items.Clear();
            System.Windows.Style characterButtonStyle = ((System.Windows.Style)(this.Resources[RadioStyleKey]));
            for (int characterIndex = 0; (characterIndex < this.aewe.CharacterCount); characterIndex++) {
                System.Windows.Controls.RadioButton radioButton = new System.Windows.Controls.RadioButton() {
                        Style = characterButtonStyle,
                        DataContext = characterIndex,
                        ToolTip = string.Format("Select Character {0}", (characterIndex + 1)),
                        IsChecked = new System.Nullable<bool>((characterIndex == 0)),
                };
                radioButton.Click += this.OnCharacterButtonClick;
                this.CharacterToolBar.Items.Add(radioButton);
            }
            return;
        }
        
        private void OnCharacterButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            foreach (System.Windows.Controls.RadioButton radioButton in this.CharacterToolBar.Items.OfType<System.Windows.Controls.RadioButton>()) {
                radioButton.IsChecked = (radioButton == sender);
            }
            int characterIndex = ((int)(((System.Windows.Controls.RadioButton)(sender)).DataContext));
            this.aewe.SelectedCharacterIndex = characterIndex;
            return;
        }
        
        private void OnSaveProjectClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!this.aewe.Project.gkf()) {
                this.OnSaveProjectAsClick(sender, e);
                return;
            }
            bool playing = this.aewe.IsPlaying;
            this.aewe.__na283ba92fbd4bea1b36f4591();
            if (this.aewe.nwd()) {
                System.Action OnMainThread = new System.Action(this.affy);
                BusyRunner.afju(OnMainThread, "Saving...", true, true);
            }
            if (playing) {
                this.aewe.ode(false);
            }
            return;
        }
        
        private void OnSaveProjectAsClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Nullable<bool> dialogOk = default(System.Nullable<bool>);
            string dialogFileName = default(string);
            bool playing = this.aewe.IsPlaying;
            this.aewe.__na283ba92fbd4bea1b36f4591();
            ProjectType FileType = this.aewe.Project.gka();
            if ((FileType == null)) {
                System.Console.Beep();
                return;
            }
            if (this.aewe.nwd()) {
                ExportRequest request = new ExportRequest();
                request.afgh = this;
                using (ExportWizard dialog = ExportWizard.abpd(FileType, "Save PiMocap Project File")) {
                    dialog.abpf(this.aewe.Project.gmb());
                    System.Nullable<bool> sfdResult = dialog.abpq(this);
                    string sfdFileName = dialog.abpe();
                    dialogOk = sfdResult;
                    dialogFileName = sfdFileName;
                }
                request.afgg = dialogFileName;
                if ((dialogOk == true)) {
                    BusyRunner.afju(new System.Action(request.afgi), "Saving...", true, true);
                    this.AddToRecentFiles(this.aewe.Project.ProjectPath);
                }
            }
            if (playing) {
                this.aewe.ode(false);
            }
            return;
        }
        
        private void OnNewLiveProjectClick(object sender, System.Windows.RoutedEventArgs e) {
            if (!this.ConfirmDiscardChanges()) {
                return;
            }
            this.aewe.nws(false);
            return;
        }
        
        private void OnLoadProjectSetupClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Nullable<bool> saveDialogResult = default(System.Nullable<bool>);
            string saveFileName = default(string);
            if (!this.ConfirmDiscardChanges()) {
                return;
            }
            using (FileDialog dialog = FileDialog.ezr(ExportFileTypes.abfq, "Save Project Setup File")) {
                System.Nullable<bool> sfdResult = dialog.ezy(this);
                string sfdFileName = dialog.ezs();
                saveDialogResult = sfdResult;
                saveFileName = sfdFileName;
            }
            if ((saveDialogResult == true)) {
                this.LoadProjectSetup(saveFileName);
            }
            return;
        }
    }
}
