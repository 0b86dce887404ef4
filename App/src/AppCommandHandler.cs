using System;
using cytaRia;
using Newtonsoft.Json;

/// <summary>
/// Handles remote commands: one name closes the main window, another reports app info, and anything
/// else falls through to the base handler.
/// </summary>
internal sealed class AppCommandHandler : CommandHandlerBase
{
    public AppCommandHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    public override ApiResponse Process(CommandRequest request)
    {
        string operationName = request.GetCommandName();
        if (!(operationName == ResourceStrings4.GetString(-194599619)))
        {
            if (!(operationName == ResourceStrings4.GetString(-194599608)))
            {
                {
                    return base.Process(request);
                }
            }
            {
                return GetAppInfo();
            }
        }
        // Closing the window is passed to RunOnDispatcher as a delegate rather than being called
        // directly here.
        return RunOnDispatcher(new Func<ApiResponse>(CloseMainWindow));
    }

    /// <summary>
    /// Reports failure when there is no main window to close.
    /// </summary>
    ApiResponse CloseMainWindow()
    {
        System.Windows.Window window = GetContext().MainWindow;
        if (window != null)
        {
            window.Close();
            {
                return ApiResponse.OkResponse;
            }
        }
        return ApiResponse.FailedResponse;
    }

    ApiResponse GetAppInfo()
    {
        System.Version version = cytaRia.ServiceLocator.GetRequiredService<cytaRia.AppVersionManager>().ExecutingVersion;
        AppCommandHandler.AppInfo info = new AppCommandHandler.AppInfo
        {
            AppName = DataContextFactory.AssemblyTitle,
            AppVersion = version.ToString()
        };
        // The window handle is truncated to 32 bits for the JSON field.
        info.MainWindowHandle = GetContext().GetWindowHandle().ToInt32();
        info.ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
        return ApiResponse.CreateSuccess(info);
    }

    /// <summary>
    /// Serialized with camelCase property names through JsonProperty attributes.
    /// </summary>
    class AppInfo
    {
        [Newtonsoft.Json.JsonProperty("appName")]
        public string AppName
        {
            get
            {
                return _appName;
            }
            set
            {
                _appName = value;
            }
        }
        [Newtonsoft.Json.JsonProperty("appVersion")]
        public string AppVersion
        {
            get
            {
                return _appVersion;
            }
            set
            {
                _appVersion = value;
            }
        }
        [Newtonsoft.Json.JsonProperty("mainWindowHandle")]
        public int MainWindowHandle
        {
            get
            {
                return _mainWindowHandle;
            }
            set
            {
                _mainWindowHandle = value;
            }
        }
        [Newtonsoft.Json.JsonProperty("processId")]
        public int ProcessId
        {
            get
            {
                return _processId;
            }
            set
            {
                _processId = value;
            }
        }
        private string _appName;
        private string _appVersion;
        private int _mainWindowHandle;
        private int _processId;
    }
}
