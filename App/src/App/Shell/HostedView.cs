using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using cytaRia;
using evveTix.Biomech.Export;
using App.Shell;
namespace App.Shell
{
public sealed class HostedView : lr, System.Windows.Markup.IComponentConnector, adt
{
	private adt settingsControl;

	private bool contentLoaded;

	private jk dataSource;

	public HostedView()
	{
		InitializeComponent();
	}

	internal HostedView(jk source)
		: this()
	{
		SetDataSource(source);
		base.DataContext = source;
	}

	internal jk GetDataSource()
	{
		return dataSource;
	}

	private void SetDataSource(jk source)
	{
		dataSource = source;
	}

	string adt.__n6f011189c8561f512592f310()
	{
		return ResourceLookup.tid(913237722);
	}

	bool adt.__n15462a152dd9cc32247a2cd9()
	{
		return false;
	}

	void adt.__n917131ff096d4273157203f5(EventHandler handler)
	{
	}

	void adt.__nb2dfe97edd82149a5ce486c1(EventHandler handler)
	{
	}

	void adt.__nb9739de50553fe63acdf6eab()
	{
	}

	adt adt.__n8a7194771051322bab4f2308()
	{
		if (settingsControl == null)
		{
			settingsControl = new dje_qYFS4WDESTJJNEKVJXCFLVV99SK78WJU3N44VXFD5CR9XA9ETLDGGDLWNYY58GQNRAGSSCLPAHAM72_ejd(GetDataSource());
		}
		return settingsControl;
	}

	bool adt.__nd47ccae6eafb01a8a496582a()
	{
		return true;
	}

	void adt.__n7fad0961567a85a4c2da5acb(EventHandler handler)
	{
	}

	void adt.__n547e122056bdf60ce2cb6235(EventHandler handler)
	{
	}

	void adt.__n0dfc51fe92f44110161eb66a()
	{
	}

	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceLookup.tid(913234213), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
	}

	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		contentLoaded = true;
	}
}
}
