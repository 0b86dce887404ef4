/*
 * Provides a shell window whose live instance is kept in a static field under a lock. Each window
 * remembers the one it displaced. CloseDialog hands the current slot back to that earlier window.
 * Load, tick, invoke-completion and closing events, along with RunOnUiThread, pass their arguments
 * to a ScriptLoader call.
 */
namespace Viewer
{
	internal sealed partial class ShellWindow : System.Windows.Window
	{
		/// <summary>
		/// Read and written only while holding instanceLock.
		/// </summary>
		private static ShellWindow currentInstance;

		private System.Action pendingAction;

		/// <summary>
		/// Set in CloseDialog just before Close is called.
		/// </summary>
		private bool isClosed;

		private ShellWindow previousInstance;

		internal System.Windows.Controls.TextBlock titleText;

		internal StatusFooter footer;

		private static readonly object instanceLock = new object();

		public static ShellWindow GetInstance()
		{
			lock (instanceLock)
			{
				return currentInstance;
			}
		}

		private void OnTick(object sender, System.EventArgs e)
		{
			ScriptLoader.ktv().dwa(ScriptLoader.ktw(), ">j^hBn*f`6", new object[3]
			{
				this,
				sender,
				e
			}, null, null);
		}

		internal static void RunOnUiThread(System.Action action, string description)
		{
			ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "(]!@^n*f`6", new object[2]
			{
				action,
				description
			}, null, null);
		}

		private void OnInvokeCompleted(System.IAsyncResult result)
		{
			ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "7+gejn*f`6", new object[2]
			{
				this,
				result
			}, null, null);
		}

		private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			ScriptLoader.ktv().dwa(ScriptLoader.ktw(), "nCQskn*f`6", new object[3]
			{
				this,
				sender,
				e
			}, null, null);
		}

		/// <summary>
		/// The CancelEventArgs is passed along so the forwarded call can set Cancel.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			ScriptLoader.ktv().dwa(ScriptLoader.ktw(), ">GUQMn*f`6", new object[2]
			{
				this,
				e
			}, null, null);
		}

		public void InitializeComponent()
		{
			Loaded += new System.Windows.RoutedEventHandler(OnLoaded);

			System.Windows.Controls.StackPanel root = new System.Windows.Controls.StackPanel();
			titleText = new System.Windows.Controls.TextBlock();
			root.Children.Add(titleText);
			footer = new StatusFooter();
			root.Children.Add(footer);

			Content = root;
		}

		/// <summary>
		/// The slot is restored only if this window is still current. If B displaced A, closing B
		/// makes A current again; closing A while B is current leaves B in place.
		/// </summary>
		private void CloseDialog()
		{
			footer.mry();
			isClosed = true;
			Close();
			lock (instanceLock)
			{
				if (currentInstance == this)
				{
					currentInstance = previousInstance;
					previousInstance = null;
				}
			}
		}
	}
}
