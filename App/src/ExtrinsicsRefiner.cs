using System;
using System.Collections.Generic;
using System.Linq;

using SharpDX;

/// <summary>
/// Moves each camera group onto a reference camera set and exposes seven parameters per group for
/// the optimizer; GetFeatureCount counts groups, not individual cameras.
/// </summary>
internal class ExtrinsicsRefiner : CalibrationOptimizerBase
{
	protected float ScaleStep;
	private readonly float inlierThreshold;
	protected int[][] CameraGroups;
	protected int[] ReferenceIndices;

	#region Construction
	public ExtrinsicsRefiner(MotionProject project, SharpDX.Toolkit.Content.ContentManager[] contentManagers, int[][] cameraGroups, int[] referenceIndices, float inlierThreshold, bool fineSteps)
	{
		ReferenceIndices = referenceIndices;
		this.inlierThreshold = inlierThreshold;
		CameraGroups = cameraGroups;
		// Camera list order is every group in turn, then the reference cameras;
		// ApplyGroupTransform relies on this order to find a group's stored cameras.
		int[] allCameras = new int[0];
		for (int i = 0; i < cameraGroups.GetLength(0); i++)
			allCameras = Enumerable.ToArray(Enumerable.Concat(allCameras, cameraGroups[i]));
		allCameras = Enumerable.ToArray(Enumerable.Concat(allCameras, referenceIndices));
		Initialize(project, contentManagers, allCameras);
		// Fine steps shrink both the translation and rotation step to 0.02 and the scale step to
		// 0.001, so each optimizer unit moves the cameras less.
		confidenceHigh = fineSteps ? 0.02f : 0.05f;
		confidenceLow = fineSteps ? 0.02f : 0.05f;
		ScaleStep = fineSteps ? 0.001f : 0.002f;
		LoadCameras();
	}
	#endregion // Construction

	// Three translation, three rotation and one scale parameter per camera group
	public override int GetFeatureCount()
	{
		return 7 * CameraCount();
	}

	protected int CameraCount()
	{
		if (CameraGroups == null)
			return 0;
		return CameraGroups.GetLength(0);
	}

	#region Refining
	public void RefineAllCameras()
	{
		for (int i = 0; i < CameraCount(); i++)
			RefineCameraGroup(i);

		LoadCameras();
	}

	private void RefineCameraGroup(int groupIndex)
	{
		ReprojectionAnalyzer groupAnalyzer = new ReprojectionAnalyzer(calibration, CameraGroups[groupIndex]);
		// Coarse pass at four times the threshold flags only gross outliers before the pairs are
		// collected.
		groupAnalyzer.UpdateOcclusionFlags(inlierThreshold * 4f);
		groupAnalyzer.FlagInlierMarkers(inlierThreshold * 4f);

		// Points that are outliers for either the group or the reference cameras
		List<Tuple<int, int>> outliers = new List<Tuple<int, int>>();
		for (int frame = calibration.RegionOfInterest.BeginFrame; frame <= calibration.RegionOfInterest.EndFrame; frame++)
			for (int point = 0; point < calibration.GetCalibrationFrames()[frame].IsInlier.Length; point++)
				if (!calibration.GetCalibrationFrames()[frame].IsInlier[point])
					outliers.Add(new Tuple<int, int>(frame, point));

		ReprojectionAnalyzer referenceAnalyzer = new ReprojectionAnalyzer(calibration, ReferenceIndices);
		referenceAnalyzer.UpdateOcclusionFlags(inlierThreshold * 4f);
		referenceAnalyzer.FlagInlierMarkers(inlierThreshold * 4f);
		// A frame and point pair is listed once even when both camera sets reject it.
		for (int frame = calibration.RegionOfInterest.BeginFrame; frame <= calibration.RegionOfInterest.EndFrame; frame++)
			for (int point = 0; point < calibration.GetCalibrationFrames()[frame].IsInlier.Length; point++)
				if (!calibration.GetCalibrationFrames()[frame].IsInlier[point] && !outliers.Any(sample => sample.Item1 == frame && sample.Item2 == point))
					outliers.Add(new Tuple<int, int>(frame, point));

		// Make sure there is enough clean data for the computation
		if (calibration.RegionOfInterest.FramesCount - outliers.Count < 300)
			return;

		referenceAnalyzer.TriangulateFrames();
		PrincipalAxes.AxisFit referenceFit = ReprojectionAnalyzer.FitAxisExcludingPairs(calibration, outliers.ToArray());
		zalleLixMath.Vector3d referenceAxis = ReprojectionAnalyzer.PickDominantAxis(referenceFit);
		Vector3 referenceDirection = ToVector3(referenceAxis);
		Vector3 referenceSecondary = ToVector3(referenceAxis == referenceFit.Axis1 ? referenceFit.Axis2 : referenceFit.Axis1);

		// The group is retriangulated at the strict threshold so its fit uses the tighter inlier
		// set.
		groupAnalyzer.UpdateOcclusionFlags(inlierThreshold);
		groupAnalyzer.FlagInlierMarkers(inlierThreshold);
		groupAnalyzer.TriangulateFrames();
		PrincipalAxes.AxisFit groupFit = ReprojectionAnalyzer.FitAxisExcludingPairs(calibration, outliers.ToArray());
		zalleLixMath.Vector3d groupAxis = ReprojectionAnalyzer.PickDominantAxis(groupFit);
		Vector3 groupDirection = ToVector3(groupAxis);
		Vector3 groupSecondary = ToVector3(groupAxis == groupFit.Axis1 ? groupFit.Axis2 : groupFit.Axis1);
		// Principal axes have no fixed sign; flipping keeps the secondary axes in the same
		// half-space so the second rotation stays small.
		if (Vector3.Dot(groupSecondary, referenceSecondary) < 0f)
			groupSecondary = -groupSecondary;

		// Ratio of the largest spreads; a reference length of 2.0 against a group length of 1.6
		// scales the group by 1.25.
		float scale = (float)(referenceFit.Length1 / groupFit.Length1);
		Vector3 offset = ToVector3(referenceFit.Centroid - groupFit.Centroid);
		Quaternion primaryRotation = VectorAngles.RotationBetweenVectors(groupDirection, referenceDirection);
		// The secondary axis is turned by the first rotation before aligning, so the combined
		// rotation is secondary times primary.
		Quaternion secondaryRotation = VectorAngles.RotationBetweenVectors(Vector3.Transform(groupSecondary, Matrix3x3.RotationQuaternion(primaryRotation)), referenceSecondary);
		CameraLayout.TransformCameras(calibration, CameraGroups[groupIndex], secondaryRotation * primaryRotation, offset, scale);
	}

