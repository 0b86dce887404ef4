/*
 * Input-mode step of a panel sequence; it loads immediately, takes its title and activation
 * behavior from a script, and always lets the user proceed.
 */
using System;
using System.Windows.Controls;

namespace AnimationEditor
{
	internal sealed partial class InputModePanel : ViewBase, IPanelHost
	{
		readonly int accessType;

		public InputModePanel(int accessType)
		{
			this.accessType = accessType;
			InitializeComponent();
		}

		LoadPriority IPanelHost.GetLoadPriority()
		{
			return LoadPriority.Immediate;
		}

		string IPanelHost.GetTitle()
		{
			ScriptRunner runner = ResourceLoader.GetRunner();
			// The title is the string returned by invoking a named entry of the loaded script
			// stream with this panel as its only argument.
			return (string)runner.Invoke(ResourceLoader.GetScriptStream(), "Q%ll^]Y2%o", new object[] { this }, null, null);
		}

		void IPanelHost.OnActivated()
		{
			ScriptRunner runner = ResourceLoader.GetRunner();
			runner.Invoke(ResourceLoader.GetScriptStream(), "e,Hqj]Y2%o", new object[] { this }, null, null);
		}

		IPanelHost IPanelHost.CreateNextPanel()
		{
			bool? isChecked = secondOptionRadio.IsChecked;
			// Only an explicitly checked second option leads to the clipboard panel; unchecked or
			// indeterminate (null) leads to manual entry, and both panels receive the same access
			// type.
			if (isChecked == true)
				return new ClipboardTextPanel(accessType);
			return new ManualTextPanel(accessType);
		}

		bool IPanelHost.CanProceed()
		{
			return true;
		}

		void IPanelHost.AddStateChanged(EventHandler handler)
		{
		}

		void IPanelHost.RemoveStateChanged(EventHandler handler)
		{
		}
	}
}
