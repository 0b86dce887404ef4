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
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.TextFormatting;
    
    
    public sealed class ConfirmationDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.TextBlock TitleText;
        
        internal System.Windows.Controls.Image IconImage;
        
        internal System.Windows.Controls.TextBlock MessageText;
        
        internal System.Windows.Controls.Button OkButton;
        
        internal System.Windows.Controls.Button CancelButton;
        
        private bool contentLoaded;
        
        public ConfirmationDialog() {
            this.InitializeComponent();
        }
        
        internal static bool ShowMessage(System.Windows.Window owner, string message) {
            ConfirmationDialog dialog = new ConfirmationDialog();
            dialog.Owner = owner;
            dialog.MessageText.Text = message;
            System.Nullable<bool> result = dialog.ShowDialog();
            return (result.GetValueOrDefault() && result.HasValue);
        }
        
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings4.GetString(1111070419), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.TitleText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 2:
                    this.IconImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 3:
                    this.MessageText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 4:
                    this.OkButton = ((System.Windows.Controls.Button)(target));
                    this.OkButton.Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
                    return;
                case 5:
                    this.CancelButton = ((System.Windows.Controls.Button)(target));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
