/// <summary>
/// Handles calibration commands.
/// </summary>
internal sealed partial class CalibrationHandler : CommandHandlerBase
{
    public CalibrationHandler(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

	/// <summary>
	/// Execute a command.
	/// </summary>
	/// <param name="request">Command request</param>
	public override ApiResponse Process(CommandRequest request)
	{
		// Every command, including those passed to the base handler, is refused unless the project
		// is a calibration project.
		if (GetContext().Project.GetSubKind() != evveTix.MotionCapture.ProjectSubKind.Calibration)
			return ApiResponse.CreateError(Messages.GetString5(), System.Array.Empty<object>());

		string command = request.GetCommandName();

		if (command == "digit2")
		{
			// The result of each handler is passed through RunOnDispatcher.
			return RunOnDispatcher(() => StartCalibration(request));
		}

		if (command == "digit8")
		{
			// "digit8" and "digit9" run the same handler, differing only in the flag passed to
			// SetGroundInFrames.
			return RunOnDispatcher(() => SetGroundInFrames(request, false));
		}

		if (command == "digit9")
		{
			return RunOnDispatcher(() => SetGroundInFrames(request, true));
		}

		// Commands not matched here fall through to the base handler.
		return base.Process(request);
	}

	/// <summary>
	/// Applies the calibration settings that the request gives, then starts the calibration as the
	/// scene panel's buttons do: ground planes cleared, then the board calibration, or the joint
	/// calibration when board is false.
	/// </summary>
	private void StartCalibration(CommandRequest request)
	{
		CalibrationArgs args = ExceptionMapper.ToObjectOrThrow<CalibrationArgs>(((CommandMessage)request).Arguments, true, null);
		evveTix.MotionCapture.CalibrationSettings settings = GetContext().CalibrationSettings;
		try
		{
			if (args.AutoDetectInitialCameraPositions.HasValue)
				settings.AutoDetectInitialCamera = args.AutoDetectInitialCameraPositions.Value;
			if (args.AutoAdjustFov.HasValue)
				settings.AutoAdjustFOV = args.AutoAdjustFov.Value;
			if (args.MarkerSpotSize != null)
				settings.CalibrationMarkerSize = EnumTextConverter.ParseCalibrationMarkerSize(args.MarkerSpotSize, ExceptionMapper.GetPropertyPath(args, x => x.MarkerSpotSize));
			if (args.MarkerColor != null)
				settings.MarkerColor = EnumTextConverter.ParseHtmlColor(args.MarkerColor, ExceptionMapper.GetPropertyPath(args, x => x.MarkerColor));
			if (args.CalibrationMode != null)
				settings.CalibrationMode = EnumTextConverter.ParseCalibrationMode(args.CalibrationMode, ExceptionMapper.GetPropertyPath(args, x => x.CalibrationMode));
		}
		catch (System.ArgumentException e)
		{
			ExceptionMapper.ThrowWrapped(null, e, false);
		}
		GetContext().ClearGroundPlanes();
		if (args.Board ?? true)
			GetContext().TryStartCalibration(true);
		else
			GetContext().TryStartJointCalibration(true);
	}

	/// <summary>
	/// Marks the ground in each of the request's frames (at its valid inlier markers), or clears it
	/// there when clear is set; every frame is checked before any is changed.
	/// </summary>
	private void SetGroundInFrames(CommandRequest request, bool clear)
	{
		GroundArgs args = ExceptionMapper.ToObjectOrThrow<GroundArgs>(((CommandMessage)request).Arguments, true, null);
		if (System.Array.Exists(args.Frames, IsPastLastFrame))
			ExceptionMapper.ThrowWrapped(null, ExceptionMapper.CreateInvalidValueArgumentException(ExceptionMapper.GetPropertyPath(args, x => x.Frames), null, false), false);
		foreach (int frame in args.Frames)
		{
			if (clear)
				GetContext().ClearGroundInFrame(frame);
			else
				for (int marker = 0; marker < GetContext().Project.GetMarkersPerFrame(); marker++)
					GetContext().MarkGroundAt(frame, marker);
		}
	}

	/// <summary>
	/// Check whether the frame index is at or past the frame count.
	/// </summary>
	/// <param name="frames">Frame index</param>
	/// <returns></returns>
	private bool IsPastLastFrame(int frames)
	{
		// Frame indices are zero based, so an index equal to FramesCount is already past the last
		// frame.
		return frames >= GetContext().Project.FramesCount;
	}

	/// <summary>
	/// Calibration process args.
	/// </summary>
	private class CalibrationArgs
	{
		/// <summary>
		/// Use board in calibration process.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("board")]
		public bool? Board
		{
			get
			{
				return board;
			}
			set
			{ 
				board = value;
			}
		}
		private bool? board;

		/// <summary>
		/// Auto detect initial camera positions.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("autoDetectInitialCameraPositions")]
		public bool? AutoDetectInitialCameraPositions
		{
			get
			{
				return autoDetectInitialCameraPositions;
			}
			set
			{
				autoDetectInitialCameraPositions = value;
			}
		}
		private bool? autoDetectInitialCameraPositions;

		/// <summary>
		/// Adjust field of view automatically.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("autoAdjustFov")]
		public bool? AutoAdjustFov
		{ 
			get
			{
				return autoAdjustFov;
			}
			set
			{
				autoAdjustFov = value;
			}
		}
		private bool? autoAdjustFov;

		/// <summary>
		/// Marker spot size.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("markerSpotSize")]
		public string MarkerSpotSize
		{
			get
			{
				return markerSpotSize;
			}
			set
			{ 
				markerSpotSize = value;
			}
		}
		private string markerSpotSize;

		/// <summary>
		/// Marker color.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("markerColor")]
		public string MarkerColor
		{
			get
			{
				return markerColor;
			}
			set
			{
				markerColor = value;
			}
		}
		private string markerColor;

		/// <summary>
		/// Calibration mode.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("calibrationMode")]
		public string CalibrationMode
		{ 
			get
			{
				return calibrationMode;
			}
			set
			{
				calibrationMode = value;
			}
		}
		private string calibrationMode;
	}

	/// <summary>
	/// Ground process args.
	/// </summary>
	private class GroundArgs
	{
		/// <summary>
		/// Frames to use.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("frames")]
		public int[] Frames
		{
			get
			{
				return frames;
			}
			set
			{
				frames = value;
			}
		}
		private int[] frames;
	}
}
