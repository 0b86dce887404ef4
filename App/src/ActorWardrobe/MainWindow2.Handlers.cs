namespace ActorWardrobe {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    internal sealed partial class MainWindow2 : BaseWindow, global::System.Windows.Markup.IComponentConnector {

        private void DisposeContext() { 
            if (this.mocapContext != null) {
                this.mocapContext.ClearUndoHistory();
            }
        }
        
        private void OnPlaceholderClick(object sender, System.Windows.RoutedEventArgs e) {
        }

        private void RestorePreviewColumnWidth() {
            int column = System.Windows.Controls.Grid.GetColumn(adll);
            var grid = (System.Windows.Controls.Grid)this.adll.Parent;
            System.Windows.GridLength currentWidth = grid.ColumnDefinitions[column].Width;
            int defaultWidth = (int)currentWidth.Value;
            grid.ColumnDefinitions[column].Width = new System.Windows.GridLength((double)cytaRia.RegistryHelper.RestoreInt32Value(StringLookup.cpr(-2113620630), defaultWidth));
        }

        private void SavePreviewColumnWidth(object sender, System.EventArgs e) {
            if (this.adll != null) {
                int column = System.Windows.Controls.Grid.GetColumn(adll);
                var grid = this.adll.Parent as System.Windows.Controls.Grid;
                if (grid != null && grid.ColumnDefinitions != null && grid.ColumnDefinitions.Count > column) {
                    cytaRia.RegistryHelper.StoreValueForCurrentUser(StringLookup.cpr(-2113620630), (int)grid.ColumnDefinitions[column].ActualWidth);
                }
            }
        }

        private void OnPreviewSizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            if (e.WidthChanged == true)
            {
                var arr = sender as System.Windows.Controls.Grid;
                var column = arr.ColumnDefinitions[1];
                double minWidth = arr.ColumnDefinitions[1].MinWidth;
                System.Windows.Size newSize = e.NewSize;
                column.MaxWidth = Math.Max(minWidth, newSize.Width / 2);
            }
        }
        
        private void OnDiagnosticsRequested(object sender, System.Windows.RoutedEventArgs e) {
            object[] the_args = new Object[] { this, sender, e };
            ScriptHost host = ScriptResources.kke();
            System.IO.Stream script = ScriptResources.kkf();
            host.dcs(script, "T*;!bUnsrd", the_args);
        }
        
        private void SyncRecentFiles() {
            zensaNix.WindowsRecentFilesList.Sync(recentFiles.swv());
        }
        
        private void OnSecondaryClick(object sender, System.Windows.RoutedEventArgs e) {
        }
        
        private void OnMatchCameraResolutionClick(object sender, System.Windows.RoutedEventArgs e) {
            evveTix.Optics.Camera camera = mocapContext.Project.mum() != null && mocapContext.Project.mum()[0] != null ? mocapContext.Project.mum()[0] : mocapContext.Project.muk()[0];
            ResizeToResolution(camera.ResolutionWidth, camera.ResolutionHeight);
        }
        
        private void OnResize720pClick(object sender, System.Windows.RoutedEventArgs e) {
            ResizeToResolution(1280, 720);
        }
        
        private void OnResize1080pClick(object sender, System.Windows.RoutedEventArgs e) {
            ResizeToResolution(1920, 1080);
        }
        
        private void ResizeToResolution(int newWidth, int newHeight) {
            var curentColumn = adli;
            var curentLine = PreviewRow;
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            this.UpdateLayout();
            this.Width += newWidth - curentColumn.ActualWidth;
            this.Height += newHeight - curentLine.ActualHeight;
            this.ResizeMode = System.Windows.ResizeMode.CanResize;
            this.UpdateLayout();
            this.Width += newWidth - curentColumn.ActualWidth;
            this.Height += newHeight - curentLine.ActualHeight;
            this.ResizeMode = System.Windows.ResizeMode.CanResize;
            this.UpdateLayout();
        }
        
        private void PopulateCheckMenu<T>(System.Windows.Controls.MenuItem menu, System.Collections.Generic.IEnumerable<(T State, string Caption)> items, System.Func<T, bool> isChecked, System.Action<T> apply, bool append) {
            var holder = new ActionHolder<T>();
            holder.adwa = apply;
            if (!append) menu.Items.Clear();
            foreach (var item in items) {
                var args = new ActionBinding<T>();
                args.holder = holder;
                args.adwi = item.State;
                var iitem = new System.Windows.Controls.MenuItem { Header = item.Caption, IsCheckable = true, IsChecked = isChecked(args.adwi)};
                iitem.Click += args.Handle;
                menu.Items.Add(iitem);
            }
        }
        
        private void PopulateRadioMenu<T>(System.Windows.Controls.MenuItem menu, System.Collections.Generic.IEnumerable<(T State, string Caption)> items, T current, System.Action<T> apply, bool append) {
            var matcher = new ValueMatcher<T>();
            matcher.Value = current;
            this.PopulateCheckMenu<T>(menu, items, new System.Func<T, bool>(matcher.MatchesValue), apply, append);
        }
        
        private void BuildSkeletonMenus(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.MenuItem menu = (System.Windows.Controls.MenuItem)sender;
            this.PopulateRadioMenu<MocapScene.SkeletonDisplayMode>(menu, new (MocapScene.SkeletonDisplayMode, string)[] { (MocapScene.SkeletonDisplayMode.None, StringLookup.cpr(-2113620611)), (MocapScene.SkeletonDisplayMode.Selected, StringLookup.cpr(-2113620666)), (MocapScene.SkeletonDisplayMode.All, StringLookup.cpr(-2113620645)) }, mocapContext.ShowSkeletonData, new System.Action<MocapScene.SkeletonDisplayMode>(SetShowSkeletonData), false);
            menu.Items.Add(new System.Windows.Controls.Separator());
            this.PopulateRadioMenu<SceneModel.SkeletonColorScheme>(menu, new (SceneModel.SkeletonColorScheme, string)[] { (SceneModel.SkeletonColorScheme.Default, StringLookup.cpr(-2113620822)), (SceneModel.SkeletonColorScheme.Contrast, StringLookup.cpr(-2113620862)) }, mocapContext.SkeletonColor, new System.Action<SceneModel.SkeletonColorScheme>(SetSkeletonColor), true);
        }
        
        private void BuildResidualsMenu(object sender, System.Windows.RoutedEventArgs e) {
            this.PopulateRadioMenu<SceneModel.ResidualsDisplayMode>((System.Windows.Controls.MenuItem)(sender), new (SceneModel.ResidualsDisplayMode, string)[] { (SceneModel.ResidualsDisplayMode.None, StringLookup.cpr(-2113620611)), (SceneModel.ResidualsDisplayMode.Selected, StringLookup.cpr(-2113620840)), (SceneModel.ResidualsDisplayMode.All, StringLookup.cpr(-2113538272)) }, mocapContext.Scene.ShowResiduals, delegate(SceneModel.ResidualsDisplayMode mode) {
                mocapContext.Scene.ShowResiduals = mode;
            }, false);
        }

        private void OnRefreshClick(object sender, System.Windows.RoutedEventArgs e) {
            RunActionTwelve();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.admm) {
                return;
            }
            this.admm = true;
            System.Uri resourceLocater = new System.Uri(StringLookup.cpr(-2113620758), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandlerDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
