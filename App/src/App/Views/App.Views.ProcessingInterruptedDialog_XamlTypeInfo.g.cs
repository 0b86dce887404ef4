namespace App.Views {
    /// <summary>
    /// MessageDialog : System.Windows.Window, 
    ///  System.Windows.Markup.IComponentConnector
    /// </summary>
    public sealed class MessageDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #region Fields
        internal System.Windows.Controls.TextBlock messageText;
        
        internal System.Windows.Controls.Button okButton;

        bool _contentLoaded;
        
        #endregion

        MessageDialog() {
            this.InitializeComponent();
        }

        internal static void ShowPrompt(TimedProcess process, string message) {
            MessageDialog dialog = CreateDialog(message);
            System.EventHandler<FramesPerSecondEventArgs> onTicked = (sender, args) =>
                {
                    dialog.Close();
                };
            process.AddTicked(onTicked);
            process.Flush();
            dialog.ShowDialog();
            if ((!process.IsPaused())) {
                process.Stop();
            }
        }

        internal static void ShowPrompt(DispatcherBase dispatcher, string message) {
            MessageDialog dialog = CreateDialog(message);
            bool completed = false;
            System.EventHandler onCompleted = (sender, args) =>
                {
                    completed = true;
                    dialog.Close();
                };
            dispatcher.AddHandler(onCompleted);
            dispatcher.Execute();
            dialog.ShowDialog();
            if ((!completed)) {
                dispatcher.Stop();
            }
        }

        internal static void ShowPrompt(SceneJobQueue queue, string message) {
            MessageDialog dialog = CreateDialog(message);
            bool completed = false;
            System.EventHandler onCompleted = (sender, args) =>
                {
                    completed = true;
                    dialog.Close();
                };
            queue.AddCompleted(onCompleted);
            queue.Start();
            dialog.ShowDialog();
            if ((!completed)) {
                queue.Cancel();
            }
        }

        private static MessageDialog CreateDialog(string message) {
            System.Windows.Window owner = System.Windows.Application.Current.MainWindow;
            MessageDialog result = new MessageDialog() { Owner = owner };
            if ((!string.IsNullOrEmpty(message))) {
                result.messageText.Text = message;
            }
            return result;
        }

        protected override void OnClosed(System.EventArgs e) {
            base.OnClosed(e);
            if ((this.Owner != null)) {
                this.Owner.Focus();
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
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(-194529274), System.UriKind.Relative);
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
            this.messageText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.okButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
