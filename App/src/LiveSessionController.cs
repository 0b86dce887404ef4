/*
 * Handles live-session commands by name, running each handler on the WPF dispatcher and passing
 * any other name to the base handler. Most handlers return an ApiResponse directly. The two
 * source-discovery commands instead build a Task, which goes through RunTaskOnDispatcher and is
 * then waited on. JSON arguments are mapped onto small private argument classes, and results are
 * sent back as small JSON-annotated classes. StopLiveSource and StopRecording throw
 * ApplicationException unless the scene's project is a live session.
 */
using Newtonsoft.Json;
using System;

internal sealed partial class LiveSessionController : CommandHandlerBase {
    public LiveSessionController(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    /// <summary>
    /// Used when a request gives no timeout: five seconds.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5d);

    public override ApiResponse Process(CommandRequest command) {
        string name = command.GetCommandName();
        if (name == "connect-source") {
            return RunOnDispatcher(() => ConnectStudioSource());
        } else if (name == "disconnect-sources") {
            return RunOnDispatcher(() => DisconnectStudioSources());
        } else if (name == "connect-sources") {
            // Result blocks the calling thread until the task returned by RunTaskOnDispatcher has
            // finished.
            return RunTaskOnDispatcher(() => ConnectStudioSources(command)).Result;
        } else if (name == "start-live-session") {
            return RunTaskOnDispatcher(() => DiscoverSources(command)).Result;
        } else if (name == "stop-live-session") {
            return RunOnDispatcher(() => StopLiveSource());
        } else if (name == "start-recording") {
            return RunOnDispatcher(() => StartRecording(command));
        } else if (name == "stop-recording") {
            return RunOnDispatcher(() => StopRecording());
        }
        return base.Process(command);
    }

    private ApiResponse ConnectStudioSource() {
        if (GetContext().Scene.ProjectDescriptor.IsLiveSession) {
            // An error is returned when the project is already a live session, so
            // DispatchFlag(true) runs only on a non-live project.
            return ApiResponse.CreateError(ResourceStrings4.GetString(-194594660), Array.Empty<object>());
        }
        GetContext().DispatchFlag(true);
        return ApiResponse.OkResponse;
    }

    private ApiResponse DisconnectStudioSources() {
        if (!GetContext().Scene.ProjectDescriptor.IsLiveSession) {
            // A project that is not live is reported as a success rather than an error, so
            // disconnecting twice does not fail.
            return ApiResponse.CreateSuccess(ResourceStrings4.GetString(-194594629));
        }
        GetContext().Reload(true);
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Finds the named hosts, starts them and the live broadcast; null names take every source.
    /// </summary>
    private System.Threading.Tasks.Task ConnectStudioSources(CommandRequest command) {
        // The host names are passed through as given, and an absent timeout falls back to
        // DefaultTimeout.
        ConnectToSourcesArgs args = ExceptionMapper.ToObjectOrThrow<ConnectToSourcesArgs>(((CommandMessage)command).Arguments, true, null);
        return GetContext().GetLiveSourcesByNameAsync(args.Timeout ?? DefaultTimeout, args.HostNames);
    }

    private System.Threading.Tasks.Task DiscoverSources(CommandRequest command) {
        DiscoverSourcesArgs args = ExceptionMapper.ToObjectOrThrow<DiscoverSourcesArgs>(((CommandMessage)command).Arguments, false, null);
        // Host names are always null here, and args may be null when no arguments were sent; in
        // that case the ?. chain yields DefaultTimeout.
        return GetContext().GetLiveSourcesByNameAsync(args?.Timeout ?? DefaultTimeout, null);
    }

    private ApiResponse StopLiveSource() {
        // Throws before touching LiveStatus if the project is not live. A live session that is not
        // in progress returns a success message.
        RequireLiveSession();

        if (!GetContext().LiveStatus.InProgress) {
            return ApiResponse.CreateSuccess("live session is not started");
        }

        GetContext().LiveStatus.Disconnect();
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Records into the given project path, else into the session's destination file name.
    /// </summary>
    private ApiResponse StartRecording(CommandRequest command) {
        StartRecordingArgs args = ExceptionMapper.ToObjectOrThrow<StartRecordingArgs>(((CommandMessage)command).Arguments, false, null);
        // A missing path leaves the previous DestinationFileName in place.
        if (args?.ProjectPath != null) {
            GetContext().DestinationFileName = args.ProjectPath;
        }
        GetContext().LiveStatus.StartRecording(true);
        StartRecordingResult result = new StartRecordingResult();
        // The reported path is whatever LiveStatus holds after starting, which may differ from
        // args.ProjectPath.
        result.ProjectPath = GetContext().LiveStatus.RecordingProjectPath;
        return ApiResponse.CreateSuccess(result);
    }

    private ApiResponse StopRecording() {
        RequireLiveSession();
        // Unlike StopLiveSource, stopping while idle throws instead of returning success.
        if (!GetContext().LiveStatus.IsRecording) {
            throw new ApplicationException("Not recording");
        }
        GetContext().LiveStatus.StopRecording(true);
        // When no recording result is available after stopping, the response is a success with a
        // null payload.
        if (GetContext().LiveStatus.LastRecordingResult == null) {
            return ApiResponse.CreateSuccess(null);
        }
        return ApiResponse.CreateSuccess(StopRecordingResult.FromRecordingResult(GetContext().LiveStatus.LastRecordingResult));
    }

    private void RequireLiveSession() {
        if (!GetContext().Scene.ProjectDescriptor.IsLiveSession) {
            throw new ApplicationException("Not a live session");
        }
    }

    /// <summary>
    /// Both fields are optional; a null Timeout means DefaultTimeout.
    /// </summary>
    private class ConnectToSourcesArgs {
        [JsonProperty("hostNames")]
        public string[] HostNames { get; set; }

        [JsonProperty("timeout")]
        public TimeSpan? Timeout { get; set; }
    }

    private class DiscoverSourcesArgs {
        [JsonProperty("timeout")]
        public TimeSpan? Timeout { get; set; }
    }

    private class StartRecordingArgs {
        [JsonProperty("projectPath")]
        public string ProjectPath { get; set; }
    }

    private class StartRecordingResult {
        [JsonProperty("projectPath")]
        public string ProjectPath { get; set; }
    }

    private class StopRecordingResult {
        [JsonProperty("projectPath")]
        public string ProjectPath { get; set; }

        [JsonProperty("frameCount")]
        public int FrameCount { get; set; }

        [JsonProperty("duration")]
        public TimeSpan Duration { get; set; }

        static public StopRecordingResult FromRecordingResult(RecordingInfo result) {
            StopRecordingResult o = new StopRecordingResult();
            o.ProjectPath = result.GetProjectFilePath();
            o.FrameCount = result.GetFramesSaved();
            o.Duration = result.Duration;
            return o;
        }
    }
}
