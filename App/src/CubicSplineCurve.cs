using SharpDX;

public sealed partial class CubicSplineCurve : SplineBase
{
    public CubicSplineCurve(float scale)
    {
        scaleFactor = scale;
    }

    protected override Quaternion Evaluate(int index, Quaternion rotation, Vector3[] angularValues)
    {
        Quaternion quaternion = rotation;
        // Needs two samples before index and one after it. The weights -1, 3, -3, 1 over 24 form a
        // third difference of the angular values, applied to rotation as a small corrective turn.
        return quaternion * SplineBase.FromRotationVector(scaleFactor / 24f * (angularValues[index - 2] - 3f * angularValues[index - 1] + 3f * angularValues[index] - angularValues[index + 1]));
    }

    protected override Vector3 Evaluate(int index, Vector3[] points)
    {
        // The weights -1, 4, 18, 4, -1 sum to 24; scaleFactor scales only their zero-sum
        // correction to the point, so the result stays affine. The index must have two valid
        // samples on each side.
        return points[index] + (-1f * points[index - 2] + 4f * points[index - 1] - 6f * points[index] + 4f * points[index + 1] - 1f * points[index + 2]) * (scaleFactor / 24f);
    }
}
