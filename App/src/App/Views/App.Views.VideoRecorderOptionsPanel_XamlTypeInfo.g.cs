namespace App.Views {
    /// <summary>
    /// VideoRecorderOptionsPanel
    /// </summary>
    public sealed class VideoRecorderOptionsPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        bool _contentLoaded;
        
        public VideoRecorderOptionsPanel() {
            this.InitializeComponent();
        }
        
        private void OnHideClick(object sender, System.Windows.RoutedEventArgs e) {
            MessageViewModel viewModel = default(MessageViewModel);
            MessageViewModel dataContext = (this.DataContext as MessageViewModel);
            viewModel = (dataContext);
            if ((viewModel != null)) {
                viewModel.Hide();
            }
            else {
                System.Console.Beep();
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-194591811), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {

            switch (connectionId)
            {
            case 1:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnHideClick);
            return;
            
            }
            this._contentLoaded = true;
        }
    }
}
