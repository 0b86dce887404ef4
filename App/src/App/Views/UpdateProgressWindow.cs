/*
 * Shows update progress for the AutoUpdateHandler set as DataContext. The window subscribes to
 * HideUI and signals readiness on load, then closes when the handler asks it to.
 */
using zensaNix;
using System;
using System.Windows;

namespace App.Views
{
    public sealed partial class UpdateProgressWindow : Window
    {
        /// <summary>
        /// A close the handler asks for skips cancellation. Any other close, such as the user
        /// closing the window, runs CancelCommand when it can execute.
        /// </summary>
        bool cancelOnClose = true;
        public UpdateProgressWindow()
        {
            InitializeComponent();
        }

        AutoUpdateHandler GetHandler()
        {
            return (AutoUpdateHandler)DataContext;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            GetHandler().HideUI += OnHideUI;
            GetHandler().OnUIReady();
        }

        private void OnHideUI(object sender, EventArgs e)
        {
            cancelOnClose = false;
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing keeps the handler from calling a closed window.
            GetHandler().HideUI -= OnHideUI;
            if (cancelOnClose && GetHandler().CancelCommand.CanExecute(null))
            {
                GetHandler().CancelCommand.Execute(null);
            }
            base.OnClosing(e);
        }
    }
}
