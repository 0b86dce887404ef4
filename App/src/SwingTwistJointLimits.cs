/*
 * Holds swing and twist limits for one joint and uses them to score a rotation or to pull it back
 * inside the limits. SetLimits turns the two swing sines into an ellipse in the Y/Z plane, storing
 * its foci, radii and full major axis. ConstrainDirection and the Vector3 overload of
 * CalculateEllipticalDecisionBounds test points against that ellipse by the sum of focal
 * distances, so SetLimits must run first, because these fields start at zero. In SWING_TWIST mode,
 * ComputeAxisCost and ConstrainRotation instead split the rotation into Swing1, Swing2 and Twist
 * and check each angle against its own range. FillConstantLimits and FillEllipseState copy the
 * values into flat structs.
 */
using System;
using SharpDX;
using evveTix.CharacterAnimation;
using App.Views;

public sealed class SwingTwistJointLimits : App.Views.JointLimits
{
    /// <summary>
    /// These are the ellipse foci in (Y, Z) coordinates; SetLimits places them symmetrically on one
    /// axis and leaves the other coordinate zero.
    /// </summary>
    private Vector2 V1;
    private Vector2 V2;

    /// <summary>
    /// This is the semi-major radius; majorAxis is twice it and serves as the focal-distance-sum
    /// threshold.
    /// </summary>
    private float majorRadius;
    private float majorAxis;
    private float focalDistance;
    private float minorRadius;


    /// <summary>
    /// this is in radians
    /// </summary>
    /// <summary>
    /// Shift of the scaled ellipse radius before Asin in ConstrainDirection; none is applied.
    /// </summary>
    private const float SwingOffset = 0f;

    /// <summary>
    /// One degree in radians, added as slack to majorAxis in the inside test and exported in
    /// EllipseState.
    /// </summary>
    private static readonly float numericalLimitEpsilon = MathUtil.DegreesToRadians(1f);
    
    /// <summary>
    /// For each of the three axes, writes one twentieth of the range twice, then the max and the
    /// min. For example, Min1Rad -0.5 and Max1Rad 1.5 give 0.1 for A2 and A3.
    /// </summary>
    public void FillConstantLimits(ref LimitConstants constants)
    {
        constants.LimitA1 = LimitParameters.Weight;
        constants.LimitA2 = (LimitParameters.Max1Rad - LimitParameters.Min1Rad) / 20;
        constants.LimitA3 = (LimitParameters.Max1Rad - LimitParameters.Min1Rad) / 20;
        constants.LimitA4 = LimitParameters.Max1Rad;
        constants.LimitA5 = LimitParameters.Min1Rad;
        constants.LimitA6 = (LimitParameters.Max2Rad - LimitParameters.Min2Rad) / 20;
        constants.LimitA7 = (LimitParameters.Max2Rad - LimitParameters.Min2Rad) / 20;
        constants.LimitA8 = LimitParameters.Max2Rad;
        constants.LimitA9 = LimitParameters.Min2Rad;
        constants.LimitA10 = (LimitParameters.Max3Rad - LimitParameters.Min3Rad) / 20;
        constants.LimitA11 = (LimitParameters.Max3Rad - LimitParameters.Min3Rad) / 20;
        constants.LimitA12 = LimitParameters.Max3Rad;
        constants.LimitA13 = LimitParameters.Min3Rad;
        constants.frame = mapping;
    }

    /// <summary>
    /// The struct's majorRadius receives the full major axis, and limitZ gets Angle3 as stored,
    /// next to the three Rad values.
    /// </summary>
    public void FillEllipseState(ref EllipseState state)
    {
        state.focusA = V1;
        state.focusB = V2;
        state.majorRadius = majorAxis;
        state.oneDegreeInRadians = numericalLimitEpsilon;
        state.limitZ = EllipseParameters.Angle3;
        state.limitA = EllipseParameters.Angle1Rad;
        state.limitB = EllipseParameters.Angle2Rad;
        state.limitC = EllipseParameters.Angle3Rad;
        state.rotation = inverseAxisRotation;
    }

