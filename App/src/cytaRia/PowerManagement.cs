using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace cytaRia
{
    /// <summary>
    /// PowerManagement allows you to marshall powerbroadcast messages and
    /// set thread execution state to prevent standby and/or display off.
    ///
    /// To use, instantiate in Window_Loaded, providing a 
    /// WhatNeedsPreventingCallback and a MainWindow. Call Dispose when your
    /// window is closing.
    /// </summary>
    internal class PowerManagement : IDisposable
    {
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMQUERYSUSPEND = 0x0000;
        private const int BROADCAST_QUERY_DENY = 0x424D5144;
        private const int TRUE = 1;

        public readonly Func<Denies> WhatNeedToPreventCallback;
        public readonly Window MainWindow;

        private System.Windows.Forms.Timer timer;
        private HwndSource hwndSource;
        private HwndSourceHook hook;

        /// <summary>
        /// Both arguments are required. The callback runs on the UI thread, from the timer and from
        /// the window hook.
        /// </summary>
        public PowerManagement(Window mainWindow
            , Func<Denies> whatNeedToPreventCallback)
        {
            if (mainWindow == null)
            {
                throw new ArgumentNullException("mainWindow");
            }

            if (whatNeedToPreventCallback == null)
            {
                throw new ArgumentNullException("whatNeedToPreventCallback");
            }

            MainWindow = mainWindow;
            WhatNeedToPreventCallback = whatNeedToPreventCallback;

            SubscribeToWindowMessages();
            CreateTimer();
        }

        public void Dispose()
        {
            // Continuous alone releases any standby or display request made by the timer.
            SetThreadExecutionState(ExecutionStates.Continuous);

            // cleanup timer
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }

            // cleanup winproc
            if (hwndSource != null)
            {
                // The source belongs to the window, which may already have destroyed it on close;
                // removing the hook is skipped then.
                if (!hwndSource.IsDisposed)
                {
                    if (hook != null)
                    {
                        hwndSource.RemoveHook(hook);
                    }
                }
                hwndSource = null;
                hook = null;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern ExecutionStates SetThreadExecutionState(ExecutionStates executionStates);
        
        [Flags]
        private enum ExecutionStates : uint
        {
            Fail = 0,
            SystemRequired = 0x00000001,
            DisplayRequired = 0x00000002,
            AwayModeRequired = 0x00000040,
            Continuous = 0x80000000,
        }

        /// <summary>
        /// This code allows us to interact with Windows to prevent it from going to
        /// standby or going to display off.
        ///
        /// Done in two parts:
        /// 
        /// 1) Set recurring timer to tell Windows we are using power, processor
        /// or display on and should not interrupt us.
        /// 
        /// 2) Interact with power broadcast messages to participate in the dance.
        /// </summary>
        [Flags]
        public enum Denies
        {
            None = 0,
            StandBy = 1
            , DisplayOff = 2
        }

        private void SubscribeToWindowMessages()
        {
            // get window handle
            WindowInteropHelper helper = new WindowInteropHelper(MainWindow);
            // The handle exists only once the window has been shown, so this must run after
            // Loaded; before that FromHwnd gets a zero handle.
            hwndSource = HwndSource.FromHwnd(helper.Handle);

            // register winproc callback
            hook = MessageProc;
            hwndSource.AddHook(hook);
        }

        private IntPtr MessageProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == WM_POWERBROADCAST)
            {
                if (wParam.ToInt32() == PBT_APMQUERYSUSPEND)
                {
                    // handled stops other hooks and the default window procedure from answering
                    // this query.
                    handled = true;
                    
                    bool doesPreventStandBy = (WhatNeedToPreventCallback()
                        & Denies.StandBy) == Denies.StandBy;

                    // if doesPreventStandBy is True, send back
                    // BROADCAST_QUERY_DENY indicating that we are busy
                    // OTHERWISE return TRUE indicating Windows is free
                    // to go to standby.
                    int acknowledge = (((lParam.ToInt32() & TRUE) == TRUE) && doesPreventStandBy)
                        ? BROADCAST_QUERY_DENY
                        : TRUE;

                    return new IntPtr(acknowledge);
                }
            }

            return IntPtr.Zero;
        }

        private void CreateTimer()
        {
            timer = new System.Windows.Forms.Timer();
            // Interval in milliseconds. Each tick restates the wanted flags, so a change in the
            // callback's answer takes effect within 5 seconds.
            timer.Interval = 5 * 1000; // 5 seconds
            timer.Tick += OnTimerTick;
            timer.Start();
        }

        private void OnTimerTick(object src, EventArgs e)
        {
            Denies denies = WhatNeedToPreventCallback();

            // Continuous keeps the state set until the next call; without it the flags would only
            // reset the idle timers once. Denies.None leaves just Continuous, which lets the
            // system sleep and the display turn off again.
            ExecutionStates executionState = ExecutionStates.Continuous;

            if ((denies & Denies.StandBy) == Denies.StandBy)
            {
                executionState = executionState | ExecutionStates.SystemRequired
                    | ExecutionStates.AwayModeRequired;
            }

            if ((denies & Denies.DisplayOff) == Denies.DisplayOff)
            {
                executionState = executionState | ExecutionStates.DisplayRequired | ExecutionStates.AwayModeRequired;
            }

            // Fail (0) means the call was rejected. Some systems reject AwayModeRequired, so the
            // request is retried without it rather than losing SystemRequired and DisplayRequired
            // as well.
            if (SetThreadExecutionState(executionState) == ExecutionStates.Fail &&
                (executionState & ExecutionStates.AwayModeRequired) == ExecutionStates.AwayModeRequired)
            {
                // remove away mode and try again
                executionState = executionState 
                    & ~ExecutionStates.AwayModeRequired;

                SetThreadExecutionState(executionState);
            }
        }
    }
}
