using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using App.Shell;
namespace App.Shell
{
public sealed class ShellWindow : Window, System.Windows.Markup.IComponentConnector
{
	private static ShellWindow current;

	private Action pendingAction;

	private bool isStarted;

	private bool isClosingByCode;

	private ShellWindow previous;

	private int pendingCount;

	internal TextBlock StatusText;

	internal dje_qWDVTH58V6Q9YK3QCXL6GQ5428AZV7NLPT535RUQC8REU7T5YWPRJ2XD95U4EAUMKNF3F9NQR8EMXV_ejd Presenter;

	private bool contentLoaded;

	private static readonly object syncRoot = new object();

	public ShellWindow()
	{
		InitializeComponent();
		Opacity = 0.0;
		Presenter.ynf(OnPresenterEvent);
	}

	public static ShellWindow GetInstance()
	{
		lock (syncRoot)
		{
			return current;
		}
	}

	private void OnPresenterEvent(object sender, EventArgs e)
	{
		Object[] array = new Object[3] { this, sender, e };
		HostRegistry.see().eiv(HostRegistry.sef(), "WPidtGB\\7T", array);
	}

	public static void Schedule(Action action, string message, bool firstOption, bool secondOption)
	{
		Object[] array = new Object[4] { action, message, firstOption, secondOption };
		HostRegistry.see().eiv(HostRegistry.sef(), "*j]j-GB\\7T", array);
	}

	private void OnAsyncCompleted(IAsyncResult result)
	{
		Object[] array = new Object[2] { this, result };
		HostRegistry.see().eiv(HostRegistry.sef(), "3OEdIGB\\7T", array);
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		Object[] array = new Object[3] { this, sender, e };
		HostRegistry.see().eiv(HostRegistry.sef(), "B\"2i%GB\\7T", array);
	}

	protected override void OnClosing(CancelEventArgs e)
	{
		Object[] array = new Object[2] { this, e };
		HostRegistry.see().eiv(HostRegistry.sef(), ">J5#tGB\\7T", array);
	}

	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceLookup.tid(913258399), UriKind.Relative);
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
			ShellWindow window = (ShellWindow)target;
			window.Loaded += Window_Loaded;
			break;
		}
		case 2:
			StatusText = (TextBlock)target;
			break;
		case 3:
			Presenter = (dje_qWDVTH58V6Q9YK3QCXL6GQ5428AZV7NLPT535RUQC8REU7T5YWPRJ2XD95U4EAUMKNF3F9NQR8EMXV_ejd)target;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}

	private void CloseWindow()
	{
		Presenter.ynd();
		isClosingByCode = true;
		Close();
		lock (syncRoot)
		{
			if (current == this)
			{
				current = previous;
				previous = null;
			}
		}
	}

	private sealed class ExceptionDisplay
	{
		public Exception error;

		public void ShowError()
		{
			Dialogs.kfg(ResourceLookup.tid(913258379), error.Message);
		}
	}
}
}
