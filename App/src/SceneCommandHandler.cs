/*
 * Handles scene and video commands whose arguments come from JSON. Camera settings and scene
 * settings are copied from the parsed arguments into project settings, and each actor entry
 * becomes an appearance either by reading a file path or by filling a JSON object over a per-index
 * default. The default appearance is captured once at construction on the dispatcher thread and
 * reused for every later parse. Opening a video goes through a validator that checks the project
 * against camera, actor and GPU limits and keeps the message of the first check that fails.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Video;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;

internal sealed partial class SceneCommandHandler : CommandHandlerBase
{
	private readonly ActorAppearance defaultAppearance;

	public SceneCommandHandler(Dispatcher dispatcher, MotionCaptureSession session)
		: base(dispatcher, session)
	{
		// Runs synchronously on the dispatcher thread at Send priority; the stored value is the
		// Clone result, not the scene's own default.
		defaultAppearance = dispatcher.Invoke(new Func<ActorAppearance>(GetDefaultAppearance), DispatcherPriority.Send);
	}

	private static void ApplyCameraSettings(CommandArgs args, ProjectSettings settings)
	{
		// A field of view under 10 degrees is refused.
		if (args.CameraFov.HasValue && args.CameraFov.Value < 10.0)
		{
			ExceptionMapper.ThrowWrapped(ResourceStrings4.GetString(-194593129), null, false);
		}
		settings.FrameRate = args.CameraFov;
		// An absent flag counts as false here.
		settings.IsLooping = args.AutoAdjustFov ?? false;
		// An absent flag counts as true here, unlike the one above.
		settings.IsImported = args.AutoDetectInitialCameraPositions ?? true;
	}

	private void ApplyScene(CommandArgs args, ProjectSettings settings)
	{
		settings.FilePath = args.SceneFilePath;
		settings.Appearances = LoadAppearances(args.Actors);
	}

	private ActorAppearance[] LoadAppearances(object[] actors)
	{
		// A null or empty list is refused.
		if (actors == null || actors.Length == 0)
		{
			ExceptionMapper.ThrowWrapped(ResourceStrings4.GetString(-194593113), null, false);
		}
		// The index is each actor's position in the list, used both for its default and in error
		// messages.
		return actors.Select((actor, index) => LoadAppearance(actor, index)).ToArray();
	}

	private ActorAppearance LoadAppearance(object actor, int index)
	{
		// A string is treated as a file path, a JSON object as inline fields; any other element,
		// such as a number or array, is rejected with its index.
		string path = actor as string;
		JObject json = actor as JObject;
		if (path != null)
		{
			return LoadAppearanceFile(path);
		}
		if (json == null)
		{
			throw ExceptionMapper.CreateWrappedException(string.Format(ResourceStrings4.GetString(-194593100), index), null, false);
		}
		return ParseAppearance(json, index);
	}

	/// <summary>
	/// Fields the object leaves out keep this actor's default appearance.
	/// </summary>
	private ActorAppearance ParseAppearance(JObject json, int index)
	{
		// The starting point is the default for this index, derived from the captured default
		// appearance.
		ActorAppearance appearance = ActorProperties.GetDefaultAppearance(defaultAppearance, index);
		// A serializer with default settings fills the existing object in place.
		new JsonSerializer().Populate(json.CreateReader(), appearance);
		return appearance;
	}

	private static ActorAppearance LoadAppearanceFile(string path)
	{
		try
		{
			using (FileStream stream = File.OpenRead(path))
			{
				return ActorAppearance.CreateFromStream(stream);
			}
		}
		catch (ApplicationException)
		{
			// Any ApplicationException is rethrown unchanged so it is not wrapped a second time.
			throw;
		}
		catch (Exception innerException)
		{
			// Other failures, such as a missing file, are wrapped with the path in the message and
			// the original as inner exception.
			throw new ApplicationException(string.Format(ResourceStrings4.GetString(-194593082), path), innerException);
		}
	}

	private ActorAppearance GetDefaultAppearance()
	{
		return GetContext().Scene.DefaultAppearance.Clone();
	}

	private sealed class VideoCommandContext
	{
		public ProjectSettings request;

		public SceneCommandHandler owner;

		public CommandArgs args;

		internal ApiResponse ExecuteVideo()
		{
			// The validator is given the number of GPUs the scene is using.
			VideoValidator validator = new VideoValidator(request, owner.GetContext().Scene.GpusInUse.Count);
			if (!owner.GetContext().TryOpenFile(args.VideoFilePath, validator, true))
			{
				// The error text is whatever the validator recorded, null if it recorded none.
				return ApiResponse.CreateError(validator.GetErrorMessage(), Array.Empty<object>());
			}
			return ApiResponse.OkResponse;
		}
	}

	private sealed class VideoValidator : IActorFactory
	{
		private readonly ProjectSettings settings;

		private readonly int gpuCount;

		private string errorMessage;

		public VideoValidator(ProjectSettings settings, int gpuCount)
		{
			this.settings = settings;
			this.gpuCount = gpuCount;
		}

		public string GetErrorMessage()
		{
			return errorMessage;
		}

		private void SetErrorMessage(string message)
		{
			errorMessage = message;
		}

		/// <summary>
		/// Calibration projects skip all checks. For others the version fields act as limits: major
		/// for cameras, minor for actors, patch for GPUs. With limits 4.2.1, five cameras fail on
		/// cameras first; four cameras and three actors fail on actors. Only the first failing
		/// check sets the message, and returning null rejects the open.
		/// </summary>
		public ProjectSettings CreateActor(string name, VideoLayout layout, SemanticVersion limits, int index, ActorAppearance appearance, ActorHeightSelector heightSelector, bool isNew)
		{
			if (settings.SubKind != ProjectSubKind.Calibration)
			{
				bool failed = true;
				if (layout.CamerasCount > limits.GetMajor())
				{
					SetErrorMessage(ResourceStrings4.GetString(-194592890));
				}
				else if (settings.Appearances != null && settings.Appearances.Length > limits.GetMinor())
				{
					SetErrorMessage(ResourceStrings4.GetString(-194592786));
				}
				else if (gpuCount > limits.GetPatch())
				{
					SetErrorMessage(ResourceStrings4.GetString(-194593225));
				}
				else
				{
					failed = false;
				}
				if (failed)
				{
					return null;
				}
			}
			return settings;
		}
	}

	/// <summary>
	/// The two Required.Always properties make deserialization fail when missing; every other
	/// property is left null when absent.
	/// </summary>
	private class CommandArgs
	{
		[JsonProperty("videoFilePath", Required = Required.Always)]
		public string VideoFilePath { get; set; }

		[JsonProperty("projectType", Required = Required.Always)]
		public string ProjectType { get; set; }

		[JsonProperty("cameraFov")]
		public double? CameraFov { get; set; }

		[JsonProperty("autoAdjustFov")]
		public bool? AutoAdjustFov { get; set; }

		[JsonProperty("autoDetectInitialCameraPositions")]
		public bool? AutoDetectInitialCameraPositions { get; set; }

		[JsonProperty("sceneFilePath")]
		public string SceneFilePath { get; set; }

		/// <summary>
		/// Each element is either a file path string or a JSON object of appearance fields.
		/// </summary>
		[JsonProperty("actors")]
		public object[] Actors { get; set; }
	}
}
