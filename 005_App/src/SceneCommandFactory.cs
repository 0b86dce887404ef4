using System;
using Newtonsoft.Json;
using evveTix.MotionCapture;

internal sealed partial class SceneCommandFactory : CommandHandlerBase
{
	public override ApiResponse CreateCommand(CommandRequest request)
	{
		// Projects of other kinds get an error, except calibration projects, which are let
		// through. One command is refused outright in that branch.
		if (ihy().Project.GetSubKind() != ProjectSubKind.Action)
		{
			if (request.__nb712796893078924d836826d().Equals(ResourceStrings4.GetString(-194600802)))
			{
				return ApiResponse.CreateError(Messages.GetString4(), Array.Empty<object>());
			}
			if (ihy().Project.GetSubKind() != ProjectSubKind.Calibration)
			{
				return ApiResponse.CreateError(Messages.GetString3(), Array.Empty<object>());
			}
		}
		string commandName = request.__nb712796893078924d836826d();
		if (commandName == ResourceStrings4.GetString(-194600632))
		{
			// Each handler runs inside the shared wrapper, which builds the response.
			return oky(() => LoadScene(request));
		}
		if (commandName == ResourceStrings4.GetString(-194600615))
		{
			return oky(() => SaveScene(request));
		}
		if (commandName == ResourceStrings4.GetString(-194600802))
		{
			return oky(() =>
			{
				ihy().UpdateAnimationPose();
				return ApiResponse.OkResponse;
			});
		}
		if (commandName == ResourceStrings4.GetString(-194600847))
		{
			return oky(() => MoveCoordinateSystem(request));
		}
		// Any command name not matched here falls through to the base handler.
		return base.CreateCommand(request);
	}

	private ApiResponse LoadScene(CommandRequest request)
	{
		return ExecuteFileCommand(request, LoadProjectFile);
	}

	private ApiResponse SaveScene(CommandRequest request)
	{
		return ExecuteFileCommand(request, SaveProjectFile);
	}

	private void LoadProjectFile(string filePath)
	{
		ihy().LoadProjectFile2(filePath);
	}

	private void SaveProjectFile(string filePath)
	{
		ihy().Project.SaveProjectXml(filePath, false);
	}

	/// <summary>
	/// Its JSON names are what remote callers must send.
	/// </summary>
	private class LoadSaveSceneArgs
	{
		[JsonProperty("filePath")]
		public string FilePath { get; set; }
	}

	/// <summary>
	/// All fields are nullable, so a caller can leave out any shift or the azimuth.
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
