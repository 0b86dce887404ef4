/*
 * Main shell window that routes closing through a ShellViewModel. OnClosing intercepts every close
 * and, unless closeConfirmed is set, hands it to viewModel.hym and cancels it. With a view model
 * present, the window closes only through OnCloseRequested. The constructor registers that handler
 * through viewModel.hyg, and it sets the flag before calling Close. On load the window removes the
 * system-menu style from its native window, then calls SessionLog.bed and viewModel.hyi.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Application = System.Windows.Application;
namespace Viewer
{
    internal sealed partial class ShellWindow2 : Window, System.Windows.Markup.IComponentConnector
    {
        private readonly ShellViewModel viewModel;
        /// <summary>
        /// Set just before an intended Close so that OnClosing lets the close proceed instead of
        /// cancelling it.
        /// </summary>
        private bool closeConfirmed;
        private bool contentLoaded;
        internal ShellWindow2(ShellViewModel viewModel)
            : this()
        {
            this.viewModel = viewModel;
            viewModel.hyg(new System.EventHandler(this.OnCloseRequested));
            this.DataContext = viewModel;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The native window handle is available by the Loaded event, which is why this step is
            // not in the constructor.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // -16 is GWL_STYLE. The mask -524289 equals ~0x80000, which clears WS_SYSMENU so the
            // title bar shows no system menu or caption buttons.
            SetWindowLong(handle, -16, GetWindowLong(handle, -16) & (-524289));
            if (viewModel != null)
            {
                SessionLog.bed();
                viewModel.hyi();
            }
        }
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int index);
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // With a view model present, the click only asks it to close, and the window stays
            // open until OnCloseRequested runs.
            if (viewModel != null)
            {
                viewModel.hym();
                return;
            }
            this.closeConfirmed = true;
            SessionLog.bed();
            this.Close();
        }
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int newValue);
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // An unconfirmed close is passed to the view model and cancelled, which leaves the
            // decision to it.
            if (!this.closeConfirmed && viewModel != null)
            {
                viewModel.hym();
                e.Cancel = true;
            }
        }
        private void OnCloseRequested(object sender, EventArgs e)
        {
            // The flag must be set before Close. Otherwise OnClosing would cancel the close again
            // and call hym once more.
            this.closeConfirmed = true;
            SessionLog.bed();
            Close();
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(1188211976), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((ShellWindow2)target).Loaded += new RoutedEventHandler(this.OnLoaded);
                    return;
                case 2:
                    ((System.Windows.Controls.Button)target).Click += new RoutedEventHandler(this.OnCloseButtonClick);
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
