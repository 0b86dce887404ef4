using System;
using System.Windows;
using System.Windows.Markup;

namespace ActorSetupWizard {
    public sealed class ConfirmDialog : Window, IComponentConnector {
        internal System.Windows.Controls.TextBlock titleLabel;
        internal System.Windows.Controls.Image iconImage;
        internal System.Windows.Controls.TextBlock messageLabel;
        internal System.Windows.Controls.Button okButton;
        internal System.Windows.Controls.Button cancelButton;
        private bool _contentLoaded;

        public ConfirmDialog() {
            InitializeComponent();
        }

        internal static bool Show(Window window, string message) {
            bool? num = new ConfirmDialog {Owner = window, messageLabel = {Text = message}}.ShowDialog();
            bool result = num.GetValueOrDefault() == true && num.HasValue;

            return result;
        }

        private void OnOkClick(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }

            _contentLoaded = true;

            Uri resourceLocater = new Uri(ResourceStrings4.GetString(-1721253429), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    titleLabel = (System.Windows.Controls.TextBlock) target;
                    break;
                case 2:
                    iconImage = (System.Windows.Controls.Image) target;
                    break;
                case 3:
                    messageLabel = (System.Windows.Controls.TextBlock) target;
                    break;
                case 4:
                    okButton = (System.Windows.Controls.Button) target;
                    okButton.Click += OnOkClick;
                    break;
                case 5:
                    cancelButton = (System.Windows.Controls.Button) target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
