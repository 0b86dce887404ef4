/*
 * Keeps a single current dialog in a static field guarded by a lock, with each dialog remembering
 * the one it replaced, so the dialogs form a stack. PopClose stops playback, closes the window
 * and, if this dialog is still current, makes its parent current again. Ticks, load, closing,
 * completion and the static InvokeAction are passed to an invoker loaded through ResourceLoader,
 * together with this instance and the event arguments.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.IO;

namespace App.BoneSelection
{
    internal sealed partial class SingletonDialog : Window
    {
        private static readonly object messageBoxCreationLock = new object();
        static SingletonDialog currentMessageBox;

        private Action loadAction;
        bool forceClose;
        SingletonDialog parentMessagebox;

        /// <summary>
        /// This returns whichever dialog is current, or null when none is. The lock keeps the read
        /// in step with the swap in PopClose.
        /// </summary>
        public static SingletonDialog GetInstance()
        {
            lock (messageBoxCreationLock)
            {
                SingletonDialog messageBox = currentMessageBox;
                return messageBox;
            }
        }

        public SingletonDialog()
        {
            InitializeComponent();
            forceClose = false;
        }

        private void OnTick(object sender, EventArgs e)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            invoker.Invoke(stream, "9&b2EIt)rt", new object[] { this, sender, e }, null, null);
        }

        internal static void InvokeAction(Action action, string actionTitle)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            invoker.Invoke(stream, "mc8_AIt)rt", new object[] { action, actionTitle }, null, null);
        }

        private void OnActionCompleted(IAsyncResult result)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            invoker.Invoke(stream, "<7-&>It)rt", new object[] { this, result }, null, null);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            invoker.Invoke(stream, "r7$(?It)rt", new object[] { this, sender, e }, null, null);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            MethodInvoker invoker = ResourceLoader.GetInvoker();
            Stream stream = ResourceLoader.GetStream();
            invoker.Invoke(stream, "MpH`sIt)rt", new object[] { this, e }, null, null);
        }

        /// <summary>
        /// The window is closed before the current-dialog swap. The swap happens only if no other
        /// dialog has become current in the meantime.
        /// </summary>
        private void PopClose()
        {
            playerControl.Stop();
            forceClose = true;
            this.Close();
            lock (messageBoxCreationLock)
            {
                // The cast to object forces a plain reference comparison.
                if((object)SingletonDialog.currentMessageBox == this)
                {
                    SingletonDialog.currentMessageBox = parentMessagebox;
                    parentMessagebox = null;
                }
            }
        }
    }
}
