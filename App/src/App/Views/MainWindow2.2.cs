/*
 * Provides a progress window that starts fully transparent. Its load, rotation, completion,
 * closing and static trace entry points each get an ObjectInvoker and a Stream from
 * ResourceLocator, then pass a key string and their own arguments to invoker.hsx, so their
 * behaviour comes from that call. CloseWindow stops the spinner, marks the window closed and
 * closes it. Under s_lock, if this window is the static instance, it hands the slot back to
 * lastInstance. GetInstance reads the slot under the same lock.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace App.Views
{
    /// <summary>
    /// MainWindow2.xaml 的交互逻辑
    /// </summary>
    public sealed partial class MainWindow2 : Window
    {
        private static MainWindow2 s_instance;
        private Action waitForAction;
        private Exception waitForException;
        private bool isClosed;
        private MainWindow2 lastInstance;
        private int pendingCount;

        public MainWindow2()
        {
            InitializeComponent();
            // Starts at zero opacity, so showing the window displays nothing until Opacity is
            // raised.
            Opacity = 0.0;
            // Registers _WaitForWindow_Loaded through the progress control's AddRotatedHandler,
            // not through the window's Loaded event.
            w_progressIndeterminate.AddRotatedHandler(new EventHandler(_WaitForWindow_Loaded));
        }

        /// <summary>
        /// Guards s_instance for both GetInstance and the hand-back in CloseWindow.
        /// </summary>
        static readonly object s_lock = new object();

        public static MainWindow2 GetInstance()
        {
            lock (s_lock)
            {
                return s_instance;
            }
        }

        private void _WaitForWindow_Loaded(object sender, EventArgs e)
        {
            ObjectInvoker invoker = ResourceLocator.oam();
            Stream script = ResourceLocator.oan();
            // The object array passes this window, the sender and the event args, in that order,
            // to invoker.hsx.
            invoker.hsx(script, "[T*;0#6tJ=", new object[] { this, sender, e });
        }

        public static void TraceCall(Action action, string title, bool showCancelButton, bool isWideResult)
        {
            ObjectInvoker invoker = ResourceLocator.oam();
            Stream script = ResourceLocator.oan();
            // Static, so the array carries only the caller's four arguments and no window.
            invoker.hsx(script, "dpE(W#6tJ=", new object[] { action, title, showCancelButton, isWideResult });
        }

        private void OnActionCompleted(IAsyncResult ar)
        {
            ObjectInvoker invoker = ResourceLocator.oam();
            Stream script = ResourceLocator.oan();
            invoker.hsx(script, "raPp1#6tJ=", new object[] { this, ar });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ObjectInvoker invoker = ResourceLocator.oam();
            Stream script = ResourceLocator.oan();
            invoker.hsx(script, "oO%Y$#6tJ=", new object[] { this, sender, e });
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            ObjectInvoker invoker = ResourceLocator.oam();
            Stream script = ResourceLocator.oan();
            invoker.hsx(script, ";/6.6#6tJ=", new object[] { this, e });
            // The invoker call runs first and receives e before base.OnClosing raises Closing with
            // the same args.
            base.OnClosing(e);
        }

        private void CloseWindow()
        {
            // Stops the spinner and sets isClosed before Close(), which runs OnClosing.
            w_progressIndeterminate.StopSpinning();
            isClosed = true;
            Close();
            lock (s_lock)
            {
                // Only the current instance restores lastInstance, then clears its own reference
                // to it. Closing any other window leaves s_instance unchanged.
                if (s_instance == this)
                {
                    s_instance = lastInstance;
                    lastInstance = null;
                }
            }
        }

    }
}
