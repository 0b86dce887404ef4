/*
 * Modal message window that covers the main window and pauses a step while it is open. Each entry
 * point registers a close-request handler that closes the dialog, disables the step, blocks in
 * ShowDialog, and then decides whether to resume.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Timeline
{
    public sealed partial class MessageDialog : Window
    {
        internal static void ShowMessage(Studio studio, string message)
        {
            MessageDialog w = new MessageDialog();

            // Sets the dialog's position and size to the owner's rendered bounds, so the dialog
            // lies exactly over it.
            w.Owner = Application.Current.MainWindow;
            w.Left = w.Owner.Left;
            w.Width = w.Owner.ActualWidth;
            w.Top = w.Owner.Top;
            w.Height = w.Owner.ActualHeight;

            if (!string.IsNullOrEmpty(message))
                w.tbBody.Text = message;

            studio.AddCloseRequestHandler(new EventHandler((sender, e) => w.Close()));
            studio.DisableStep();

            w.ShowDialog();

            // Whether the step resumes depends on the studio's cancel state, not on how the dialog
            // was closed.
            if (!studio.IsCancelSelected())
                studio.ResumeStep();
        }

        internal static void ShowNotice(StepController controller, string message)
        {
            MessageDialog w = new MessageDialog();

            w.Owner = Application.Current.MainWindow;
            w.Left = w.Owner.Left;
            w.Width = w.Owner.ActualWidth;
            w.Top = w.Owner.Top;
            w.Height = w.Owner.ActualHeight;

            if (!string.IsNullOrEmpty(message))
                w.tbBody.Text = message;

            bool wasClosed = false;

            controller.AddCloseRequestHandler(new EventHandler((sender, e) =>
            {
                wasClosed = true;
                w.Close();
            }));
            controller.DisableStep();

            w.ShowDialog();

            // Only the handler sets wasClosed. A close requested through the controller leaves the
            // step disabled, and any other close resumes it.
            if (!wasClosed)
                controller.ResumeStep();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            okButton.Focus();
        }
    }
}
