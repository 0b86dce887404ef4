/*
 * Finds the segment where a plane cuts a triangle whose corners are JointState2 values. FromPlane
 * takes each corner's signed distance to the plane and tries each corner in turn as an apex lying
 * alone on one side. Split then interpolates one crossing point on each edge that leaves that
 * apex. Results from the private constructor are always valid, and the invalid Empty is returned
 * when no corner separates.
 */
using SharpDX;

internal struct PlaneSplit
{
    /// <summary>
    /// Never assigned, so it keeps default values and IsValid is false.
    /// </summary>
    public static readonly PlaneSplit Empty;

    public readonly bool IsValid;

    public readonly JointState2 First;

    public readonly JointState2 Second;

    private PlaneSplit(ref JointState2 first, ref JointState2 second)
    {
        IsValid = true;
        First = first;
        Second = second;
    }

    static PlaneSplit()
    {
    }

    public static PlaneSplit FromPlane(ref Plane plane, ref JointState2 a, ref JointState2 b, ref JointState2 c)
    {
        float distanceA;
        Plane.DotCoordinate(ref plane, ref a.Position, out distanceA);
        float distanceB;
        Plane.DotCoordinate(ref plane, ref b.Position, out distanceB);
        float distanceC;
        Plane.DotCoordinate(ref plane, ref c.Position, out distanceC);
        // Corners are tried in the order a, b, c and the first match wins. A distance of zero
        // counts as either side, so a triangle lying in the plane, with distances (0, 0, 0), takes
        // a as apex.
        if (IsSeparated(distanceA, distanceB, distanceC))
        {
            return Split(ref a, distanceA, ref b, distanceB, ref c, distanceC);
        }
        if (IsSeparated(distanceB, distanceC, distanceA))
        {
            return Split(ref b, distanceB, ref c, distanceC, ref a, distanceA);
        }
        if (IsSeparated(distanceC, distanceA, distanceB))
        {
            return Split(ref c, distanceC, ref a, distanceA, ref b, distanceB);
        }
        return Empty;
    }

    /// <summary>
    /// True when apex is on one side and both others are on the other side or on the plane. For
    /// distances (1, -2, 3) the test fails with a as apex but succeeds with b (-2 against 3 and 1),
    /// so edges b–c and b–a are the ones cut.
    /// </summary>
    private static bool IsSeparated(float apex, float second, float third)
    {
        if (apex >= 0f && second <= 0f && third <= 0f)
        {
            return true;
        }
        if (apex <= 0f && second >= 0f)
        {
            return third >= 0f;
        }
        return false;
    }

    private static PlaneSplit Split(ref JointState2 apex, float apexDistance, ref JointState2 second, float secondDistance, ref JointState2 third, float thirdDistance)
    {
        // From here only magnitudes matter, so Interpolate's two weights are non-negative and sum
        // to 1.
        if (apexDistance < 0f)
        {
            apexDistance = -apexDistance;
        }
        if (secondDistance < 0f)
        {
            secondDistance = -secondDistance;
        }
        if (thirdDistance < 0f)
        {
            thirdDistance = -thirdDistance;
        }
        // If the apex and one neighbour both lie on the plane, that edge is itself the crossing
        // and is returned as is. If only the apex touches, both interpolated points land on the
        // apex.
        if (MathUtil.IsZero(apexDistance))
        {
            if (MathUtil.IsZero(secondDistance))
            {
                return new PlaneSplit(ref apex, ref second);
            }
            if (MathUtil.IsZero(thirdDistance))
            {
                return new PlaneSplit(ref apex, ref third);
            }
        }
        JointState2 first = Interpolate(ref apex, apexDistance, ref second, secondDistance);
        JointState2 last = Interpolate(ref apex, apexDistance, ref third, thirdDistance);
        return new PlaneSplit(ref first, ref last);
    }

    private static JointState2 Interpolate(ref JointState2 a, float distanceA, ref JointState2 b, float distanceB)
    {
        // The crossing lies distanceA/(distanceA+distanceB) of the way from a to b, so each corner
        // is weighted by the other's distance: distances 1 and 3 give weightA 0.75 and weightB
        // 0.25.
        float inverse = 1f / (distanceA + distanceB);
        float weightA = distanceB * inverse;
        float weightB = distanceA * inverse;
        JointState2 result = new JointState2
        {
            Position = weightA * a.Position + weightB * b.Position,
            Velocity = weightA * a.Velocity + weightB * b.Velocity,
            Uv = weightA * a.Uv + weightB * b.Uv
        };
        // Id is never blended. Matching Ids keep that Id and mix Weight. Otherwise the side with
        // the larger weighted Weight keeps its Id and its full Weight, and ties go to b.
        if (a.Id == b.Id)
        {
            result.Id = a.Id;
            result.Weight = weightA * a.Weight + weightB * b.Weight;
        }
        else if (weightA * a.Weight > weightB * b.Weight)
        {
            result.Id = a.Id;
            result.Weight = a.Weight;
        }
        else
        {
            result.Id = b.Id;
            result.Weight = b.Weight;
        }
        return result;
    }
}
