#pragma warning disable 108
#pragma warning disable 114
#pragma warning disable 1591
namespace Editor.Shortcuts {
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using zensaNix;
    
    public sealed class BiomechExportView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        private System.Windows.Window mainWindow;
        
        public PlotWindow CurrentPlotWindow;
        
        private zensaNix.ExpandersStateHelper expandersState;
        
        private System.DateTime processingStartTime;
        
        private bool togglingExpander;
        
        internal System.Windows.Controls.Expander ProfileExpander;
        
        internal System.Windows.Controls.ListView ProfileBonesList;
        
        internal System.Windows.Controls.CheckBox ProfileCheckBox;
        
        internal System.Windows.Controls.CheckBox ShowMarkersCheckBox;
        
        internal System.Windows.Controls.Slider ProfileSlider;
        
        private ExportOptionsControl firstExportOptions;
        
        private System.Windows.Controls.ContextMenu firstExportMenu;
        
        private ExportOptionsControl secondExportOptions;
        
        private System.Windows.Controls.ContextMenu secondExportMenu;
        
        private System.Windows.Controls.Expander bonesExpander;
        
        private System.Windows.Controls.ListView bonesList;
        
        internal System.Windows.Controls.Expander ExportDataExpander;
        
        internal System.Windows.Controls.CheckBox ExportDataCheckBox;
        
        internal System.Windows.Controls.CheckBox ExportColorCheckBox;
        
        internal System.Windows.Controls.CheckBox ExportMarkersCheckBox;
        
        internal System.Windows.Controls.Expander ExportSettingsExpander;
        
        internal System.Windows.Controls.CheckBox ExportAngleCheckBox;
        
        internal System.Windows.Controls.CheckBox ExportTimeCheckBox;
        
        internal System.Windows.Controls.CheckBox ExportOptionCheckBox;
        
        internal System.Windows.Controls.CheckBox ExportScaleCheckBox;
        
        internal System.Windows.Controls.CheckBox ExportFilterCheckBox;
        
        private bool contentLoaded;
        
