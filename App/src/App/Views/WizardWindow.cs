namespace App.Views
{
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    public sealed class WizardWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private IHostedContent currentPage;
        
        private readonly System.Collections.Generic.Stack<IHostedContent> pageHistory = new System.Collections.Generic.Stack<IHostedContent>();
        
        private System.Windows.Controls.TextBlock HeaderText;
        
        private System.Windows.Controls.Grid ContentGrid;
        
        private System.Windows.Controls.UserControl PageHost;
        
        private System.Windows.Controls.Button BackButton;
        
        private System.Windows.Controls.Button NextButton;
        
        private bool contentLoaded;
        
        private ActorEditorModel session;
        
        public WizardWindow() {
            this.InitializeComponent();
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(delegate(object sender, System.Windows.Input.KeyEventArgs e) {
                        if ((e.Key == System.Windows.Input.Key.Escape)) {
                            this.OnBackClick(this, e);
                        }
                    });
        }
        
        internal WizardWindow(string videoFile, evveTix.Video.VideoLayout layout, MediaSource mediaSource, int actorCount, evveTix.CharacterAnimation.ActorAppearance appearance, ActorCatalog actorCatalog, MruListStore<dorvoVio.MruList.MruListEntry> recentFiles) : 
                this() {
            this.SetSession(new ActorEditorModel(videoFile, layout, mediaSource, actorCount, appearance, actorCatalog, recentFiles));
            this.Title += string.Format(StringTable.pxg(1110999628), System.IO.Path.GetFileName(videoFile));
            this.SetupPages(layout);
        }
        
        private void SetupPages(evveTix.Video.VideoLayout layout) {
            object[] arguments = new object[2];
            arguments[0] = this;
            arguments[1] = layout;
            ObjectInvoker invoker = ResourceLocator.oam();
            System.IO.Stream stream = ResourceLocator.oan();
            invoker.hsx(stream, "AnqDL#6tJ=", arguments);
        }
        
        internal ActorEditorModel GetSession() {
            return this.session;
        }
        
        private void SetSession(ActorEditorModel value) {
            this.session = value;
        }
        
        private void OnNextClick(object sender, System.Windows.RoutedEventArgs e) {
            if (this.GetCurrentPage().__n97cc54bf7b46dbf5db2e9f65()) {
                this.DialogResult = true;
                this.Close();
            }
            else {
                try {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    this.ShowPage(this.GetCurrentPage().__ne4d4508e6812d7a2d632d141(), false);
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                catch (System.Exception ex) {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    DialogService.xxi(this, StringTable.pxg(1111070016), cytaRia.ExceptionExtensions.UnwrapOne(ex).Message);
                }
            }
        }
        
        private void OnBackClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.pageHistory.Count == 0)) {
                this.DialogResult = false;
                this.Close();
            }
            else {
                IHostedContent previousPage = this.pageHistory.Pop();
                if ((previousPage == this.GetCurrentPage())) {
                    this.GetCurrentPage().__n48fe55c6d2832e839afaff60();
                    this.UpdateView();
                }
                else {
                    this.ShowPage(previousPage, true);
                }
            }
        }
        
        private IHostedContent GetCurrentPage() {
            return this.currentPage;
        }
        
        private void ShowPage(IHostedContent page, bool isGoingBack) {
            if ((page == null)) {
                System.Console.Beep();
            }
            else {
                if ((this.currentPage != null)) {
                    this.currentPage.__n4bdb2824e88b2317527df9c3(new System.EventHandler(this.OnPageStateChanged));
                    this.currentPage.__nc6c49f9c547b4bce343ad5c4(new System.EventHandler(this.OnPageFinishChanged));
                    if ((isGoingBack == false)) {
                        this.pageHistory.Push(this.currentPage);
                    }
                }
                this.currentPage = page;
                this.currentPage.__n3c12ee12bd11846a5b658019(new System.EventHandler(this.OnPageStateChanged));
                this.currentPage.__n9ab7ed1f5b14561b502bacc2(new System.EventHandler(this.OnPageFinishChanged));
                this.UpdateView();
            }
        }
        
        private void UpdateView() {
            this.BackButton.Content = ((this.pageHistory.Count == 0) 
                        ? StringTable.pxg(1111078002) : StringTable.pxg(1110999641));
            this.PageHost.Content = this.currentPage;
            this.NextButton.IsEnabled = this.currentPage.__n2b81e47eba8416533a741b20();
            this.OnPageFinishChanged(null, System.EventArgs.Empty);
            this.currentPage.__nbe09f361c25be0913bff77eb();
            this.HeaderText.Text = this.currentPage.__n015354fe97a18c83360a298f();
        }
        
        private void OnPageStateChanged(object sender, System.EventArgs e) {
            this.NextButton.IsEnabled = this.GetCurrentPage().__n2b81e47eba8416533a741b20();
        }
        
        private void OnPageFinishChanged(object sender, System.EventArgs e) {
            this.NextButton.Content = ((this.currentPage.__n97cc54bf7b46dbf5db2e9f65()) 
                        ? StringTable.pxg(1110999590) : StringTable.pxg(1111086672));
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringTable.pxg(1110999603), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.HeaderText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 2:
                    this.ContentGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.PageHost = ((System.Windows.Controls.UserControl)(target));
                    return;
                case 4:
                    this.BackButton = ((System.Windows.Controls.Button)(target));
                    this.BackButton.Click += new System.Windows.RoutedEventHandler(this.OnBackClick);
                    return;
                case 5:
                    this.NextButton = ((System.Windows.Controls.Button)(target));
                    this.NextButton.Click += new System.Windows.RoutedEventHandler(this.OnNextClick);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
