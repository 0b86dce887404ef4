/*
 * Implements the panel-host contract for the about view with fixed answers: deferred loading, an
 * empty title, always allowed to proceed, no activation work and no state-change events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AnimationEditor
{
	internal sealed partial class AboutWindow : ViewBase, IPanelHost
	{
		LoadPriority IPanelHost.GetLoadPriority()
		{
			return LoadPriority.Deferred;
		}

		string IPanelHost.GetTitle()
		{
			return "";
		}

		void IPanelHost.OnActivated()
		{
		}

		IPanelHost IPanelHost.CreateNextPanel()
		{
			throw new NotSupportedException();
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
