/*
 * Modal progress window that runs one Action on a BackgroundWorker while the owner window shows a
 * wait cursor. Run sets the message, swaps the owner's cursor, starts the worker and shows the
 * dialog fully transparent, and ReportProgress fades it in and sizes the bar. On completion,
 * cleanup queued on the dispatcher hides the window, restores the cursor and reports any error.
 * Owner must be set before Run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace App.Ui
{
    public sealed class ProgressWindow : Window, IComponentConnector
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Owner's cursor as saved by Run, restored and cleared on completion.
        /// </summary>
        private Cursor previousCursor;
        private DateTime startTime;

        internal TextBlock messageText;
        internal Grid progressTrack;
        internal Rectangle progressBar;
        private bool contentLoaded;

        public ProgressWindow()
        {
            InitializeComponent();
            worker.DoWork += (sender, e) =>
            {
                // Runs on a worker thread, so the action must not touch UI elements; anything it
                // throws arrives later as the completion's Error.
                Action action = e.Argument as Action;
                action();
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                Action<RunWorkerCompletedEventArgs> onCompleted = args =>
                {
                    Hide();
                    Owner.Cursor = previousCursor;
                    previousCursor = null;
                    if (args != null && args.Error != null)
                    {
                        Exception error = args.Error;
                        // Unwraps exceptions raised through reflective calls so the shown message
                        // comes from the underlying failure.
                        while (error is TargetInvocationException)
                        {
                            error = error.InnerException;
                        }
                        ShowError(error);
                    }
                };
                Dispatcher.BeginInvoke(onCompleted, DispatcherPriority.Normal, e);
            };
        }

        public void ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            double elapsed = (DateTime.Now - startTime).TotalMilliseconds;
            // Stays invisible for the first 750 ms, then follows elapsed/1500 up to 1; e.g. 1000
            // ms gives about 0.67, and from 1500 ms it is fully opaque.
            Opacity = elapsed < 750d ? 0d : Math.Min(1d, elapsed / 1500d);
            // The bar takes that percentage of the track's current width, e.g. 40 percent of 300
            // gives 120.
            progressBar.Width = e.ProgressPercentage * progressTrack.ActualWidth / 100d;
        }

        public void Run(string message, Action action)
        {
            // A call while the worker is busy beeps and drops its action instead of queuing it.
            if (worker.IsBusy)
            {
                SystemSounds.Beep.Play();
                return;
            }
            messageText.Text = message + ResourceStrings4.GetString(-1053681454);
            previousCursor = Owner.Cursor;
            Owner.Cursor = Cursors.Wait;
            worker.RunWorkerAsync(action);
            startTime = DateTime.Now;
            // Starting transparent keeps the dialog from flashing up for actions that finish
            // within 750 ms.
            Opacity = 0d;
            ShowDialog();
        }

        private void ShowError(Exception error)
        {
            MessageDialog.ShowError(ResourceStrings4.GetString(-1053668264), error.Message);
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(-1053681468), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    messageText = (TextBlock)target;
                    return;
                case 2:
                    progressTrack = (Grid)target;
                    return;
                case 3:
                    progressBar = (Rectangle)target;
                    return;
            }
            contentLoaded = true;
        }
    }
}
