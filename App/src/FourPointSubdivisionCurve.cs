/*
 * Smooths a curve: each point becomes a 1-4-6-4-1 weighted average of five neighbours, and each
 * rotation gets a correction built from four neighbouring angular values.
 */
using SharpDX;

public sealed class FourPointSubdivisionCurve : SplineBase
{
    protected override Quaternion Evaluate(int index, Quaternion rotation, Vector3[] angularValues)
    {
        Quaternion quaternion = rotation;
        return quaternion * SplineBase.FromRotationVector(0.0625f * (-angularValues[index - 2] - 5f * angularValues[index - 1] + 5f * angularValues[index] + angularValues[index + 1]));
    }

    protected override Vector3 Evaluate(int index, Vector3[] points)
    {
        // The weights sum to 1. The index needs two valid samples on each side.
        return 0.0625f * points[index - 2] + 0.25f * points[index - 1] + 0.375f * points[index] + 0.25f * points[index + 1] + 0.0625f * points[index + 2];
    }
}
