/*
 * A modal dialog that returns text taken from the button used to close it. PromptText lays the
 * dialog over the owner window and shows it. It returns the captured text only when the dialog
 * result is true, otherwise null.
 */
using System;

namespace App.Dialogs
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;

    internal sealed partial class TextInputDialog : Window
    {
        private string _result;

        #region Methods

        public static string PromptText(Window owner)
        {
            TextInputDialog dialog = new TextInputDialog() { Owner = owner, Left = owner.Left, Width = owner.ActualWidth, Top = owner.Top, Height = owner.ActualHeight };

            // Closing the window any other way leaves DialogResult unset, so the caller gets null.
            return dialog.ShowDialog() == true ? dialog._result : null;
        }

        #endregion

        #region Commands

        private void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;

            if (button != null)
            {
                // The button's content text, with one fixed substring removed, becomes the result,
                // so Content must not be null.
                _result = button.Content.ToString().Replace(ResourceStrings.ljz(-98572353), string.Empty);
                DialogResult = true;
                Close();
            }
        }

        #endregion

        #region Controls

        private void OnLoaded(object sender, RoutedEventArgs e) { OkButton.Focus(); }

        #endregion
    }
}
