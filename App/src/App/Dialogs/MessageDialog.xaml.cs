/*
 * Shows a modal message window laid over the main window while an overlay or loading indicator is
 * driven around it. Each method sizes the dialog to the main window and registers a callback that
 * closes it. It then calls one further method on the overlay or indicator and blocks in
 * ShowDialog. After the dialog returns, it calls a second method unless the close came from the
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Dialogs
{
    public sealed partial class MessageDialog : Window
    {
        internal static void ShowMessage(ProgressOverlay overlay, string message)
        {
            // Application.Current.MainWindow must exist, and copying its position and size makes
            // the dialog cover it exactly.
            MessageDialog dialog = new MessageDialog() { Owner = Application.Current.MainWindow, Left = Application.Current.MainWindow.Left, Width = Application.Current.MainWindow.ActualWidth, Top = Application.Current.MainWindow.Top, Height = Application.Current.MainWindow.ActualHeight };

            if (!string.IsNullOrEmpty(message))
                dialog.MessageText.Text = message;

            // The close callback is registered before ShowDialog blocks, since nothing after
            // ShowDialog runs until the dialog has closed.
            overlay.ere(delegate (object sender, EventArgs e) { dialog.Close(); });
            overlay.__n7b3f4d158c55f9eacdc740ee();
            dialog.ShowDialog();
            // Whether the follow-up call runs is decided by the overlay's own erg result, not by a
            // local flag.
            if (!overlay.erg()) overlay.__n4f9d385db7c848c4dbc447cb();
        }

        internal static void ShowBusyMessage(LoadingIndicator indicator, string message)
        {
            MessageDialog dialog = new MessageDialog() { Owner = Application.Current.MainWindow, Left = Application.Current.MainWindow.Left, Width = Application.Current.MainWindow.ActualWidth, Top = Application.Current.MainWindow.Top, Height = Application.Current.MainWindow.ActualHeight };

            if (!string.IsNullOrEmpty(message))
                dialog.MessageText.Text = message;

            // Set only by the callback, this flag separates a close driven by the indicator from
            // one made by the user.
            bool closed = false;
            indicator.dkk(delegate (object sender, EventArgs e) { closed = true; dialog.Close(); });
            indicator.__n3ad7d985660f3ab80b10a4c1();
            dialog.ShowDialog();
            if (!closed) indicator.__nd40e73a2d1794b99ab7ade80();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focusing the confirm button lets the keyboard dismiss the dialog at once.
            ConfirmButton.Focus();
        }
    }
}
