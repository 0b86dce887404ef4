using System;
using System.Windows;
using SharpDX;

/// <summary>
/// Represents Three-dimensional Euler angles.
/// </summary>
public struct EulerRotation3 : IOrientation
{
    public evveTix.EulerAngles.Angles angles;

    public EulerRotation3(float rz, float rx, float ry, bool gimbalLock = false)
        : this()
    {
        angles.RX = rx;
        angles.RY = ry;
        angles.RZ = rz;
        angles.GimbalLock = gimbalLock;
    }

    public EulerRotation3(SharpDX.Quaternion q)
    {
        FromQuaternion(ref q, out this);
    }

    /// <summary>
    /// Gets the angles.
    /// </summary>
    /// <param name="angles">The angles.</param>
    public void GetAngles(out evveTix.EulerAngles.Angles angles)
    {
        angles = this.angles;
    }

    private static readonly EulerOrder Mode = EulerOrder.Zxy;

    /// <summary>
    /// RotationX
    /// </summary>
    public float RX
    {
        get{ return angles.RX; }
        set{angles.RX = value;}
    }

    /// <summary>
    /// RotationY
    /// </summary>
    public float RY
    {
        get { return angles.RY; }
        set { angles.RY = value; }
    }

    /// <summary>
    /// RotationZ
    /// </summary>
    public float RZ
    {
        get { return angles.RZ; }
        set { angles.RZ = value; }
    }

    /// <summary>
    /// RotationX in degrees.
    /// </summary>
    public float RXDegrees
    {
        get { return angles.RXDegrees; }
        set { angles.RXDegrees = value; }
    }

    /// <summary>
    /// RotationY degrees.
    /// </summary>
    public float RYDegrees
    {
        get { return angles.RYDegrees; }
        set { angles.RYDegrees = value; }
    }

    /// <summary>
    /// RotationZ in degrees.
    /// </summary>
    public float RZDegrees
    {
        get { return angles.RZDegrees; }
        set { angles.RZDegrees = value; }
    }

    /// <summary>
    /// Alternates this instance.
    /// </summary>
    public void Alternate()
    {
        Mode.FlipAngles(ref angles);
    }

    /// <summary>
    /// Corrects to the nearest.
    /// </summary>
    /// <param name="rx">The rx.</param>
    /// <param name="ry">The ry.</param>
    /// <param name="rz">The rz.</param>
    public void CorrectToTheNearest(float rx, float ry, float rz)
    {
        var target = new evveTix.EulerAngles.Angles {RX = rx, RY = ry, RZ = rz};
        Mode.ChooseEquivalent(ref angles, ref target);
    }

    /// <summary>
    /// Corrects to the nearest.
    /// </summary>
    /// <param name="other">The angles.</param>
    public void CorrectToTheNearest2(ref EulerRotation3 other)
    {
        Mode.ChooseEquivalent(ref angles, ref other.angles);
    }

    /// <summary>
    /// Corrects to the nearest.
    /// </summary>
    /// <param name="orientation">The orientation.</param>
    public void CorrectToTheNearest(IOrientation orientation)
    {
        evveTix.EulerAngles.Angles target;
        orientation.GetAngles(out target);
        Mode.ChooseEquivalent(ref angles, ref target);
    }

    /// <summary>
    /// Converts to quaternion.
    /// </summary>
    /// <returns></returns>
    public SharpDX.Quaternion ToQuaternion()
    {
        SharpDX.Quaternion q;
        ToQuaternion(out q);
        return q;
    }

    /// <summary>
    /// Converts to quaternion.
    /// </summary>
    /// <param name="q">The q.</param>
    public void ToQuaternion(out SharpDX.Quaternion q)
    {
        Mode.ToQuaternion(ref angles, out q);
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return Mode.FormatAngles(ref angles);
    }

    /// <summary>
    /// Converts to angles.
    /// </summary>
    /// <param name="q">The q.</param>
    /// <returns></returns>
    public static EulerRotation3 FromQuaternion(SharpDX.Quaternion q)
    {
        EulerRotation3 rotation;
        FromQuaternion(ref q, out rotation);
        return rotation;
    }

    /// <summary>
    /// Converts to angles.
    /// </summary>
    /// <param name="q">The q.</param>
    /// <param name="rotation">The angles.</param>
    public static void FromQuaternion(ref SharpDX.Quaternion q, out EulerRotation3 rotation)
    {
        Mode.FromQuaternion(ref q, out rotation.angles);
    }
}
