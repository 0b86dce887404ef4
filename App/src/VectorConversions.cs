/// <summary>
/// Conversions between the SharpDX, System.Numerics and zalleLixMath vector and quaternion types.
/// </summary>
public static class VectorConversions
{
    public static System.Numerics.Vector2 ToNumericsVector2(SharpDX.Vector2 value) => new System.Numerics.Vector2(value.X, value.Y);

    public static SharpDX.Vector2 ToSharpDXVector2(System.Numerics.Vector2 value) => new SharpDX.Vector2(value.X, value.Y);

    public static System.Numerics.Vector3 ToNumericsVector3(SharpDX.Vector3 value) => new System.Numerics.Vector3(value.X, value.Y, value.Z);

    public static SharpDX.Vector3 ToSharpDXVector3(System.Numerics.Vector3 value) => new SharpDX.Vector3(value.X, value.Y, value.Z);

    public static System.Numerics.Quaternion ToNumericsQuaternion(SharpDX.Quaternion value) => new System.Numerics.Quaternion(value.X, value.Y, value.Z, value.W);

    public static SharpDX.Quaternion ToSharpDXQuaternion(System.Numerics.Quaternion value) => new SharpDX.Quaternion(value.X, value.Y, value.Z, value.W);

    public static zalleLixMath.Vector3d ToZalleLixMathVector3d(SharpDX.Vector3 value) => new zalleLixMath.Vector3d(value.X, value.Y, value.Z);

    public static zalleLixMath.Vector3d ToZalleLixMathVector3d(System.Numerics.Vector3 value) => new zalleLixMath.Vector3d(value.X, value.Y, value.Z);
}
