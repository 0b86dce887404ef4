using System;
using System.Numerics;
using Vector3d = zalleLixMath.Vector3d;

internal static class VectorExtensions2
{
    public static readonly Vector3 NaNVector = new Vector3() { X = float.NaN, Y = float.NaN, Z = float.NaN };
    public static readonly float AngleEpsilon = 0.1f.ToRadians();

    public static bool HasNaN(this Vector2 v)
    {
        if (!float.IsNaN(v.X))
            return float.IsNaN(v.Y);
        return true;
    }

    public static bool HasNaN(this Vector3 v)
    {
        if (!float.IsNaN(v.X) && !float.IsNaN(v.Y))
            return float.IsNaN(v.Z);
        return true;
    }

    public static bool HasNaN(this Quaternion v)
    {
        if (!float.IsNaN(v.X) && !float.IsNaN(v.Y) && !float.IsNaN(v.Z))
            return float.IsNaN(v.W);
        return true;
    }

    public static Vector3d ToVector3d(this Vector3 src)
    {
        return new Vector3d(src.X, src.Y, src.Z);
    }

    public static Vector3 ToNumericsVector3(this Vector3d src)
    {
        Vector3 dst = new Vector3((float)src.X, (float)src.Y, (float)src.Z);
        return dst;
    }

    public static float Clamp(this float v, float a, float b)
    {
        float min = a;
        float max = b;
        return Math.Max(min, Math.Min(max, v));
    }

    public static float ToRadians(this float v)
    {
        return v * 3.14159274f / 180f;
    }

    public static Vector3 Normalized(this Vector3 v)
    {
        return Vector3.Normalize(v);
    }

    public static Vector3 BlendDirections(Vector3 U, Vector3 V, float factor)
    {
        float fAnt = 1f - factor;
        return fAnt * U.Normalized() + factor * V.Normalized();
    }

    public static Quaternion Normalized(this Quaternion v)
    {
        return Quaternion.Normalize(v);
    }

    public static Vector3 Rotate(this Quaternion v, Vector3 vector)
    {
        return Vector3.Transform(vector, v);
    }

    public static Quaternion QuaternionFromBasis(Vector3 fromVector, Vector3 toVector)
    {
        fromVector = fromVector.Normalized();
        var binormal = Vector3.Cross(toVector, fromVector).Normalized();
        toVector = Vector3.Cross(fromVector, binormal);
        var basis = new Matrix4x4(
            binormal.X, binormal.Y, binormal.Z, 0f,
            toVector.X, toVector.Y, toVector.Z, 0f,
            fromVector.X, fromVector.Y, fromVector.Z, 0f,
            0f, 0f, 0f, 1f);
        return Quaternion.CreateFromRotationMatrix(basis);
    }

    /// <summary>
    /// The rotation taking +Z to forward and +Y toward up. An up that is zero or along forward
    /// gives no plane, so any axis across forward stands in for it.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        if (Vector3.Cross(up, forward).LengthSquared() < 1E-12f)
        {
            up = Math.Abs(forward.Y) < Math.Abs(forward.X) ? Vector3.UnitY : Vector3.UnitX;
        }
        return QuaternionFromBasis(forward, up);
    }

    /// <summary>
    /// Normalizes v; a zero vector stays zero instead of turning into NaN.
    /// </summary>
    public static Vector3 NormalizeSafe(Vector3 v)
    {
        float length = v.Length();
        return length > 0f ? v / length : Vector3.Zero;
    }

    public static Quaternion RelativeRotation(Quaternion src1, Quaternion src2)
    {
        return Quaternion.Inverse(Quaternion.Inverse(src1) * src2);
    }

    public static Quaternion GetDelta(Quaternion q, Quaternion p)
    {
        Quaternion result = p;

        if (q == p)
            return Quaternion.Identity;
        if (p != q)
            result = p * Quaternion.Inverse(q);
        return result;
    }

    /// <summary>
    /// Build a quaternion such that when aOrigin is rotated by this quaternion result is align with aDestination
    /// </summary>
    /// <param name="aOrigin">Origin direction/orientation</param>
    /// <param name="aDestination">Destination direction/orientation</param>
    /// <returns></returns>
    public static Quaternion FromToRotation(Vector3 aOrigin, Vector3 aDestination)
    {
        if (aOrigin.Length() < 0.0001f)
            return Quaternion.Identity;
        if (aDestination.Length() < 0.0001f)
            return Quaternion.Identity;
        aOrigin = aOrigin.Normalized();
        aDestination = aDestination.Normalized();
        if ((aOrigin - aDestination).Length() < 0.0001f)
            return Quaternion.Identity;
        var axis = Vector3.Cross(aOrigin, aDestination);
        // Compute angle...
        float cos = Vector3.Dot(aOrigin, aDestination);
        float w = 1f + cos;
        var result = new Quaternion(axis.X, axis.Y, axis.Z, w);
        if (Math.Abs(Math.Abs(Math.Acos(cos)) - Math.PI) < AngleEpsilon)
        {
            axis = Vector3.Cross(aOrigin, Vector3.UnitX);
            if (Math.Abs(Math.Abs(aOrigin.X) - 1f) < 0.0001f)
            {
                axis = Vector3.UnitY;
            }
            else
            {
                axis = axis.Normalized();
            }
            result = Quaternion.CreateFromAxisAngle(axis, (float)Math.PI);
        }
        return result.Normalized();
    }

    public static float SignedAngle(Vector3 A, Vector3 Aa, Vector3 axis)
    {
        if (A.Length() < 0.0001f)
            return 0.0f;
        if (Aa.Length() < 0.0001f)
            return 0.0f;

        var vDiff = A - Aa;
        if (vDiff.Length() < 0.0001f)
            return 0.0f;

        var cross = Vector3.Cross(A, Aa);
        var lengthCross = cross.Length();

        // Compute angle...
        float dot = Vector3.Dot(A, Aa);
        float angularAngle = (float)Math.Atan2(lengthCross, dot);

        if (Vector3.Dot(cross, axis) > 0)
            return angularAngle;
        else
            return -angularAngle;
    }
}
