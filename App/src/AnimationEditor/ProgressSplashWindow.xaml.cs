/*
 * Once the splash window has loaded, removes the system menu, and with it the title-bar close
 * button, by changing the window's style through Win32 window-long calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AnimationEditor
{
    /// <summary>
    /// Interaction logic for ProgressSplashWindow.xaml
    /// </summary>
    public sealed partial class ProgressSplashWindow : System.Windows.Window
    {
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide the system menu and its close button.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Reads the current style, clears only that bit, and writes it back, so every other
            // style bit is kept.
            SetWindowLong(hwnd, -16, GetWindowLong(hwnd, -16) & ~0x80000);
        }
    }
}
