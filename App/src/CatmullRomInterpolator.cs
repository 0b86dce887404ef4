/// <summary>
/// Produces a smoothed value at index from its neighbours. Positions blend five points with weights
/// 1/16, 1/4, 3/8, 1/4 and 1/16. Rotations apply ExpMap of a weighted difference of four points,
/// which needs index at least 2.
/// </summary>
public sealed class CatmullRomInterpolator : CurveInterpolator {
    protected override SharpDX.Quaternion Interpolate(int index, SharpDX.Quaternion rotation, SharpDX.Vector3[] points) {
        var scale = 0.5F / 8.0F;
        return rotation * ExpMap(scale * (-(points[index - 2]) - 5 * points[index - 1] + 5 * points[index] + points[index + 1]));
    }

    protected override SharpDX.Vector3 Interpolate(int index, SharpDX.Vector3[] points) {
        var weight = 0.5F / 8.0F;
        return weight * points[index - 2] + 0.25F * points[index - 1] + 0.375F * points[index] + 0.25F * points[index + 1] + 0.0625F * points[index + 2];
    }
}
