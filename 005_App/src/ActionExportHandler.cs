using System;
using App.Views;
using Newtonsoft.Json;
using evveTix.MotionCapture;

internal sealed partial class ActionExportHandler : CommandHandlerBase
{
    public ActionExportHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    /// <summary>
    /// The closure holds the request so each deferred Run method can reach it when RunCommand
    /// invokes it.
    /// </summary>
    public override ApiResponse Process(CommandRequest request)
    {
        var closure = new ExportClosure();
        closure.owner = this;
        closure.args = request;

        // Every command here, the fallback to the base class included, is refused unless the open
        // project is an action project.
        if (GetContext().Project.GetSubKind() != ProjectSubKind.Action)
        {
            return ApiResponse.CreateError(Messages.GetString4(), Array.Empty<object>());
        }

        // A null or unrecognised name falls through to the base handler.
        string name = closure.args.__nb712796893078924d836826d();
        if (name != null)
        {
            if (name == ResourceStrings4.GetString(-194600778))
                return RunOnDispatcher(closure.RunImport);
            if (name == ResourceStrings4.GetString(-194599222))
                return RunOnDispatcher(GetProjectSettings);
            if (name == ResourceStrings4.GetString(-194599215))
                return RunOnDispatcher(closure.RunExport);
            if (name == ResourceStrings4.GetString(-194600180))
                return RunOnDispatcher(closure.RunLoad);
            if (name == ResourceStrings4.GetString(-194599176))
                return RunOnDispatcher(closure.RunSave);
            if (name == ResourceStrings4.GetString(-194600140))
                return RunOnDispatcher(closure.RunClose);
            if (name == ResourceStrings4.GetString(-194600108))
                return RunOnDispatcher(StopStreaming);
        }

        return base.Process(closure.args);
    }

    /// <summary>
    /// Every field is filled, so ContainsProps is always true for this response.
    /// </summary>
    private ApiResponse GetProjectSettings()
    {
        ExportProps res = new ExportProps();
        res.AdvancedMotionTransfer = GetContext().AdvancedMotionTransferEnabled;
        res.RecenterCoordinateSystemOnCharacter = GetContext().Project.GetExportSettings().RecenterOnExportEnabled;
        res.ExportTPoseInFirstFrame = GetContext().Project.GetExportSettings().ExportTPoseEnabled;
        return ApiResponse.CreateSuccess(res);
    }

    private ApiResponse StopStreaming()
    {
        // Stopping when nothing streams still succeeds, only with a message instead of the plain
        // OK response.
        if (!GetContext().IsStreamingAnimation)
        {
            return ApiResponse.CreateSuccess(ResourceStrings4.GetString(-194594384));
        }
        GetContext().StopStreamingAnimation();
        return ApiResponse.OkResponse;
    }

    private sealed class NameMatcher
    {
        public string title;

        internal bool MatchesName(IHostedView view, bool flag)
        {
            // A null view counts as a match.
            return view == null ? true : view.HasTitle(title);
        }
    }

    private sealed class FilePathResolver
    {
        public ExportArgs exportArgs;

        internal string ReadFilePath()
        {
            return exportArgs.FilePath;
        }

        internal string ReadFilePathRaw()
        {
            return exportArgs.FilePath;
        }
    }

    private sealed class ExportClosure
    {
        public ActionExportHandler owner;
        public CommandRequest args;

        internal ApiResponse RunImport()
        {
            return owner.ImportAction(args);
        }

        internal ApiResponse RunExport()
        {
            return owner.ExportAction(args);
        }

        internal ApiResponse RunLoad()
        {
            return owner.LoadAction(args);
        }

        internal ApiResponse RunSave()
        {
            return owner.SaveAction(args);
        }

        internal ApiResponse RunClose()
        {
            return owner.CloseAction(args);
        }
    }

    [Serializable]
    private sealed class SharedPredicate
    {
        public static VisibilityPredicate cache;
        public static readonly SharedPredicate Instance = new SharedPredicate();

        /// <summary>
        /// Matches every view without looking at it.
        /// </summary>
        internal bool Matches(IHostedView view, bool flag)
        {
            return true;
        }
    }

    /// <summary>
    /// Nullable fields let the JSON leave a setting out, so it is told apart from an explicit false
    /// or zero.
    /// </summary>
    private class ExportArgs
    {
        private string filePath, fbxVersion;
        private bool? fbxIsBinary, exportCameras, loopAnimation, storeRemovedTranslationToRoot;
        private float? targetFrameRate;

        [JsonProperty("filePath")]
        public string FilePath { get { return filePath; } set { filePath = value; } }

        [JsonProperty("fbxIsBinary")]
        public bool? FbxIsBinary { get { return fbxIsBinary; } set { fbxIsBinary = value; } }

        [JsonProperty("fbxVersion")]
        public string FbxVersion { get { return fbxVersion; } set { fbxVersion = value; } }

        [JsonProperty("exportCameras")]
        public bool? ExportCameras { get { return exportCameras; } set { exportCameras = value; } }

        [JsonProperty("targetFrameRate")]
        public float? TargetFrameRate { get { return targetFrameRate; } set { targetFrameRate = value; } }

        [JsonProperty("loopAnimation")]
        public bool? LoopAnimation { get { return loopAnimation; } set { loopAnimation = value; } }

        [JsonProperty("storeRemovedTranslationToRoot")]
        public bool? StoreRemovedTranslationToRoot { get { return storeRemovedTranslationToRoot; } set { storeRemovedTranslationToRoot = value; } }
    }

    private class ExportProps
    {
        private bool? advancedMotionTransfer, recenterCoordinateSystemOnCharacter, exportTPoseInFirstFrame;

        /// <summary>
        /// True when at least one setting was given; all null means the request set none.
        /// </summary>
        public bool ContainsProps()
        {
            return AdvancedMotionTransfer.HasValue || RecenterCoordinateSystemOnCharacter.HasValue || ExportTPoseInFirstFrame.HasValue;
        }

        [JsonProperty("advancedMotionTransfer")]
        public bool? AdvancedMotionTransfer { get { return advancedMotionTransfer; } set { advancedMotionTransfer = value; } }

        [JsonProperty("recenterCoordinateSystemOnCharacter")]
        public bool? RecenterCoordinateSystemOnCharacter { get { return recenterCoordinateSystemOnCharacter; } set { recenterCoordinateSystemOnCharacter = value; } }

        [JsonProperty("exportTPoseInFirstFrame")]
        public bool? ExportTPoseInFirstFrame { get { return exportTPoseInFirstFrame; } set { exportTPoseInFirstFrame = value; } }
    }

    private class LoadProfileArgs
    {
        private string profilePath;

        [JsonProperty("profilePath")]
        public string ProfilePath { get { return profilePath; } set { profilePath = value; } }
    }

    private class LoadCharacterArgs
    {
        private string filePath;
        private string rigName;

        [JsonProperty("filePath")]
        public string FilePath { get { return filePath; } set { filePath = value; } }

        [JsonProperty("rigName")]
        public string RigName { get { return rigName; } set { rigName = value; } }
    }

    private class StartStreamingArgs
    {
        private int? udpPort;

        /// <summary>
        /// The JSON key is "port", not the property name.
        /// </summary>
        [JsonProperty("port")]
        public int? UdpPort { get { return udpPort; } set { this.udpPort = value; } }
    }
}
