/*
 * Dispatches playback commands for action or calibration projects. Each recognised command name
 * maps to a call on the session context that is run through RunOnDispatcher, and any other name
 * falls to the base handler. Frame stepping and frame selection both go through SetFrame, which
 * rejects indices outside 0 to FramesCount-1 with an ApplicationException. Frame selection and
 * video export first deserialize the request's JSON arguments into small private argument classes;
 * ExportVideo then fills encoding settings and an optional take before calling the context's
 * export.
 */
using System;
using Newtonsoft.Json;

internal sealed partial class PlaybackCommandHandler : CommandHandlerBase
{
    public PlaybackCommandHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

    public override ApiResponse Process(CommandRequest request)
    {
        // The check runs before the command name is read, so every command, including those left
        // to base.Process, gets this error for other project kinds.
        if (GetContext().Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Action &&
            GetContext().Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Calibration
            )
        {
            // These commands are only possible for an action or calibration project
            return ApiResponse.CreateError(Messages.GetString3());
        }

        string operationName = request.GetCommandName();

        // Names are compared in order against resource lookups and the first match wins. The
        // Action forms wrap context calls that have no result; the Func forms wrap methods that
        // build an ApiResponse.
        if (operationName == ResourceStrings4.GetString(-194599721))
            return RunOnDispatcher(
                new Action(() => GetContext().Play(false)));
        if (operationName == ResourceStrings4.GetString(-194599004))
            return RunOnDispatcher(
                new Action(() => GetContext().Play(true)));
        if (operationName == ResourceStrings4.GetString(-194598968))
            return RunOnDispatcher(
                new Action(() => SetFrame(GetContext().CurrentFrame + 1)));
        if (operationName == ResourceStrings4.GetString(-194599092))
            return RunOnDispatcher(
                new Action(() => SetFrame(GetContext().CurrentFrame - 1)));
        if (operationName == ResourceStrings4.GetString(-194600682))
            return RunOnDispatcher(
                new Action(() => GetContext().Pause()));
        if (operationName == ResourceStrings4.GetString(-194600598))
            return RunOnDispatcher(
                new Func<ApiResponse>(() => SelectFrame(request)));
        if (operationName == ResourceStrings4.GetString(-194599686))
            return RunOnDispatcher(
                new Func<ApiResponse>(() => ExportVideo(request)));

        return base.Process(request);
    }

    /// <summary>
    /// The valid range is 0 to FramesCount-1. For example, with 10 frames, 9 is set and 10 throws
    /// the second error; nothing changes when it throws.
    /// </summary>
    private void SetFrame(int frame)
    {
        if (frame < 0)
        {
            throw new ApplicationException(Messages.GetString13());
        }

        if (frame >= GetContext().Project.FramesCount)
        {
            throw new ApplicationException(Messages.GetString14());
        }

        GetContext().CurrentFrame = frame;
    }

    private ApiResponse SelectFrame(CommandRequest request)
    {
        FrameSelectArguments args = ExceptionMapper.ToObjectOrThrow<FrameSelectArguments>(((CommandMessage)request).Arguments, true, null);
        // Selection reuses SetFrame, so the same range rule applies to client-supplied indices.
        SetFrame(args.FrameIndex);
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// Starts the session's export of the take (of all frames without one); codec and quality
    /// keep AviEncodingSettings' defaults where absent.
    /// </summary>
    private ApiResponse ExportVideo(CommandRequest request)
    {
        ExportVideoArguments args = ExceptionMapper.ToObjectOrThrow<ExportVideoArguments>(((CommandMessage)request).Arguments, true, null);
        evveTix.Video.AviEncodingSettings settings = new evveTix.Video.AviEncodingSettings();
        if (args.Encoding != null)
            settings.VideoCodec = args.Encoding;
        if (args.Quality.HasValue)
            settings.VideoEncodingQuality = args.Quality.Value;
        // takeIndex indexes the takes track directly.
        evveTix.CharacterAnimation.TimelineClip take = args.TakeIndex.HasValue ? GetContext().Project.GetTakesTrack()[args.TakeIndex.Value] : null;
        GetContext().ExportVideo(args.FileName, take, settings, null);
        return ApiResponse.OkResponse;
    }

    /// <summary>
    /// The nullable types let ExportVideo tell absent values from zero or empty ones.
    /// </summary>
    private class ExportVideoArguments
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("takeIndex")]
        public int? TakeIndex { get; set; }

        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        [JsonProperty("quality")]
        public int? Quality { get; set; }
    }

    /// <summary>
    /// Carries the single frameIndex field for frame selection.
    /// </summary>
    private class FrameSelectArguments
    {
        [JsonProperty("frameIndex")]
        public int FrameIndex { get; set; }
    }
}
