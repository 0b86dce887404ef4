/*
 * Holds one current progress window in a static field guarded by instanceLock, and each window
 * keeps a previousInstance link. GetInstance reads that field. CloseWindow calls statusPanel.mbl,
 * closes the window and, if this window is still current, hands the field back to its link.
 */
#pragma warning disable
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MotionCapture.Ui
{
	internal sealed partial class ProgressWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		private static ProgressWindow instance;
		private System.Action action;
		private bool canClose;
		private ProgressWindow previousInstance;
		internal System.Windows.Controls.TextBlock statusText;
		internal StatusPanel statusPanel;
		private bool contentLoaded;
		private static readonly object instanceLock = new object();
		/// <summary>
		/// Reads the field under the lock and returns null when no window is current.
		/// </summary>
		public static ProgressWindow GetInstance()
		{
			object lockObject = null;
			ProgressWindow result;
			try
			{
				lockObject = ProgressWindow.instanceLock;
				Monitor.Enter(lockObject);
				result = ProgressWindow.instance;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			return result;
		}
		[DebuggerNonUserCode()]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings4.GetString(-2063333102), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId != 1)
			{
				if (connectionId != 2)
				{
					if (connectionId != 3)
					{
						this.contentLoaded = true;
					}
					else
					{
						this.statusPanel = (StatusPanel)target;
					}
				}
				else
				{
					this.statusText = (System.Windows.Controls.TextBlock)target;
				}
			}
			else
			{
				((ProgressWindow)target).Loaded += new RoutedEventHandler(this.OnWindowLoaded);
			}
		}
		private void CloseWindow()
		{
			object lockObject = null;
			this.statusPanel.mbl();
			// canClose is set before Close, so it already reads true while the window closes.
			this.canClose = true;
			base.Close();
			try
			{
				lockObject = ProgressWindow.instanceLock;
				Monitor.Enter(lockObject);
				// Only the current window restores its predecessor, and closing any other window
				// leaves instance unchanged.
				if (ProgressWindow.instance == this)
				{
					ProgressWindow.instance = this.previousInstance;
					this.previousInstance = null;
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}
	}
}
