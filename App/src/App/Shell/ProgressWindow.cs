using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using App.Shell;
namespace App.Shell
{
public sealed class ProgressWindow : Window, System.Windows.Markup.IComponentConnector
{
	private const int GWL_STYLE = -16;

	private TextBlock messageText;

	internal ProgressBar Progress;

	private bool contentLoaded;

	[DllImport("user32.dll", SetLastError = true)]
	private static extern int GetWindowLong(IntPtr hWnd, int index);

	[DllImport("user32.dll")]
	private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

	public ProgressWindow(evveTix.Biomech.Export.BoneDataExporter exporter)
	{
		InitializeComponent();
		DataContext = exporter;
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		IntPtr handle = new WindowInteropHelper(this).Handle;
		SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & -524289);
	}

	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceLookup.tid(913241757), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
	}

	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
		{
			ProgressWindow window = (ProgressWindow)target;
			window.Loaded += Window_Loaded;
			break;
		}
		case 2:
			messageText = (TextBlock)target;
			break;
		case 3:
			Progress = (ProgressBar)target;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
}