    public override void SetLimits(float maxTwistLimit = 180f, float maxTwistDelta = 180f, float maxYawDelta = 180f)
    {
        base.SetLimits(maxTwistLimit, maxTwistDelta, maxYawDelta);

        V1 = Vector2.Zero;
        V2 = Vector2.Zero;

        // The larger sine becomes the major radius. For example, Angle1Sin 0.8 and Angle2Sin 0.6
        // give focalDistance sqrt(0.64 - 0.36) ≈ 0.529, foci at Y = ±0.529 and majorAxis 1.6;
        // equal sines give a circle with both foci at the origin.
        if (EllipseParameters.Angle1Sin >= EllipseParameters.Angle2Sin)
        {
            majorRadius = EllipseParameters.Angle1Sin;
            minorRadius = EllipseParameters.Angle2Sin;
            focalDistance = (float)Math.Sqrt(majorRadius * majorRadius - minorRadius * minorRadius);

            V1.X = focalDistance;
            V2.X = -focalDistance;
            majorAxis = majorRadius * 2f;
        }
        else
        {
            majorRadius = EllipseParameters.Angle2Sin;
            minorRadius = EllipseParameters.Angle1Sin;
            focalDistance = (float)Math.Sqrt(majorRadius * majorRadius - minorRadius * minorRadius);

            V1.Y = focalDistance;
            V2.Y = -focalDistance;
            majorAxis = majorRadius * 2f;
        }
    }

    /// <summary>
    /// Builds a unit vector whose Y/Z part traces the ellipse. For theta 0, F is (0, Angle1Sin, 0),
    /// phi is its Asin and X becomes cos(phi), so the length is already 1 before Normalize; the Y/Z
    /// length must stay within 1 for Asin.
    /// </summary>
    public override Vector3 GetEllipsePoint(float theta)
    {
        Vector3 F = new Vector3();
        F.X = 0f;
        F.Y = EllipseParameters.Angle1Sin * (float)Math.Cos(theta);
        F.Z = EllipseParameters.Angle2Sin * (float)Math.Sin(theta);
        var phi = (float)Math.Asin(F.Length());
        F.X = (float)Math.Cos(phi);
        F.Normalize();
        return F;
    }

    private SwingTwist Platonic2Platonic(SwingTwist input)
    {
        // Each angle goes through ClampAngle with its own min and max, independently of the other
        // two.
        var twist = ClampAngle(input.Twist, LimitParameters.Min3Rad, LimitParameters.Max3Rad);
        
        var yawOutLimit = ClampAngle(input.Swing1, LimitParameters.Min1Rad, LimitParameters.Max1Rad);
        var pitchOutLimit = ClampAngle(input.Swing2, LimitParameters.Min2Rad, LimitParameters.Max2Rad);

        return new SwingTwist(yawOutLimit, pitchOutLimit, twist);
    }

