using SharpDX;

public sealed class WeightedCubicInterpolator : InterpolatorBase
{
    private readonly float weight;

    public WeightedCubicInterpolator(float weight)
    {
        this.weight = weight;
    }

    protected override Quaternion Interpolate(int index, Quaternion rotation, Vector3[] rotationDeltas)
    {
        // The weight is applied here, scaled by 1/24, to the third difference of the deltas.
        Quaternion result = rotation * InterpolatorBase.ExpMap(weight / 24f * (rotationDeltas[index - 2] - 3f * rotationDeltas[index - 1] + 3f * rotationDeltas[index] - rotationDeltas[index + 1]));
        return result;
    }

    protected override Vector3 Interpolate(int index, Vector3[] points)
    {
        // The taps -1, 4, 18, 4, -1 sum to 24, so a weight of 1 keeps a constant curve unchanged,
        // while other weights scale the smoothing applied to it.
        Vector3 result = -1f * points[index - 2] + 4f * points[index - 1] + 18f * points[index] + 4f * points[index + 1] - 1f * points[index + 2];
        result = points[index] + (result - 24f * points[index]) * (weight / 24f);
        return result;
    }
}
