/*
 * Runs a caller's action on a background worker and shows this window as a modal progress dialog
 * over its owner, with a wait cursor. DoWork starts the worker, records the start time and then
 * blocks in ShowDialog. When the worker finishes, completion is passed to the UI thread, which
 * hides the window, restores the cursor and reports any error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Threading;


namespace dorvoVio
{
	/// <summary>
	/// Interaction logic for ProgressDialog.xaml
	/// </summary>
	public partial class ProgressDialog : Window
	{
		public ProgressDialog()
		{
			this.InitializeComponent();
			
			this.worker.DoWork += worker_DoWork;
			this.worker.RunWorkerCompleted += worker_RunWorkerCompleted;
			
		}
		
		Cursor oldCursor;
		BackgroundWorker worker = new BackgroundWorker();
		DateTime startMoment;
		
		public void ShowProgress(Object sender, ProgressChangedEventArgs args)
		{
			// Fades in only after a visible lag: at 1000 ms opacity is 1000/1500 ≈ 0.67, and from
			// 1500 ms on it stays at 1.
			double timePassed = (DateTime.Now - startMoment).TotalMilliseconds;
			
			// don't display the dialog box if there is no perceivable lag to execute the action
			this.Opacity = (timePassed < 750) ? 0 : Math.Min(1, timePassed/1500);
			
			// resize the progress bar
			this.progressRectangle.Width = args.ProgressPercentage*this.progressBackground.ActualWidth / 100;
		}
		
		// Execute any action in the background and show the progress bar dialog
		public void DoWork(string title, System.Action action)
		{
			// A second call while a job is running only beeps; the action is dropped.
			if(this.worker.IsBusy)
			{
				SystemSounds.Beep.Play();
				return;
			}
			
			this.description.Text = title + "...";
			
			// Owner must be set beforehand; the cursor is saved so OnWorkerCompleted can restore
			// it.
			this.oldCursor = this.Owner.Cursor;
			this.Owner.Cursor = Cursors.Wait;

			this.worker.RunWorkerAsync(action);
			
			this.startMoment = DateTime.Now;
			this.Opacity = 0;
			// Blocks until OnWorkerCompleted hides the window; opacity 0 keeps quick actions from
			// flashing the dialog.
			this.ShowDialog();
		}
		
		// run in the backgound thread
		void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			Action action = e.Argument as Action;
			// DynamicInvoke wraps anything the action throws in TargetInvocationException.
			action.DynamicInvoke();
		}
		
		// called when the background thread finished the job
		void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// run in UI thread
			this.Dispatcher.BeginInvoke(new Action<RunWorkerCompletedEventArgs>(this.OnWorkerCompleted), DispatcherPriority.Normal, e);
		}

		void OnWorkerCompleted(RunWorkerCompletedEventArgs e)
		{
			this.Hide();
			
			this.Owner.Cursor = this.oldCursor;
			this.oldCursor = null;
			
			if(e != null && e.Error != null)
			{
				Exception exc = e.Error;
				// Unwraps nested invocation wrappers so the action's own exception is the one
				// reported.
				while(exc is TargetInvocationException)
					exc = exc.InnerException;
				
				if(exc is System.ComponentModel.LicenseException)
					this.ReportLicenseException(exc as System.ComponentModel.LicenseException);
				else
					this.ReportException(exc);
			}
		}
		
		void ReportException(Exception e)
		{
			string message = e.Message;
			
			MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}
		
		void ReportLicenseException(System.ComponentModel.LicenseException e)
		{
			string message = this.description.Text + " is not available in evaluation version.";
			
			MessageBox.Show(this, message, "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}
