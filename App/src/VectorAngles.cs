using SharpDX;
using System;

public sealed class VectorAngles
{
    /// <summary>
    /// Vectors shorter than this count as zero length, and every angle method then returns 0 or
    /// identity instead of dividing by a near-zero length.
    /// </summary>
    public static readonly float Epsilon = 0.0001f;
    /// <summary>
    /// Angles within 0.1 degree of PI are treated as opposite vectors, where the cross product is
    /// too small to give a usable rotation axis.
    /// </summary>
    public static readonly float FlipTolerance = MathUtil.DegreesToRadians(0.1f);

    // angle
    public static float SignedAngleDegrees(Vector2 from, Vector2 to)
    {
        var first = from;
        var second = to;
        var degrees = MathUtil.RadiansToDegrees(SignedAngle2D(first, second));
        return degrees;
    }

    // angle
    /// <summary>
    /// Calculates the signed angle in radians from the first vector to the second.
    /// The vectors do not need to be normalized.
    /// </summary>
    /// <param name="from">The 'from' vector.</param>
    /// <param name="to">The 'to' vector.</param>
    /// <returns>The signed angle between the two vectors, in the range [-PI, PI].</returns>
    public static float SignedAngle2D(Vector2 from, Vector2 to)
    {
        // A zero vector has no direction, so the angle is reported as 0 rather than the NaN that
        // normalizing it would give.
        if (from.Length() < Epsilon)
            return 0;

        if (to.Length() < Epsilon)
            return 0;


        // Extract angles from XAxis
        float fromAngle = AngleToXAxis(from);
        float toAngle = AngleToXAxis(to);

        // Take difference
        float difference = toAngle - fromAngle;
        // Correct if difference is more than PI
        if (difference > MathUtil.Pi) difference -= MathUtil.TwoPi;
        // Correct if difference is less than -PI
        if (difference < -MathUtil.Pi) difference += MathUtil.TwoPi;

        return difference;
    }

    public static float AngularDistance(float first, float second)
    {
        // Example: first 0.1 and second 6.2 give 6.1 after the modulo, which is above PI, so the
        // shorter way round, 2PI - 6.1 = 0.18, is returned.
        float distance = MathUtil.Mod2PI(Math.Abs(first - second));

        if (distance > MathUtil.Pi)
        {
            distance = MathUtil.TwoPi - distance;
        }

        return distance;
    }

    /// <summary>Calculates the angle between a vector and the x axis.</summary>
    /// <param name="vector">The vector.</param>
    /// <returns>The angle between the vector and the X axis.</returns>
    private static float AngleToXAxis(Vector2 vector)
    {
        vector.Normalize();
        float angle = (float)Math.Atan2(vector.Y, vector.X);
        // Atan2 already returns values in [-PI, PI], so these checks only keep the result inside
        // that range.
        if (angle > MathUtil.Pi) angle -= MathUtil.TwoPi;
        if (angle < -MathUtil.Pi) angle += MathUtil.TwoPi;
        return angle;
    }

    // angle
    public static float AngleBetweenDegrees(
        Vector3 from,
        Vector3 to)
    {
        var first = from;
        var second = to;
        var degrees = MathUtil.RadiansToDegrees(AngleBetween(first, second));
        return degrees;
    }

    /// <summary>
    /// Calculates the angle in radians from the 'from' vector to the 'to' vector.
    /// </summary>
    /// <param name="from">The 'from' vector.</param>
    /// <param name="to">The 'to' vector.</param>
    /// <returns>The angle between the two vectors.</returns>
    public static float AngleBetween(Vector3 from, Vector3 to)
    {
        if (from.Length() < Epsilon)
            return 0;

        if (to.Length() < Epsilon)
            return 0;

        from.Normalize();
        to.Normalize();

        // Same vector, should be zero value angle
        Vector3 difference = from - to;
        // Vectors that are nearly equal after normalizing return exactly 0, skipping Acos close to
        // 1.
        if (difference.Length() < Epsilon)
            return 0;

        float dot = Vector3.Dot(from, to);

        // Clamp dot product to prevent NaN values in Math.Acos
        if (dot > 1) dot = 1;
        if (dot < -1) dot = -1;

        return (float)Math.Acos(dot);
    }

