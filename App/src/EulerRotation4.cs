/*
 * Holds three rotation angles and a gimbal-lock flag, and hands every conversion, formatting and
 * equivalent-angle choice to one static order fixed to Zyx. The constructors either set the angles
 * directly or fill them from a quaternion through FromQuaternionInto. The degree properties go
 * through Angles' own degree accessors, so RX/RY/RZ keep their stored unit. The CorrectTo methods
 * rewrite this struct's angles into an equivalent set chosen against a target, which can be raw
 * values, another EulerRotation4 or any IOrientation.
 */
using evveTix.EulerAngles;

/// <summary>
/// Вращательные углы
/// </summary>
public struct EulerRotation4 : IOrientation
{
    /// <summary>
    /// The order is shared by all instances, so it governs how every stored angle set is converted,
    /// flipped and formatted.
    /// </summary>
    private static readonly EulerOrder order = EulerOrder.Zyx;

    public Angles angles;

    public EulerRotation4(float z, float y, float x, bool gl = false)
    {
        angles.RZ = z; angles.RY = y; angles.RX = x; angles.GimbalLock = gl;
    }

    public EulerRotation4(SharpDX.Quaternion quaternion)
    {
        // FromQuaternionInto assigns angles, the only instance field, so passing `out this` fully
        // assigns the struct, as a struct constructor requires.
        FromQuaternionInto(ref quaternion, out this);
    }

    public void GetAngles(out Angles result)
    {
        result = angles;
    }

    public float RX
    {
        get { return angles.RX; }
        set { angles.RX = value; }
    }

    public float RY
    {
        get { return angles.RY; }
        set { angles.RY = value; }
    }

    public float RZ
    {
        get { return angles.RZ; }
        set { angles.RZ = value; }
    }

    public float RXDegrees
    {
        get { return angles.RXDegrees; }
        set { angles.RXDegrees = value; }
    }

    public float RYDegrees
    {
        get { return angles.RYDegrees; }
        set { angles.RYDegrees = value; }
    }

    public float RZDegrees
    {
        get { return angles.RZDegrees; }
        set { angles.RZDegrees = value; }
    }

    public void Alternate()
    {
        // Replaces the angles with the alternate equivalent set that the order produces for them.
        order.FlipAngles(ref angles);
    }

    public void CorrectToTheNearest(float rx, float ry, float rz)
    {
        var target = new Angles { RX = rx, RY = ry, RZ = rz };
        // The target's GimbalLock stays at its default of false, because only the three angles are
        // given.
        order.ChooseEquivalent(ref angles, ref target);
    }

    public void CorrectToOther(ref EulerRotation4 other)
    {
        order.ChooseEquivalent(ref angles, ref other.angles);
    }

    public void CorrectToTheNearest(IOrientation other)
    {
        Angles target;
        other.GetAngles(out target);
        order.ChooseEquivalent(ref angles, ref target);
    }

    public SharpDX.Quaternion ToQuaternion()
    {
        SharpDX.Quaternion result;
        ToQuaternion(out result);
        return result;
    }

    public void ToQuaternion(out SharpDX.Quaternion result)
    {
        order.ToQuaternion(ref angles, out result);
    }

    public override string ToString()
    {
        return order.FormatAngles(ref angles);
    }

    public static EulerRotation4 FromQuaternion(SharpDX.Quaternion quaternion)
    {
        EulerRotation4 result;
        FromQuaternionInto(ref quaternion, out result);
        return result;
    }

    public static void FromQuaternionInto(ref SharpDX.Quaternion quaternion, out EulerRotation4 result)
    {
        order.FromQuaternion(ref quaternion, out result.angles);
    }
}
