/*
 * Smooths sampled curves with a five-tap binomial kernel. Positions are averaged with weights 1,
 * 4, 6, 4, 1 over sixteen. Rotations are corrected by the exponential map of a signed sum of
 * neighbouring rotation deltas.
 */
using SharpDX;

public sealed class BinomialSmoothingInterpolator : InterpolatorBase
{
    protected override Quaternion Interpolate(int index, Quaternion rotation, Vector3[] rotationDeltas)
    {
        Quaternion result = rotation * InterpolatorBase.ExpMap(0.0625f * (-rotationDeltas[index - 2] - 5f * rotationDeltas[index - 1] + 5f * rotationDeltas[index] + rotationDeltas[index + 1]));
        return result;
    }

    protected override Vector3 Interpolate(int index, Vector3[] points)
    {
        // The index needs two valid samples on each side. The taps sum to one, so a constant curve
        // comes back unchanged.
        Vector3 result = 0.0625f * points[index - 2] + 0.25f * points[index - 1] + 0.375f * points[index] + 0.25f * points[index + 1] + 0.0625f * points[index + 2];
        return result;
    }
}
