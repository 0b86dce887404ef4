/// <summary>
/// Position smoothing takes a 1-4-6-4-1 weighted average over values[i-2..i+2], with weights
/// summing to 1. Rotation smoothing multiplies q by an axis-angle term built from a -1,-5,5,1
/// difference over values[i-2..i+1], scaled by 1/16.
/// </summary>
public sealed class CatmullRomSmoother : QuaternionComparer
{
    protected override SharpDX.Quaternion SmoothRotation(int i, SharpDX.Quaternion q, SharpDX.Vector3[] values)
    {
        var result = q * QuaternionComparer.FromAxisAngle(0.0625f * (-values[i - 2] - 5f * values[i - 1] + 5f * values[i] + values[i + 1]));

        return result;
    }

    protected override SharpDX.Vector3 SmoothPosition(int i, SharpDX.Vector3[] values)
    {
        var result = 0.0625f * values[i - 2] + 0.25f * values[i - 1] + 0.375f * values[i] + 0.25f * values[i + 1] + 0.0625f * values[i + 2];

        return result;
    }
}
