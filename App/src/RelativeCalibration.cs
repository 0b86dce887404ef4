/*
 * Optimizes one frame group while keeping a set of candidate cameras rigidly attached to a
 * reference camera. Execute records each candidate's rotation and position in the reference
 * camera's frame, resets occlusion and error statistics, and hands off to the base run.
 * NotifyHandlers then optimizes and rebuilds candidate poses from the moved reference. It writes
 * inlier occupancy back into the group before triangulating and passing on. When the group is
 * missing, Execute goes straight to the base notification.
 */
using System;

internal class RelativeCalibration : CalibrationBase2
{
	private readonly int groupIndex;

	private SharpDX.Vector3[] relativePositions;

	private SharpDX.Quaternion[] relativeRotations;

	public RelativeCalibration(MotionProject calibrator, CharacterViewport fragment, float timeScaler, PointCloudGrouping swapProcessor, int group)
		: base(calibrator, fragment, evveTix.MotionCapture.CalibrationMode.Normal, timeScaler, false, CalibrationBase2.SolverType.DisabledNoWorldTransform, false, swapProcessor, 0)
	{
		groupIndex = group;
		// The budget is FrameTable[3], clamped to the table's last entry.
		TargetFrames = ComputeFrameBudget();
	}

	public override double ComputeValue()
	{
		return CalibrationBase2.FrameTable[3];
	}

	protected override int[] GetInputFrames()
	{
		// A missing group gives an empty frame list rather than null.
		return FrameInput.GetGroup(groupIndex)?.extents ?? new int[0];
	}

	protected override int ComputeFrameBudget()
	{
		// A two-entry table uses index 1.
		return CalibrationBase2.FrameTable[Math.Min(3, CalibrationBase2.FrameTable.Length - 1)];
	}

	public override void Execute()
	{
		int num2 = FrameInput.candidates.Length;
		relativePositions = new SharpDX.Vector3[num2];
		relativeRotations = new SharpDX.Quaternion[num2];
		SelectedFrames = FrameInput.GetGroup(groupIndex)?.extents;
		if (SelectedFrames != null)
		{
			Reconstructor = new ReprojectionAnalyzer(CalibrationSession, SelectedFrames);
			// The reference is the camera indexed by the last selected value; NotifyHandlers reads
			// the same one, so the relative poses map back onto it.
			evveTix.Optics.Camera camera = CalibrationSession.GetCameras()[SelectedFrames[SelectedFrames.Length - 1]];
			SharpDX.Quaternion q = SharpDX.Quaternion.Invert(camera.Rotation);
			SharpDX.Vector3 position = camera.Position;
			for (int i = 0; i < num2; i++)
			{
				evveTix.Optics.Camera camera2 = CalibrationSession.GetCameras()[FrameInput.candidates[i]];
				// Undoing the reference rotation stores the candidate's rotation and offset in the
				// reference camera's frame.
				relativeRotations[i] = q * camera2.Rotation;
				relativePositions[i] = SharpDX.Vector3.Transform(camera2.Position - position, q);
			}
			ResetCalibrationState();
			base.Execute();
			return;
		}
		// This calls the base method directly, so the override below, which needs SelectedFrames,
		// is not run on this path.
		base.NotifyHandlers();
	}

	private void ResetCalibrationState()
	{
		for (int i = CalibrationSession.RegionOfInterest.BeginFrame; i <= CalibrationSession.RegionOfInterest.EndFrame && i < CalibrationSession.GetCalibrationFrames().Length; i++)
		{
			evveTix.MotionCapture.Calibration.CalibrationFrame calibrationFrame = CalibrationSession.GetCalibrationFrames()[i];
			if (calibrationFrame.Occlusion == null)
			{
				calibrationFrame.Occlusion = new bool[CalibrationSession.GetCameras().Count, CalibrationSession.GetMarkersPerFrame()];
			}
			for (int j = 0; j < CalibrationSession.GetCameras().Count; j++)
			{
				// Occlusion restarts from the misdetect flags, or false when a frame has none;
				// every marker is touched.
				for (int m = 0; m < CalibrationSession.GetMarkersPerFrame(); m++)
				{
					calibrationFrame.Occlusion[j, m] = calibrationFrame.Misdetect?[j, m] ?? false;
				}
			}
		}
		for (int k = 0; k < CalibrationSession.GetCameras().Count; k++)
		{
			// Error statistics restart at zero for every camera, not only the selected ones.
			CalibrationSession.GetCameras()[k].Stats.AverageReprojectionError = 0f;
			CalibrationSession.GetCameras()[k].Stats.MedianReprojectionError = 0f;
			CalibrationSession.GetCameras()[k].Stats.RMSReprojectionError = 0f;
			CalibrationSession.GetCameras()[k].Stats.MaxReprojectionError = 0f;
			CalibrationSession.GetCameras()[k].Stats.BadMarkerPercentCalibrated = 0f;
		}
	}

	protected override void NotifyHandlers()
	{
		ErrorSolver.Optimize();
		evveTix.Optics.Camera camera = CalibrationSession.GetCameras()[SelectedFrames[SelectedFrames.Length - 1]];
		SharpDX.Quaternion quaternion = camera.Rotation;
		SharpDX.Vector3 position2 = camera.Position;
		for (int i = 0; i < FrameInput.candidates.Length; i++)
		{
			evveTix.Optics.Camera camera2 = CalibrationSession.GetCameras()[FrameInput.candidates[i]];
			// Inverse of the capture in Execute: rotation is reference·relative and position is
			// reference plus the rotated offset, so candidates follow the optimized reference
			// rigidly.
			camera2.Rotation = quaternion * relativeRotations[i];
			camera2.Position = position2 + SharpDX.Vector3.Transform(relativePositions[i], quaternion);
		}
		ComputeInliers();
		VoxelGrid group = FrameInput.GetGroup(groupIndex);
		for (int j = 0; j < CalibrationSession.FramesCount; j++)
		{
			if (CalibrationSession.GetCalibrationFrames()[j] == null)
			{
				continue;
			}
			for (int k = 0; k < CalibrationSession.GetMarkersPerFrame(); k++)
			{
				if (CalibrationSession.GetCalibrationFrames()[j].MarkerPosition3DValid[k] && CalibrationSession.GetCalibrationFrames()[j].IsInlier[k])
				{
					// A marker is occupied only when it has a valid 3D position and is an inlier.
					// Every other marker is cleared, while null frames keep their old entries.
					group.occupancy[j, k] = true;
				}
				else
				{
					group.occupancy[j, k] = false;
				}
			}
		}
		// Runs after occupancy is updated, so triangulation and refreshed statistics see the new
		// inliers.
		Reconstructor.TriangulateFrames();
		ReprojectionAnalyzer.RefreshState(CalibrationSession);
		NotifyProgress();
		base.NotifyHandlers();
	}
}
