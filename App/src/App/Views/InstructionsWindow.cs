using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace App.Views;

/// <summary>Window that shows a title, version, path and status text with links.</summary>
public sealed class InstructionsWindow : Window, IComponentConnector {
	internal TextBlock TitleText;

	internal TextBlock VersionText;

	internal TextBlock PathText;

	internal TextBlock StatusText;

	private bool contentLoaded;

	public InstructionsWindow() {
		InitializeComponent();
	}

	public string GetVersionText() {
		return VersionText.Text;
	}

	public void SetVersionText(string text) {
		VersionText.Text = text;
	}

	public string GetPathText() {
		return PathText.Text;
	}

	public void SetPathText(string text) {
		PathText.Text = text;
	}

	public string GetStatusText() {
		return StatusText.Text;
	}

	public void SetStatusText(string text) {
		StatusText.Text = text;
	}

	public string GetTitleText() {
		return TitleText.Text;
	}

	public void SetTitleText(string text) {
		TitleText.Text = text;
	}

	private void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e) {
		Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()));
		e.Handled = true;
	}

	private void OnLocalFileRequestNavigate(object sender, RequestNavigateEventArgs e) {
		var directoryName = Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase!).LocalPath)!;
		Process.Start(Path.Combine(directoryName, e.Uri.OriginalString));
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent() {
		if (contentLoaded) {
			return;
		}
		contentLoaded = true;
		var resourceLocator = new Uri("agmy.xaml", UriKind.Relative);
		Application.LoadComponent(this, resourceLocator);
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void IComponentConnector.Connect(int connectionId, object target) {
		switch (connectionId) {
		case 1:
			TitleText = (TextBlock)target;
			break;
		case 2:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 3:
			VersionText = (TextBlock)target;
			break;
		case 4:
			PathText = (TextBlock)target;
			break;
		case 5:
			StatusText = (TextBlock)target;
			break;
		case 6:
			((Hyperlink)target).RequestNavigate += OnLocalFileRequestNavigate;
			break;
		case 7:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 8:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 9:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 10:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 11:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 12:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 13:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 14:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		case 15:
			((Hyperlink)target).RequestNavigate += OnHyperlinkRequestNavigate;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
