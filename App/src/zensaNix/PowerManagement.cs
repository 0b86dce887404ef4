/*
 * Keeps the machine awake and prevents standby while the application needs it. The constructor
 * hooks the main window's message loop and starts a five-second timer on the window's dispatcher.
 * Both ask the same callback what to prevent. Each tick turns the answer into
 * SetThreadExecutionState flags. A standby query from Windows is refused only when the callback
 * includes StandBy and the system allows user interaction. Dispose clears the execution state,
 * stops the timer and removes the hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace zensaNix
{
	public class PowerManagement:IDisposable
	{
		[FlagsAttribute]
		private enum ExecutionStates : uint
		{
			/// <summary>
			/// Fail is the value the API returns when a call fails, and the tick handler checks for
			/// it.
			/// </summary>
			Fail=0,
			SystemRequired = 0x00000001,
			DisplayRequired = 0x00000002,
			AwayModeRequired = 0x00000040,
			/// <summary>
			/// Continuous makes the flags last until the next call, so a call with Continuous alone
			/// clears earlier requests.
			/// </summary>
			Continuous= 0x80000000
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError =true)]
		static extern ExecutionStates SetThreadExecutionState(ExecutionStates executionStates);

		const int WM_POWERBROADCAST	=0x0218;
		const int PBT_APMQUERYSUSPEND=0;
		const int BROADCAST_QUERY_DENY = 0x424D5144;
		const int TRUE =1;

		public readonly Func<Denies> WhatNeedToPreventCallback;
		public readonly Window MainWindow;

		/// <summary>
		/// The window must already have a native handle, because SubscribeToWindowMessages gets the
		/// HwndSource from that handle and adds the hook straight away.
		/// </summary>
		public PowerManagement(Window mainWindow,Func<Denies> whatNeedToPreventCallback)
		{
			if (mainWindow == null) throw new ArgumentNullException("mainWindow");
			if (whatNeedToPreventCallback == null) throw new ArgumentNullException("whatNeedToPreventCallback");
			MainWindow=mainWindow;
			WhatNeedToPreventCallback=whatNeedToPreventCallback;
			SubscribeToWindowMessages();
			CreateTimer(mainWindow.Dispatcher);
		}

		#region IDisposable
		public void Dispose()
		{
			SetThreadExecutionState(ExecutionStates.Continuous);
			if (timer!=null)
			{
				timer.Stop();
				timer=null;
			}
			if (hwndSource != null)
			{
				if (!hwndSource.IsDisposed)
				{
					// The hook is removed only while the source is still alive, and both
					// references are cleared either way.
					if (hook != null) hwndSource.RemoveHook(hook);
				}
				hwndSource = null;
				hook = null;
			}
		}
		#endregion IDisposable

		#region Windows messages

		private void SubscribeToWindowMessages()
		{
			var interopHelper = new WindowInteropHelper(MainWindow);
			hwndSource=HwndSource.FromHwnd(interopHelper.Handle);
			hook = MessageProc;
			hwndSource.AddHook(hook);
		}

		/// <summary>
		/// For a suspend query the message is marked handled. For example, if the callback returns
		/// StandBy|DisplayOff and lParam is 1, the result is BROADCAST_QUERY_DENY. With lParam 0 or
		/// no StandBy, it returns TRUE, which lets the suspend go ahead.
		/// </summary>
		private IntPtr MessageProc(IntPtr hwnd,int msg,IntPtr wParam,IntPtr lParam,ref bool handled)
		{
			if (msg==WM_POWERBROADCAST && wParam.ToInt32()==PBT_APMQUERYSUSPEND)
			{
				handled=true;
				var standByRequest=(WhatNeedToPreventCallback.Invoke()&Denies.StandBy)==Denies.StandBy;
                var userInteractionAllowed = (lParam.ToInt32() & TRUE) == TRUE;
				var ret = (standByRequest && userInteractionAllowed) ? BROADCAST_QUERY_DENY : TRUE;
				return new IntPtr(ret);
			}
			// Zero is returned with handled left false, so WPF processes every other message as
			// usual.
			return IntPtr.Zero; //for unhandled cases
		}
		#endregion Windows messages

		#region Timer
		/// <summary>
		/// These are flags, so one callback result can ask to prevent both standby and display-off.
		/// </summary>
		[FlagsAttribute]
		public enum Denies
		{
			None=0,
			StandBy=1,
			DisplayOff = 2,
		}

		private void CreateTimer(Dispatcher dispatcher)
		{
            // The timer runs on the window's dispatcher, so the callback and the API call run on
            // the UI thread every five seconds.
            timer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Input, OnTimerTick, dispatcher);
			timer.Start();
		}

		private void OnTimerTick(object src,EventArgs e)
		{
			// For example, DisplayOff alone gives Continuous|DisplayRequired|AwayModeRequired, and
			// None gives just Continuous, which clears any earlier request.
			var denies = WhatNeedToPreventCallback.Invoke();
			var states = ExecutionStates.Continuous;
			if ((denies&Denies.StandBy)==Denies.StandBy)
			{
				states |= ExecutionStates.SystemRequired | ExecutionStates.AwayModeRequired;
			}
			if ((denies&Denies.DisplayOff)==Denies.DisplayOff)
			{
				states |= ExecutionStates.DisplayRequired | ExecutionStates.AwayModeRequired;
			}
			var ret = SetThreadExecutionState(states);
			if (ret==0 && (states&ExecutionStates.AwayModeRequired)== ExecutionStates.AwayModeRequired)
			{
				//away is not supported.Retry without that.
				states= (ExecutionStates)((uint)states & ~(uint)ExecutionStates.AwayModeRequired);
				SetThreadExecutionState(states);
			}
		}

		private DispatcherTimer timer;

		#endregion Timer
		private HwndSource hwndSource;
		private HwndSourceHook hook;
	}
}
