/*
 * Handles tracking commands for action projects. Process rejects other project kinds and maps each
 * command name to a session call. Most calls are run on the dispatcher through WrapAction, which
 * returns the shared OK response on success and turns any exception into an error response. Two
 * commands read a required trackingKind integer and differ only in whether the current frame is
 * tracked. QueryPoseMismatch returns the session's current mismatch as the JSON field "mismatch",
 * or an error when there is none.
 */
using Newtonsoft.Json;
using evveTix.MotionCapture;
using System;

internal sealed partial class TrackingCommandHandler : CommandHandlerBase
{
    public TrackingCommandHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

	public override ApiResponse Process(CommandRequest request)
	{
		// This check runs before the name is read, so for other project kinds even unknown
		// commands get this error instead of the exception below.
		if (this.GetContext().Project.GetSubKind() != ProjectSubKind.Action)
		{
			return ApiResponse.CreateError(Messages.GetString4(), Array.Empty<object>());
		}
		string command = request.GetCommandName();
		switch (command)
		{
		case "TriggerTracking":
			return this.WrapAction(new Action(this.StartTracking));
		case "TrackStart":
			return this.WrapAction(new Action(this.UpdateTracking));
		case "TrackingStart":
			return this.WrapAction(new Action(this.ResetFrame));
		case "TrackingResult":
			return this.RunTrackingCommand(request, true);
		case "TrackingReady":
			return this.RunTrackingCommand(request, false);
		case "RequestTracking":
			return this.WrapAction(new Action(this.TrackForward));
		case "ClearProcessing":
			return this.WrapAction(new Action(() => this.GetContext().TrackCurrentFrameBackward()));
		case "PauseTracking":
			return this.WrapAction(new Action(() => this.GetContext().ResetTrackingJobs()));
		case "ReTrackingStart":
			return this.WrapAction(new Action(() => this.GetContext().TrackAndReport()));
		case "QueryPoseMismatch":
			return this.RunOnDispatcher(new Func<ApiResponse>(this.QueryPoseMismatch));
		}
		// Unknown names throw to the caller rather than returning an error response.
		throw new ArgumentOutOfRangeException("Invalid command kind");
	}
	public ApiResponse WrapAction(Action action)
	{
		// The action runs inside the dispatcher call, so only its exceptions are caught here.
		return this.RunOnDispatcher(new Func<ApiResponse>(() =>
		{
			try
			{
				action();
				return ApiResponse.OkResponse;
			}
			catch (Exception ex)
			{
				return ApiResponse.CreateError(ex.Message, Array.Empty<object>());
			}
		}));
	}
	/// <summary>
	/// Runs the tracking pass that the request's trackingKind names (the session's mode numbers)
	/// over the current frame or the region.
	/// </summary>
	private ApiResponse RunTrackingCommand(CommandRequest request, bool trackCurrentFrame)
	{
		// The arguments are converted before WrapAction, so a conversion failure here is not
		// turned into an error response.
		TrackingCommandArgs args = ExceptionMapper.ToObjectOrThrow<TrackingCommandArgs>(((CommandMessage)request).Arguments, true, null);
		// ParseModeFlag runs inside the action, so an invalid trackingKind comes back as an error
		// response.
		return this.WrapAction(() => this.GetContext().TrackFrame(EnumTextConverter.ParseModeFlag(args.TrackingKind.Value, ExceptionMapper.GetPropertyPath(args, x => x.TrackingKind)), trackCurrentFrame));
	}
	private ApiResponse GetPoseMismatch()
	{
		double? currentPoseMismatch = this.GetContext().CurrentPoseMismatch;
		if (!currentPoseMismatch.HasValue)
		{
			// When the session has no mismatch value, an error is returned.
			return ApiResponse.CreateError(Messages.GetString33(), Array.Empty<object>());
		}
		TrackingCommandHandler.PoseMismatchResponse poseMismatchResponse = new TrackingCommandHandler.PoseMismatchResponse();
		currentPoseMismatch = this.GetContext().CurrentPoseMismatch;
		poseMismatchResponse.Mismatch = currentPoseMismatch.Value;
		return ApiResponse.CreateSuccess(poseMismatchResponse);
	}
	private void StartTracking()
	{
		this.GetContext().StartTracking();
	}
	private void UpdateTracking()
	{
		this.GetContext().UpdateTrackingForCurrentFrame();
	}
	private void ResetFrame()
	{
		this.GetContext().ResetCurrentFrame();
	}
	private void TrackForward()
	{
		this.GetContext().TrackCurrentFrameForward();
	}
	private ApiResponse QueryPoseMismatch()
	{
		return this.GetPoseMismatch();
	}
	private class PoseMismatchResponse
	{
		private double mismatch;
		[JsonPropertyAttribute(PropertyName = "mismatch")]
		public double Mismatch
		{
			get
			{
				return this.mismatch;
			}
			set
			{
				this.mismatch = value;
			}
		}
	}
	private class TrackingCommandArgs
	{
		private int? trackingKind;
		/// <summary>
		/// Required.Always makes Json.NET reject a missing or null trackingKind, which lets the
		/// handler read .Value directly.
		/// </summary>
		[JsonPropertyAttribute("trackingKind", Required = Required.Always)]
		public int? TrackingKind
		{
			get
			{
				return this.trackingKind;
			}
			set
			{
				this.trackingKind = value;
			}
		}
	}
}
