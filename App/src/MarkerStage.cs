/*
 * Runs a playback stage that finds one marker per camera in each frame and stores it in the
 * project's calibration frames. Each camera has its own renderer, tinted with the marker color,
 * that processes the camera's foreground image. The point it returns is mapped to video
 * coordinates by the tracker. OnStart binds each renderer to its camera's background texture and
 * prepares the calibration frames. Each Run call handles the current frame and advances. OnStarted
 * saves the project and then disposes the tracker and renderers.
 */
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using evveTix.MotionCapture.Calibration;

internal sealed class MarkerStage : PlaybackStage
{
	private readonly ScreenEffectRenderer[] markerRenderers;
	private readonly ImageTracker tracker;
	private CalibrationFrame nextFrame;

	public MarkerStage(MotionCaptureSession session) : base(session, true)
	{
		// There is one renderer per camera, indexed by camera number in OnStart and Run.
		this.markerRenderers = Enumerable.Range(0, session.Scene.Cameras.Count).Select(i => new ScreenEffectRenderer()).ToArray();
		this.tracker = new ImageTracker();
	}
	public SharpDX.Color MarkerColor
	{
		get
		{
			// The setter gives every renderer the same tint, so the first renderer stands for all
			// of them; First throws if the scene has no cameras.
			return this.markerRenderers.First<ScreenEffectRenderer>().GetTint();
		}
		set
		{
			tracker.SetMarkerColor(value);
			ScreenEffectRenderer[] renderers = this.markerRenderers;
			for (int i = 0; i < renderers.Length; i++)
			{
				ScreenEffectRenderer renderer = renderers[i];
				renderer.SetTint(value);
			}
		}
	}
	protected override void OnStart()
	{
		this.ResetTimers();
		CalibrationReport2.ApplyCalibrationStatistics(this.context);
		for (int camera = 0; camera < this.context.Scene.Cameras.Count; camera++)
		{
			Texture2D background = (Texture2D)this.context.Scene.PrimaryBackground[camera];
			this.markerRenderers[camera].SetSourceTexture(background);
		}
		if (this.context.Project.GetCalibrationFrames() == null)
		{
			this.context.Project.InitCalibrationFrames();
		}
		this.context.Project.SetHasMarkerData(true);
		// Clears any link to a next frame left over from an earlier run.
		this.nextFrame = null;
	}
	protected override string Caption
	{
		get
		{
			return "Marker Setting";
		}
	}
	protected override void Run()
	{
		this.UpdateProgress();
		// The previous Run gave this frame that frame's positions array. The link is removed so
		// that each frame gets its own array below and no two frames share one.
		if (this.nextFrame != null)
		{
			this.nextFrame.MarkerPositions2D = null;
			this.nextFrame = null;
		}
		CalibrationFrame calibrationFrame = this.context.Project.GetCalibrationFrames()[this.context.CurrentFrame];
		// The array has one row per camera and room for a single marker each.
		calibrationFrame.MarkerPositions2D = new Vector2[this.context.Scene.Cameras.Count, 1];
		for (int camera = 0; camera < this.context.Scene.Cameras.Count; camera++)
		{
			Texture2DBase texture2DBase = this.context.Scene.PrimaryForeground[camera];
			Vector2 vector = this.markerRenderers[camera].Process(texture2DBase);
			vector = this.tracker.MapDisplayToVideo(texture2DBase, vector);
			calibrationFrame.MarkerPositions2D[camera, 0] = vector;
			calibrationFrame.IsInlier[0] = true;
		}
		this.context.Scene.DrawAndPresent();
		// The next frame gets a copy of these positions only if it lies inside both the region of
		// interest and the frame array. For example, with CurrentFrame 99 and EndFrame 99, no link
		// is made.
		if (this.context.CurrentFrame + 1 <= this.context.Project.RegionOfInterest.EndFrame && this.context.CurrentFrame + 1 < this.context.Project.GetCalibrationFrames().Length)
		{
			this.nextFrame = this.context.Project.GetCalibrationFrames()[this.context.CurrentFrame + 1];
			this.nextFrame.MarkerPositions2D = calibrationFrame.MarkerPositions2D;
		}
		this.AdvanceFrame();
	}
	protected override void OnStarted()
	{
		// If the stage ends between frames, the next frame drops the positions it borrowed from
		// the last processed frame.
		if (this.nextFrame != null)
		{
			this.nextFrame.MarkerPositions2D = null;
			this.nextFrame = null;
		}
		this.context.AutoSaveProject();
		base.OnStarted();
		// The tracker and renderers are created only in the constructor, so after this call they
		// are not rebuilt by OnStart.
		this.ReleaseResources();
	}
	private void ReleaseResources()
	{
		this.context.Scene.DrawAndPresent();
		this.tracker.Dispose();
		ScreenEffectRenderer[] renderers = this.markerRenderers;
		for (int i = 0; i < renderers.Length; i++)
		{
			ScreenEffectRenderer renderer = renderers[i];
			renderer.Dispose();
		}
	}
}
