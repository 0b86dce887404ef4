/*
 * Runs a ClickOnce update check for the current deployment when the window loads, and reports the
 * result in a status text. The completion event is posted to the UI dispatcher. There the progress
 * bar is hidden and the text is set for an error, an available version, or no update. Closing the
 * window cancels any check still pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Deployment.Application;   // ClickOnce
using System.ComponentModel;
using System.Diagnostics;

namespace App.Dialogs {
	public sealed class UpdateCheckWindow : Window, System.Windows.Markup.IComponentConnector {
		private TextBlock statusText;
		private ProgressBar progressBar;
		private bool contentLoaded;

		public static void OpenLink() { Process.Start(StringTable.huq(-1649402290)); }

		private void OnLoaded(object sender, RoutedEventArgs e) {
			ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
			// Subscribing before starting the check ensures a handler is attached when completion
			// fires.
			deployment.CheckForUpdateCompleted += new CheckForUpdateCompletedEventHandler(this.OnCheckForUpdateCompleted);
			deployment.CheckForUpdateAsync();
		}

		protected override void OnClosing(CancelEventArgs a) {
			ApplicationDeployment.CurrentDeployment.CheckForUpdateAsyncCancel();
			base.OnClosing(a);
		}

		private void OnCheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e) {
			// The event may be raised off the UI thread, so the result is posted to the dispatcher
			// before any control is touched.
			Dispatcher.BeginInvoke(new Action<CheckForUpdateCompletedEventArgs>(this.ShowUpdateResult), new object[] { e });
		}

		private void ShowUpdateResult(CheckForUpdateCompletedEventArgs a) {
			progressBar.Visibility = Visibility.Collapsed;
			// A check cancelled by OnClosing leaves the status text as it was.
			if (a.Cancelled) { return; }
			if (a.Error != null) {
				statusText.Text = string.Format(StringTable.huq(-1649403515), a.Error.Message);
				return;
			}
			if (a.UpdateAvailable) { statusText.Text = string.Format(StringTable.huq(-1649403421), a.AvailableVersion); return; }
			statusText.Text = StringTable.huq(-1649403618);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		public void InitializeComponent() {
			if (contentLoaded) { return; }
			contentLoaded = true;
			System.Uri resourceLocater= new System.Uri(StringTable.huq(-1649403547), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			int cid = connectionId;
			switch(cid) {
			// Each case number is a connection id from the XAML. Case 1 opens the link on any
			// mouse button press over that text block.
			case 1:
				((TextBlock)(target)).MouseDown+=new System.Windows.Input.MouseButtonEventHandler((object a, System.Windows.Input.MouseButtonEventArgs b) =>{ OpenLink(); });
				return;
			case 2:
				this.statusText=((TextBlock)(target));
				return;
			case 3:
				this.progressBar=((ProgressBar)(target));
				return;
			}
			this.contentLoaded = true;
		}
	}
}
