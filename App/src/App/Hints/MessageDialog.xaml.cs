/*
 * Shows a modal message window over the given owner and reports whether the user dismissed it with
 * OK.
 */
namespace App.Hints {

/// <summary>
/// Interaction logic for MessageDialog.xaml
/// </summary>
public sealed partial class MessageDialog : System.Windows.Window {

    internal static bool ShowMessage(System.Windows.Window owner, string message) {
        MessageDialog dialog = new MessageDialog();
        dialog.Owner = owner;
        dialog.MessageText.Text = message;
        // ShowDialog returns true only after OnOkClick sets DialogResult; any other close yields
        // false.
        return dialog.ShowDialog() == true;
    }

    void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
        DialogResult = true;
        Close();
    }
}
}
