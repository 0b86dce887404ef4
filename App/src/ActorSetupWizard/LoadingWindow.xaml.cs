/*
 * A window bound to a bone-data exporter that strips the system menu from its title bar once
 * loaded. The Win32 window style is read and written back without the WS_SYSMENU bit, which also
 * removes the title-bar close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using evveTix.Biomech.Export;

namespace ActorSetupWizard
{
    public sealed partial class LoadingWindow : Window
    {
        public LoadingWindow(BoneDataExporter exporter)
        {
            InitializeComponent();
            this.DataContext = exporter;
        }

        private static void SetWindowNoSysMenuBoxStyle(IntPtr wndHandle)
        {
            const int GWL_STYLE = -16;
            // The unchecked cast is needed because ~0x80000 as a uint does not fit in an int.
            const uint WS_SYSMENU = 0x80000;
            int style = GetWindowLong(wndHandle, GWL_STYLE);
            SetWindowLong(wndHandle, GWL_STYLE, style & unchecked((int)(~WS_SYSMENU)));
        }

        /// <summary>
        /// The handle is only valid once the native window exists, so the style change waits for
        /// Loaded.
        /// </summary>
        private void ExportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            SetWindowNoSysMenuBoxStyle(windowHandle);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
