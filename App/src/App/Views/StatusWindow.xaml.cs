/*
 * Loading window with a spinner, tracked through a static instance that is read and replaced under
 * a lock. The show-and-run entry point and the spinner-completed, loaded, closing and action-ended
 * handlers all pass their arguments to ResourceLoader's invoker along with a fixed key string.
 * CloseWindow stops the spinner, closes the window and hands the static slot back to the window
 * recorded as previous.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace App.Views
{
    public sealed partial class StatusWindow : Window
    {
        static StatusWindow _loadingWindow;

        public StatusWindow()
        {
            InitializeComponent();
            // Starts fully transparent, and the spinner's completion handler is DoAction.
            Opacity = 0;
            loadingAnimation.AddCompletedHandler(new EventHandler(DoAction));
        }

        /// <summary>
        /// Guards _loadingWindow for both GetInstance and CloseWindow.
        /// </summary>
        private static readonly object SyncObj = new object();

        public static StatusWindow GetInstance()
        {
            lock (SyncObj)
            {
                return _loadingWindow;
            }
        }

        public static void ShowAndInvoke(Action Action, string TaskName, bool DownloadEngine, bool DownloadShape)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "Z*^sKYd(M4", new object[] { Action, TaskName, DownloadEngine, DownloadShape });
        }

        private Action _action;
        private Exception _exception;
        private bool _released;
        private StatusWindow _previousWindow;
        private int _counter;

        void DoAction(object sender, EventArgs args)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), ";ma!BYd(M)", new object[] { this, sender, args });
        }

        void OnActionEnded(IAsyncResult result)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "J$cYnYd(Lp", new object[] { this, result });
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "7C9M4Yd(M%", new object[] { this, sender, e });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ResourceLoader.GetInvoker().een(ResourceLoader.GetResourceStream(), "7^TV5Yd(Ld", new object[] { this, e });
        }

        void CloseWindow()
        {
            loadingAnimation.StopSpinner();
            // Set before Close, so it is already true when Close invokes the OnClosing override.
            _released = true;
            Close();
            lock (SyncObj)
            {
                // Only the registered window hands the slot back to its _previousWindow, whose
                // reference is then dropped. If another window has since been registered, nothing
                // changes.
                if (_loadingWindow == this)
                {
                    _loadingWindow = _previousWindow;
                    _previousWindow = null;
                }
            }
        }
    }
}
