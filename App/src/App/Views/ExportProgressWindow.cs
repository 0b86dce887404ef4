using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using System.Runtime.InteropServices;
using evveTix.Biomech.Export;

namespace App.Views
{
    public sealed partial class ExportProgressWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        public ExportProgressWindow(BoneDataExporter a)
        {
            InitializeComponent();
            this.DataContext = a;
        }

        /// <summary>
        /// The native handle exists only once the window is created, so the style is changed on
        /// Loaded.
        /// </summary>
        private void OnLoaded(object a, RoutedEventArgs b)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU removes the title bar's system menu and close button, so the
            // user cannot close the window during export.
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
