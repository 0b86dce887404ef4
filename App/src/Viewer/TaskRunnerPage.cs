/*
 * Runs a job page whose outcome is reported back through the IJob members. A click on the page's
 * button calls Host.mry and then the stored buttonAction. Complete packs the outcome into a
 * DispatchState and runs it synchronously on the page's Dispatcher. There it calls Host.mry,
 * records result and resultMessage, and raises finished. Until then result is null, so the IJob
 * member reading result.HasValue reports false; handlers attach to finished through the add and
 * remove members.
 */
using System;
using System.Windows;
namespace Viewer
{
    internal sealed class TaskRunnerPage : IPage, IJob, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Raised once per applied completion, with the page as sender.
        /// </summary>
        private System.EventHandler finished;
        private System.Action buttonAction;
        /// <summary>
        /// Null until ApplyToOwner runs; afterwards it holds the success flag passed to Complete.
        /// </summary>
        private bool? result;
        private string resultMessage;
        internal StatusFooter Host;
        private bool contentLoaded;
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.Host.mry();
            if (this.buttonAction != null)
            {
                // The delegate is copied to a local before the call, so the one invoked is the one
                // that was checked for null.
                System.Action action = this.buttonAction;
                action();
            }
        }
        ResultKind IJob.__n33d2c1040d3228c4f6bcb448()
        {
            // Reports ResultKind.Processing no matter whether the job has completed.
            return ResultKind.Processing;
        }
        string IJob.__n4abeb8d18672bcbe22a54caa()
        {
            return ResourceStrings4.GetString(1188193733);
        }
        void IJob.__n5456fd8d5c5f92edaef560f4()
        {
            ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "D.;bqn*f`6", new object[] { this }, null, null);
        }
        IJob IJob.__n58d6feb9cfe20d6332c6be10()
        {
            return (IJob)ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "[:JOfn*f`6", new object[] { this }, null, null);
        }
        bool IJob.__n01ef73602b609a1b08053fd3()
        {
            return this.result.HasValue;
        }
        void IJob.__n9a5c22b30acfde7f51c5017b(System.EventHandler handler)
        {
            this.finished += handler;
        }
        void IJob.__n0139f6a3df3ea5af01aa9ddc(System.EventHandler handler)
        {
            this.finished -= handler;
        }
        private void Complete(bool succeeded, string message)
        {
            DispatchState state = new DispatchState
            {
                Succeeded = succeeded,
                Message = message,
                Owner = this
            };
            // Invoke blocks the calling thread until the dispatcher thread has run ApplyToOwner,
            // so the fields and the event are updated on that thread.
            this.Dispatcher.Invoke(new System.Action(state.ApplyToOwner));
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings4.GetString(1188193776), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.Host = (StatusFooter)target;
                    return;
                case 2:
                    ((System.Windows.Controls.Button)target).Click += new RoutedEventHandler(this.OnButtonClick);
                    return;
            }
            this.contentLoaded = true;
        }
        /// <summary>
        /// Carries Complete's arguments across to the dispatcher thread; its ApplyToOwner method is
        /// the delegate that gets invoked.
        /// </summary>
        private sealed class DispatchState
        {
            public TaskRunnerPage Owner;
            public bool Succeeded;
            public string Message;
            public void ApplyToOwner()
            {
                this.Owner.Host.mry();
                this.Owner.result = this.Succeeded;
                this.Owner.resultMessage = this.Message;
                // Skipped when no handler has been added. Otherwise the page is the sender and
                // EventArgs.Empty is the argument.
                if (this.Owner.finished != null)
                {
                    this.Owner.finished(this.Owner, EventArgs.Empty);
                }
            }
        }
    }
}
