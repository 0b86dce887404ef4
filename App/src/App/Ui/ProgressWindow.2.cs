/*
 * Declares a WPF window that shows a message and a spinner, and tracks the active window in a
 * static chain guarded by syncRoot. Run and the timer, completion, load and closing handlers
 * forward their arguments to ResourceAccess.fos().ckv under a key string, together with the
 * instance where there is one. CloseWindow stops the spinner, closes the window and pops it off
 * the chain.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Ui
{
    internal sealed class ProgressWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		/// <summary>
		/// Top of the chain of windows, where each window's previous field holds the one it
		/// replaced. It is read and written only while syncRoot is held.
		/// </summary>
		private static ProgressWindow current;

		private System.Action action;

		/// <summary>
		/// CloseWindow sets this to true just before calling Close, so it is already true when
		/// OnClosing runs for that close.
		/// </summary>
		private bool closedByCode;
		internal System.Windows.Controls.TextBlock messageText;
		internal SpinnerControl spinner;

		private bool contentLoaded;

		private ProgressWindow previous;

		public static ProgressWindow GetCurrent() {
			ProgressWindow window = default(ProgressWindow);
			object thisLock = syncRoot;
			bool lockTaken = false;
			try {
				System.Threading.Monitor.Enter(thisLock, ref lockTaken);
				window = ProgressWindow.current;
			} finally {
				if (lockTaken) {
					System.Threading.Monitor.Exit(thisLock);
				}
			}
			return window;
		}

		/// <summary>
		/// The static initializer runs before any static member is used, so GetCurrent can rely on
		/// this field although it is declared later.
		/// </summary>
		private static readonly object syncRoot = new object();

		private void OnTimerTick(object sender, System.EventArgs e) {
			ResourceAccess.fos().ckv(ResourceAccess.fot(), "#m*^l9heDZ", new object[] { this, sender, e }, null, null);
		}

		internal static void Run(System.Action action, string message) {
			ResourceAccess.fos().ckv(ResourceAccess.fot(), "[2;M/9heDZ", new object[] { action, message }, null, null);
		}

		private void OnActionCompleted(System.IAsyncResult result) {
			ResourceAccess.fos().ckv(ResourceAccess.fot(), "bn*K?9heDZ", new object[] { this, result }, null, null);
		}

		private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
			ResourceAccess.fos().ckv(ResourceAccess.fot(), "Aen!39heDZ", new object[] { this, sender, e }, null, null);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			ResourceAccess.fos().ckv(ResourceAccess.fot(), "4Y99!9heDZ", new object[] { this, e }, null, null);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		public void InitializeComponent() {
			if (this.contentLoaded) {
				return;
			}
			this.contentLoaded = true;
			System.Uri resourceLocater = new System.Uri(LookupStrings.fys(-1053648484), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId)
			{
			case 1:
			((ProgressWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
			return;
			case 2:
			this.messageText = ((System.Windows.Controls.TextBlock)(target));
			return;
			case 3:
			this.spinner = ((SpinnerControl)(target));
			return;
			}
			this.contentLoaded = true;
		}
		
		#region Methods

		private void CloseWindow() {
			this.spinner.Stop();
			this.closedByCode = true;
			this.Close();
			// Restores previous only if this window is still current. If another window has become
			// current since, the chain is left unchanged.
			object thisLock = syncRoot;
			bool lockTaken = false;
			try {
				System.Threading.Monitor.Enter(thisLock, ref lockTaken);
				if ((ProgressWindow.current == this)) {
					ProgressWindow.current = (this.previous);
					this.previous = null;
				}
			} finally {
				if (lockTaken) {
					System.Threading.Monitor.Exit(thisLock);
				}
			}
		}

		#endregion
	}
}
