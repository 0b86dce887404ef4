/*
 * Smooths positions with 1-4-6-4-1 weights over sixteen and applies a -1,-5,5,1 weighted sum of
 * four neighbouring rotation vectors to a rotation; indices need neighbours in range.
 */
using System.Numerics;

public sealed class SplineCurveInterpolator : SplineBase
{
	protected override Quaternion InterpolateRotation(int index, Quaternion rotation, Vector3[] velocities)
	{
		Quaternion delta = FromRotationVector(0.0625f * (-velocities[index - 2] - 5f * velocities[index - 1] + 5f * velocities[index] + velocities[index + 1]));
		return rotation * delta;
	}

	protected override Vector3 InterpolatePosition(int index, Vector3[] positions)
	{
		return 0.0625f * positions[index - 2] + 0.25f * positions[index - 1] + 0.375f * positions[index] + 0.25f * positions[index + 1] + 0.0625f * positions[index + 2];
	}
}
