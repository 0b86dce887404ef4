/*
 * Window that checks for a newer deployed version of the application on demand, shows the outcome
 * as text and offers a link to the product homepage.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AnimationEditor
{
	public sealed partial class UpdateCheckWindow : Window
	{
		public static void OpenHomepage()
		{
			Process.Start("https://www.animation-editor.example/");
		}

		private void homepageText_MouseDown(object sender, MouseButtonEventArgs e)
		{
			OpenHomepage();
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			System.Deployment.Application.ApplicationDeployment cd = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
			cd.CheckForUpdateCompleted += cd_CheckForUpdateCompleted;
			// The check runs asynchronously; its completion is reported through the handler
			// attached just before starting it.
			cd.CheckForUpdateAsync();
		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			System.Deployment.Application.ApplicationDeployment cd = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
			// Cancels any pending check when the window closes; that check then reports as
			// Cancelled and leaves the text unchanged.
			cd.CheckForUpdateAsyncCancel();
			base.OnClosing(e);
		}

		void cd_CheckForUpdateCompleted(object sender, System.Deployment.Application.CheckForUpdateCompletedEventArgs e)
		{
			// Completion may arrive off the UI thread, so the result is forwarded through the
			// window's dispatcher before any control is touched.
			this.Dispatcher.BeginInvoke(new Action<System.Deployment.Application.CheckForUpdateCompletedEventArgs>(OnUpdateCompleted), e);
		}

		void OnUpdateCompleted(System.Deployment.Application.CheckForUpdateCompletedEventArgs e)
		{
			// The progress indicator is hidden for every outcome. Cancellation is checked before
			// errors, so a cancelled check shows no message.
			progress.Visibility = Visibility.Collapsed;
			if (e.Cancelled)
				return;
			if (e.Error != null)
			{
				txtVerCheck.Text = "ERROR: Could not retrieve new version of the application. Reason: \n" + e.Error.Message;
				return;
			}
			if (e.UpdateAvailable)
			{
				txtVerCheck.Text = "Your version is OUTDATED. Version " + e.AvailableVersion + " is now available.";
			}
			else
			{
				txtVerCheck.Text = "Your version is UP TO DATE.";
			}
		}
	}
}
