using System;
using App.Views;
using Newtonsoft.Json;
using evveTix.MotionCapture;

internal sealed partial class ActionExportHandler : CommandHandlerBase
{
    /// <summary>
    /// The closure holds the request so each deferred Run method can reach it when RunCommand
    /// invokes it.
    /// </summary>
    public override ApiResponse HandleCommand(CommandRequest request)
    {
        var closure = new ExportClosure();
        closure.owner = this;
        closure.args = request;

        // Every command here, the fallback to the base class included, is refused unless the open
        // project is an action project.
        if (GetController().Project.GetSubKind() != ProjectSubKind.Action)
        {
            return ApiResponse.CreateError(Messages.GetString4(), Array.Empty<object>());
        }

        // A null or unrecognised name falls through to the base handler.
        string name = closure.args.GetCommandName();
        if (name != null)
        {
            if (name == ResourceStrings4.GetString(-194600778))
                return RunCommand(closure.RunImport);
            if (name == ResourceStrings4.GetString(-194599222))
                return RunCommand(GetProjectSettings);
            if (name == ResourceStrings4.GetString(-194599215))
                return RunCommand(closure.RunExport);
            if (name == ResourceStrings4.GetString(-194600180))
                return RunCommand(closure.RunLoad);
            if (name == ResourceStrings4.GetString(-194599176))
                return RunCommand(closure.RunSave);
            if (name == ResourceStrings4.GetString(-194600140))
                return RunCommand(closure.RunClose);
            if (name == ResourceStrings4.GetString(-194600108))
                return RunCommand(StopStreaming);
        }

        return base.HandleCommand(closure.args);
    }

    /// <summary>
    /// Every field is filled, so ContainsProps is always true for this response.
    /// </summary>
    private ApiResponse GetProjectSettings()
    {
        ExportProps res = new ExportProps();
        res.AdvancedMotionTransfer = GetController().AdvancedMotionTransferEnabled;
        res.RecenterCoordinateSystemOnCharacter = GetController().Project.GetExportSettings().RecenterOnExportEnabled;
        res.ExportTPoseInFirstFrame = GetController().Project.GetExportSettings().ExportTPoseEnabled;
        return ApiResponse.CreateSuccess(res);
    }

    private ApiResponse StopStreaming()
    {
        // Stopping when nothing streams still succeeds, only with a message instead of the plain
        // OK response.
        if (!GetController().IsStreamingAnimation)
        {
            return ApiResponse.CreateSuccess(ResourceStrings4.GetString(-194594384));
        }
        GetController().StopStreamingAnimation();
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
