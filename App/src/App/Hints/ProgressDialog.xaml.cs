/*
 * A window that removes its title-bar system menu, and with it the close button, by clearing
 * WS_SYSMENU from its native window style once it has loaded.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace App.Hints
{
    public sealed partial class ProgressDialog : Window
    {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // This is a read-modify-write, so every other style bit is kept. It runs on Loaded
            // because the native handle exists only after that point.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
