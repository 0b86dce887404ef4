/*
 * A status source that always reports Processing under a fixed resource title and has no following
 * source. It counts as closed once Finish has stored a result. Finish marshals to the UI thread,
 * stops the capture control, stores the outcome and message, and raises Closed. The button also
 * stops the capture, then invokes closedHelper if one is set.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace ActorSetupWizard
{
    /// <summary>
    /// Логика взаимодействия для MocapStudioAppSettings.xaml
    /// </summary>
    internal sealed partial class StatusPanel : ViewBase, IStatusSource
    {
        public StatusPanel(int index)
        {
            this.index = index;
            this.InitializeComponent();            
        }

        readonly int index;

        /// <summary>
        /// Null means still open; any value, true or false, means Finish has run.
        /// </summary>
        bool? noSendProgress = null;
        EventHandler closed;
        Action closedHelper;

        string resultTitle;

        StatusKind IStatusSource.GetStatusKind()
        {
            return StatusKind.Processing;
        }

        string IStatusSource.GetTitle()
        {
            return ResourceStrings4.GetString(-1721266915);
        }

        void IStatusSource.Opened()
        {
        }

        IStatusSource IStatusSource.GetNext()
        {
            return null;
        }

        bool IStatusSource.IsClosed()
        {
            return noSendProgress != null;
        }

        event EventHandler IStatusSource.Closed
        {
            add { closed += value; }
            remove { closed -= value; }
        }

        void Finish(bool c, string msg)
        {
            // Invoke is synchronous, so a worker thread calling Finish waits until the Closed
            // handlers have run on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                captureControl.Stop();
                noSendProgress = c;
                resultTitle = msg;
                if (closed != null)
                {
                    closed(this, EventArgs.Empty);
                }
            }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Stopping here does not set noSendProgress, so the source still reports itself as
            // open afterwards.
            captureControl.Stop();

            if (closedHelper != null)
            {
                closedHelper();
            }
        }
    }
}
