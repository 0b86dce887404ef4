using System.Windows;

namespace App.Views
{
    public sealed partial class TextInputDialog : Window
    {
        public TextInputDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog with the given text and returns the edited text,
        /// or the original text if the dialog was not confirmed.
        /// </summary>
        public static string EditText(string text)
        {
            TextInputDialog dialog = new TextInputDialog();
            dialog.InputTextBox.Text = text;
            // ShowDialog returns true only when OnOkClick sets DialogResult; closing the window
            // yields false, so the original text comes back.
            bool? result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
                return dialog.InputTextBox.Text;
            return text;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Selecting everything lets typing replace the old value at once.
            InputTextBox.SelectAll();
            InputTextBox.Focus();
        }
    }
}
