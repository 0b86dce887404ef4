/*
 * Modal prompt that returns the edited text only when the user confirms, and otherwise returns the
 * given default.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed partial class TextInputDialog : Window
    {
        public static string Show(string defaultInput)
        {
            TextInputDialog window = new TextInputDialog();
            window.inputString.Text = defaultInput;
            var result = window.ShowDialog();
            // ShowDialog returns false or null when the dialog is cancelled or closed, and in both
            // cases the default is returned.
            if (result.HasValue && result.Value)
                return window.inputString.Text;
            else
                return defaultInput;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Selecting all the text lets typing replace the default at once.
            inputString.SelectAll();
            inputString.Focus();
        }
    }
}
