using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using cytaRia;
using cytaRia.Imaging;
using evveTix.CharacterAnimation;
using evveTix.Video;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using zalleLixSkeletonModels.Kinect2;

/// <summary>
/// Plays a recorded video file for the session: the file is read by AnimationFileReader and played
/// by the SoundPlayer that the mapper makes of it. Colour cameras are the primary video and depth
/// cameras the secondary one (depth alone is primary). Frames arrive on the player's thread and are
/// put into the textures on the dispatcher.
/// </summary>
public sealed class VideoPlayer : AnimationPlayerBase, IVideoSession
{
	private readonly string path;
	private readonly Dispatcher dispatcher;
	private readonly Stream stream;
	private readonly AnimationFileReader reader;
	private readonly SoundPlayer player;
	private readonly VideoLayout videoLayout;
	private readonly FrameSource[] primarySources;
	private readonly FrameSource[] secondarySources;
	private readonly ImageSink[] primarySinks;
	private readonly ImageSink[] secondarySinks;
	private readonly Texture2DBase[] primaryTextures;
	private readonly Texture2DBase[] secondaryTextures;
	private readonly TextureBuffer[] primaryBackgrounds;
	private readonly TextureBuffer[] primaryCalibrationBackgrounds;
	private readonly TextureBuffer[] secondaryBackgrounds;
	private readonly TextureBuffer[] secondaryCalibrationBackgrounds;
	private readonly SkeletonSink[] skeletonSinks;
	private readonly GyroSink[] gyroSinks;
	private readonly velveMex.IDepthToColorApproximation[] depthToColorApproximations;
	private readonly velveMex.IDepthToCameraSpaceTable[] depthToCameraSpaceTables;
	private readonly IDepthSensorInfo[] depthCameraCalibrations;
	private readonly ActorHeightSelector actorAndTakeData;
	private TimelineClip clip;
	private bool reverse;

	public VideoPlayer(string fileName, ContentManager contentManager, Dispatcher dispatcher, IDataMapper clipLoader)
	{
		path = fileName;
		this.dispatcher = dispatcher;
		stream = File.OpenRead(fileName);
		reader = new AnimationFileReader(stream);
		player = clipLoader.Map(reader);
		FramesCount = player.GetFrameCount();
		TimePerFrame = TimeSpanHelper.FromSecondsPrecise(1.0 / player.GetFrameRate());

		FrameSource[] colorSources = player.GetSinks().OfType<FrameSource>().Where(source => !source.IsSpecialized()).ToArray();
		FrameSource[] depthSources = player.GetSinks().OfType<FrameSource>().Where(source => source.IsSpecialized()).ToArray();
		primarySources = colorSources.Length > 0 ? colorSources : depthSources;
		secondarySources = colorSources.Length > 0 ? depthSources : new FrameSource[0];

		GraphicsDevice device = GraphicsDeviceExtensions.GetGraphicsDevice(contentManager);
		primaryTextures = primarySources.Select(source => CreateTexture(device, source)).ToArray();
		secondaryTextures = secondarySources.Select(source => CreateTexture(device, source)).ToArray();
		// The backgrounds are read before the image sinks are attached: SendFrame feeds the stored
		// background (true) or calibration background (false) to the sink the source holds.
		primaryBackgrounds = primarySources.Select(source => ReadBackground(device, source, true)).ToArray();
		primaryCalibrationBackgrounds = primarySources.Select(source => ReadBackground(device, source, false)).ToArray();
		secondaryBackgrounds = secondarySources.Select(source => ReadBackground(device, source, true)).ToArray();
		secondaryCalibrationBackgrounds = secondarySources.Select(source => ReadBackground(device, source, false)).ToArray();
		primarySinks = primarySources.Select(AttachImageSink).ToArray();
		secondarySinks = secondarySources.Select(AttachImageSink).ToArray();

		// As in the recording player, a sink that is neither an image nor a skeleton source is a
		// gyroscope.
		skeletonSinks = player.GetSinks().OfType<KinectSkeletonSource>().Select(source =>
		{
			SkeletonSink sink = new SkeletonSink();
			((IRecordSource)source).SetCommand(sink);
			return sink;
		}).ToArray();
		gyroSinks = player.GetSinks().Where(source => !(source is FrameSource) && !(source is KinectSkeletonSource)).Select(source =>
		{
			GyroSink sink = new GyroSink();
			source.SetCommand(sink);
			return sink;
		}).ToArray();

		VideoFormat format = colorSources.Length == 0 ? VideoFormat.Depth : (depthSources.Length == 0 ? VideoFormat.Color : VideoFormat.DepthAndColor);
		videoLayout = new VideoLayout(format, primarySources.Length, gyroSinks.Length);

		depthToColorApproximations = depthSources.Select(source => ((IDepthCalibrationSource)source.GetCalibration()).GetDepthToColor()).ToArray();
		depthToCameraSpaceTables = depthSources.Select(source => ((IDepthCalibrationSource)source.GetCalibration()).GetCameraSpaceTable()).ToArray();
		if (HasDepthToColorMapping)
		{
			depthCameraCalibrations = new IDepthSensorInfo[depthSources.Length];
			for (int i = 0; i < depthSources.Length; i++)
			{
				// DepthMapper reads both cameras' focal lengths, so a camera pair without a valid
				// calibration gets none.
				if (HasValidCalibration(colorSources[i].GetCalibration()) && HasValidCalibration(depthSources[i].GetCalibration()))
				{
					depthCameraCalibrations[i] = new DepthMapper(colorSources[i].GetName(), colorSources[i].GetCalibration(), (IDepthCalibrationSource)depthSources[i].GetCalibration());
				}
			}
		}

		actorAndTakeData = skeletonSinks.Length > 0 ? new ActorHeightSelector(reader.GetTrack(), reader.GetGroup()) : null;

		player.AddPositionChangedHandler(OnPositionChanged);
		player.AddStateChangedHandler(OnStateChanged);
		// Attaching a sink already handed it the current frame.
		ShowCurrentFrame();
	}

