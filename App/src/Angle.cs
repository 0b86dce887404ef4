/*
 * Keeps an angle in degrees, always normalized into (-180, 180], and converts it to and from
 * radians, a unit direction in the XZ plane and a rotation about the Y axis. Every construction
 * path goes through the constructor, so equality and hashing compare the normalized value, and 370
 * and 10 give equal angles. ToDirection and FromDirection invert each other on the horizontal
 * plane, and FromDirection ignores any Y component. IsApproximately allows a 0.01 degree tolerance
 * where == requires exact equality.
 */
using System;
using System.Runtime.CompilerServices;
using SharpDX;

public readonly struct Angle : IEquatable<Angle>
{
    //========================================================================
    // Fields
    public readonly float degrees;

    //========================================================================
    // Constructors
    public Angle(float degrees)
    {
        // Whole turns are added or removed until the value lands in (-180, 180]. For example, 190
        // becomes -170, -540 becomes 180 after two steps, and exactly 180 stays 180.
        while (degrees <= -180f)
        {
            degrees += 360f;
        }
        while (degrees > 180f)
        {
            degrees -= 360f;
        }
        this.degrees = degrees;
    }

    //========================================================================
    // Methods
    public static readonly Angle RightAngle = new Angle(90f);

    public float ToRadians()
    {
        return MathUtil.DegreesToRadians(this.degrees);
    }

    public Vector3 ToDirection()
    {
        // Here 0 degrees gives +X and 90 degrees gives +Z, always with Y = 0 and unit length.
        return new Vector3((float)Math.Cos((double)this.ToRadians()), 0f, (float)Math.Sin((double)this.ToRadians()));
    }

    public Quaternion ToRotation()
    {
        // The angle is negated so that rotating +X by this quaternion points along ToDirection,
        // given SharpDX's Y-axis rotation sense.
        return Quaternion.RotationAxis(Vector3.UnitY, -this.ToRadians());
    }

    public override string ToString()
    {
        return this.degrees.ToString(ResourceStrings4.GetString(-194612508)) + ResourceStrings4.GetString(-194612481);
    }

    public override bool Equals(object other)
    {
        if (other == null)
        {
            return false;
        }
        // An Angle matches by exact degrees. A boxed float is compared with the normalized value,
        // so Angle(370) does not equal 370f. A Vector3 must exactly equal ToDirection. Only the
        // Angle case agrees with GetHashCode.
        if (other is Angle)
        {
            Angle angle = (Angle)other;
            return this.degrees == angle.degrees;
        }
        if (other is float)
        {
            float num = (float)other;
            return this.degrees == num;
        }
        if (other is Vector3)
        {
            Vector3 vector = (Vector3)other;
            return this.ToDirection() == vector;
        }
        return false;
    }

    public override int GetHashCode()
    {
        return this.degrees.GetHashCode();
    }

    public bool Equals(Angle other)
    {
        return this.degrees == other.degrees;
    }

    public bool IsApproximately(Angle other)
    {
        // The difference is not wrapped, so 179.999 and -179.999 are not approximately equal even
        // though they are 0.002 degrees apart on the circle.
        return Math.Abs(this.degrees - other.degrees) < 0.01f;
    }

    public static bool operator ==(Angle left, Angle right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(Angle left, Angle right)
    {
        return !(left == right);
    }

    public static Angle FromDegrees(float degrees)
    {
        return new Angle(degrees);
    }

    public static Angle? FromNullableDegrees(float? degrees)
    {
        if (!degrees.HasValue)
        {
            return null;
        }
        return new Angle?(new Angle(degrees.Value));
    }

    public static Angle FromRadians(float radians)
    {
        return new Angle(MathUtil.RadiansToDegrees(radians));
    }

    public static Angle? FromNullableRadians(float? radians)
    {
        if (!radians.HasValue)
        {
            return null;
        }
        return new Angle?(Angle.FromRadians(radians.Value));
    }

    public static Angle FromDirection(Vector3 direction)
    {
        // Only the horizontal part counts. A vector shorter than 0.01 after dropping Y has no
        // usable heading and yields 90 degrees (+Z).
        direction.Y = 0f;
        if (direction.Length() < 0.01f)
        {
            return Angle.RightAngle;
        }
        direction.Normalize();
        // Atan2 takes Z before X, so (0, 0, 1) gives pi/2 and therefore 90 degrees, which matches
        // ToDirection.
        return Angle.FromRadians((float)Math.Atan2(direction.Z, direction.X));
    }

    public static Angle? FromNullableDirection(Vector3? direction)
    {
        if (direction == null)
        {
            return null;
        }
        return new Angle?(Angle.FromDirection(direction.Value));
    }
}
