using System;
using System.Linq;

public static class GeometryExtensions
{
    /// <summary>
    /// Clamps a value so that it lies inside a specified range.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="min">Min value. Maximum return value is not less than this value.</param>
    /// <param name="max">Max value. Maximum return value is not bigger than this value.</param>
    /// <returns>Clamped value within the range.</returns>
    public static float Clamp(float value, float min, float max)
    {
        return Math.Min(max, Math.Max(min, value));
    }

    /// <summary>Converts Quaternion to single value representation of rotation angle in three-dimensional space</summary>
    public static float GetAngle(this System.Numerics.Quaternion q)
    {
        var v = new System.Numerics.Vector3(q.X, q.Y, q.Z);
        if (v.Length() != 0)
            return 2 * (float)Math.Acos(Clamp(q.W, -1, 1));
        return 0.0f;
    }

    /// <summary>Converts Quaternion to Vector3 of rotation axis in three-dimensional space</summary>
    public static System.Numerics.Vector3 GetAxis(this System.Numerics.Quaternion q)
    {
        var v = new System.Numerics.Vector3(q.X, q.Y, q.Z);
        float len = v.Length();
        if (len != 0.0f)
            return v / len;
        return System.Numerics.Vector3.UnitX;
    }

    /// <summary>Converts radians to degrees.</summary>
    public static float RadiansToDegrees(float radians)
    {
        return (radians / (float)Math.PI) * 180;
    }

    /// <summary>Converts degrees to radians.</summary>
    public static float DegreesToRadians(float degrees)
    {
        return (degrees / 180) * (float)Math.PI;
    }

    public static bool HasNaN(System.Numerics.Vector2 v)
    {
        return float.IsNaN(v.X) || float.IsNaN(v.Y);
    }

    public static bool HasNaN(System.Numerics.Vector3 v)
    {
        return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z);
    }

    public static bool HasNaN(System.Numerics.Quaternion v)
    {
        return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z) || float.IsNaN(v.W);
    }

    public static System.Numerics.Vector3? ToNullable(this System.Numerics.Vector3 v)
    {
        if (v.HasNaN())
        {
            return null;
        }
        else
        {
            return new System.Numerics.Vector3(v.X, v.Y, v.Z);
        }
    }

    /// <summary>
    /// Returns the result of linear interpolation using normalized input t.
    /// </summary>
    /// <param name="value1">First value.</param>
    /// <param name="value2">Second value.</param>
    /// <param name="amount">Amount to interpolate between value1 and value2.</param>
    /// <returns></returns>
    public static double Lerp(double value1, double value2, double amount)
    {
        var ratio = 1 - amount;
        return ratio * value1 + amount * value2;
    }

    /// <summary>
    /// Returns the result of linear interpolation using normalized input t.
    /// </summary>
    /// <param name="value1">First value.</param>
    /// <param name="value2">Second value.</param>
    /// <param name="amount">Amount to interpolate between value1 and value2.</param>
    /// <returns></returns>
    public static float Lerp(float value1, float value2, float amount)
    {
        var ratio = 1.0f - amount;
        return ratio * value1 + amount * value2;
    }

    /// <summary>
    /// Computes mod of a value.
    /// </summary>
    /// <param name="a">Value for which we compute the mod.</param>
    /// <param name="mod">Mod we require.</param>
    /// <returns>a % mod, or a when mod is zero</returns>
    public static float SafeModulo(float a, float mod)
    {
        if (mod == 0)
            return a;

        return a % mod;
    }

    public static float WrapAngle(float f)
    {
        return SafeModulo(f, 6.2831855f);
    }

    /// <summary>Projects a point onto a plane</summary>
    /// <param name="p">Plane</param>
    /// <param name="point">Point ot project</param>
    /// <returns>Projected point</returns>
    public static System.Numerics.Vector3 ProjectOntoPlane(this System.Numerics.Plane p, System.Numerics.Vector3 point)
    {
        var n = p.Normal;

        var magn = n.LengthSquared();

        var v = n * ((p.D + System.Numerics.Vector3.Dot(point, n)) / magn);

        return point - v;
    }

    public static bool NearlyEqual(float v1, float v2)
    {
        if (IsNearZero(v1 - v2))
            return true;

        unsafe
        {
            int i1 = *(int*)&v1;
            int i2 = *(int*)&v2;

            if (i1 < 0 != i2 < 0)
                return false;

            return Math.Abs(i1 - i2) <= 4;
        }
    }

    public static bool IsNearZero(float v)
    {
        return Math.Abs(v) < 1e-06f;
    }

    /// <summary>
    /// Converts the angle to radians
    /// </summary>
    /// <param name="angle">Angle given in degrees</param>
    /// <returns>Angle in radians</returns>
    public static float ToRadians(float angle)
    {
        return angle * (float)Math.PI / 180f;
    }

    /// <summary>
    /// Converts a vector to a <see cref="zalleLixMath.Vector3d"/>
    /// </summary>
    /// <param name="v">The vector to convert</param>
    /// <returns>A <see cref="zalleLixMath.Vector3d"/> with the same components as the vector</returns>
    public static zalleLixMath.Vector3d ToVector3d(System.Numerics.Vector3 v)
    {
        return new zalleLixMath.Vector3d(v.X, v.Y, v.Z);
    }

    /// <summary>
    /// Returns a normalized version of the vector.
    /// </summary>
    /// <param name="v">The vector to normalize</param>
    /// <returns>The normalized version of the input vector</returns>
    public static System.Numerics.Vector3 Normalized(System.Numerics.Vector3 v)
    {
        return System.Numerics.Vector3.Normalize(v);
    }

    public static System.Numerics.Vector3 Rotate(System.Numerics.Quaternion q, System.Numerics.Vector3 v)
    {
        return System.Numerics.Vector3.Transform(v, q);
    }

    /// <summary>
    /// Returns a vector where each component is the absolute value of the respective component in the input vector
    /// </summary>
    public static System.Numerics.Vector3 AbsComponents(this System.Numerics.Vector3 v)
    {
        return System.Numerics.Vector3.Abs(v);
    }
}
