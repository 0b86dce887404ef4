/*
 * When the window loads, it changes the native window style through user32 so the title bar shows
 * no close button.
 */
using System;
using System.Windows;

namespace App.Ui
{
	public sealed partial class LoadingWindow : System.Windows.Window
	{
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		private void Window_OnLoaded(object sender, RoutedEventArgs args)
		{
			//hide close button
			var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			// Reads the current style, clears one bit and writes the result back, so all other
			// style bits stay as they were.
			SetWindowLong(hwnd, -16, GetWindowLong(hwnd, -16) & ~0x80000);
		}
	}
}