    public override Quaternion ConstrainRotation(Quaternion input, JointLimitsType constraintsType)
    {
        if (constraintsType == JointLimitsType.SWING_TWIST)
        {
            var swingTwistDouble = GetSwingAndTwist(input, constraintsType);
            swingTwistDouble.NormalizeTwist();
        
            var swingTwistConstrained = Platonic2Platonic(swingTwistDouble);
            // Exact comparison: when all three angles come back unchanged, the original quaternion
            // is returned rather than rebuilt.
            if (swingTwistConstrained.Swing1 == swingTwistDouble.Swing1 && swingTwistConstrained.Swing2 == swingTwistDouble.Swing2 && swingTwistConstrained.Twist == swingTwistDouble.Twist)
                return input; // no need to continue, there is no change needed

            var normSwing = Math.Sqrt(swingTwistConstrained.Swing1 * swingTwistConstrained.Swing1 + swingTwistConstrained.Swing2 * swingTwistConstrained.Swing2);
            // secondCoef scales the swing vector into a quaternion vector part, sin(n/2)/n. Below
            // 8e-05 a polynomial is used, so a near-zero norm is never divided by.
            float secondCoef = normSwing < 8e-05f
                ? (float)(0.5 + normSwing * normSwing / 48)
                : (float)(Math.Sin(normSwing / 2) / normSwing);

            // Swing2 feeds Y and Swing1 feeds Z, with X at zero so the swing carries no twist. For
            // example, Swing1 0 and Swing2 π/2 give n π/2, secondCoef ≈ 0.450, Y ≈ 0.707 and W ≈
            // 0.707, a 90 degree turn about Y.
            var swingOutConstrained = new Quaternion(0f, secondCoef * swingTwistConstrained.Swing2, secondCoef * swingTwistConstrained.Swing1, (float)Math.Cos(normSwing / 2));

            var twistAxisPrime = Vector3.Transform(Vector3.UnitX, swingOutConstrained);
            twistAxisPrime.Normalize();
            var rotationAboutQPrime = Quaternion.RotationAxis(twistAxisPrime, swingTwistConstrained.Twist);
            rotationAboutQPrime.Normalize();

            var result = rotationAboutQPrime * swingOutConstrained;

            var quaternionConstrained = result;
            // Only the vector part is re-expressed through inverseMapping; W, which encodes the
            // angle, is kept.
            var resultAxes = Vector3.Transform(new Vector3(result.X, result.Y, result.Z), inverseMapping);
            quaternionConstrained.X = resultAxes.X;
            quaternionConstrained.Y = resultAxes.Y;
            quaternionConstrained.Z = resultAxes.Z;

            return quaternionConstrained;
        }

        // Outside SWING_TWIST the rotation is rebuilt only when the cost is positive, so rotations
        // within limits pass through unchanged.
        if (ComputeAxisCost(input, constraintsType) > 0)
        {
            var swingTwist = GetSwingAndTwist(input, constraintsType);
            var swingConstrained = CalculateSwingConstrained(input);
            var twistTo = ClampAngle(swingTwist.Twist, EllipseParameters.Angle3Rad);
            var axisTo = Vector3.Transform(direction, swingConstrained);
            axisTo.Normalize();
            var rotationtwistTo = Quaternion.RotationAxis(axisTo, twistTo + GetDefaultLimitAngle(constraintsType));
            rotationtwistTo.Normalize();
            var swingTo = VectorAngles.RotationBetweenVectors(axis, axisTo);
            input = rotationtwistTo * (swingTo * axisRotation * Quaternion.Invert(directionRotation));
        }

        return input;
    }

    /// <summary>
    /// Moves direction into the limit frame, projects it with ConstrainDirection, maps it back with
    /// axisRotation and returns the rotation from direction to that limited vector.
    /// </summary>
    private Quaternion CalculateSwingConstrained(Quaternion quaternion)
    {
        Quaternion rotation2Platonic = quaternion * inverseAxisRotation;
        Vector3 rotatedAxis = Vector3.Transform(direction, rotation2Platonic);
        rotatedAxis.Normalize();

        Vector3 limitVector = Vector3.Transform(ConstrainDirection(rotatedAxis), axisRotation);
        return VectorAngles.RotationBetweenVectors(direction, limitVector);
    }

