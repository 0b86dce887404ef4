using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Deployment.Application;

namespace App.Ui
{
	/// <summary>
	/// Interaction logic for UpdateCheckWindow.xaml
	/// </summary>
    public sealed partial class UpdateCheckWindow : Window
	{
        /// <summary>
        /// Open the home page.
        /// </summary>
        public static void OpenLink()
        {
            System.Diagnostics.Process.Start(LookupStrings.fys(-1053684584));
        }

        /// <summary>
        /// Home page text click handler.
        /// </summary>
        void OnHomePageMouseDown(object sender,
            MouseButtonEventArgs e)
        {
            OpenLink();
        }

        /// <summary>
        /// Window loaded handler. Starts the update check.
        /// </summary>
        void OnWindowLoaded(object sender,
            RoutedEventArgs e)
        {
            // CurrentDeployment throws unless the application runs as a ClickOnce deployment.
            ApplicationDeployment deploy = ApplicationDeployment.CurrentDeployment;
            // The handler is attached before the check starts so the completion cannot be missed.
            deploy.CheckForUpdateCompleted +=
                new CheckForUpdateCompletedEventHandler(OnCheckForUpdateCompleted);
            // run check in a separate thread; may take a couple of seconds to download manifest
            deploy.CheckForUpdateAsync();
        }

        /// <summary>
        /// Window close handler.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // This stops a check still in flight when the window closes; a cancelled result leaves
            // the status text untouched.
            ApplicationDeployment.CurrentDeployment.CheckForUpdateAsyncCancel();
            base.OnClosing(e);
        }

        /// <summary>
        /// Application update checked handler.
        /// </summary>
        void OnCheckForUpdateCompleted(object sender, 
            CheckForUpdateCompletedEventArgs e)
        {
            // The display work is queued on the window's dispatcher, the only thread allowed to
            // touch its elements.
            Dispatcher.BeginInvoke(new Action<CheckForUpdateCompletedEventArgs>(ShowUpdateResult), new object[] { e });
        }

        /// <summary>
        /// Display the results of update check.
        /// </summary>
        void ShowUpdateResult(CheckForUpdateCompletedEventArgs result)
        {
            // The progress bar is hidden for every outcome, including cancellation.
            this.UpdateProgress.Visibility = Visibility.Collapsed;

            if (!result.Cancelled)
            {
                // Reading UpdateAvailable or AvailableVersion on a failed or cancelled result
                // throws, so Cancelled and Error are tested before them.
                if (result.Error != null)
                {
                    UpdateStatusText.Text = string.Format(LookupStrings.fys(-1053684383), result.Error.Message);
                }
                else if (!result.UpdateAvailable)
                {
                    UpdateStatusText.Text = LookupStrings.fys(-1053684248);
                }
                else
                {
                    UpdateStatusText.Text = string.Format(LookupStrings.fys(-1053684413), result.AvailableVersion);
                }
            }
        }
	}
}
