/*
 * Shows a modal dialog preloaded with a string. Edit returns the edited text only when the dialog
 * closes with OK, where OnOkClick sets DialogResult to true; otherwise it returns the original
 * text unchanged.
 */
namespace App.Views {
    public sealed partial class DescriptionFormatter : System.Windows.Window {
        public DescriptionFormatter() {
            InitializeComponent();
        }
        
        public static string Edit(string text) {
            DescriptionFormatter dialog = new DescriptionFormatter();
            dialog.valueTextBox.Text = text;
            if (dialog.ShowDialog() == true) {
                return dialog.valueTextBox.Text;
            }
            return text;
        }

        /// <summary>
        /// Selecting all before focusing lets the first keystroke replace the whole preloaded text.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            valueTextBox.SelectAll();
            valueTextBox.Focus();
        }

        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            DialogResult = true;
        }
    }
}
