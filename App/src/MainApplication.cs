/*
 * Starts the desktop application. Main sets the thread culture and exits with code 1 when the
 * default graphics adapter is incompatible, or code 2 when the driver is neither found nor found
 * after starting its service. It then registers the version manager, builds the application and
 * runs its main window. The constructor hooks three unhandled-exception sources, creates the
 * resource pool and update handler, merges shared dictionaries and creates the main window.
 * Startup arguments then set the active state, silent mode or a base name on that window. All
 * three exception handlers share one lock and one flag, so only the first failure is reported
 * before the process exits.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using App.Views;
using cytaRia;

public sealed class MainApplication : System.Windows.Application
{
    /// <summary>
    /// Stays null if its construction throws, because that failure is only logged and the
    /// constructor carries on.
    /// </summary>
    private readonly ResourcePool _resourcePool;
    private readonly ContextEventForwarder contextForwarder;
    private readonly zensaNix.AutoUpdateHandler _updateHandler;
    private bool isSilentMode;
    /// <summary>
    /// Read and written only under _sync; the first handler to find it false reports the error and
    /// ends the process.
    /// </summary>
    private bool exceptionHandled;
    private readonly object _sync = new object();

    private MainApplication()
    {
        // Hooked before anything else in the constructor so later construction failures can reach
        // them.
        DispatcherUnhandledException += XappDispatcherUnhandledException;
        System.Windows.Forms.Application.ThreadException += XappThreadException;
        AppDomain.CurrentDomain.UnhandledException += XappUnhandledException;
        contextForwarder = new ContextEventForwarder();
        try
        {
            // The factory is handed GetSession, which calls Dispatcher.VerifyAccess, so any
            // session lookup through it must happen on the UI thread.
            _resourcePool = new ResourcePool(DataContextFactory.AssemblyTitle, () => new DataContextFactory(Dispatcher, GetSession), false, null, contextForwarder, 1);
        }
        catch (Exception ex) { TempLogger.Log(ResourceStrings4.GetString(-194597677) + ex, Array.Empty<object>()); }
        _updateHandler = new zensaNix.AutoUpdateHandler(ServiceLocator.GetRequiredService<AppVersionManager>());
        // GetAutoUpdater returns _updateHandler, so these subscriptions depend on the assignment
        // just above.
        GetAutoUpdater().ShowUI += OnShowUpdateUI;
        GetAutoUpdater().ExitApp += (_, __) =>
        {
            // Under WPF's default shutdown mode, closing this window ends Run once no other
            // windows are open.
            GetMainWindow().Close();
        };
        Resources.MergedDictionaries.Add(new zensaNix.SharedResourceDictionary { Source = new Uri(ResourceStrings4.GetString(-194597084), UriKind.Relative) });
        Resources.MergedDictionaries.Add(new zensaNix.SharedResourceDictionary { Source = new Uri(ResourceStrings4.GetString(-194597055), UriKind.Relative) });
        Resources.MergedDictionaries.Add(new zensaNix.SharedResourceDictionary { Source = new Uri(ResourceStrings4.GetString(-194597017), UriKind.Relative) });
        Resources.MergedDictionaries.Add(new zensaNix.SharedResourceDictionary { Source = new Uri(ResourceStrings4.GetString(-194596976), UriKind.Relative) });
        NativeLibraryLoader.RegisterNames(new string[1] { ResourceStrings4.GetString(-194596940) });
        SetMainWindow(new MainWindow2());
        // Each change of the main window re-attaches the forwarder to the session found in the
        // window's DataContext.
        GetMainWindow().AddChangedHandler(new EventHandler(OnMainWindowChanged));
    }

    /// <summary>
    /// Cached once so PumpMessages does not build a new delegate on every call.
    /// </summary>
    private static readonly System.Windows.Threading.DispatcherOperationCallback _exitFrameCallback = ExitFrame;
    public static MainApplication GetCurrent() => (MainApplication)Current;
    [STAThread]
    public static void Main()
    {
        SetCulture();
        if (!CheckGpu()) { Environment.Exit(1); return; }
        if (!CheckDriver()) { Environment.Exit(2); return; }

        // Must be registered before the constructor runs, which resolves it with
        // GetRequiredService when creating the update handler.
        ServiceLocator.SetService(new AppVersionManager(ResourceStrings4.GetString(-194596921), (AppVersionManager.UriTemplate)ResourceStrings4.GetString(-194596883), (AppVersionManager.UriTemplate)ResourceStrings4.GetString(-194597315)));

        var app = new MainApplication();
        if (app.GetMainWindow() != null)
            app.Run(app.GetMainWindow());
    }

    private static void SetCulture()
    {
        // Both the current thread and the default for later threads get this culture, so threads
        // created afterwards use it too; the UI culture is left unchanged.
        var cc = System.Globalization.CultureInfo.GetCultureInfo(ResourceStrings4.GetString(-194597256));
        System.Threading.Thread.CurrentThread.CurrentCulture = cc;
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cc;
    }

    private void OnMainWindowChanged(object s, EventArgs e)
    {
        contextForwarder.Attach(GetSession());
    }

    /// <summary>
    /// VerifyAccess throws off the UI thread; the result is null when there is no main window or
    /// its DataContext is not a session.
    /// </summary>
    private MotionCaptureSession GetSession()
    {
        Dispatcher.VerifyAccess();
        return GetMainWindow()?.DataContext as MotionCaptureSession;
    }

    public zensaNix.AutoUpdateHandler GetAutoUpdater() => _updateHandler;
    private ExportWindow GetMainWindow() => (ExportWindow)MainWindow;
    private void SetMainWindow(ExportWindow window) => MainWindow = window;
    public bool IsSilentMode() => isSilentMode;
    private void SetSilentMode(bool v) => isSilentMode = v;

    private static void ShowGpuError(string gpuName)
    {
        // A null or blank adapter name leaves the name part empty; otherwise the trimmed name is
        // formatted in, and that text is placed into the localized body.
        var message = string.IsNullOrWhiteSpace(gpuName) ? string.Empty : string.Format(ResourceStrings4.GetString(-194597260), gpuName.Trim());
        var content = string.Format(LocalizedStrings2.LocalizedText2(), message);
        var options = new MessageDialog.DialogOptions();
        options.SetTitle(ResourceStrings4.GetString(-194546233));
        options.SetMainInstruction(ResourceStrings4.GetString(-194597247));
        options.SetContent(content);
        options.SetMainIcon(MessageDialog.MessageIcon.Error);
        options.GetButtons().Add((MessageDialog.DialogButton)ResourceStrings4.GetString(-194515096));
        _ = MessageDialog.ShowTaskDialog(options);
    }

    private static bool CheckGpu()
    {
        evveTix.SharpDXIntegration.GpuInfo gpuInfo = GpuCatalog.GetDefaultAdapter();
        // A missing adapter counts as incompatible, and the dialog then gets a null name.
        if (gpuInfo != null && gpuInfo.IsCompatible) return true;
        ShowGpuError(gpuInfo?.Name);
        return false;
    }

    private static bool CheckDriver()
    {
        if (IsDriverInstalled()) return true;
        // Re-checks only when the service reports Running, since a started service may make the
        // device visible; if the start fails there is no second query.
        if (StartDriverService() && IsDriverInstalled()) return true;
        ShowDriverError();
        return false;
    }

    private static bool IsDriverInstalled()
    {
        try
        {
            // Runs a WMI query in the given scope; zero results give false, more than one only
            // logs a warning, and any exception is logged and gives false.
            using (var searcher = new ManagementObjectSearcher(ResourceStrings4.GetString(-194597203), ResourceStrings4.GetString(-194597186)))
            using (var results = searcher.Get())
            {
                Console.WriteLine(ResourceStrings4.GetString(-194597145), results.Count);

                if (results.Count == 0) { Trace.TraceWarning(ResourceStrings4.GetString(-194598626)); return false; }
                if (results.Count > 1) Trace.TraceWarning(ResourceStrings4.GetString(-194598606), results.Count);

                foreach (ManagementBaseObject device in results)
                {
                    // Each returned device is disposed as soon as it has been inspected.
                    using (device)
                    {
                        var description = device.GetPropertyValue(ResourceStrings4.GetString(-194560531));
                        var name = device.GetPropertyValue(ResourceStrings4.GetString(-194598539));
                        // Both properties are compared case-insensitively; a value that is not a
                        // string never matches.
                        if (ResourceStrings4.GetString(-194530069).Equals(description as string, StringComparison.OrdinalIgnoreCase) &&
                            ResourceStrings4.GetString(-194598527).Equals(name as string, StringComparison.OrdinalIgnoreCase))
                            return true;

                        Trace.TraceWarning(ResourceStrings4.GetString(-194598497), description, name);
                    }
                    return true;
                }
                return true;
            }
        }
        catch (Exception e) { Trace.TraceWarning(ResourceStrings4.GetString(-194598421), e.ToString()); return false; }
    }

    private static bool StartDriverService()
    {
        try
        {
            using (var service = new ServiceController(ResourceStrings4.GetString(-194598910)))
            {
                // An already running service counts as success without calling Start.
                if (service.Status == ServiceControllerStatus.Running)
                { Trace.TraceInformation(ResourceStrings4.GetString(-194598896)); return true; }

                service.Start();
                // WaitForStatus throws a timeout exception after five seconds, which the catch
                // turns into false.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5));
                return service.Status == ServiceControllerStatus.Running;
            }
        }
        catch (Exception e) { Trace.TraceError(ResourceStrings4.GetString(-194598815), e.ToString()); return false; }
    }

    private static void ShowDriverError()
    {
        var options = new MessageDialog.DialogOptions();
        options.SetTitle(ResourceStrings4.GetString(-194546233));
        options.SetMainInstruction(ResourceStrings4.GetString(-194598758));
        options.SetContent(ResourceStrings4.GetString(-194598718));
        options.SetMainIcon(MessageDialog.MessageIcon.Error);
        options.GetButtons().Add((MessageDialog.DialogButton)ResourceStrings4.GetString(-194515096));
        _ = MessageDialog.ShowTaskDialog(options);
    }

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);
        ProcessArguments(e.Args);
        GetAutoUpdater().OnAppStarted();
    }

    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        // The pool is released before the base exit logic runs.
        DisposableHelper.SafeDispose(_resourcePool);
        base.OnExit(e);
    }

    private void OnShowUpdateUI(object sender, EventArgs e)
    {
        // Modal and owned by the main window, with the update handler as its binding source.
        var dlg = new UpdateWindow { Owner = GetMainWindow(), DataContext = GetAutoUpdater() };
        _ = dlg.ShowDialog();
    }

    private void ProcessArguments(string[] args)
    {
        // Arguments are ignored entirely when no main window exists.
        if (GetMainWindow() == null) return;

        bool scriptAssigned = false;
        // Flags match case-insensitively anywhere in the list; only the first non-flag argument is
        // used, so for two non-flag arguments A and B the base name is A and B is dropped.
        foreach (var arg in args)
        {
            if (string.Equals(arg, ResourceStrings4.GetString(-194598014), StringComparison.InvariantCultureIgnoreCase))
                GetMainWindow().SetIsActive(true);
            else if (string.Equals(arg, ResourceStrings4.GetString(-194597984), StringComparison.InvariantCultureIgnoreCase))
                SetSilentMode(true);
            else if (!scriptAssigned)
            {
                GetMainWindow().SetBaseName(arg);
                scriptAssigned = true;
            }
        }
    }

    /// <summary>
    /// Same locking as a lock statement. Logs the exception and this handler's own stack trace, and
    /// only the first failure reports and exits with code 1.
    /// </summary>
    private void XappDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        var lockObj = _sync;
        bool lockTaken = false;
        try
        {
            Monitor.Enter(lockObj, ref lockTaken);
            TempLogger.Log(e.Exception.ToString(), Array.Empty<object>());
            TempLogger.Log(ResourceStrings4.GetString(-194597939) + Environment.StackTrace, Array.Empty<object>());
            if (!exceptionHandled)
            {
                exceptionHandled = true;
                ReportException(e.Exception);
                Environment.Exit(1);
            }

            // Reached only when an earlier failure already set the flag; marking the exception
            // handled keeps the dispatcher running.
            e.Handled = true;
        }
        finally { if (lockTaken) Monitor.Exit(lockObj); }
    }

    /// <summary>
    /// Handles Windows Forms thread exceptions with the same lock and flag; these event args have
    /// no Handled property.
    /// </summary>
    private void XappThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
        var lockObj = _sync;
        bool lockTaken = false;
        try
        {
            Monitor.Enter(lockObj, ref lockTaken);
            TempLogger.Log(e.Exception.ToString(), Array.Empty<object>());
            TempLogger.Log(Environment.StackTrace, Array.Empty<object>());

            if (!exceptionHandled)
            {
                exceptionHandled = true;
                ReportException(e.Exception);
                Environment.Exit(1);
            }
        }
        finally { if (lockTaken) Monitor.Exit(lockObj); }
    }

    /// <summary>
    /// Can run on any thread, so it first checks whether the UI thread still responds before
    /// showing the report there.
    /// </summary>
    private void XappUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        lock (_sync)
        {
            TempLogger.Log(e.ExceptionObject.ToString(), Array.Empty<object>());
            if (!exceptionHandled)
            {
                exceptionHandled = true;
                // Ping always returns an object, so a null result means the call did not complete
                // within one second, and the report then goes to a separate thread.
                var dispResult = Dispatcher.Invoke(new Func<object>(Ping), TimeSpan.FromSeconds(1));
                // Null when the thrown object is not an Exception.
                var ex = e.ExceptionObject as Exception;
                if (dispResult != null)
                    Dispatcher.Invoke(() => ReportException(ex));
                else
                    ReportExceptionOnNewThread(ex);

                Environment.Exit(1);
            }
        }
    }

    private object Ping() => new object();
    private void ReportException(Exception ex)
    {
        // Reading the session and queuing StopTracking may fail; such failures are swallowed so
        // the report still appears.
        MotionCaptureSession session = GetMainWindow()?.DataContext as MotionCaptureSession;
        string mainEditionName = null;
        if (session != null)
        {
            try
            {
                var name = session.MainEditionName;
                mainEditionName = name;
                DelegateHelper.InvokeAsync(new Action(session.StopTracking));
            }
            catch { }
        }

        try
        {
            // Uses the main window as owner only when it is visible; errors while showing the
            // report are ignored.
            ErrorReportWindow.ShowReport(GetMainWindow()?.IsVisible == true ? GetMainWindow() : null, ex, mainEditionName);
        }
        catch { }
    }

    private void ReportExceptionOnNewThread(Exception ex)
    {
        // WPF windows need an STA thread, and Join blocks the caller until the report closes, so
        // the exit that follows waits for the user.
        var thread = new Thread(() => ErrorReportWindow.ShowReport(null, ex, null));
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
    }

    /// <summary>
    /// Lets pending dispatcher work run synchronously: ExitFrame is queued at Background priority,
    /// so higher-priority work queued ahead of it runs before it ends the nested frame.
    /// </summary>
    public static void PumpMessages()
    {
        var frame = new System.Windows.Threading.DispatcherFrame();
        var operation = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, _exitFrameCallback, frame);
        System.Windows.Threading.Dispatcher.PushFrame(frame);
        // If the frame ended some other way, the still-queued callback is aborted so it cannot run
        // later.
        if (operation.Status != System.Windows.Threading.DispatcherOperationStatus.Completed) operation.Abort();
    }

    /// <summary>
    /// Setting Continue to false makes PushFrame return.
    /// </summary>
    private static object ExitFrame(object f) { if (f is System.Windows.Threading.DispatcherFrame frame) frame.Continue = false; return null; }
}
