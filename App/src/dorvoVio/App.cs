/*
 * Starts the WPF application and guards it against unsupported graphics hardware and unhandled
 * exceptions. Main records the version, using the ClickOnce deployment version when
 * network-deployed and the assembly version otherwise, then builds App. The App constructor
 * creates the main window, gives it a device-check callback and subscribes to both
 * unhandled-exception sources. OnStartup runs a hardware check before base startup, then passes
 * the window a file name to open. Both exception handlers share one lock and flag, so only the
 * first exception shows an error box, and that path ends with Shutdown(1).
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using dorvoVio.Rendering;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Threading;
using System.Threading;
using System.Deployment.Application;
using cytaRia;
using evveTix.MotionCapture;
using System.Runtime;

namespace dorvoVio
{
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public class App : Application
	{
		/// <summary>
		/// Set in Main before the App is constructed, so Version is null until Main has run.
		/// </summary>
		private static Version version;
		public static Version Version
		{
			get { return version; }
		}

		[STAThread]
		public static void Main()
		{
			version = ApplicationDeployment.IsNetworkDeployed
				? ApplicationDeployment.CurrentDeployment.CurrentVersion
				: typeof(App).Assembly.GetName().Version;

			var app = new App();
			// Run shows the window created in the constructor and blocks until the application
			// shuts down.
			app.Run(app.MainWindow);
		}

		private readonly object syncHandleException = new object();
		/// <summary>
		/// Guarded by syncHandleException and never reset, so once set, every later unhandled
		/// exception is swallowed without another box.
		/// </summary>
		private bool inUnhandledException;

		private App()
		{
			MainWindow = new MainWindow();
			// The window calls this with its graphics device service; a false result means
			// shutdown has already been requested.
			MainWindow.CheckVideoGraphicsDeviceCallback =
				gr => CheckShaderVersionAdv(gr);

			DispatcherUnhandledException += OnDispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		/// <summary>
		/// The getter casts, so assigning any Window that is not a MainWindow through the base
		/// property would make this throw.
		/// </summary>
		private new MainWindow MainWindow
		{
			get { return (MainWindow)base.MainWindow; }
			set { base.MainWindow = value; }
		}

		private void ShutdownBecauseOfGraphicsDevice(Window ownerWindow)
		{
			if (ownerWindow != null) ownerWindow.Close();
			var defaultAdapter = GraphicsAdapter.DefaultAdapter;
			string adapterName = defaultAdapter.Description;

			// Example: a description of "  Adapter A " becomes "\"Adapter A\" ", so the text
			// reads: Your video card "Adapter A" does not support. An empty description drops the
			// name entirely.
			if (String.IsNullOrEmpty(adapterName))
				adapterName = String.Empty;
			else
				adapterName = "\"" + adapterName.Trim() + "\" ";

			MessageBox.Show(
					"Your video card " + adapterName +
					"does not support Shader Model 4.0.\r\n\r\nThis application can only run on" +
					" Shader Model 4.0-compatible (DirectX 10-compatible) GPU.\r\n\r\n" +
					"For more info see http://www.vendor.example/en/wiki/index.php?title=Cameras_and_accessories#Video_Card",
					"zalleLix Studio - Not supported hardware",
					MessageBoxButton.OK, MessageBoxImage.Error,
					MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
			// Exit code 1 marks an abnormal exit, as in ShowErrorBox.
			Shutdown(1);
		}

		private void CheckShaderVersion()
		{
			var defaultAdapter = GraphicsAdapter.DefaultAdapter;
			// The hardware device counts as usable if any one of three display formats works with
			// a Color back buffer, with windowed set to false.
			bool workingHal =
				defaultAdapter.CheckDeviceType(DeviceType.Hardware,
											   SurfaceFormat.Bgr32,
											   SurfaceFormat.Color, false)
				|| defaultAdapter.CheckDeviceType(DeviceType.Hardware,
												  SurfaceFormat.Bgr555,
												  SurfaceFormat.Color, false)
				||
				defaultAdapter.CheckDeviceType(DeviceType.Hardware,
											   SurfaceFormat.Bgr565,
											   SurfaceFormat.Color, false);

			if (workingHal)
			{
				GraphicsDeviceCapabilities halCaps =
					defaultAdapter.GetCapabilities(DeviceType.Hardware);
				int psMajorVersion = halCaps.PixelShaderVersion.Major;
				int vsMajorVersion = halCaps.VertexShaderVersion.Major;

				const int shaderModel = 3;

				// Both pixel and vertex shader major versions must reach 3; for example, pixel
				// shader 3.0 with vertex shader 2.0 fails.
				if (psMajorVersion < shaderModel ||
							vsMajorVersion < shaderModel)
				{
					ShutdownBecauseOfGraphicsDevice(null);
				}
			}
			else
			{
				ShutdownBecauseOfGraphicsDevice(null);
			}
		}

		private bool CheckShaderVersionAdv(IGraphicsDeviceService graphicsDeviceService)
		{
			try
			{
				// Any exception from building or querying the FP32 blending capability is treated
				// the same as unsupported hardware.
				var fp32cap = new evveTix.XnaIntegration.FP32BlendingCaps(graphicsDeviceService.GraphicsDevice);
				if (!fp32cap.IsSupported())
				{
					// The main window is passed so it is closed before the message box appears.
					ShutdownBecauseOfGraphicsDevice(MainWindow);
					return false;
				}
			}
			catch (Exception)
			{
				ShutdownBecauseOfGraphicsDevice(MainWindow);
				return false;
			}
			return true;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			CheckShaderVersion();
			base.OnStartup(e);
			// FirstOrDefault yields null when there are no arguments, so ClickOnceHelper supplies
			// the file name instead.
			MainWindow.FileNameArg = e.Args.FirstOrDefault() ?? ClickOnceHelper.GetFileNameToOpen();
		}

		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			lock (syncHandleException)
			{
				if (!inUnhandledException)
				{
					inUnhandledException = true;
					// Marking it handled stops WPF from terminating right away; ShowErrorBox then
					// shuts the application down itself.
					e.Handled = true;
					ShowErrorBox(e.Exception);
				}
				else
				{
					// Exceptions raised after the first one, for example while the error box is
					// open, are marked handled and ignored.
					e.Handled = true;
				}
			}
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			lock (syncHandleException)
			{
				if (!inUnhandledException)
				{
					inUnhandledException = true;

					// Check if there is a deadlock. If UI is available, a symple test method should
					// be able to return immediately.
					var result = Dispatcher.Invoke(new Func<object>(CheckUIDeadlock), TimeSpan.FromSeconds(1));

					var exception = e.ExceptionObject as Exception;
					if (result != null)
					{
						// UI is alive, we can display a message box on it
						Dispatcher.Invoke(new Action(() => ShowErrorBox(exception)));
					}
					else
					{
						// UI is "dead", we have to create a new GUI thread to show an error message
						ShowErrorBoxOnOtherThread(exception);
					}
				}
			}
		}

		/// <summary>
		/// Returns a non-null object so the caller can tell a completed call from a timed-out null.
		/// </summary>
		private object CheckUIDeadlock()
		{
			return new object();
		}

		private void ShowErrorBox(Exception exception)
		{
			string editionName = null;

			// The cast yields null when the window is missing or its DataContext is another type,
			// and the pause step is then skipped.
			var mocapContext = (MainWindow == null ? null : MainWindow.DataContext) as MocapContext;
			if (mocapContext != null)
			{
				try
				{
					editionName = mocapContext.EditionName;
					// Failures while reading the edition or pausing are ignored so the error box
					// is still shown.
					mocapContext.PauseAll();
				}
				catch { }
			}

			try
			{
				ErrorBox.Show(MainWindow, exception, editionName);
			}
			finally
			{
				// The finally block makes sure shutdown happens even if showing the box throws.
				Shutdown(1);
			}
		}

		private void ShowErrorBoxOnOtherThread(Exception exception)
		{
			// The new thread is set to STA because WPF UI requires it; the owner is null because
			// the main window belongs to the hung thread. Join blocks until the box closes.
			var thread = new Thread(() => ErrorBox.Show(null, exception, null));
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
		}
	}
}
