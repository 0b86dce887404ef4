/*
 * Hosts an AutoUpdateHandler supplied as the DataContext. On load, the window subscribes to HideUI
 * and tells the handler its UI is ready. When HideUI fires, the window closes without cancelling.
 * Any other close runs the handler's cancel command if that command can execute.
 */
using zensaNix;
using System;
using System.ComponentModel;
using System.Windows;

namespace App.Views
{
	public sealed partial class UpdateWindow : Window
	{
		private bool cancelOnClose = true;

		public UpdateWindow()
		{
			InitializeComponent();
		}

		private AutoUpdateHandler GetHandler()
		{
			return (AutoUpdateHandler)base.DataContext;
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs args)
		{
			GetHandler().HideUI += OnHideUI;
			GetHandler().OnUIReady();
		}

		private void OnHideUI(object sender, EventArgs args)
		{
			cancelOnClose = false;
			Close();
		}

		protected override void OnClosing(CancelEventArgs args)
		{
			// Unsubscribes before anything else, so a later HideUI cannot call Close on a window
			// that is already closing.
			GetHandler().HideUI -= OnHideUI;
			if (cancelOnClose && GetHandler().CancelCommand.CanExecute(null))
			{
				GetHandler().CancelCommand.Execute(null);
			}
			base.OnClosing(args);
		}
	}
}
