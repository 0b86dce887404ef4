using System;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

internal sealed partial class ProjectCommandHandler : CommandHandlerBase
{
    public ProjectCommandHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    /// <summary>
    /// Routes the project commands by name; any other command falls through to the base handler.
    /// </summary>
    public override ApiResponse Process(CommandRequest request)
    {
        string? command = request.GetCommandName();
        if (command == "saveProject")
        {
            return SaveProject(request);
        }
        if (command == "openProject")
        {
            return OpenProject(request);
        }
        if (command == "cameraPlaybackRequest")
        {
            return RunOnDispatcher(ReloadSession);
        }
        return base.Process(request);
    }

    /// <summary>
    /// Saves the project (under the given path, if any) on the dispatcher.
    /// </summary>
    private ApiResponse SaveProject(CommandRequest request)
    {
        SaveProjectArgs args = ExceptionMapper.ToObjectOrThrow<SaveProjectArgs>(((CommandMessage)request).Arguments, false, null);
        return RunOnDispatcher(() => OnProjectSaved(args));
    }

    /// <summary>
    /// Opens the project as the main window does: the session is handed the callbacks on the
    /// dispatcher, and this thread waits until the open completes.
    /// </summary>
    private ApiResponse OpenProject(CommandRequest request)
    {
        OpenProjectArgs args = ExceptionMapper.ToObjectOrThrow<OpenProjectArgs>(((CommandMessage)request).Arguments, true, null);
        using (PendingOpenResult pending = new PendingOpenResult(args.VideoFilePath))
        {
            ApiResponse started = RunOnDispatcher(() => GetContext().NotifyCharacterEvent(args.FilePath, pending));
            if (!started.Succeeded)
            {
                return started;
            }
            pending.WaitForCompletion(Timeout.Infinite);
            return pending.GetResult();
        }
    }

    private void ReloadSession()
    {
        GetContext().Reload(true);
    }

    private void OnProjectSaved(SaveProjectArgs? args)
    {
        // A missing or empty path clears the flag instead of reporting a named change.
        if (args == null || string.IsNullOrEmpty(args.FilePath))
        {
            GetContext().NotifyFlagChanged(false);
            return;
        }
        GetContext().NotifyNamedChange(args.FilePath);
    }

    /// <summary>
    /// Collects the outcome of an asynchronous project open so a waiting thread can build the
    /// response.
    /// </summary>
    private sealed class PendingOpenResult : MotionCaptureSession.ISessionCallbacks, IDisposable
    {
        private bool succeeded;

        private Exception? error;

        private bool disposed;

        private string? videoFilePath;

        private readonly ManualResetEvent completedEvent = new ManualResetEvent(false);

        private readonly object syncRoot = new object();

        public PendingOpenResult(string? videoFilePath)
        {
            this.videoFilePath = videoFilePath;
        }

        public void Dispose()
        {
            completedEvent.Dispose();
            disposed = true;
        }

        public MotionCaptureSession.ImportResult Evaluate(MotionProject project)
        {
            // Without an explicit video path, the project's own video file name is used.
            if (string.IsNullOrEmpty(videoFilePath))
            {
                videoFilePath = project.VideoFileName;
            }
            bool exists = false;
            // Any exception from the path check or assignment leaves exists false, so the open
            // fails with a file-not-found error.
            try
            {
                exists = File.Exists(videoFilePath);
                project.VideoFilePath = videoFilePath;
            }
            catch
            {
            }
            if (!exists)
            {
                error = new FileNotFoundException(Messages.GetString37());
            }
            if (!exists)
            {
                return MotionCaptureSession.ImportResult.Failed;
            }
            return MotionCaptureSession.ImportResult.Success;
        }

        public bool CanProceed(string path)
        {
            return true;
        }

        public bool Confirm(string path)
        {
            error = new IOException(ResourceStrings4.GetString(-194593855));
            return false;
        }

        public void OnCompleted(bool success)
        {
            // Once disposed the wait handle is gone, so a late completion is ignored instead of
            // setting it.
            if (disposed)
            {
                return;
            }
            lock (syncRoot)
            {
                succeeded = success;
            }
            // The event is set outside the lock so a thread waking from WaitForCompletion can take
            // the lock in GetResult.
            completedEvent.Set();
        }

        public void OnFailed(Exception exception)
        {
            lock (syncRoot)
            {
                error = exception;
            }
        }

        public bool WaitForCompletion(int timeout)
        {
            return completedEvent.WaitOne(timeout);
        }

        /// <summary>
        /// Success wins over any recorded error; with neither, a generic failure is returned.
        /// </summary>
        public ApiResponse GetResult()
        {
            lock (syncRoot)
            {
                if (succeeded)
                {
                    return ApiResponse.OkResponse;
                }
                if (error != null)
                {
                    return ApiResponse.CreateError(error.Message, Array.Empty<object>());
                }
                return ApiResponse.FailedResponse;
            }
        }
    }

    private class OpenProjectArgs
    {
        /// <summary>
        /// Deserialization fails if filePath is missing from the JSON.
        /// </summary>
        [JsonProperty("filePath", Required = Required.Always)]
        public string? FilePath { get; set; }

        [JsonProperty("videoFilePath")]
        public string? VideoFilePath { get; set; }
    }

    private class SaveProjectArgs
    {
        [JsonProperty("filePath")]
        public string? FilePath { get; set; }
    }
}
