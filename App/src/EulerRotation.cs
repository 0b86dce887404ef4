/*
 * Holds one rotation as three Euler angles plus a gimbal-lock flag, tied to a single shared Yxz
 * order, and implements IOrientation. Every conversion, formatting and equivalence choice is
 * handed to that order object, so the struct only stores angles and passes them on by reference.
 * Quaternions come in through the constructor or the static FromQuaternion and FillFromQuaternion
 * pair, and go out through the two ToQuaternion overloads.
 */
using evveTix;
using SharpDX;
using EulerAngles = evveTix.EulerAngles;

public struct EulerRotation : IOrientation
{
    public EulerAngles.Angles angles;

    private static readonly EulerOrder order = EulerOrder.Yxz;

    /// <summary>
    /// Takes Y first, then X, then Z, unlike the RX, RY, RZ property order; GimbalLock defaults to
    /// false.
    /// </summary>
    public EulerRotation(float ry, float rx, float rz, bool gimbalLock = false)
    {
        angles.RX = rx;
        angles.RY = ry;
        angles.RZ = rz;
        angles.GimbalLock = gimbalLock;
    }

    public EulerRotation(Quaternion rotation)
    {
        // Assigning through out this fills the struct's only instance field; rotation is this
        // constructor's own copy, so the caller's quaternion is not touched.
        FillFromQuaternion(ref rotation, out this);
    }

    public void GetAngles(out EulerAngles.Angles result)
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
        order.FlipAngles(ref angles);
    }

    public void CorrectToTheNearest(float rx, float ry, float rz)
    {
        // The target always gets a false GimbalLock, as no flag is passed in.
        EulerAngles.Angles target = new EulerAngles.Angles { RX = rx, RY = ry, RZ = rz };
        order.ChooseEquivalent(ref angles, ref target);
    }

    public void CorrectAgainst(ref EulerRotation other)
    {
        // Unlike the other overloads, other's angles go by reference, so any change
        // ChooseEquivalent makes to its second argument reaches the caller's struct.
        order.ChooseEquivalent(ref angles, ref other.angles);
    }

    public void CorrectToTheNearest(IOrientation other)
    {
        EulerAngles.Angles target;
        other.GetAngles(out target);
        order.ChooseEquivalent(ref angles, ref target);
    }

    public Quaternion ToQuaternion()
    {
        Quaternion result;
        ToQuaternion(out result);
        return result;
    }

    public void ToQuaternion(out Quaternion result)
    {
        order.ToQuaternion(ref angles, out result);
    }

    public override string ToString()
    {
        return order.FormatAngles(ref angles);
    }

    public static EulerRotation FromQuaternion(Quaternion rotation)
    {
        EulerRotation result;
        FillFromQuaternion(ref rotation, out result);
        return result;
    }

    public static void FillFromQuaternion(ref Quaternion rotation, out EulerRotation result)
    {
        order.FromQuaternion(ref rotation, out result.angles);
    }
}
