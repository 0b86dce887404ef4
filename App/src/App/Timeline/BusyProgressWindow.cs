/*
 * Runs a caller's action on a background worker while this window serves as a modal busy indicator
 * over its owner. ShowBusy sets the message and a wait cursor on the owner, starts the worker,
 * then blocks in ShowDialog. On completion, FinishWork is queued on the dispatcher; it hides the
 * window, restores the cursor and reports any error. Opacity fades in with elapsed time so that
 * quick jobs stay invisible.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
namespace App.Timeline
{
    public sealed partial class BusyProgressWindow : Window
    {
        private Cursor previousCursor;
        private DateTime startTime;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        public BusyProgressWindow()
        {
            this.InitializeComponent();
            this.worker.DoWork += this.OnDoWork;
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnWorkerCompleted);
        }
        public void OnWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            TimeSpan timeSpan = DateTime.Now - this.startTime;
            double totalMilliseconds = timeSpan.TotalMilliseconds;
            // Stays hidden for the first 750 ms, then jumps to half opacity and reaches full
            // opacity at 1500 ms; for example, 1125 ms gives 0.75.
            base.Opacity = (totalMilliseconds < 750.0) ? 0.0 : Math.Min(1.0, totalMilliseconds / 1500.0);
            this.progressBar.Width = e.ProgressPercentage * this.progressGrid.ActualWidth / 100.0;
        }
        public void ShowBusy(string message, Action work)
        {
            // A second request while work is running is refused with a beep rather than queued.
            if (this.worker.IsBusy)
            {
                SystemSounds.Beep.Play();
            }
            else
            {
                this.messageText.Text = message + ResourceStrings4.GetString(478276696);
                this.previousCursor = base.Owner.Cursor;
                base.Owner.Cursor = Cursors.Wait;
                // The worker starts before ShowDialog because ShowDialog does not return until
                // FinishWork hides the window.
                this.worker.RunWorkerAsync(work);
                this.startTime = DateTime.Now;
                base.Opacity = 0.0;
                base.ShowDialog();
            }
        }
        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            Action action = e.Argument as Action;
            // Runs on the worker thread; an exception thrown here surfaces as the Error passed to
            // FinishWork.
            action();
        }
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action<RunWorkerCompletedEventArgs>(this.FinishWork), DispatcherPriority.Normal, new object[]
            {
                    e
            });
        }
        private void FinishWork(RunWorkerCompletedEventArgs result)
        {
            base.Hide();
            base.Owner.Cursor = this.previousCursor;
            this.previousCursor = null;
            if (result != null && result.Error != null)
            {
                Exception ex = result.Error;
                // Peels off every nesting TargetInvocationException so the dialog shows the
                // innermost cause's message.
                while (ex is TargetInvocationException)
                {
                    ex = ex.InnerException;
                }
                this.ShowError(ex);
            }
        }
        private void ShowError(Exception error)
        {
            string message = error.Message;
            MessageDialog.ShowError(ResourceStrings4.GetString(478263506), message);
        }
    }
}
