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

        string command = request.__nb712796893078924d836826d();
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