        public BiomechExportView() {
            this.InitializeComponent();
            this.mainWindow = System.Windows.Application.Current.MainWindow;
            this.ShareNameScope(new System.Windows.Controls.ContextMenu[] {
                        this.firstExportMenu,
                        this.secondExportMenu});
            this.CurrentPlotWindow = null;
            this.expandersState = new zensaNix.ExpandersStateHelper();
            this.expandersState.Register(this.ProfileExpander, 0);
            this.expandersState.Register(this.bonesExpander, 1);
            this.expandersState.Register(this.ExportSettingsExpander, 1);
            this.expandersState.Register(this.ExportDataExpander, 1);
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnDataContextChanged);
        }
        
        public static readonly System.Windows.Input.RoutedCommand BonesExportCommand = new System.Windows.Input.RoutedCommand();
        
        public static readonly System.Windows.Input.RoutedCommand PointCloudExportCommand = new System.Windows.Input.RoutedCommand();
        
        public static readonly System.Windows.Input.RoutedCommand ProfileSaveCommand = new System.Windows.Input.RoutedCommand();
        
        public static readonly System.Windows.Input.RoutedCommand ProfileLoadCommand = new System.Windows.Input.RoutedCommand();
        
        public static readonly System.Windows.Input.RoutedCommand ClipExportCommand = new System.Windows.Input.RoutedCommand();
        
        private evveTix.Biomech.Editor.BiomechEditor GetEditor() {
            return this.DataContext as evveTix.Biomech.Editor.BiomechEditor;
        }
        
        private void ShareNameScope(System.Windows.Controls.ContextMenu[] menus) {
            foreach (System.Windows.Controls.ContextMenu menu in menus) {
                System.Windows.NameScope.SetNameScope(menu, System.Windows.NameScope.GetNameScope(this));
            }
        }
        
        private void OnSaveProfileClick(object sender, System.Windows.RoutedEventArgs e) {
            string suggestedName = this.GetEditor().SuggestFileNameForBiomechExport(((string)(null)));
            string fileName = null;
            bool? result = new bool?(false);
            this.StoreSettings();
            using (FileSaveDialog dialog = FileSaveDialog.wlp<cytaRia.FileType>(FileTypeRegistry.vys, ResourceStrings4.GetString(1082815661))) {
                dialog.wlr(FileTypeRegistry.vyq.SetExtension(suggestedName + ResourceStrings4.GetString(1082879326)));
                result = dialog.wmc(this.mainWindow);
                fileName = dialog.wlq();
            }
            if (((result ?? false) && (result != null))) {
                this.GetEditor().SaveAsXml(fileName);
            }
        }
        
        internal void LoadProfileSafely(string fileName) {
            try {
                evveTix.Biomech.Editor.BiomechEditor editor = this.GetEditor();
                editor.LoadProfile(fileName);
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(this.mainWindow, string.Format(ResourceStrings4.GetString(1082815523), fileName, ex.Message), ResourceStrings4.GetString(1082805239), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }
        
        private void RefreshPlotWindow() {
            if ((this.CurrentPlotWindow != null)) {
                this.CurrentPlotWindow.yvp();
            }
        }
        
        private void OnPointCloudExportExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            evveTix.Biomech.Editor.BiomechEditor editor = this.GetEditor();
            this.ExportClip(null, editor.PointCloudExportFormat, true);
        }
        
        private void OnPointCloudExportAltExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            evveTix.Biomech.Editor.BiomechEditor editor = this.GetEditor();
            this.ExportClip(null, editor.PointCloudExportFormat, false);
        }
        
        protected void BeginProcessing(EditorSession session) {
            this.processingStartTime = System.DateTime.Now;
            session.ProcessingProgress.Show(false, string.Empty);
            session.Scene.rfq();
        }
        
        protected void EndProcessing(EditorSession session) {
            session.ProcessingProgress.Hide(false);
            session.Scene.rfq();
        }
        
        private void ReportProgress(EditorSession session, float percent) {
            if ((((int)(percent)) % 3) == 0) {
                session.Scene.rfq();
            }
            PerformanceMonitor.nvy();
            session.ProcessingProgress.ElapsedTime = System.DateTime.Now - this.processingStartTime;
            if ((percent > 0)) {
                zensaNix.ProcessingProgressBar.ProcessingProgressBarViewModel progress = session.ProcessingProgress;
                System.TimeSpan elapsed = session.ProcessingProgress.ElapsedTime;
                progress.RemainingTime = new System.Nullable<System.TimeSpan>(new System.TimeSpan(((long)(((elapsed.Ticks * (100f - percent)) 
                                / percent)))));
            }
            session.ProcessingProgress.Progress = (percent / 100f);
        }
        
        private void OnExportMatExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.ExportBones(ExportFormat.Mat);
        }
        
        private void ExportBones(ExportFormat format) {
            object[] args = new object[] {
                    this,
                    format};
            ExportServices.euj().pzd(ExportServices.euk(), "&0@4.SXlCF", args);
        }
        
        private void OnExportBonesDataToFile(object sender, ExportRequestArgs e) {
            object[] args = new object[] {
                    this,
                    sender,
                    e};
            ExportServices.euj().pzd(ExportServices.euk(), "XV7(kSXlCF", args);
        }
        
        private void OnExportCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            object[] args = new object[] {
                    this,
                    sender,
                    e};
            ExportServices.euj().pzd(ExportServices.euk(), "C`Sn4SXlCF", args);
        }
        
        private void OnExportBonesDataToClipboard(object sender, System.EventArgs e) {
            object[] args = new object[] {
                    this,
                    sender,
                    e};
            ExportServices.euj().pzd(ExportServices.euk(), "/JskESXlCF", args);
        }
        
        private void ExportClip(evveTix.CharacterAnimation.TimelineClip clip, ClipExportContainer.dje_qAC3GYQCXUMS696WV786L2MYEY2_ejd format, bool flag) {
            object[] args = new object[] {
                    this,
                    clip,
                    format,
                    flag};
            ExportServices.euj().pzd(ExportServices.euk(), "Nsh>ESXlCF", args);
        }
        
        private void StoreSettings() {
            try {
                this.GetEditor().StoreToRegistry();
            } catch (System.Exception) {
            }
        }
        
        private void RestoreSettings() {
            try {
                this.GetEditor().RestoreFromRegistry();
                this.RefreshPlotWindow();
            } catch (System.Exception) {
            }
        }
        
        private void OnExportButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            object[] args = new object[] {
                    this,
                    sender,
                    e};
            ExportServices.euj().pzd(ExportServices.euk(), "Uu@]1SXlCF", args);
        }
        
        private void OnPlotData(object sender, System.EventArgs e) {
            if (System.Diagnostics.Debugger.IsAttached) {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            PlotSettings settings = this.GetEditor().PlotWinSettings.jvw();
            this.StoreSettings();
            BoneMetricValue[] values = this.GetEditor().GetBonesMetricValues(false);
            if ((values != null)) {
                if ((this.CurrentPlotWindow != null)) {
                    if ((this.CurrentPlotWindow.WindowState == System.Windows.WindowState.Minimized)) {
                        this.CurrentPlotWindow.WindowState = System.Windows.WindowState.Normal;
                    }
                    if ((this.CurrentPlotWindow.yvs(values) == false)) {
                        MessageDialogs.jza(System.Windows.Application.Current.MainWindow, ResourceStrings4.GetString(1082805077), ResourceStrings4.GetString(1082805069));
                    }
                }
                else {
                    this.CurrentPlotWindow = PlotWindow.yvr(values, this.GetEditor());
                    if ((this.CurrentPlotWindow != null)) {
                        this.CurrentPlotWindow.Owner = this.mainWindow;
                        this.CurrentPlotWindow.Closed += new System.EventHandler(this.OnPlotWindowClosed);
                        settings.jvx(this.CurrentPlotWindow);
                        this.CurrentPlotWindow.Show();
                    }
                    else {
                        MessageDialogs.jza(System.Windows.Application.Current.MainWindow, ResourceStrings4.GetString(1082805077), ResourceStrings4.GetString(1082805069));
                        return;
                    }
                }
                this.CurrentPlotWindow.yvi.ShowFrameTracker(this.GetEditor().MocapContext.CurrentFrame);
            }
        }
        
        private void OnPlotWindowClosed(object sender, System.EventArgs e) {
            ((System.Windows.Window)(sender)).Closed -= new System.EventHandler(this.OnPlotWindowClosed);
            this.CurrentPlotWindow = null;
        }
        
        public void RefreshView() {
            if ((this.GetEditor() == null)) {
                return;
            }
            if ((this.CurrentPlotWindow != null)) {
                this.CurrentPlotWindow.Close();
                this.CurrentPlotWindow = null;
            }
            this.ProfileExpander.Visibility = (this.GetEditor().DepthDataAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            evveTix.Biomech.Editor.BiomechEditor editor = this.GetEditor();
            editor.LoadBonesExportMap();
            evveTix.Biomech.Editor.BiomechEditor depthEditor = this.GetEditor();
            depthEditor.ResetDepthCameraExportMap();
            this.RestoreSettings();
        }
        
        public void SelectBoneInList(evveTix.CharacterAnimation.Bone3D bone) {
            if (((this.bonesList == null) 
                        || ((this.bonesList.Items == null) || (bone == null)))) {
                return;
            }
            System.Collections.IEnumerator enumerator = ((System.Collections.IEnumerable)(this.bonesList.Items)).GetEnumerator();
            try {
                for (; enumerator.MoveNext(); ) {
                    evveTix.Biomech.Editor.BonesExportProfileItem item = ((evveTix.Biomech.Editor.BonesExportProfileItem)(enumerator.Current));
                    if ((item.Bone == bone)) {
                        this.bonesList.SelectedItem = item;
                        this.bonesList.ScrollIntoView(item);
                        break;
                    }
                }
            }
            finally {
                System.IDisposable disposable = (enumerator as System.IDisposable);
                if ((disposable != null)) {
                    disposable.Dispose();
                }
            }
        }
        
        private void OnExpanderToggled(object sender, System.Windows.RoutedEventArgs e) {
            if (this.togglingExpander) {
                return;
            }
            System.Windows.Controls.Expander expander = ((System.Windows.Controls.Expander)(sender));
            this.togglingExpander = true;
            this.expandersState.ToggleExpander(expander);
            this.togglingExpander = false;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(1082805030), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateDelegateForHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 2:
                System.Windows.Input.CommandBinding binding2 = ((System.Windows.Input.CommandBinding)(target));
                binding2.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnPointCloudExportAltExecuted);
                return;
            case 3:
                System.Windows.Input.CommandBinding binding3 = ((System.Windows.Input.CommandBinding)(target));
                binding3.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnPointCloudExportExecuted);
                return;
            case 4:
                System.Windows.Input.CommandBinding binding4 = ((System.Windows.Input.CommandBinding)(target));
                binding4.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(delegate (object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
                        this.ExportBones(ExportFormat.Tsv);
                    });
                return;
            case 5:
                System.Windows.Input.CommandBinding binding5 = ((System.Windows.Input.CommandBinding)(target));
                binding5.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnExportCommandExecuted);
                return;
            case 6:
                System.Windows.Input.CommandBinding binding6 = ((System.Windows.Input.CommandBinding)(target));
                binding6.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OnExportMatExecuted);
                return;
            case 7:
                System.Windows.Controls.Button loadButton = ((System.Windows.Controls.Button)(target));
                loadButton.Click += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs e) {
                        bool? result = default(bool?);
                        string fileName = default(string);
                        using (FileOpenDialog dialog = FileOpenDialog.ljd<cytaRia.FileType>(FileTypeRegistry.vys, ResourceStrings4.GetString(1082815588))) {
                            result = dialog.ljk(this.mainWindow);
                            fileName = dialog.lje();
                        }
                        if (((result ?? false) && (result != null))) {
                            this.LoadProfileSafely(fileName);
                        }
                    });
                return;
            case 8:
                System.Windows.Controls.Button saveButton = ((System.Windows.Controls.Button)(target));
                saveButton.Click += new System.Windows.RoutedEventHandler(this.OnSaveProfileClick);
                return;
            case 9:
                this.ProfileExpander = ((System.Windows.Controls.Expander)(target));
                this.ProfileExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                this.ProfileExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                return;
            case 10:
                this.ProfileBonesList = ((System.Windows.Controls.ListView)(target));
                return;
            case 11:
                this.ProfileCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 12:
                this.ShowMarkersCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 13:
                this.ProfileSlider = ((System.Windows.Controls.Slider)(target));
                return;
            case 14:
                this.firstExportOptions = ((ExportOptionsControl)(target));
                return;
            case 15:
                this.firstExportMenu = ((System.Windows.Controls.ContextMenu)(target));
                return;
            case 16:
                System.Windows.Controls.Button exportButton = ((System.Windows.Controls.Button)(target));
                exportButton.Click += new System.Windows.RoutedEventHandler(this.OnExportButtonClick);
                return;
            case 17:
                this.secondExportOptions = ((ExportOptionsControl)(target));
                return;
            case 18:
                this.secondExportMenu = ((System.Windows.Controls.ContextMenu)(target));
                return;
            case 19:
                this.bonesExpander = ((System.Windows.Controls.Expander)(target));
                this.bonesExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                this.bonesExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                return;
            case 20:
                this.bonesList = ((System.Windows.Controls.ListView)(target));
                this.bonesList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(delegate (object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
                        if ((this.IsVisible == false)) {
                            return;
                        }
                        evveTix.Biomech.Editor.BonesExportProfileItem item = this.bonesList.SelectedItem as evveTix.Biomech.Editor.BonesExportProfileItem;
                        if ((item != null)) {
                            EditorSession session = this.GetEditor().MocapContext;
                            session.Scene.SelectedBone = item.Bone;
                        }
                    });
                return;
            case 21:
                System.Windows.Controls.CheckBox checkAllBox = ((System.Windows.Controls.CheckBox)(target));
                checkAllBox.Click += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs e) {
                        System.Windows.Controls.CheckBox checkBox = ((System.Windows.Controls.CheckBox)(sender));
                        this.GetEditor().ToggleCheckAllBones(((bool)(checkBox.IsChecked ?? false)));
                    });
                return;
            case 22:
                this.ExportDataExpander = ((System.Windows.Controls.Expander)(target));
                this.ExportDataExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                this.ExportDataExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                return;
            case 23:
                this.ExportDataCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 24:
                this.ExportColorCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 25:
                this.ExportMarkersCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 26:
                this.ExportSettingsExpander = ((System.Windows.Controls.Expander)(target));
                this.ExportSettingsExpander.Expanded += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                this.ExportSettingsExpander.Collapsed += new System.Windows.RoutedEventHandler(this.OnExpanderToggled);
                return;
            case 27:
                this.ExportAngleCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 28:
                this.ExportTimeCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 29:
                this.ExportOptionCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 30:
                this.ExportScaleCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 31:
                this.ExportFilterCheckBox = ((System.Windows.Controls.CheckBox)(target));
                return;
            }
            this.contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                System.Windows.Controls.Primitives.ToggleButton expandButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                expandButton.Click += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs e) {
                        System.Windows.Controls.Primitives.ToggleButton button = ((System.Windows.Controls.Primitives.ToggleButton)(sender));
                        evveTix.CharacterAnimation.Bone3D bone = ((evveTix.CharacterAnimation.Bone3D)(button.Tag));
                        string boneName = bone.Name;
                        this.GetEditor().ExpandBoneButtonStateChanged(boneName.Trim());
                    });
                break;
            }
        }
        
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            evveTix.Biomech.Editor.BiomechEditor editor = this.DataContext as evveTix.Biomech.Editor.BiomechEditor;
            if ((editor != null)) {
                editor.PlotDataEvent += new System.EventHandler(this.OnPlotData);
                editor.ProfileLoadedEvent += new System.EventHandler(delegate (object loadedSender, System.EventArgs loadedArgs) {
                        if (((this.CurrentPlotWindow != null) 
                                    && (this.GetEditor().PlotWinSettings.jvm() != 0))) {
                            this.GetEditor().PlotWinSettings.jvx(this.CurrentPlotWindow);
                        }
                        this.RefreshPlotWindow();
                        this.StoreSettings();
                    });
                editor.ExportBonesDataToClipboardEvent += new System.EventHandler(this.OnExportBonesDataToClipboard);
                editor.ExportBonesDataToFileEvent += new System.EventHandler<ExportRequestArgs>(this.OnExportBonesDataToFile);
                return;
            }
        }
        
        private void ReportExportProgress(float percent) {
            this.ReportProgress(this.GetEditor().MocapContext, percent);
        }
        
        private void ReportProcessingProgress(float percent) {
            this.ReportProgress(this.GetEditor().MocapContext, percent);
        }
    }
}
#pragma warning restore 1591
