/// <summary>
/// Smooths values around an index, scaled by TimeStep/24. Positions weight five neighbours by −1,
/// 4, 18, 4, −1, which sum to 24, so TimeStep 1 gives unit total weight. Rotations apply ExpMap of
/// a four-point difference.
/// </summary>
public sealed class UniformBSplineInterpolator : CurveInterpolator {
    public UniformBSplineInterpolator(float step) {
        TimeStep = step;
    }

    protected override SharpDX.Quaternion Interpolate(int index, SharpDX.Quaternion rotation, SharpDX.Vector3[] points) {
        var scale = ((float) TimeStep / 24.0F);
        return rotation * ExpMap(scale * (points[index - 2] - 3 * points[index - 1] + 3 * points[index] - points[index + 1]));
    }

    protected override SharpDX.Vector3 Interpolate(int index, SharpDX.Vector3[] points) {
        var weight = -1F;
        return ((weight * points[index - 2]) + 4 * points[index - 1] + 18 * points[index] + 4 * points[index + 1] - 1 * points[index + 2]) * (TimeStep / 24.0F);
    }
}
