/*
 * Shows the result of a ClickOnce update check. The constructor refuses to run outside a ClickOnce
 * deployment. On Loaded it starts an asynchronous check, and closing the window cancels it. The
 * completion event is marshalled onto the dispatcher, then the progress indicator is hidden and
 * the status text is set. The changelog link opens a page through the default handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Deployment.Application;

namespace dorvoVio
{
	public partial class CheckForUpdateWindow : Window
	{
		public static void NavigateToChangelog()
		{
			Process.Start("http://wiki.vendor.example/Mocap_Studio_Changelog");
		}

		public CheckForUpdateWindow()
		{
			// The check comes before InitializeComponent because CurrentDeployment throws when the
			// app is not network-deployed.
			if (!ApplicationDeployment.IsNetworkDeployed)
			{
				throw new InvalidOperationException(
					"Application is not deployed through ClickOnce.");
			}
			InitializeComponent();
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var ad = ApplicationDeployment.CurrentDeployment;
			// The handler is subscribed before the check starts so the completion cannot be
			// missed.
			ad.CheckForUpdateCompleted += OnCheckForUpdateCompleted;
			ad.CheckForUpdateAsync();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// After cancelling, completion arrives with Cancelled set and the status text is left
			// unchanged.
			ApplicationDeployment.CurrentDeployment.CheckForUpdateAsyncCancel();
			base.OnClosing(e);
		}

		private void OnCheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
		{
			// The event may be raised off the UI thread, so it is re-posted to the overload that
			// touches the controls.
			Dispatcher.BeginInvoke(
				new Action<CheckForUpdateCompletedEventArgs>(OnCheckForUpdateCompleted),
				e);
		}

		private void OnCheckForUpdateCompleted(CheckForUpdateCompletedEventArgs args)
		{
			progress.Visibility = Visibility.Collapsed;

			// The error is checked first, then cancellation, then whether an update is available.
			if (args.Error != null)
			{
				status.Text = string.Format(
						"An error has occured:\r\n{0}",
						args.Error.Message);
				return;
			}
			if (args.Cancelled)
				return;
			if (args.UpdateAvailable)
			{
				status.Text = string.Format(
						"A new version {0} is available.\r\nRestart the application to perform an update.",
						args.AvailableVersion);
				return;
			}
			status.Text = "There is no new version available.";
		}

		private void OnViewChangelogMouseDown(object sender, MouseButtonEventArgs e)
		{
			NavigateToChangelog();
		}
	}
}
