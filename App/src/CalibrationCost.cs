/*
 * Scores candidate relative poses for a set of cameras. Each parameter vector moves every listed
 * camera after the first by a scaled translation and rotation, and the moved cameras are cloned. A
 * solver, or an error accumulator when no solver is set, then fills one cost per vector. Each cost
 * is rescaled by the number of valid observations. Penalties are added for a field of view out of
 * range, a high bad-marker ratio, and drift of the first two cameras' spacing from its starting
 * value. The first listed camera is never moved, so it anchors the others.
 */
using System;
using System.Runtime.CompilerServices;

internal class CalibrationCost : CalibrationOptimizerBase
{
	private readonly float baselineSquared;

	public CalibrationCost(MotionProject project, SharpDX.Toolkit.Content.ContentManager[] contentManagers, int[] indices, bool dampingHeuristic)
	{
		// Both step scales drop from 0.5 to 0.01 when the heuristic is on, so the same parameter
		// value moves a camera fifty times less.
		confidenceHigh = dampingHeuristic ? 0.01f : 0.5f;
		confidenceLow = dampingHeuristic ? 0.01f : 0.5f;
		cameraIndices = indices;
		// Squared distance between the first two listed cameras at construction. SpacingPenalty
		// measures drift from it, and it stays 0 with a single camera.
		baselineSquared = (indices.Length > 1) ? (project.GetCameras()[indices[1]].Position - project.GetCameras()[indices[0]].Position).LengthSquared() : 0f;
		Initialize(project, contentManagers, indices);
	}

	[SpecialName]
	public override int GetFeatureCount()
	{
		// Six parameters per moved camera, three for translation and three for a rotation vector.
		// The first camera is fixed, so three cameras give 12.
		return 6 * (cameraIndices.Length - 1);
	}

	public override double[] Evaluate(EvaluationContext inliers, double[][] variables)
	{
		double[] array = new double[GetOutputCount()];
		evveTix.Optics.Camera[][] array2 = new evveTix.Optics.Camera[GetOutputCount()][];
		for (int i = 0; i < GetOutputCount(); i++)
		{
			array2[i] = new evveTix.Optics.Camera[cameraIndices.Length];
			// Cameras are cloned right after each vector is applied because the next vector
			// overwrites the same shared camera objects.
			ApplyParameters(variables[i]);
			for (int j = 0; j < cameraIndices.Length; j++)
			{
				array2[i][j] = calibration.GetCameras()[cameraIndices[j]].Clone();
			}
		}
		if (solver != null)
		{
			RunSolver(array2, array);
		}
		else
		{
			AccumulateErrors(array2, array);
		}
		for (int k = 0; k < GetOutputCount(); k++)
		{
			// Divides by observations per hundred: with 50 valid observations the error doubles,
			// and with none the divisor floors at 0.01.
			array[k] /= Math.Max(1, validObservationCount) / 100f;
			for (int l = 0; l < cameraIndices.Length; l++)
			{
				double num = FovPenalty(array2[k][l]);
				array[k] += num;
			}
			// Needs at least two cameras; with one, no spacing penalty applies.
			if (cameraIndices.Length > 1)
			{
				double num2 = SpacingPenalty(array2[k][0], array2[k][1]);
				array[k] += num2;
			}
		}
		return array;
	}

	protected virtual double FovPenalty(evveTix.Optics.Camera camera)
	{
		double num = 0.0;
		float num2 = 120f;
		float length = 20f;
		if (camera.FieldOfViewInDegrees < length)
		{
			// Each degree below 20 adds 10000, so a 15-degree camera adds 50000.
			num += (length - camera.FieldOfViewInDegrees) * 10000.0;
		}
		if (camera.FieldOfViewInDegrees > num2)
		{
			num += (camera.FieldOfViewInDegrees - num2) * 10000.0;
		}
		// Calibrated bad-marker percentage relative to the share that was good initially. 36
		// calibrated and 40 initial give 3600 / 60 = 60, which exceeds 50 and adds 60000.
		float length2 = camera.Stats.BadMarkerPercentCalibrated * 100f / (100f - camera.Stats.BadMarkerPercentInitial);
		if (length2 > 50f)
		{
			num += length2 * 1000.0;
		}
		return num;
	}

	protected override void ApplyParameters(double[] variables)
	{
		int offset = 0;
		for (int i = 1; i < cameraIndices.Length; i++)
		{
			calibration.GetCameras()[cameraIndices[i]].Position = cameras[i].Position;
			calibration.GetCameras()[cameraIndices[i]].Rotation = cameras[i].Rotation;
			// offset advances by six per camera, so camera i reads entries 6(i-1) through 6i-1.
			ApplyCameraParameters(ref offset, variables, i);
		}
	}

	private void ApplyCameraParameters(ref int offset, double[] variables, int index)
	{
		float x = (float)variables[offset++];
		float y = (float)variables[offset++];
		float z = (float)variables[offset++];
		SharpDX.Vector3 translation = confidenceHigh * new SharpDX.Vector3(x, y, z);
		calibration.GetCameras()[cameraIndices[index]].Position = cameras[index].Position + translation;
		float x2 = (float)variables[offset++];
		float y2 = (float)variables[offset++];
		float z2 = (float)variables[offset++];
		SharpDX.Vector3 val = new SharpDX.Vector3(x2, y2, z2);
		float num11 = val.Length();
		float num12 = confidenceLow * num11;
		// Normalizing a zero-length vector yields NaN components, which the check below replaces
		// with identity.
		val.Normalize();
		SharpDX.Quaternion quaternion = SharpDX.Quaternion.RotationAxis(val, num12);
		if (num11 < VectorAngles.Epsilon || NaNChecks.IsNaN(quaternion))
		{
			quaternion = SharpDX.Quaternion.Identity;
		}
		quaternion.Normalize();
		calibration.GetCameras()[cameraIndices[index]].Rotation = quaternion * cameras[index].Rotation;
	}

	protected virtual double SpacingPenalty(evveTix.Optics.Camera first, evveTix.Optics.Camera second)
	{
		SharpDX.Vector3 vector = first.Position - second.Position;
		float lengthSquared = vector.LengthSquared();
		// With a baseline of 4 (cameras 2 apart) and cameras now 2.5 apart, the penalty is |4 -
		// 6.25| * 1000 = 2250.
		return Math.Abs(baselineSquared - lengthSquared) * 1000.0;
	}
}