    /// <summary>
    /// Calculates the signed angle in radians from the 'from' vector to the 'to' vector.
    /// </summary>
    /// <param name="from">The 'from' vector.</param>
    /// <param name="to">The 'to' vector.</param>
    /// <param name="axis">The axis that defines the positive direction.</param>
    /// <returns>The angle between the two vectors.</returns>
    public static float SignedAngleAroundAxis(Vector3 from, Vector3 to, Vector3 axis)
    {
        if (from.Length() < Epsilon)
            return 0;

        if (to.Length() < Epsilon)
            return 0;

        from.Normalize();
        to.Normalize();

        // Same vector, should be zero value angle
        Vector3 difference = from - to;
        if (difference.Length() < Epsilon)
            return 0;

        // Get the cross product
        Vector3 cross;
        Vector3.Cross(ref from, ref to, out cross);

        // The cross length is sin of the angle and the dot is cos, so Atan2 gives an angle in [0,
        // PI] that stays accurate near 0 and PI, where Acos alone loses precision.
        float crossLength = cross.Length();

        // Normal dot product
        float dot = Vector3.Dot(from, to);

        // Get angle from X and Y
        var angle = Math.Atan2(crossLength, dot);

        // The sign comes from the side of the plane the cross product falls on relative to axis;
        // an axis at right angles to the cross gives a dot of 0 and a negative angle.
        if (Vector3.Dot(cross, axis) > 0)
        {
            // counter clockwise
            return (float)angle;
        }
        else
        {
            // clockwise
            return -(float)angle;
        }
    }

    public static Quaternion RotationBetweenVectors(Vector3 from, Vector3 to)
    {
        if (from.Length() < Epsilon)
            return Quaternion.Identity;

        if (to.Length() < Epsilon)
            return Quaternion.Identity;

        from.Normalize();
        to.Normalize();

        // Same vector, should be zero value angle
        Vector3 difference = from - to;
        if (difference.Length() < Epsilon)
            return Quaternion.Identity;

        var cross = Vector3.Cross(from, to);
        float dot = Vector3.Dot(from, to);
        // Cross product with w = 1 + dot is a quaternion for twice the wanted half-angle;
        // normalizing it below gives the shortest-arc rotation from 'from' to 'to'.
        var w = 1.0f + dot;
        var angle = (float)Math.Acos(dot);
        Quaternion rotation = new Quaternion(cross.X, cross.Y, cross.Z, w);
        // For near-opposite vectors the cross product and 1 + dot both approach zero, so any axis
        // at right angles to 'from' is used for a half turn.
        if (Math.Abs(Math.Abs(angle) - MathUtil.Pi) < FlipTolerance)
        {
            var axis = Vector3.Cross(from, Vector3.UnitX);
            // If 'from' lies along the X axis its cross with UnitX is zero, so UnitY, which is
            // then at right angles to it, is the axis.
            if (Math.Abs(Math.Abs(from.X) - 1) < Epsilon)
                axis = Vector3.UnitY;
            rotation = Quaternion.RotationAxis(axis, (float)Math.PI);
        }
        rotation.Normalize();
        return rotation;
    }

    /// <summary>
    /// Unlike RotationBetweenVectors, the inputs are not normalized here, so the result is only the
    /// shortest-arc rotation when both are unit vectors.
    /// </summary>
    public static Quaternion RotationFromVectors(Vector3 from, Vector3 to)
    {
        var difference = from - to;
        // Only an exact match within Epsilon in every component returns identity; there is no
        // zero-length check.
        if (Math.Abs(difference.X) < Epsilon)
        {
            if (Math.Abs(difference.Y) < Epsilon
                && Math.Abs(difference.Z) < Epsilon)
            {
                return Quaternion.Identity;
            }
        }
        var cross = Vector3.Cross(from, to);
        float dot = Vector3.Dot(from, to);
        var w = 1.0f + dot;
        Quaternion rotation = new Quaternion(cross.X, cross.Y, cross.Z, w);
        var angle = (float)Math.Acos(dot);
        if (Math.Abs(Math.Abs(angle) - MathUtil.Pi) < FlipTolerance)
        {
            var axis = Vector3.Cross(from, Vector3.UnitX);
            if (Math.Abs(Math.Abs(from.X) - 1) < Epsilon)
                axis = Vector3.UnitY;
            rotation = Quaternion.RotationAxis(axis, (float)Math.PI);
        }
        rotation.Normalize();
        return rotation;
    }

    public static SharpDX.Matrix RotationMatrixBetween(Vector3 from, Vector3 to)
    {
        var first = from;
        var second = to;
        var matrix = SharpDX.Matrix.RotationQuaternion(RotationBetweenVectors(first, second));
        return matrix;
    }
}
