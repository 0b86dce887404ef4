using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using Newtonsoft.Json;
using SharpDX;
using System;

internal sealed partial class BiomechCommandHandler : CommandHandlerBase
{
    public BiomechCommandHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    public override ApiResponse Process(CommandRequest request)
    {
        // Commands are accepted only for Action projects.
        if (GetContext().Project.GetSubKind() != ProjectSubKind.Action)
            return ApiResponse.CreateError(Messages.GetString4(), Array.Empty<object>());

        string command = request.GetCommandName();
        // Command names are resolved from resource strings; unmatched commands fall through to the
        // base handler.
        if (command == ResourceStrings4.GetString(-194600452))
        {
            return RunOnDispatcher(() => LoadProfileCommand(request));
        }
        else if (command == ResourceStrings4.GetString(-194600883))
        {
            return RunOnDispatcher(() => ExportPointcloudCommand(request));
        }
        else if (command == ResourceStrings4.GetString(-194599320))
        {
            return RunOnDispatcher(() => ExportBonesDataCommand(request));
        }
        else if (command == ResourceStrings4.GetString(-194600492))
        {
            return RunOnDispatcher(() =>
            {
                try
                {
                    GetContext().BiomechEditor.PlotData();
                    return ApiResponse.OkResponse;
                }
                catch (System.Exception exception)
                {
                    return ApiResponse.CreateError(exception.Message, Array.Empty<object>());
                }
            });
        }

        return base.Process(request);
    }

    /// <summary>
    /// Loads the bone and camera profile into the session's biomech editor.
    /// </summary>
    private void LoadProfileCommand(CommandRequest request)
    {
        LoadProfileArgs args = ExceptionMapper.ToObjectOrThrow<LoadProfileArgs>(((CommandMessage)request).Arguments, true, null);
        GetContext().BiomechEditor.LoadProfile(args.ProfilePath);
    }

    /// <summary>
    /// Sets the editor's point-cloud options that the request gives (a missing one keeps the
    /// editor's value, as a missing camera list keeps the cameras) and runs the editor's point-cloud
    /// export into folderPath/fileName, of all frames unless currentFrameOnly.
    /// </summary>
    private void ExportPointcloudCommand(CommandRequest request)
    {
        ExportPointcloudArgs args = ExceptionMapper.ToObjectOrThrow<ExportPointcloudArgs>(((CommandMessage)request).Arguments, true, null);
        GetContext().BiomechEditor.PointCloudExportFormat = EnumTextConverter.ParsePointCloudFormat(args.Format, ExceptionMapper.GetPropertyPath(args, x => x.Format));
        if (args.SubtractBackground.HasValue) GetContext().BiomechEditor.PointCloudSubtractBackgroundSelected = args.SubtractBackground.Value;
        if (args.ExportRGB.HasValue) GetContext().BiomechEditor.PointCloudRGBSelected = args.ExportRGB.Value;
        if (args.SubtractBackgroundThreshold.HasValue) GetContext().BiomechEditor.PointCloudSubtractBackgroundThreshold = args.SubtractBackgroundThreshold.Value;
        if (args.CameraIndices != null)
            for (int i = 0; i < GetContext().BiomechEditor.DepthCamerasExportMap.Count; i++)
                GetContext().BiomechEditor.DepthCamerasExportMap[i].IncludeInExport = Array.IndexOf(args.CameraIndices, i) >= 0;
        GetContext().BiomechEditor.ExportPointCloud(null, args.CurrentFrameOnly != true, System.IO.Path.Combine(args.FolderPath, args.FileName));
    }

    /// <summary>
    /// Runs the editor's bone-data export in the given format to filePath; errors are not handled
    /// by the editor but reach the reply.
    /// </summary>
    private void ExportBonesDataCommand(CommandRequest request)
    {
        ExportBonesDataArgs args = ExceptionMapper.ToObjectOrThrow<ExportBonesDataArgs>(((CommandMessage)request).Arguments, true, null);
        GetContext().BiomechEditor.ExportBonesDataToFile(EnumTextConverter.ParseExportFormat(args.Format, ExceptionMapper.GetPropertyPath(args, x => x.Format)), args.FilePath, true);
    }

    private class LoadProfileArgs
    {
        [JsonProperty("profilePath")]
        public string ProfilePath { get; set; }
    }

    private class ExportPointcloudArgs
    {
        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("folderPath")]
        public string FolderPath { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Nullable options distinguish a missing JSON field from an explicit false or zero.
        /// </summary>
        [JsonProperty("subtractBackground")]
        public bool? SubtractBackground { get; set; }

        [JsonProperty("exportRGB")]
        public bool? ExportRGB { get; set; }

        [JsonProperty("subtractBackgroundThreshold")]
        public double? SubtractBackgroundThreshold { get; set; }

        [JsonProperty("currentFrameOnly")]
        public bool? CurrentFrameOnly { get; set; }

        [JsonProperty("cameraIndices")]
        public int[] CameraIndices { get; set; }
    }

    private class ExportBonesDataArgs
    {
        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }
    }
}
