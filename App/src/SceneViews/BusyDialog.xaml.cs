using System;
using System.ComponentModel;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using cytaRia;

namespace SceneViews
{
	public sealed partial class BusyDialog : Window
	{
		private System.Windows.Input.Cursor OldCursor;
		private DateTime StartTime;
		private BackgroundWorker Worker = new BackgroundWorker();

		public BusyDialog()
		{
			InitializeComponent();
			Worker.DoWork += (s, e) => (e.Argument as Action).Invoke();
			Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
		}

		/// <summary>Updates the progress displayed by the wait dialog for 
		/// a long operation that has been started with RunWithProgress(message, action).</summary>
		/// <param name="sender">The parent opertion</param>
		/// <param name="args">The percent complete event arguments.</param>
		public void OnProgressChanged(object sender, ProgressChangedEventArgs args)
		{
			TimeSpan elapsed = DateTime.Now - StartTime;
			double ms = elapsed.TotalMilliseconds;
			// Stays invisible for the first 750 ms so short operations never flash, then fades in
			// as ms / 1500, capped at 1. For example, at 900 ms opacity is 0.6, and from 1500 ms
			// on it is fully opaque.
			this.Opacity = (ms < 750.0) ? 0.0 : Math.Min(1.00, ms / 1500.0);
			// For example, 50 percent of a 400 px host gives a 200 px bar.
			progressBar.Width = args.ProgressPercentage * progressHost.ActualWidth / 100;
		}

		// <summary>Creates and runs an instance of a wait dialog 
		// which runs a custom operation in a background thread.</summary>
		// <param name="action">The long running oparation to be started.</param>
		// <param name="message">The message to be displayed to the user.</param>
		public void RunWithProgress(string message, Action action)
		{
			// A second call while work is running only beeps. It is neither queued nor run.
			if (Worker.IsBusy)
			{
				SystemSounds.Beep.Play();
				return;
			}

			messageText.Text = message + Strings.Waiting;
			// Owner must be set before calling. The cursor is restored in the completion handler.
			OldCursor = Owner.Cursor;
			Owner.Cursor = System.Windows.Input.Cursors.Wait;
			// The worker starts before ShowDialog because ShowDialog blocks this call until the
			// dialog closes.
			Worker.RunWorkerAsync(action);
			StartTime = DateTime.Now;
			this.Opacity = 0.0;
			ShowDialog();
		}

		void Worker_RunWorkerCompleted(object Sender, RunWorkerCompletedEventArgs Result)
		{
			// Marshalled to the dialog's dispatcher, since the window and its Owner may only be
			// touched on the UI thread.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action<RunWorkerCompletedEventArgs>)delegate(RunWorkerCompletedEventArgs args)
			{
				Hide();
				Owner.Cursor = OldCursor;
				OldCursor = null;
				if (args != null)
				{
					if (args.Error != null)
					{
						var exc = args.Error;
						// Reflection-wrapped errors are unwrapped so the user sees the inner
						// message.
						while (exc is System.Reflection.TargetInvocationException)
							exc = exc.InnerException;
						if (exc is LicenseException)
							CriticalMessage(exc as LicenseException);
						else
							HandleError(exc);
					}
				}
			}, Result);
		}

		void HandleError(Exception exc)
		{
			string text = exc.Message;
			MessageBox.Show(text, Strings.AnErrorHasOccurred, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private void CriticalMessage(LicenseException exc)
		{
			string text = messageText.Text + Strings.LicenseException;
			MessageBox.Show(this, text, Strings.LicenseSupportNotification, MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}

	public sealed partial class ConfirmDialog : Window
	{
		internal static bool ShowConfirm(Window Owner, string caption)
		{
			ConfirmDialog msg = new ConfirmDialog();
			msg.Owner = Owner;
			msg.promptText.Text = caption;
			var result = msg.ShowDialog();
			// Cancel (IsCancel) or closing the window gives false or null, so only OK returns
			// true.
			return result == true;
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
	}
}
