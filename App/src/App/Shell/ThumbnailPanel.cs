using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using App.Shell;
namespace App.Shell
{
internal sealed class ThumbnailPanel : awf, IPluginControl, System.Windows.Markup.IComponentConnector
{
	private readonly int index;

	internal Image Thumbnail;

	internal TextBlock TitleText;

	internal TextBlock SubtitleText;

	internal TextBlock DetailText;

	internal TextBlock FooterText;

	private bool contentLoaded;

	public ThumbnailPanel(int index)
	{
		this.index = index;
		InitializeComponent();
	}

	er IPluginControl.__nd828bb5fb4513d986c9b00d2()
	{
		return (er)1;
	}

	string IPluginControl.__nf0d6fc9d3eacc02b273a4ea5()
	{
		return ResourceLookup.tid(913274587);
	}

	void IPluginControl.__nb9739de50553fe63acdf6eab()
	{
		Object[] array = new Object[1] { this };
		HostRegistry.see().eiv(HostRegistry.sef(), "D&.26GB\\7T", array);
	}

	IPluginControl IPluginControl.__n8a7194771051322bab4f2308()
	{
		throw new NotSupportedException();
	}

	bool IPluginControl.__nd47ccae6eafb01a8a496582a()
	{
		return true;
	}

	void IPluginControl.__n7fad0961567a85a4c2da5acb(EventHandler handler)
	{
	}

	void IPluginControl.__n547e122056bdf60ce2cb6235(EventHandler handler)
	{
	}

	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceLookup.tid(913271085), UriKind.Relative);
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
			Thumbnail = (Image)target;
			break;
		case 2:
			TitleText = (TextBlock)target;
			break;
		case 3:
			SubtitleText = (TextBlock)target;
			break;
		case 4:
			DetailText = (TextBlock)target;
			break;
		case 5:
			FooterText = (TextBlock)target;
			break;
		default:
			contentLoaded = true;
			break;
		}
	}
}
}