	/// <summary>
	/// A recording is told by its extension, the one file type (FileFormats.Format) that no other
	/// part of the program opens.
	/// </summary>
	public static bool IsSupportedFile(string fileName)
	{
		return FileFormats.Format.IsMatchingExtension(fileName);
	}

	/// <summary>
	/// A camera calibration is valid when the header holds both values the cameras are built from.
	/// </summary>
	public static bool HasValidCalibration(IVideoConfig config)
	{
		return config.GetFocalLength().HasValue && config.GetDistortion().HasValue;
	}

	private static Texture2DBase CreateTexture(GraphicsDevice device, FrameSource source)
	{
		return GraphicsExtensions.CreateTextureArray(device, source.GetOutputWidth(), source.GetOutputHeight(), ToPixelFormat(source.GetPixelFormat()), TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
	}

	private static PixelFormat ToPixelFormat(BitmapFormat format)
	{
		switch (format)
		{
			case BitmapFormat.Bgr32:
				return PixelFormats2.Bgrx8Unorm;
			default:
				throw new NotSupportedException(format.ToString());
		}
	}

	private static TextureBuffer ReadBackground(GraphicsDevice device, FrameSource source, bool primary)
	{
		ImageSink sink = new ImageSink();
		source.SetCurrentFrame(sink);
		source.SendFrame(primary);
		return new TextureBuffer(device, source.GetOutputWidth(), source.GetOutputHeight(), ToPixelFormat(source.GetPixelFormat()), sink.TakePixels());
	}

	private static ImageSink AttachImageSink(FrameSource source)
	{
		ImageSink sink = new ImageSink();
		source.SetCurrentFrame(sink);
		return sink;
	}

	public string Path => path;

	public VideoLayout VideoLayout => videoLayout;

	public int PrimaryVideoWidth => primarySources[0].GetOutputWidth();

	public int PrimaryVideoHeight => primarySources[0].GetOutputHeight();

	public Texture2DBase[] PrimaryVideoTextures => primaryTextures;

	public TextureBuffer[] PrimaryBackgroundTextures => primaryBackgrounds;

	public TextureBuffer[] PrimaryCalibrationBackgroundTextures => primaryCalibrationBackgrounds;

	public IVideoConfig[] PrimaryVideoHeaders => primarySources.Select(source => source.GetCalibration()).ToArray();

	public int SecondaryVideoWidth => secondarySources.Length == 0 ? 0 : secondarySources[0].GetOutputWidth();

	public int SecondaryVideoHeight => secondarySources.Length == 0 ? 0 : secondarySources[0].GetOutputHeight();

	public Texture2DBase[] SecondaryVideoTextures => secondaryTextures;

	public TextureBuffer[] SecondaryBackgroundTextures => secondaryBackgrounds;

	public TextureBuffer[] SecondaryCalibrationBackgroundTextures => secondaryCalibrationBackgrounds;

	public IVideoConfig[] SecondaryVideoHeaders => secondarySources.Select(source => source.GetCalibration()).ToArray();

	public velveMex.IDepthToColorApproximation[] DepthToColorApproximations => depthToColorApproximations;

	/// <summary>
	/// Depth is mapped onto colour when every depth camera has its calibration and a colour camera
	/// beside it.
	/// </summary>
	public bool HasDepthToColorMapping => secondarySources.Length > 0 && secondarySources.Length == primarySources.Length && depthToColorApproximations.All(approximation => approximation != null);

	public velveMex.IDepthToCameraSpaceTable[] DepthToCameraSpaceTables => depthToCameraSpaceTables;

	public IDepthSensorInfo[] DepthCameraCalibrations => depthCameraCalibrations;

	/// <summary>
	/// The decoded (not yet converted) frame of the primary camera with this index.
	/// </summary>
	public IFrameBuffer GetVideoFrame(int index)
	{
		return primarySources[index].GetReader();
	}

	public string[] CameraModelNames => primarySources.Select(source => source.GetName()).ToArray();

	public SharpDX.Quaternion[] GyroOrientations => gyroSinks.Select(sink => sink.Orientation).ToArray();

	public K2SkeletonFrame[] Skeletons => skeletonSinks.Select(sink => sink.Frame).ToArray();

	public bool IsSoundAvailable => player.IsSoundAvailable;

	public double SoundVolume
	{
		get => player.SoundVolume;
		set
		{
			player.SoundVolume = value;
			RaisePropertyChanged(ResourceStrings4.GetString(-194630954));
		}
	}

	public bool MuteSound
	{
		get => player.MuteSound;
		set
		{
			player.MuteSound = value;
			RaisePropertyChanged(ResourceStrings4.GetString(-194630920));
		}
	}

	public ActorHeightSelector ActorAndTakeData => actorAndTakeData;

	/// <summary>
	/// Reads ahead one frame in the given direction (1 forward, -1 backward) while frames are
	/// stepped through one by one, as tracking does.
	/// </summary>
	public void SelectVideo(int index)
	{
		player.SetSeekOffset(index);
	}

	public void Reset()
	{
		player.ClearSeekOffset();
	}

	public override bool IsPlaying => player.GetState() == ellaZa.Player.PlayerState.PlayingForward || player.GetState() == ellaZa.Player.PlayerState.PlayingBackward;

	public override void SeekTo(int frame)
	{
		player.SetFrame(Math.Max(0, Math.Min(MaxFrameIndex, frame)));
	}

	/// <summary>
	/// Starts playback; with a clip it loops between the clip's bounds.
	/// </summary>
	public override void SetClip(TimelineClip playClip, bool playReverse = false)
	{
		clip = playClip;
		reverse = playReverse;
		// The player's Pause plays backward; its Stop pauses.
		if (reverse)
		{
			player.Pause();
		}
		else
		{
			player.Play();
		}
	}

	public override void Pause()
	{
		player.Stop();
	}

	private void OnStateChanged(object sender, EventArgs e)
	{
		dispatcher.BeginInvoke(new Action(() => RaisePropertyChanged(ResourceStrings4.GetString(-194638326))));
	}

	private void OnPositionChanged(object sender, EventArgs e)
	{
		dispatcher.BeginInvoke(new Action(ShowCurrentFrame));
	}

	private void ShowCurrentFrame()
	{
		for (int i = 0; i < primarySinks.Length; i++)
		{
			primarySinks[i].Upload(primaryTextures[i]);
		}
		for (int i = 0; i < secondarySinks.Length; i++)
		{
			secondarySinks[i].Upload(secondaryTextures[i]);
		}
		currentFrame = player.GetCurrentFrame();
		if (!SuppressPropertyChangedForTracking)
		{
			RaisePropertyChanged(ResourceStrings4.GetString(-194637849));
		}
		RaiseCompleted();
		if (clip != null && IsPlaying)
		{
			if (!reverse && currentFrame >= clip.EndFrame)
			{
				SeekTo(clip.BeginFrame);
			}
			else if (reverse && currentFrame <= clip.BeginFrame)
			{
				SeekTo(clip.EndFrame);
			}
		}
	}

	public void Dispose()
	{
		player.RemovePositionChangedHandler(OnPositionChanged);
		player.RemoveStateChangedHandler(OnStateChanged);
		player.Dispose();
		reader.Dispose();
		stream.Dispose();
		foreach (Texture2DBase texture in primaryTextures.Concat(secondaryTextures))
		{
			texture.Dispose();
		}
		foreach (TextureBuffer buffer in primaryBackgrounds.Concat(primaryCalibrationBackgrounds).Concat(secondaryBackgrounds).Concat(secondaryCalibrationBackgrounds))
		{
			buffer.Dispose();
		}
	}

	/// <summary>
	/// Keeps the last image a camera source produced until it is put into a texture.
	/// </summary>
	private sealed class ImageSink : IUndoableCommand
	{
		private readonly object sync = new object();
		private byte[] pixels;
		private bool isNew;

		public void Record(IImageFrame frame)
		{
			lock (sync)
			{
				if (pixels == null || pixels.Length != frame.GetInfo().ImageSizeInBytes)
				{
					pixels = new byte[frame.GetInfo().ImageSizeInBytes];
				}
				frame.Subscribe(data => System.Buffer.BlockCopy(data, 0, pixels, 0, pixels.Length));
				isNew = true;
			}
		}

		public byte[] TakePixels()
		{
			lock (sync)
			{
				isNew = false;
				return pixels;
			}
		}

		public void Upload(Texture2DBase texture)
		{
			lock (sync)
			{
				if (isNew)
				{
					texture.SetData(pixels);
					isNew = false;
				}
			}
		}
	}

	private sealed class SkeletonSink : ISkeletonFrameHandler
	{
		public volatile K2SkeletonFrame Frame;

		public void HandleSkeletonFrame(K2SkeletonFrame frame)
		{
			Frame = frame;
		}
	}

	private sealed class GyroSink : IQuaternionHandler
	{
		public SharpDX.Quaternion Orientation = SharpDX.Quaternion.Identity;

		public void HandleQuaternion(zalleLixMath.Quaternion orientation)
		{
			Orientation = new SharpDX.Quaternion((float)orientation.X, (float)orientation.Y, (float)orientation.Z, (float)orientation.W);
		}
	}
}
