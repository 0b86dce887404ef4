using System.Numerics;

/// <summary>
/// NaN-based "invalid" values for the System.Numerics types that poses use for missing joints,
/// the checks for them, and the conversion from the math library's double vector.
/// </summary>
public static class NumericsExtensions
{
    public static readonly Vector2 InvalidVector2 = new Vector2(float.NaN, float.NaN);
    public static readonly Vector3 InvalidVector3 = new Vector3(float.NaN, float.NaN, float.NaN);
    public static readonly Vector4 InvalidVector4 = new Vector4(float.NaN, float.NaN, float.NaN, float.NaN);
    public static readonly Quaternion InvalidQuaternion = new Quaternion(float.NaN, float.NaN, float.NaN, float.NaN);

    public static bool IsNaN(Vector2 v)
    {
        return float.IsNaN(v.X) || float.IsNaN(v.Y);
    }

    public static bool IsNaN(Vector3 v)
    {
        return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z);
    }

    public static bool IsNaN(Vector4 v)
    {
        return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z) || float.IsNaN(v.W);
    }

    public static bool IsNaN(Quaternion q)
    {
        return float.IsNaN(q.X) || float.IsNaN(q.Y) || float.IsNaN(q.Z) || float.IsNaN(q.W);
    }

    public static Vector3 ToNumerics(zalleLixMath.Vector3d v)
    {
        return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
    }
}
