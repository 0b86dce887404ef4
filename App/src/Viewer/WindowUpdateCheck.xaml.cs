/*
 * Runs an application-deployment update check when the window loads and reports the outcome in
 * StatusText. The completion event is marshaled to the window's dispatcher before any controls are
 * touched. Closing the window cancels a pending check, and clicking the homepage element passes a
 * resource string to Process.Start.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Deployment.Application;
using System.Diagnostics;

namespace Viewer
{
	/// <summary>
	/// <para>Логика взаимодействия для WindowUpdateCheck.xaml</para>
	/// </summary>
	public sealed partial class WindowUpdateCheck : Window
	{
		public static void OpenHomepage()
		{
			Process.Start(ResourceStrings4.GetString(1188211941));
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
			deployment.CheckForUpdateCompleted += new System.Deployment.Application.CheckForUpdateCompletedEventHandler((object source, System.Deployment.Application.CheckForUpdateCompletedEventArgs args) => {
			this.Dispatcher.BeginInvoke (new System.Action<System.Deployment.Application.CheckForUpdateCompletedEventArgs>(OnCheckForUpdateCompleted),  args);});
			deployment.CheckForUpdateAsync();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			ApplicationDeployment.CurrentDeployment.CheckForUpdateAsyncCancel();
			base.OnClosing(e);
		}

		private void OnCheckForUpdateCompleted(System.Deployment.Application.CheckForUpdateCompletedEventArgs args)
		{
			CheckProgress.Visibility = Visibility.Collapsed;
			// A cancelled check, such as one cancelled by closing, only hides the progress
			// indicator.
			if (args.Cancelled)
			{
				return;
			}

			// An error takes precedence over availability, and its message is formatted into the
			// status text.
			if (args.Error != null)
			{
				StatusText.Text = string.Format(ResourceStrings4.GetString(1188209438), args.Error.Message);
				return;
			}

			if (args.UpdateAvailable)
			{
				// The available version is formatted into the message; otherwise the final line
				// reports that no update is available.
				StatusText.Text = string.Format(ResourceStrings4.GetString(1188209472), args.AvailableVersion);
				return;
			}

			StatusText.Text = ResourceStrings4.GetString(1188209557);
		}

		private void OnHomepageMouseDown(object sender, MouseButtonEventArgs e)
		{
			OpenHomepage();
		}
	}
}
