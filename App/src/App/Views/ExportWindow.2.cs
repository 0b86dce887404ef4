/*
 * Hosts the export view model in a window whose closing is routed through that model. When the
 * user closes the window or presses cancel, the code calls mfz on the model instead of closing.
 * Only the callback registered through mfs sets closeAllowed and then closes for real. On load the
 * window clears one style bit and then calls the model's mfu.
 */
namespace App.Views {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	
	internal sealed class ExportWindow : Window, IComponentConnector {
		private readonly ExportViewModel viewModel;
		/// <summary>
		/// Set just before a deliberate Close so that OnClosing lets the close go through.
		/// </summary>
		private bool closeAllowed;
		private bool _contentLoaded;
		[DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError=true)]
		private static extern int GetWindowLong(IntPtr hWnd, int index);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hWnd, int index, int newValue);

		public ExportWindow() {
			this.InitializeComponent();
		}

		internal ExportWindow(ExportViewModel viewModel) : this() {
			this.viewModel = viewModel;
			viewModel.mfs((object sender, EventArgs e) => {
				this.closeAllowed = true;
				AppHelper.qmu();
				this.Close();
				return;
			}
			);
			base.DataContext = viewModel;
		}

		private void OnCancelClick(object sender, RoutedEventArgs e) {
			if (this.viewModel != null) {
				this.viewModel.mfz();
				return;
			}
			// Without a view model there is nothing to pass the cancel to, so the window closes at
			// once.
			this.closeAllowed = true;
			AppHelper.qmu();
			this.Close();
		}

		private void OnMinimizeClick(object sender, RoutedEventArgs e) {
			AppHelper.qmc().MainWindow.WindowState = WindowState.Minimized;
		}

		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);
			if (!this.closeAllowed && this.viewModel != null) {
				this.viewModel.mfz();
				// The close is cancelled here, so the view model decides when the window may go.
				e.Cancel = true;
			}
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (this._contentLoaded) {
				return;
			}
			this._contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.pxg(1110990720), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId)
			{
				case 1:
					((ExportWindow)target).Loaded += delegate(object sender, RoutedEventArgs e) {
						IntPtr handle = new System.Windows.Interop.WindowInteropHelper((Window)this).Handle;
						// Index -16 reads the window style. ANDing it with -524289 clears bit
						// 0x80000 (WS_SYSMENU), which removes the system menu and the title-bar
						// buttons.
						SetWindowLong(handle, -16, GetWindowLong(handle, -16) & -524289);
						if (this.viewModel != null) {
							AppHelper.qmu();
							this.viewModel.mfu();
						}
					}
					;
					return;
				case 2:
					((Button)target).Click += this.OnMinimizeClick;
					return;
				case 3:
					((Button)target).Click += this.OnCancelClick;
					return;
			}
			// A connection id other than 1, 2 or 3 marks the content as loaded.
			this._contentLoaded = true;
		}
	}
}
