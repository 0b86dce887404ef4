/*
 * Stores a rotation as three Euler angles plus a gimbal-lock flag, and converts to and from
 * quaternions through one shared static EulerOrder fixed to Yzx, so every instance reads and
 * writes its angles in that order.
 */
using SharpDX;
using evveTix.EulerAngles; 

/// <summary>
/// Struct to store orinetation in Explixit Euler Angles, with easy conversions to and from
/// quaternions.
/// </summary>
public struct EulerRotation2 : IOrientation
{
    public Angles angles;

    /// <summary>
    /// Arguments come in Y, Z, X order, which differs from the RX, RY, RZ order of the properties.
    /// </summary>
    public EulerRotation2(float ay, float az, float ax, bool gimbalLockXY = false)
    {
        angles.RX = ax;
        angles.RY = ay;
        angles.RZ = az;
        angles.GimbalLock = gimbalLockXY;
    }

    /// <summary>
    /// Delegates to the static FromQuaternion, which assigns all of this through its out parameter.
    /// </summary>
    public EulerRotation2(Quaternion q)
    {
        FromQuaternion(ref q, out this);
    }

    public void GetAngles(out Angles a)
    {
        a = angles;
    }

    public float RX { get { return this.angles.RX; } set { this.angles.RX = value; } }
    public float RY { get { return this.angles.RY; } set { this.angles.RY = value; } }
    public float RZ { get { return this.angles.RZ; } set { this.angles.RZ = value; } }

    public float RXDegrees { get { return this.angles.RXDegrees; } set { this.angles.RXDegrees = value; } }
    public float RYDegrees { get { return this.angles.RYDegrees; } set { this.angles.RYDegrees = value; } }
    public float RZDegrees { get { return this.angles.RZDegrees; } set { this.angles.RZDegrees = value; } }

    private static readonly EulerOrder converter = EulerOrder.Yzx;

    /// <summary>
    /// Hands the angles to converter.FlipAngles by ref, so any change lands in this struct.
    /// </summary>
    public void Alternate()
    {
        converter.FlipAngles(ref angles);
    }

    /// <summary>
    /// Builds a reference triple and hands both triples to converter.ChooseEquivalent; the other
    /// two overloads differ only in where the reference triple comes from.
    /// </summary>
    public void CorrectToTheNearest(float ax, float ay, float az)
    {
        Angles a = new Angles();
        a.RX = ax; a.RY = ay; a.RZ = az;
        converter.ChooseEquivalent(ref angles, ref a);
    }

    public void CorrectToRotation(ref EulerRotation2 euler)
    {
        converter.ChooseEquivalent(ref angles, ref euler.angles);
    }

    public void CorrectToTheNearest(IOrientation euler)
    {
        Angles a;
        euler.GetAngles(out a);

        converter.ChooseEquivalent(ref angles, ref a);
    }

    /// <summary>
    /// Wraps the out overload so callers can use a return value.
    /// </summary>
    public Quaternion ToQuaternion()
    {
        Quaternion q;
        ToQuaternion(out q);
        return q;
    }

    public void ToQuaternion(out Quaternion q)
    {
        converter.ToQuaternion(ref angles, out  q);
    }

    public override string ToString()
    {
        return converter.FormatAngles(ref angles);
    }

    public static EulerRotation2 FromQuaternion(Quaternion q)
    {
        EulerRotation2 r;
        FromQuaternion(ref q, out r);
        return r;
    }

    public static void FromQuaternion(ref Quaternion q, out EulerRotation2 r)
    {
        converter.FromQuaternion(ref q, out r.angles);
    }
}
