/*
 * Shows progress for a ShellViewModel and closes itself once the view model calls the handler
 * registered with inu. While a view model is attached, both Cancel and any other close request
 * call iob, and the window stays open. OnFinished allows the close, calls AppSession.lek and
 * closes. Without a view model, Cancel closes directly.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;

namespace AnimationEditor;

internal sealed partial class ProgressWindow : Window, IComponentConnector
{
	private readonly ShellViewModel viewModel;
	/// <summary>
	/// Set just before each deliberate Close so that OnClosing lets it through.
	/// </summary>
	private bool closeAllowed;
	private bool contentLoaded;

	[DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
	private static extern int GetWindowLong(IntPtr hWnd, int index);

	[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
	private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

	internal ProgressWindow(ShellViewModel viewModel)
		: this()
	{
		this.viewModel = viewModel;
		viewModel.inu(OnFinished);
		base.DataContext = viewModel;
	}

	private void OnCancelClick(object sender, RoutedEventArgs e)
	{
		if (viewModel != null)
		{
			viewModel.iob();
		}
		else
		{
			closeAllowed = true;
			AppSession.lek();
			Close();
		}
	}

	protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
	{
		base.OnClosing(e);
		// A close that closeAllowed does not permit, such as the title-bar close, is turned into
		// the same iob call as Cancel and then cancelled.
		if (!closeAllowed && viewModel != null)
		{
			viewModel.iob();
			e.Cancel = true;
		}
	}

	private void OnFinished(object sender, EventArgs e)
	{
		closeAllowed = true;
		AppSession.lek();
		Close();
	}

	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (contentLoaded)
		{
			return;
		}
		contentLoaded = true;
		Application.LoadComponent(this, new Uri(ResourceStrings4.GetString(1718368258), UriKind.Relative));
	}

	[DebuggerNonUserCode]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			((ProgressWindow)target).Loaded += delegate
			{
				IntPtr intPtr = new WindowInteropHelper(this).Handle;
				// -524289 is the complement of 0x80000, so this clears only that bit in the value
				// at index -16 and writes the rest back. It runs in Loaded, after the window
				// handle exists.
				SetWindowLong(intPtr, -16, GetWindowLong(intPtr, -16) & -524289);
				if (viewModel != null)
				{
					AppSession.lek();
					viewModel.inw();
				}
			};
			break;
		case 2:
			((Button)target).Click += delegate
			{
				// Minimizes the application's main window, not this progress window.
				Application.Current.MainWindow.WindowState = WindowState.Minimized;
			};
			break;
		case 3:
			((Button)target).Click += OnCancelClick;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
