/*
 * Wraps a titled about view as a host plugin control that reports the default kind, a
 * resource-based title and constant availability. Activation and view creation both pass the
 * control itself to the host dispatcher, along with the host stream.
 */
using System;
using System.IO;

namespace App.Shell
{
	internal sealed partial class AboutView : PluginControlBase, IPluginControl
	{
		readonly int order;

		public AboutView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stores the order and shows the given title. The parameterless constructor runs first, so
		/// the title element already exists.
		/// </summary>
		internal AboutView(string title, int order) : this()
		{
			this.order = order;
			titleText.Text = title;
		}

		PluginKind IPluginControl.GetKind()
		{
			return PluginKind.Default;
		}

		string IPluginControl.GetTitle()
		{
			return ResourceLookup.GetString(913258379);
		}

		void IPluginControl.Activate()
		{
			object[] args = new object[] { this };
			MessageDispatcher dispatcher = HostRegistry.GetDispatcher();
			Stream stream = HostRegistry.GetStream();
			dispatcher.Execute(stream, "]D$AfGB\\7T", args);
		}

		IPluginControl IPluginControl.CreateView()
		{
			object[] args = new object[] { this };
			// The dispatcher's result is cast to IPluginControl, so any other result type throws
			// here.
			return (IPluginControl)HostRegistry.GetDispatcher().Evaluate(HostRegistry.GetStream(), "P4Wg:GB\\7T", args);
		}

		bool IPluginControl.IsAvailable()
		{
			return true;
		}

		event EventHandler IPluginControl.Changed
		{
			// Handlers are neither stored nor raised, so subscribers are never notified.
			add { }
			remove { }
		}
	}
}