	private static Vector3 ToVector3(zalleLixMath.Vector3d vector)
	{
		return new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);
	}
	#endregion // Refining

	#region Optimization
	/// <summary>
	/// Each parameter set is applied in turn and the cameras are cloned, because the next
	/// ApplyParameters overwrites the shared calibration cameras.
	/// </summary>
	public override double[] Evaluate(EvaluationContext evaluationContext, double[][] parameterSets)
	{
		double[] errors = new double[GetOutputCount()];
		evveTix.Optics.Camera[][] cameraSets = new evveTix.Optics.Camera[GetOutputCount()][];
		for (int i = 0; i < GetOutputCount(); i++)
		{
			cameraSets[i] = new evveTix.Optics.Camera[cameraIndices.Length];
			ApplyParameters(parameterSets[i]);
			for (int j = 0; j < cameraIndices.Length; j++)
				cameraSets[i][j] = calibration.GetCameras()[cameraIndices[j]].Clone();
		}

		if (solver != null)
			RunSolver(cameraSets, errors);
		else
			AccumulateErrors(cameraSets, errors);

		for (int i = 0; i < GetOutputCount(); i++)
			errors[i] /= Math.Max(1f, validObservationCount) / 100f;
		return errors;
	}

	protected override void ApplyParameters(double[] parameters)
	{
		int index = 0;
		for (int group = 0; group < CameraCount(); group++)
		{
			Vector3 translation = confidenceHigh * new Vector3((float)parameters[index++], (float)parameters[index++], (float)parameters[index++]);
			Vector3 axis = new Vector3((float)parameters[index++], (float)parameters[index++], (float)parameters[index++]);
			float length = axis.Length();
			float angle = confidenceLow * length;
			axis.Normalize();
			Quaternion rotation = Quaternion.RotationAxis(axis, angle);
			// A near-zero axis cannot be normalized and gives NaN, so it falls back to no
			// rotation.
			if (length < VectorAngles.Epsilon || NaNChecks.IsNaN(rotation))
				rotation = Quaternion.Identity;
			rotation.Normalize();
			// Parameter 0 means unchanged scale; with a step of 0.002, a value of 5 gives 1.01.
			float scale = 1f + ScaleStep * (float)parameters[index++];
			ApplyGroupTransform(group, CameraGroups[group], rotation, translation, scale);
		}
	}

	private void ApplyGroupTransform(int groupIndex, int[] groupCameras, Quaternion rotation, Vector3 translation, float scale)
	{
		// Offset of the group inside the stored camera list
		int offset = 0;
		for (int i = 0; i < groupIndex; i++)
			offset += CameraGroups[i].Length;

		// Cameras are reset from the stored copies first so transforms never accumulate across
		// evaluations.
		for (int i = 0; i < groupCameras.Length; i++)
		{
			calibration.GetCameras()[groupCameras[i]].Position = cameras[offset + i].Position;
			calibration.GetCameras()[groupCameras[i]].Rotation = cameras[offset + i].Rotation;
		}
		CameraLayout.TransformCameras(calibration, groupCameras, rotation, translation, scale);
	}
	#endregion // Optimization
}
