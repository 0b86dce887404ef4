/*
 * Fills calibration frames with 2D marker positions taken from neural-network pose detection, one
 * playback frame per Run call. OnStart prepares the tracker, applies calibration statistics and
 * makes sure the frame array exists. Run then detects a pose for each camera, stores or clears
 * that camera's sample, redraws the scene and advances. The nextFrame field links the following
 * frame to the current frame's marker array. That link is undone at the start of the next Run and
 * again in OnStarted, which also autosaves and redraws.
 */
using evveTix.MotionCapture.Calibration;
using SharpDX;

internal sealed class CalibrationPoseStep : PlaybackStage
{
	private CalibrationFrame nextFrame;

	public CalibrationPoseStep(MotionCaptureSession session) : base(session, true)
	{
	}

	protected override void OnStart()
	{
		ResetTimers();
		context.InitializeDnnTracker();
		CalibrationReport2.ApplyCalibrationStatistics(context);
		// Frames are created only when none exist, so data from earlier passes is kept.
		if (context.Project.GetCalibrationFrames() == null)
		{
			context.Project.InitCalibrationFrames();
		}
		context.Project.SetHasMarkerData(true);
		nextFrame = null;
	}

	protected override string Caption
	{
		get
		{
			return ResourceStrings4.GetString(-194613936);
		}
	}

	protected override void Run()
	{
		UpdateProgress();
		// The frame linked at the end of the previous Run gives up the borrowed array before a new
		// one is allocated below.
		if (nextFrame != null)
		{
			nextFrame.MarkerPositions2D = null;
			nextFrame = null;
		}
		CalibrationFrame calibrationFrame = context.Project.GetCalibrationFrames()[context.CurrentFrame];
		// Each frame gets a fresh cameras-by-markers array, so writing this frame never touches
		// positions stored for other frames.
		calibrationFrame.MarkerPositions2D = new Vector2[context.Scene.Cameras.Count, context.Project.GetMarkersPerFrame()];
		// Pose containers are allocated once per frame and are reused if the frame is processed
		// again.
		if (calibrationFrame.DnnPoses == null)
		{
			calibrationFrame.DnnPoses = new MotionCaptureSession.DnnPoseOutputContainer[context.Project.GetCameraCount()];
		}
		for (int i = 0; i < context.Project.GetCameraCount(); i++)
		{
			context.RunPoseDetection(i, out var pose, null);
			// A detection is stored only when it has a bounding box and both poses and also passes
			// IsValidOutput. Otherwise ClearMarkerSample resets this camera's sample.
			if (pose != null && pose.BoundingBox.HasValue && pose.Pose2 != null && pose.Pose3 != null && context.IsValidOutput(pose))
			{
				for (int j = 0; j < context.Project.GetMarkersPerFrame(); j++)
				{
					Vector2 markerPosition = (calibrationFrame.MarkerPositions2D[i, j] = context.GetJointPosition2D(j, pose.Pose2));
					// A NaN joint position marks the marker as misdetected for this camera.
					// IsInlier is indexed by marker only, so the last camera in the loop sets it.
					bool misdetected = NaNChecks.IsNaN(markerPosition);
					calibrationFrame.Misdetect[i, j] = misdetected;
					calibrationFrame.IsInlier[j] = !misdetected;
				}
				calibrationFrame.DnnPoses[i].BoundingBox = pose.BoundingBox;
				calibrationFrame.DnnPoses[i].Pose2 = pose.Pose2;
				calibrationFrame.DnnPoses[i].Pose3 = pose.Pose3;
			}
			else
			{
				context.ClearMarkerSample(calibrationFrame, i);
			}
		}
		context.Scene.DrawAndPresent();
		// The next frame is linked only if it is both inside the region of interest and inside the
		// frame array. It then holds a reference to this frame's array, not a copy.
		if (context.CurrentFrame + 1 <= context.Project.RegionOfInterest.EndFrame && context.CurrentFrame + 1 < context.Project.GetCalibrationFrames().Length)
		{
			nextFrame = context.Project.GetCalibrationFrames()[context.CurrentFrame + 1];
			nextFrame.MarkerPositions2D = calibrationFrame.MarkerPositions2D;
		}
		AdvanceFrame();
	}

	protected override void OnStarted()
	{
		if (nextFrame != null)
		{
			nextFrame.MarkerPositions2D = null;
			nextFrame = null;
		}
		context.AutoSaveProject();
		base.OnStarted();
		context.Scene.DrawAndPresent();
	}
}
