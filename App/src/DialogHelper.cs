/*
 * Shows a WinForms common dialog modal to a WPF window by wrapping the window as an IWin32Window,
 * returning true only for DialogResult.OK.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

internal static class DialogHelper
{
	private sealed class WindowOwner : System.Windows.Forms.IWin32Window
	{
		private readonly Window _window;

		public WindowOwner(Window window)
		{
			if (window == null)
			{
				throw new ArgumentNullException(ResourceStrings4.GetString(-194529530));
			}
			_window = window;
		}

		/// <summary>
		/// Read on each access; WindowInteropHelper gives IntPtr.Zero until the window has a native
		/// handle.
		/// </summary>
		public IntPtr Handle => new WindowInteropHelper(_window).Handle;
	}

	public static bool? ShowCommonDialog(CommonDialog dialog, Window owner)
	{
		if (dialog == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194529519));
		}
		DialogResult result;
		if (owner != null)
		{
			result = dialog.ShowDialog(new WindowOwner(owner));
		}
		else
		{
			result = dialog.ShowDialog();
		}
		return result == DialogResult.OK;
	}
}
