/*
 * Converts between SharpDX vectors and K4AdotNet Float2 and Float3 values. 2D values are copied
 * unchanged, while 3D values are scaled by 1000 with Y and Z negated, and ToVector3 undoes
 * ToFloat3.
 */
using K4AdotNet;
using SharpDX;

internal static class VectorConversions2
{
    public static Float2 ToFloat2(this Vector2 v)
    {
        return new Float2(v.X, v.Y);
    }

    public static Float3 ToFloat3(this Vector3 v)
    {
        // For example, (0.5, 1, 2) becomes (500, -1000, -2000), and ToVector3 maps it back.
        return new Float3(v.X * 1000, -v.Y * 1000, -v.Z * 1000);
    }

    public static Vector2? ToNullableVector2(this Float2? v)
    {
        if (v == null)
            return null;
        return new Vector2(v.Value.X, v.Value.Y);
    }

    public static Vector3? ToNullableVector3(this Float3? v)
    {
        if (v == null)
            return null;
        return v.Value.ToVector3();
    }

    public static Vector3 ToVector3(this Float3 v)
    {
        return new Vector3(v.X / 1000, -v.Y / 1000, -v.Z / 1000);
    }

}
