/*
 * Shows update progress for an AutoUpdateHandler that is supplied as DataContext. On load it
 * subscribes to the handler's HideUI event and then reports that the UI is ready. When closing, it
 * unsubscribes and runs the handler's cancel command, unless HideUI caused the close.
 */
namespace AutoUpdateUI
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using zensaNix;
    
    
    public sealed partial class UpdateProgressWindow : System.Windows.Window
    {

        /// <summary>
        /// This is cleared only by HideUI, so a close started by the user still cancels the update.
        /// </summary>
        private bool cancelOnClose = true;

        public UpdateProgressWindow()
        {
            this.InitializeComponent();
        }

        private AutoUpdateHandler GetHandler()
        {
            return ((AutoUpdateHandler)(this.DataContext));
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Subscribing first means a HideUI raised during OnUIReady still reaches this window.
            this.GetHandler().HideUI += this.OnHideUI;
            this.GetHandler().OnUIReady();
        }

        private void OnHideUI(object sender, System.EventArgs e)
        {
            this.cancelOnClose = false;
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            this.GetHandler().HideUI -= this.OnHideUI;
            // CanExecute is checked so that a cancel the handler currently refuses is skipped.
            if ((this.cancelOnClose && this.GetHandler().CancelCommand.CanExecute(null)))
            {
                this.GetHandler().CancelCommand.Execute(null);
            }
            base.OnClosing(e);
        }
    }
}
