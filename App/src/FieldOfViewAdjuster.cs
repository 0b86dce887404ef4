/*
 * Calibration cost that adds one extra parameter, a field of view offset, and applies the same
 * resulting field of view to every selected camera.
 */
using SharpDX.Toolkit.Content;
using System.Runtime.CompilerServices;

internal sealed class FieldOfViewAdjuster : CalibrationCost
{
	public FieldOfViewAdjuster(MotionProject project, ContentManager[] contentManagers, int[] sensorIndices)
		: base(project, contentManagers, sensorIndices, false)
	{
		confidenceHigh = 0.1f;
		confidenceLow = 0.1f;
	}

	[SpecialName]
	public override int GetFeatureCount()
	{
		// The extra feature sits at the last index, after all base features.
		return base.GetFeatureCount() + 1;
	}

	protected override void ApplyParameters(double[] parameters)
	{
		// Base parameters are applied first, so the field of view is set on top of them.
		base.ApplyParameters(parameters);
		// The offset is scaled by 0.3 degrees and added to the first camera's value; for example
		// 60 degrees with a parameter of 2 gives 60.6 degrees.
		float fieldOfViewInDegrees = cameras[0].FieldOfViewInDegrees + 0.3f * (float)parameters[GetFeatureCount() - 1];
		for (int i = 0; i < cameraIndices.Length; i++)
		{
			calibration.GetCameras()[cameraIndices[i]].FieldOfViewInDegrees = fieldOfViewInDegrees;
		}
	}
}
