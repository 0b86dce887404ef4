/// <summary>
/// Four doubles stored in a four-slot ValueStack and read as X, Y, Z and W. ToProjectedVector3
/// treats them as homogeneous coordinates and divides by W. It yields no value when W is zero.
/// </summary>
public sealed class Vector4Value : ValueStack
{
    public Vector4Value(double x, double y, double z, double w)
        : base(4)
    {
        this[0] = x;
        this[1] = y;
        this[2] = z;
        this[3] = w;
    }

    /// <summary>
    /// Reads indexes 0 to 3 only, so the array needs at least four entries and any extra entries
    /// are ignored.
    /// </summary>
    public Vector4Value(double[] values)
        : this(values[0], values[1], values[2], values[3])
    {
    }

    public double GetX()
    {
        return this[0];
    }

    public double GetY()
    {
        return this[1];
    }

    public double GetZ()
    {
        return this[2];
    }

    public double GetW()
    {
        return this[3];
    }

    public System.Nullable<System.Numerics.Vector3> ToProjectedVector3()
    {
        // Only an exact zero W gives no value; a tiny W still divides and can produce huge
        // components.
        if (GetW() == 0d)
        {
            return default(System.Nullable<System.Numerics.Vector3>);
        }

        // Example: (2, 4, 6, 2) gives (1, 2, 3); each quotient is computed in double and then
        // narrowed to float.
        return new System.Nullable<System.Numerics.Vector3>(new System.Numerics.Vector3((float)(GetX() / GetW()), (float)(GetY() / GetW()), (float)(GetZ() / GetW())));
    }
}
