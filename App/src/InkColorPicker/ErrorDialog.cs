/*
 * Builds a text report of an exception with the assembly version, a context label, the runtime
 * version and the OS version. It tries to copy the report to the clipboard and shows it in a modal
 * window owned by the caller.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;

namespace InkColorPicker { public sealed partial class
ErrorDialog : Window, System.Windows.Markup.IComponentConnector
{
    private TextBlock messageText;
    private System.Windows.Controls.TextBox detailsBox;
    private bool contentLoaded;

    public static void ShowErrorDialog(Window owner, Exception error, string context)
	{
		var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		// A null context falls back to a resource string, so the report always has a source entry.
		var source = context ?? ResourceStrings4.GetString(-1668436831);
		var runtime = System.Environment.Version;
		var os = Environment.OSVersion;
		var report = String.Format(ResourceStrings4.GetString(-1668455144), version, source, runtime, os, error);

		bool copied;
		// Clipboard failures are swallowed; they only decide whether the extra note is appended to
		// the message.
		try
		{
    		Clipboard.SetText(report);
    		copied = true;
    	}
    	catch
    	{
    	    copied = false;
    	}

		var dialog = new ErrorDialog();
		dialog.Owner = owner;
		var shown = dialog;
		// The full report goes into the details box whether or not the copy succeeded.
		shown.detailsBox.Text = report;
		if (copied)
		    shown.messageText.Text +=
		    ResourceStrings4.GetString(-1668455076);
		shown.ShowDialog();
	}

	private void OnCloseClick(object sender, RoutedEventArgs e)
	{
		Close();
	}

    [System.Diagnostics.DebuggerNonUserCode()]
    public void InitializeComponent()
	{
    	if (contentLoaded)
    	    return;
    	contentLoaded = true;
        var resourceLocator = new System.Uri(ResourceStrings4.GetString(-1668454916), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocator);
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, System.Object target)
	{
    	switch (connectionId)
    	{
        	case 1: messageText = (TextBlock)target; break;
        	// The close button has no field; only its Click event is wired.
        	case 2: ((System.Windows.Controls.Button)target).Click += OnCloseClick; break;
        	case 3: detailsBox = (System.Windows.Controls.TextBox)target; break;

    		default: contentLoaded = true; break;
    	}
    }
}}
