using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Views {
    public sealed partial class WindowTitleSetter : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        public WindowTitleSetter() {
            InitializeComponent();
        }

        internal static bool Ask(System.Windows.Window owner, string message) {
            WindowTitleSetter dialog;
            dialog = new WindowTitleSetter();
            dialog.Owner = owner;
            dialog.messageText.Text = message;
            bool? result;
            result = dialog.ShowDialog();
            return result.GetValueOrDefault();
        }

        void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }
    }
}
