/*
 * A window that shows an AutoUpdateHandler's UI and closes when the handler raises HideUI. If the
 * window is closed any other way, it runs the handler's CancelCommand when that command can
 * execute.
 */
namespace ActorSetupWizard;

using System;
using System.Windows;

using zensaNix;

public sealed partial class UpdateWindow : Window
	{

		/// <summary>
		/// Cleared only by HideUI, so a close driven by the handler skips the cancel.
		/// </summary>
		private bool _cancelOnClose = true;

		public UpdateWindow() => InitializeComponent();

		private AutoUpdateHandler GetHandler()
		{
			return (AutoUpdateHandler)this.DataContext;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var autoUpdateHandler = GetHandler();
			autoUpdateHandler.HideUI += OnHideUI;

			GetHandler().OnUIReady();
		}

		private void OnHideUI(object sender, EventArgs e)
		{
			_cancelOnClose = false;

			Close();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			GetHandler().HideUI -= OnHideUI;

			if (_cancelOnClose && GetHandler().CancelCommand.CanExecute(null))
			{
				GetHandler().CancelCommand.Execute(null);
			}

			base.OnClosing(e);
		}
	}