    /// <summary>
    /// Divides the Y/Z position by how much larger the confocal ellipse through it is than the
    /// limit ellipse. For example, with radii 0.8 and 0.6 and position (1.0, 0), the distances
    /// 0.471 and 1.529 sum to 2.0, majorScale is 1.25 and scaled is (0.8, 0), giving (0.6, 0.8, 0).
    /// </summary>
    private Vector3 ConstrainDirection(Vector3 direction)
    {
        if (!IsSwingLimited(JointLimitsType.OLD_IMPLEMENTATION))
            return direction;

        Vector2 position = new Vector2(direction.Y, direction.Z);
        Vector2 positionDiff = position - V1;
        float distance1 = positionDiff.Length();
        positionDiff = position - V2;
        float distance2 = positionDiff.Length();
        float distanceSum = distance1 + distance2;
        float majorScale = distanceSum / majorAxis;
        float semiMajor = 0.5f * distanceSum;
        float minorScale = (float)Math.Sqrt(semiMajor * semiMajor - focalDistance * focalDistance) / minorRadius;

        Vector2 scaled = Vector2.Zero;
        // With equal sines, both scales reduce to the distance over the radius, so this strict
        // comparison agrees with the >= in SetLimits.
        if (EllipseParameters.Angle1Sin > EllipseParameters.Angle2Sin)
        {
            scaled.X = position.X / majorScale;
            scaled.Y = position.Y / minorScale;
        }
        else
        {
            scaled.Y = position.Y / majorScale;
            scaled.X = position.X / minorScale;
        }

        float angle = (float)Math.Asin(scaled.Length() - SwingOffset);
        Vector3 constrained = new Vector3((float)Math.Cos(angle), scaled.X, scaled.Y);
        constrained.Normalize();
        // The projection replaces only backward-facing directions or those outside the ellipse; no
        // one-degree slack is added here.
        if (direction.X < 0f || distanceSum > majorAxis)
            return constrained;
        return direction;
    }

    /// <summary>
    /// Uses the range end on the point's side as each radius. On an axis or with a zero radius, it
    /// takes the squared distance to the clamped point; otherwise it takes y²/a² + z²/b² - 1. A
    /// non-positive v maps to max(0, 1 + 20v): -0.02 gives 0.6 and 0 gives 1.
    /// </summary>
    private double CalculateEllipticalDecisionBounds(float yCoordinate, float zCoordinate)
    {
        int yCoordSign = Math.Sign(yCoordinate);
        int zCoordSign = Math.Sign(zCoordinate);
        float amin = yCoordSign < 0 ? LimitParameters.Min1Rad : LimitParameters.Max1Rad;
        float yRadius = Math.Abs(amin);
        float zRadius = Math.Abs(zCoordSign >= 0 ? LimitParameters.Max2Rad : LimitParameters.Min2Rad);
        float distancefromOrigin = 0.0F;
        if (yRadius == 0f || zRadius == 0f || Math.Abs(yCoordinate) < 0.00008F || Math.Abs(zCoordinate) < 0.00008F)
        {
            // degenerate ellipses or on an axis
            float yLimit = ClampAngle(yCoordinate, LimitParameters.Min1Rad, LimitParameters.Max1Rad);
            float zLimit = ClampAngle(zCoordinate, LimitParameters.Min2Rad, LimitParameters.Max2Rad);
            distancefromOrigin = (float)(Math.Pow(yCoordinate - yLimit, 2) + Math.Pow(zCoordinate - zLimit, 2));
        }
        else
        {
            distancefromOrigin = (yCoordinate * yCoordinate) / (yRadius * yRadius) + (zCoordinate * zCoordinate) / (zRadius * zRadius) - 1;
        }
        if (distancefromOrigin > 0)
        {
            return distancefromOrigin;
        }
        return Math.Max(0, (1.0 + 20f * distancefromOrigin));
    }

