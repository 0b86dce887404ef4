/*
 * Answers the page-host contract with fixed values: always ready, always closable and a constant
 * title, while refresh and state-change subscriptions do nothing.
 */
namespace App.Ui
{
	internal sealed partial class AboutDialog : PageBase, System.Windows.Markup.IComponentConnector, IPageHost
	{
		PageState IPageHost.GetState()
		{
			return PageState.Ready;
		}

		string IPageHost.GetTitle()
		{
			return "Test";
		}

		void IPageHost.Refresh()
		{
		}

		IPageHost IPageHost.GetParentHost()
		{
			// Asking this dialog for a parent host throws rather than returning null.
			throw new System.NotSupportedException();
		}

		bool IPageHost.CanClose()
		{
			return true;
		}

		void IPageHost.AddStateChanged(System.EventHandler value)
		{
		}

		void IPageHost.RemoveStateChanged(System.EventHandler value)
		{
		}
	}
}
