/// <summary>
/// Euler angles kept in XZY order.
/// </summary>
public struct EulerAngleValue : IOrientation
{
    /// <summary>
    /// Angles
    /// </summary>
    public evveTix.EulerAngles.Angles angles;

    /// <summary>
    /// Initializes a new instance of the <see cref = "EulerAngleValue" /> struct.
    /// </summary>
    /// <param name = "rx">The rx.</param>
    /// <param name = "rz">The rz.</param>
    /// <param name = "ry">The ry.</param>
    /// <param name = "gimbalLock">The gimbal lock flag.</param>
    public EulerAngleValue(float rx, float rz, float ry, bool gimbalLock = false)
    {
        this.angles.RX = rx;
        this.angles.RY = ry;
        this.angles.RZ = rz;
        this.angles.GimbalLock = gimbalLock;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref = "EulerAngleValue" /> struct.
    /// </summary>
    /// <param name = "value">The <see cref = "SharpDX.Quaternion" /> value.</param>
    public EulerAngleValue(SharpDX.Quaternion value)
    {
        // The order's conversion writes every field, so the struct is fully assigned.
        FromQuaternion(ref value, out this);
    }

    /// <summary>
    /// All conversions, flips and formatting go through this single XZY order, so angles and
    /// quaternions stay consistent.
    /// </summary>
    static readonly EulerOrder order = EulerOrder.Xzy;

    /// <summary>
    /// Gets the euler angles.
    /// </summary>
    /// <param name = "angles">angles</param>
    public void GetAngles(out evveTix.EulerAngles.Angles angles)
    {
        angles = this.angles;
    }

    /// <summary>
    /// Gets or sets the rx.
    /// </summary>
    /// <value>The rx.</value>
    public float RX
    {
        get { return angles.RX; }
        set { angles.RX = value; }
    }

    /// <summary>
    /// Gets or sets the ry.
    /// </summary>
    /// <value>The ry.</value>
    public float RY
    {
        get { return angles.RY; }
        set { angles.RY = value; }
    }

    /// <summary>
    /// Gets or sets the rz.
    /// </summary>
    /// <value>The rz.</value>
    public float RZ
    {
        get { return angles.RZ; }
        set { angles.RZ = value; }
    }

    /// <summary>
    /// Gets or sets the angle rx in Degrees.
    /// </summary>
    /// <value>The angle rx in Degrees.</value>
    public float RXDegrees
    {
        get { return angles.RXDegrees; }
        set { angles.RXDegrees = value; }
    }

    /// <summary>
    /// Gets or sets the angle ry in Degrees.
    /// </summary>
    /// <value>The angle ry in Degrees.</value>
    public float RYDegrees
    {
        get { return angles.RYDegrees; }
        set { angles.RYDegrees = value; }
    }

    /// <summary>
    /// Gets or sets the angle rz in Degrees.
    /// </summary>
    /// <value>The angle rz in Degrees.</value>
    public float RZDegrees
    {
        get { return angles.RZDegrees; }
        set { angles.RZDegrees = value; }
    }

    /// <summary>
    /// Alternate euler angles values.
    /// </summary>
    public void Alternate()
    {
        // Switches to the other Euler triple that gives the same orientation.
        order.FlipAngles(ref angles);
    }

    /// <summary>
    /// Arguments are in X, Y, Z order, unlike the constructor's X, Z, Y.
    /// </summary>
    public void CorrectToTheNearest(float Rx, float Ry, float Rz)
    {
        evveTix.EulerAngles.Angles reference = new evveTix.EulerAngles.Angles { RX = Rx, RY = Ry, RZ = Rz };
        // Replaces the stored angles with the equivalent set closest to the reference, so values
        // do not jump between frames.
        order.ChooseEquivalent(ref angles, ref reference);
    }

    public void CorrectToReference(ref EulerAngleValue reference)
    {
        order.ChooseEquivalent(ref angles, ref reference.angles);
    }

    public void CorrectToTheNearest(IOrientation reference)
    {
        reference.GetAngles(out var referenceAngles);
        order.ChooseEquivalent(ref angles, ref referenceAngles);
    }

    /// <summary>
    /// Create a to Quaternion.
    /// </summary>
    /// <returns>a Quaternion</returns>
    public SharpDX.Quaternion ToQuaternion()
    {
        SharpDX.Quaternion q;
        ToQuaternion(out q);
        return q;
    }

    /// <summary>
    /// Create a to Quaternion.
    /// </summary>
    /// <param name="quaternion">quaternion</param>
    public void ToQuaternion(out SharpDX.Quaternion quaternion)
    {
        order.ToQuaternion(ref angles, out quaternion);
    }

    /// <summary>
    /// Returns a <see cref = "System.String" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref = "System.String" /> that represents this instance.</returns>
    public override string ToString()
    {
        return order.FormatAngles(ref angles);
    }

    /// <summary>
    /// Convert a <see cref="SharpDX.Quaternion"/> to <see cref="EulerAngleValue"/>
    /// </summary>
    /// <param name="value">The value</param>
    /// <returns>Converted value</returns>
    public static EulerAngleValue FromQuaternion(SharpDX.Quaternion value)
    {
        EulerAngleValue result;
        FromQuaternion(ref value, out result);
        return result;
    }

    /// <summary>
    /// Convert a <see cref="SharpDX.Quaternion"/> to <see cref="EulerAngleValue"/>
    /// </summary>
    /// <param name="value">The value</param>
    /// <param name="result">Converted value</param>
    public static void FromQuaternion(ref SharpDX.Quaternion value, out EulerAngleValue result)
    {
        order.FromQuaternion(ref value, out result.angles);
    }
}
