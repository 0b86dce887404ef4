/*
 * Shows a help-panel page that also serves as an item source and reports when it has finished.
 * SetResult moves onto the page's UI thread, stops the spinner, stores the outcome and status
 * text, and then raises the finished event for subscribers added through AddFinished. IsRunning
 * returns true once SetResult has stored any value. The button click stops the spinner and runs
 * the stored button action, if one is set.
 */
using System;
using System.Windows;

namespace App.Views
{
	internal sealed partial class ConfirmationPage : HelpPanel, IItemSource
	{
		private readonly int pageIndex;

		private EventHandler finished;

		private Action buttonAction;

		/// <summary>
		/// Stays null until SetResult assigns it; IsRunning checks only whether it has a value.
		/// </summary>
		private bool? result;

		private string statusMessage;

		public ConfirmationPage(int index)
		{
			pageIndex = index;
			InitializeComponent();
		}

		private void OnButtonClick(object sender, RoutedEventArgs args)
		{
			service.StopSpinner();
			// When no action is assigned, a click only stops the spinner.
			if (buttonAction != null)
			{
				buttonAction();
			}
		}

		IRootContent IItemSource.GetItemInfo()
		{
			return IRootContent.Manual;
		}

		string IItemSource.GetItemName()
		{
			return ResourceStrings4.GetString(-194513131);
		}

		void IItemSource.Start()
		{
			ResourceLoader.GetInvoker().Run(ResourceLoader.GetResourceStream(), "m'O41Yd(K]", new object[] { this });
		}

		IItemSource IItemSource.Duplicate()
		{
			return (IItemSource)ResourceLoader.GetInvoker().Evaluate(ResourceLoader.GetResourceStream(), "", new object[] { this });
		}

		bool IItemSource.IsRunning()
		{
			return result.HasValue;
		}

		void IItemSource.AddFinished(EventHandler handler)
		{
			finished += handler;
		}

		void IItemSource.RemoveFinished(EventHandler handler)
		{
			finished -= handler;
		}

		private void SetResult(bool succeeded, string status)
		{
			// Invoke runs this block on the page's dispatcher thread and blocks the caller until
			// it completes, so finished handlers already see the new result and status.
			Dispatcher.Invoke(delegate
			{
				service.StopSpinner();
				result = succeeded;
				statusMessage = status;
				if (finished != null)
				{
					finished(this, EventArgs.Empty);
				}
			});
		}
	}
}
