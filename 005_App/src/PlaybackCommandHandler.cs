using System;
using Newtonsoft.Json;

internal sealed partial class PlaybackCommandHandler : CommandHandlerBase
{
    public override ApiResponse ResolveCommand(CommandRequest request)
    {
        // Every operation below applies only to an action or calibration project, so the sub-kind
        // is checked once before the operation name is matched.
        if (GetStudio().Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Action &&
            GetStudio().Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Calibration
            )
        {
            // These commands are only possible for an action or calibration project
            return ApiResponse.CreateError(Messages.GetString3());
        }

        string operationName = request.OperationName;

        // Operation names are compared with ordinal string equality, so only an exact match
        // selects a branch; the first match wins.
        if (operationName == ResourceStrings4.GetString(-194599721))
            return base.ExecuteContextCommand(
                new Action(() => GetStudio().SetPlaybackEnabled(false)));
        if (operationName == ResourceStrings4.GetString(-194599004))
            return base.ExecuteContextCommand(
                new Action(() => GetStudio().SetPlaybackEnabled(true)));
        // Stepping past the last frame or before the first throws from SetFrame rather than
        // wrapping or clamping.
        if (operationName == ResourceStrings4.GetString(-194598968))
            return base.ExecuteContextCommand(
                new Action(() => SetFrame(GetStudio().CurrentFrame + 1)));
        if (operationName == ResourceStrings4.GetString(-194599092))
            return base.ExecuteContextCommand(
                new Action(() => SetFrame(GetStudio().CurrentFrame - 1)));
        if (operationName == ResourceStrings4.GetString(-194600682))
            return base.ExecuteContextCommand(
                new Action(() => GetStudio().ResetTimeline()));
        // Frame selection and video export take the request and produce their own response, so
        // they go through the Func overload instead of Action.
        if (operationName == ResourceStrings4.GetString(-194600598))
            return base.ExecuteContextCommand(
                new Func<ApiResponse>(() => SelectFrame(request)));
        if (operationName == ResourceStrings4.GetString(-194599686))
            return base.ExecuteContextCommand(
                new Func<ApiResponse>(() => ExportVideo(request)));

        // Names that match none of the branches fall through to the base handler.
        return base.ResolveCommand(request);
    }

    /// <summary>
    /// Accepts only 0 through FramesCount - 1; with zero frames every value is rejected.
    /// </summary>
    private void SetFrame(int frame)
    {
        if (frame < 0)
        {
            throw new ApplicationException(Messages.GetString13());
        }

        if (frame >= GetStudio().Project.FramesCount)
        {
            throw new ApplicationException(Messages.GetString14());
        }

        GetStudio().CurrentFrame = frame;
    }

    private class ExportVideoArguments
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Nullable so that an absent value can be told apart from an explicit zero.
        /// </summary>
        [JsonProperty("takeIndex")]
        public int? TakeIndex { get; set; }

        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        [JsonProperty("quality")]
        public int? Quality { get; set; }
    }

    private class FrameSelectArguments
    {
        [JsonProperty("frameIndex")]
        public int FrameIndex { get; set; }
    }
}