    public override double ComputeAxisCost(Quaternion input, JointLimitsType constraintsType)
    {
        if (constraintsType == JointLimitsType.SWING_TWIST)
        {
            // Each limited angle adds its own ComputeAxisCost term and the sum is scaled by
            // Weight; unlimited angles add 0.
            if (IsLimited(constraintsType))
            {
                var swingTwistPolarCalculated = GetSwingAndTwist(input, constraintsType);

                double twistSecondaryInternal = IsLimited3(constraintsType) ? 
                    ComputeAxisCost(
                        swingTwistPolarCalculated.Twist,
                        LimitParameters.Min3Rad,
                        LimitParameters.Max3Rad) : 0.0;

                double yawSecondaryInternal = IsLimited1(constraintsType) ? 
                    ComputeAxisCost(
                        swingTwistPolarCalculated.Swing1,
                        LimitParameters.Min1Rad,
                        LimitParameters.Max1Rad) : 0.0;
                
                double pitchSecondaryInternal = IsLimited2(constraintsType) ? 
                    ComputeAxisCost(
                        swingTwistPolarCalculated.Swing2,
                        LimitParameters.Min2Rad,
                        LimitParameters.Max2Rad) : 0.0;

                return LimitParameters.Weight * (yawSecondaryInternal + pitchSecondaryInternal + twistSecondaryInternal);
            }

            return 0;
        }

        if (IsLimited(constraintsType))
        {
            // The bone direction is moved into the limit frame, where the ellipse test applies.
            Quaternion quaternion = input * inverseAxisRotation;
            Vector3 vector3 = Vector3.Transform(direction, quaternion);
            double ellipticalCondition = 0.0;

            if (IsSwingLimited(constraintsType))
            {
                ellipticalCondition = CalculateEllipticalDecisionBounds(vector3);
            }

            var swingTwistPrimaryInternal = 0.0;
            if (IsLimited3(constraintsType))
            {
                var twist = GetTwistAngle(input, constraintsType);
                swingTwistPrimaryInternal += ComputeAxisCost(twist, EllipseParameters.Angle3Rad);
            }

            return ellipticalCondition + swingTwistPrimaryInternal;
        }

        return 0;
    }

    /// <summary>
    /// A point counts as inside when its X is not negative and its focal-distance sum is below
    /// majorAxis plus the slack. Outside, the cost is the angle between the X axis and the vector.
    /// </summary>
    private double CalculateEllipticalDecisionBounds(Vector3 vector)
    {
        Vector2 positionOnEllipsoid = new Vector2(vector.Y, vector.Z);
        Vector2 positionDiff2 = positionOnEllipsoid - V1;
        Vector2 positionDiff3 = positionOnEllipsoid - V2;
        float positionDistance1 = positionDiff2.Length();
        float positionDistance2 = positionDiff3.Length();
        float positionDistanceSum = positionDistance1 + positionDistance2;
        bool insideEllipsoid = vector.X >= 0 && positionDistanceSum < majorAxis + SwingTwistJointLimits.numericalLimitEpsilon;
        return insideEllipsoid ? 0 : VectorAngles.AngleBetween(Vector3.UnitX, vector);
    }

    /// <summary>
    /// Removes the T-pose twist rotation, carries secondaryAxis through what remains and measures
    /// its signed angle from Y around direction, minus the default limit angle.
    /// </summary>
    private float CalculateTwistRoll(Quaternion quaternion, Quaternion twistAxisAtTpose)
    {
        Quaternion twistAxisRotation = Quaternion.Invert(twistAxisAtTpose) * quaternion;
        Vector3 back2PlatonicTwist =
            Vector3.Transform(secondaryAxis, twistAxisRotation);
        float twistRollAngle = VectorAngles.SignedAngleAroundAxis(
            Vector3.UnitY,
            back2PlatonicTwist,
            direction) - GetDefaultLimitAngle(JointLimitsType.OLD_IMPLEMENTATION);
        return twistRollAngle;
    }

    public struct EllipseState
    {
        public Vector2 focusA;
        public Vector2 focusB;
        public float majorRadius;
        public float oneDegreeInRadians;
        public float limitZ;
        public float limitA;
        public float limitB;
        public float limitC;
        public Quaternion rotation;
    }

    /// <summary>
    /// Filled by FillConstantLimits: A1 holds the weight, then each axis gets two step sizes, its
    /// max and its min; frame holds mapping.
    /// </summary>
    public struct LimitConstants
    {
        public float LimitA1;
        public float LimitA2;
        public float LimitA3;
        public float LimitA4;
        public float LimitA5;
        public float LimitA6;
        public float LimitA7;
        public float LimitA8;
        public float LimitA9;
        public float LimitA10;
        public float LimitA11;
        public float LimitA12;
        public float LimitA13;
        public Matrix3x3 frame;
    }
}
