/*
 * Routes named commands to handlers that run through RunOnDispatcher, and only for projects whose
 * sub-kind is Action. Process compares the request's command name with seven resource strings. A
 * match runs the paired method, and any other name goes to the base handler. An ExportClosure
 * binds the request so its deferred Run methods can hand it to the private action methods. Each
 * action deserializes the request's Arguments into a small JSON-mapped type with nullable members
 * and applies only the members that carry a value, so anything left out of the JSON stays
 * unchanged.
 */
using System;
using App.Views;
using Newtonsoft.Json;
using evveTix.MotionCapture;

internal sealed partial class ActionExportHandler : CommandHandlerBase
{
    public ActionExportHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    /// <summary>
    /// The closure holds the request so each deferred Run method can reach it when RunOnDispatcher
    /// invokes it.
    /// </summary>
    public override ApiResponse Process(CommandRequest request)
    {
        // The closure is built before the sub-kind check, and the request is read back through it
        // from here on.
        var closure = new ExportClosure();
        closure.owner = this;
        closure.args = request;

        // The check comes before name matching, so a non-Action project gets this error for every
        // command, including ones that would otherwise fall through to base.Process.
        if (GetContext().Project.GetSubKind() != ProjectSubKind.Action)
        {
            return ApiResponse.CreateError(Messages.GetString4(), Array.Empty<object>());
        }

        string name = closure.args.GetCommandName();
        // A null name skips matching and goes straight to base.Process.
        if (name != null)
        {
            // The first matching name wins. GetProjectSettings and StopStreaming take no request,
            // so they are passed directly instead of through the closure.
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

    private ApiResponse GetProjectSettings()
    {
        // All three members are assigned, so each value in the response is non-null. The first
        // comes from the context and the other two come from the project options.
        ExportProps res = new ExportProps();
        res.AdvancedMotionTransfer = GetContext().AdvancedMotionTransferEnabled;
        res.RecenterCoordinateSystemOnCharacter = GetContext().Project.GetOptions().RecenterOnExportEnabled;
        res.ExportTPoseInFirstFrame = GetContext().Project.GetOptions().ExportTPoseEnabled;
        return ApiResponse.CreateSuccess(res);
    }

    private ApiResponse StopStreaming()
    {
        // When nothing is streaming, the reply is still a success but carries a message, and
        // RefreshStreaming is not called.
        if (!GetContext().IsStreamingAnimation)
        {
            return ApiResponse.CreateSuccess(ResourceStrings4.GetString(-194594384));
        }
        GetContext().RefreshStreaming();
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Exports the animation to filePath as the motion transfer panel's export does, without its
    /// dialogs: the options given are stored in the project first, and an FBX format given reaches
    /// the exporter's options view as its title ("binary|version").
    /// </summary>
    private ApiResponse ImportAction(CommandRequest request)
    {
        FilePathResolver resolver = new FilePathResolver();
        // CloseAction passes false here and then checks for null, while the other actions pass
        // true and use the result without a null check. The resolver keeps the arguments so that
        // its ReadFilePath can later supply the path as a delegate.
        resolver.exportArgs = ExceptionMapper.ToObjectOrThrow<ExportArgs>(((CommandMessage)request).Arguments, true, null);
        ExportArgs args = resolver.exportArgs;
        // Each supplied option is written into the project options before the export runs, so it
        // remains set for later exports.
        if (args.ExportCameras.HasValue)
        {
            GetContext().Project.GetOptions().ExportCamerasEnabled = args.ExportCameras.Value;
        }
        if (args.TargetFrameRate.HasValue)
        {
            GetContext().Project.GetOptions().ExportFramesPerSecond = args.TargetFrameRate.Value;
        }
        if (args.LoopAnimation.HasValue)
        {
            GetContext().Project.GetOptions().ExportLoopAnimationEnabled = args.LoopAnimation.Value;
        }
        if (args.StoreRemovedTranslationToRoot.HasValue)
        {
            GetContext().Project.GetOptions().ExportStoreRemovedTranslationToRootEnabled = args.StoreRemovedTranslationToRoot.Value;
        }
        // The default predicate accepts every view. It is built once and then reused through the
        // static cache field.
        VisibilityPredicate predicate = SharedPredicate.cache ?? (SharedPredicate.cache = SharedPredicate.Instance.Matches);
        // If either FBX member is present, the default is replaced by a title match. For example,
        // FbxIsBinary true and FbxVersion null join to "True|", because string.Join writes a null
        // element as an empty string.
        if (args.FbxIsBinary.HasValue || args.FbxVersion != null)
        {
            NameMatcher matcher = new NameMatcher();
            matcher.title = string.Join("|", args.FbxIsBinary, args.FbxVersion);
            predicate = matcher.MatchesName;
        }
        // The boolean result of TryConfirmRegionAction becomes the shared OK or Failed response.
        return GetContext().TryConfirmRegionAction(null, resolver.ReadFilePath, predicate, false) ? ApiResponse.OkResponse : ApiResponse.FailedResponse;
    }

    /// <summary>
    /// Sets the settings that GetProjectSettings reports; a setting left out keeps its value.
    /// </summary>
    private ApiResponse ExportAction(CommandRequest request)
    {
        // The same ExportProps type is both read here and returned by GetProjectSettings.
        ExportProps args = ExceptionMapper.ToObjectOrThrow<ExportProps>(((CommandMessage)request).Arguments, true, null);
        if (args.AdvancedMotionTransfer.HasValue)
        {
            GetContext().AdvancedMotionTransferEnabled = args.AdvancedMotionTransfer.Value;
        }
        if (args.RecenterCoordinateSystemOnCharacter.HasValue)
        {
            GetContext().Project.GetOptions().RecenterOnExportEnabled = args.RecenterCoordinateSystemOnCharacter.Value;
        }
        if (args.ExportTPoseInFirstFrame.HasValue)
        {
            GetContext().Project.GetOptions().ExportTPoseEnabled = args.ExportTPoseInFirstFrame.Value;
        }
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Loads a motion transfer profile into the selected character, as the panel's load does.
    /// </summary>
    private ApiResponse LoadAction(CommandRequest request)
    {
        LoadProfileArgs args = ExceptionMapper.ToObjectOrThrow<LoadProfileArgs>(((CommandMessage)request).Arguments, true, null);
        // The profile path is passed on unchecked, and the call's outcome does not affect the OK
        // reply.
        GetContext().ImportTransferProfile(args.ProfilePath);
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Loads the target character from filePath as the motion transfer panel does; rigName names
    /// the built-in profile whose mapping is applied where the panel asks for one.
    /// </summary>
    private ApiResponse SaveAction(CommandRequest request)
    {
        LoadCharacterArgs args = ExceptionMapper.ToObjectOrThrow<LoadCharacterArgs>(((CommandMessage)request).Arguments, true, null);
        // The order is: set the character descriptor, then optionally import a rig profile, then
        // attempt to complete the transfer. The result of TryCompleteTransfer is discarded, so the
        // reply is OK either way.
        GetContext().SetTargetCharacterDescriptor(ExportProfile.FromFile(args.FilePath));
        if (!string.IsNullOrEmpty(args.RigName))
        {
            // The built-in profile is created for the current Character3D and GraphicsDevice,
            // saved to a string, and fed back through a StringReader, whereas LoadAction imports
            // from a path.
            GetContext().ImportTransferProfile(new System.IO.StringReader(ExportProfile.Parse(args.RigName).CreateProfile(GetContext().Character3D, GetContext().GraphicsDevice).SaveToString()));
        }
        GetContext().TryCompleteTransfer();
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Starts streaming the animation as the streaming button does, on the given UDP port if any.
    /// </summary>
    private ApiResponse CloseAction(CommandRequest request)
    {
        // The arguments may be absent. In that case the stored UDP port is left as it was.
        StartStreamingArgs args = ExceptionMapper.ToObjectOrThrow<StartStreamingArgs>(((CommandMessage)request).Arguments, false, null);
        if (args != null && args.UdpPort.HasValue)
        {
            GetContext().AnimationStreamingUdpPort = args.UdpPort.Value;
        }
        GetContext().SetStreamingEnabled(false);
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Accepts a null view. Otherwise it defers to HasTitle with the joined FBX title, and the flag
    /// argument is ignored.
    /// </summary>
    private sealed class NameMatcher
    {
        public string title;

        internal bool MatchesName(IHostedView view, bool flag)
        {
            return view == null ? true : view.HasTitle(title);
        }
    }

    /// <summary>
    /// Both readers return the same FilePath from the stored arguments.
    /// </summary>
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

    /// <summary>
    /// One instance is created per Process call, so every deferred Run method sees that call's
    /// request.
    /// </summary>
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

    /// <summary>
    /// Matches ignores both arguments and accepts every view.
    /// </summary>
    [Serializable]
    private sealed class SharedPredicate
    {
        public static VisibilityPredicate cache;
        public static readonly SharedPredicate Instance = new SharedPredicate();

        internal bool Matches(IHostedView view, bool flag)
        {
            return true;
        }
    }

    /// <summary>
    /// Every member is nullable or a reference, so a key missing from the JSON stays null and
    /// ImportAction then leaves the matching setting alone.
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
        /// Returns true when at least one of the three settings is present.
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
        /// The JSON key is "port", not "udpPort".
        /// </summary>
        [JsonProperty("port")]
        public int? UdpPort { get { return udpPort; } set { this.udpPort = value; } }
    }
}
