/*
 * Handles script commands that load or save the project, update the animation pose, or move the
 * coordinate system, each wrapped in RunOnDispatcher. Any other name goes to the base handler. A
 * gate runs first: Action projects pass, Calibration projects pass for every command except the
 * pose update, and all other sub-kinds get an error. Arguments come from the request's JSON
 * through small private argument classes.
 */
using System;
using Newtonsoft.Json;
using SharpDX;
using evveTix.MotionCapture;

internal sealed partial class SceneCommandFactory : CommandHandlerBase
{
    public SceneCommandFactory(System.Windows.Threading.Dispatcher dispatcher, MotionCaptureSession session) : base(dispatcher, session) { }

	public override ApiResponse Process(CommandRequest request)
	{
		// For example, a Calibration project sending the pose-update command gets the first error.
		// The same project sending a load passes through. A project of any other non-Action kind
		// gets the second error.
		if (GetContext().Project.GetSubKind() != ProjectSubKind.Action)
		{
			if (request.GetCommandName().Equals(ResourceStrings4.GetString(-194600802)))
			{
				return ApiResponse.CreateError(Messages.GetString4(), Array.Empty<object>());
			}
			if (GetContext().Project.GetSubKind() != ProjectSubKind.Calibration)
			{
				return ApiResponse.CreateError(Messages.GetString3(), Array.Empty<object>());
			}
		}
		string commandName = request.GetCommandName();
		if (commandName == ResourceStrings4.GetString(-194600632))
		{
			return RunOnDispatcher(() => LoadScene(request));
		}
		if (commandName == ResourceStrings4.GetString(-194600615))
		{
			return RunOnDispatcher(() => SaveScene(request));
		}
		if (commandName == ResourceStrings4.GetString(-194600802))
		{
			return RunOnDispatcher(() =>
			{
				GetContext().UpdateAnimationPose();
				return ApiResponse.OkResponse;
			});
		}
		if (commandName == ResourceStrings4.GetString(-194600847))
		{
			return RunOnDispatcher(() => MoveCoordinateSystem(request));
		}
		return base.Process(request);
	}

	private ApiResponse LoadScene(CommandRequest request)
	{
		return ExecuteFileCommand(request, LoadProjectFile);
	}

	private ApiResponse SaveScene(CommandRequest request)
	{
		return ExecuteFileCommand(request, SaveProjectFile);
	}

	/// <summary>
	/// Hands the request's file path to the given load or save.
	/// </summary>
	private ApiResponse ExecuteFileCommand(CommandRequest request, Action<string> fileAction)
	{
		LoadSaveSceneArgs args = ExceptionMapper.ToObjectOrThrow<LoadSaveSceneArgs>(((CommandMessage)request).Arguments, true, null);
		fileAction(args.FilePath);
		return ApiResponse.OkResponse;
	}

	/// <summary>
	/// Moves the coordinate system by the shifts and turns it by cameraAzimuth degrees about the
	/// vertical axis, reported through the scene as the floor-adjust tool reports a drag; the
	/// session then moves the content by the inverse.
	/// </summary>
	private void MoveCoordinateSystem(CommandRequest request)
	{
		MoveCoordinateSystemArgs args = ExceptionMapper.ToObjectOrThrow<MoveCoordinateSystemArgs>(((CommandMessage)request).Arguments, true, null);
		// Missing fields count as 0. For example, shiftY 1 with cameraAzimuth 90 gives the shift
		// (0,1,0) and a turn of about 1.5708 radians about the Y axis.
		GetContext().Scene.RaisePoseChanged(new Vector3(args.ShiftX ?? 0f, args.ShiftY ?? 0f, args.ShiftZ ?? 0f), Quaternion.RotationAxis(Vector3.UnitY, MathUtil.DegreesToRadians(args.CameraAzimuth ?? 0f)));
	}

	private void LoadProjectFile(string filePath)
	{
		GetContext().LoadProjectFile2(filePath);
	}

	private void SaveProjectFile(string filePath)
	{
		GetContext().Project.SaveProjectXml(filePath, false);
	}

	/// <summary>
	/// The JsonProperty attribute maps the camelCase "filePath" key onto FilePath.
	/// </summary>
	private class LoadSaveSceneArgs
	{
		[JsonProperty("filePath")]
		public string FilePath { get; set; }
	}

	/// <summary>
	/// Every field is nullable, so an omitted key reads as null, which MoveCoordinateSystem then
	/// turns into 0.
	/// </summary>
	private class MoveCoordinateSystemArgs
	{
		[JsonProperty("shiftX")]
		public float? ShiftX { get; set; }

		[JsonProperty("shiftY")]
		public float? ShiftY { get; set; }

		[JsonProperty("shiftZ")]
		public float? ShiftZ { get; set; }

		[JsonProperty("cameraAzimuth")]
		public float? CameraAzimuth { get; set; }
	}
}
