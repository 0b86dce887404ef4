/*
 * Abstract base for a joint limit that keeps its limit sizes in two parallel forms, chosen on each
 * call by JointLimitsType. limitValues holds symmetric sizes for OLD_IMPLEMENTATION, and
 * limitValuesST holds separate min and max bounds for SWING_TWIST. The Orientation, BoneDirection
 * and DefaultRotation setters derive frames from their input, and each one ends by recomputing
 * both default twists, so they can be set in any order and the cached twists still match.
 * GetSwingTwist and GetTwist split a local rotation into swing and twist relative to those frames;
 * the SWING_TWIST path first moves the rotation into a space where the bone lies along X. Derived
 * classes implement cost, clamping and maximum swing, and can use the protected cost and clamp
 * helpers.
 */
using System;
using System.Linq;
using SharpDX;

namespace evveTix.CharacterAnimation
{
    public abstract class JointLimit3D
    {
        /// <summary>
        /// Произвольно выбирается, по сути равносильна нулю
        /// </summary>
        public static readonly float AngleEpsilonInRadians = MathUtil.DegreesToRadians(0.1f);

        /// <summary>
        /// Threshold for treating quaternion components as zero in GetSwingTwist, used both for the
        /// twist special case and for the small-swing scale.
        /// </summary>
        protected const float EPSILON = 0.00008f;
        /// <summary>
        /// Limit frame axes are UnitX and UnitY rotated by orientation. The Orientation setter
        /// keeps them in sync, and the OLD_IMPLEMENTATION twist reads them.
        /// </summary>
        protected Vector3 limitDirection = Vector3.UnitX;
        protected Vector3 limitDirectionY = Vector3.UnitY;
        protected Quaternion orientation = Quaternion.Identity;
        protected Quaternion orientationInverse = Quaternion.Identity;

        /// <summary>
        /// Bone frame: boneOrientation turns UnitX onto boneDirection, and boneDirectionY is UnitY
        /// carried by that same turn. Only the BoneDirection setter writes these.
        /// </summary>
        protected Quaternion boneOrientation = Quaternion.Identity;
        protected Vector3 boneDirection = Vector3.UnitX;
        protected Vector3 boneDirectionY = Vector3.UnitY;

        /// <summary>
        /// Rest rotation whose twist is subtracted from any measured twist; defaultTwist and
        /// defaultTwist_SwingTwist cache that twist for each JointLimitsType.
        /// </summary>
        protected Quaternion defaultRotation = Quaternion.Identity;
        private float defaultTwist;
        private float defaultTwist_SwingTwist;

        /// <summary>
        /// Symmetric limit sizes for OLD_IMPLEMENTATION, with radian and sine values precomputed by
        /// SetLimitValues.
        /// </summary>
        protected struct LimitValues
        { public float swing1Size, swing1SizeInRadians, swing1SizeInRadiansSin; public float swing2Size, swing2SizeInRadians, Swing2Sine; public float twistSize, TwistSizeInRadians; };
        protected LimitValues limitValues;
        /// <summary>
        /// Asymmetric limit sizes for SWING_TWIST in degrees and radians, filled by
        /// SetLimitValuesSwingTwist. The min fields hold signed lower bounds, and -180 counts as no
        /// limit.
        /// </summary>
        protected struct SwingTwistLimitValues
        {
            public float LimitWeight;
            public float Swing1SizeInDegrees;
            public float swing1SizeInRadians;

            public float swing2Size;
            public float swing2SizeInRadians;

            public float TwistSizeInDegrees;
            public float TwistSizeInRadians;

            public float Swing1SizeMinInDegrees;
            public float Swing1SizeMinInRadians2;

            public float swing2SizeMin;
            public float Swing2SizeMinInRadians2;

            public float twistSizeMin;
            public float twistSizeMinInRadians;
        };
        protected SwingTwistLimitValues limitValuesST;

        /// <summary>
        /// Signed axis permutations set by BoneDirection: toSwingTwistSpace maps vectors into a
        /// space where the bone points along +X, and fromSwingTwistSpace is its transpose. Until
        /// BoneDirection is first set, both hold the default zero matrix.
        /// </summary>
        protected Matrix3x3 fromSwingTwistSpace;
        protected Matrix3x3 toSwingTwistSpace;

        public enum JointLimitsType
        {
            OLD_IMPLEMENTATION = 0,
            SWING_TWIST = 1,
        }

        public abstract double GetCostOfRotation(Quaternion localRotation, JointLimitsType limitsType);
        public abstract Quaternion Clamp(Quaternion localRotation, JointLimitsType limitsType);
        public abstract Vector3 GetMaxSwingFromX(float azimuth);

        /// <summary>
        /// Calls the virtual setters so both forms start at 180 and -180, which the Has*Limits
        /// checks treat as unlimited. Overrides in derived classes run here, before the derived
        /// constructor body.
        /// </summary>
        public JointLimit3D()
        {
            SetLimitValues();
            SetLimitValuesSwingTwist(180f, 180f, 180f, -180f, -180f, -180f);
        }

        #region Public interface

        public Vector3 LimitDirection { get { return limitDirection; } }
        public Quaternion Orientation
        {
            get { return orientation; }
            set
            {
                // Normalizing before inverting gives orientationInverse as a unit quaternion,
                // which GetSwing and FromFb compose with the local rotation.
                orientation = value;
                orientation.Normalize();
                orientationInverse = Quaternion.Invert(orientation);
                orientationInverse.Normalize();

                limitDirection = Vector3.Transform(Vector3.UnitX, orientation);
                limitDirection.Normalize();

                limitDirectionY = Vector3.Transform(Vector3.UnitY, orientation);
                limitDirectionY.Normalize();

                // Runs last because the OLD_IMPLEMENTATION default twist reads limitDirection and
                // limitDirectionY, which are set just above.
                ImplementSwing2LimitsAroundDefaultRotation(defaultRotation);
            }
        }


        /// <summary>
        /// Utility property: rotation from Vector3.UnitX to the bone's direction.
        /// </summary>
        public Quaternion BoneOrientation { get { return boneOrientation; } }

        /// <summary>
        /// Utility property: 1) Normalize the value and assign as boneDirection
        /// 2) compute BoneOrientation as a quaternion rotation from Vector3.UnitX to boneDirection
        /// 3) BoneDirectionY = Vector3.Transform(Vector3.UnitY, BoneOrientation); 4) BoneDirectionY.Normalize();
        /// </summary>
        public Vector3 BoneDirection
        {
            get { return boneDirection; }
            set
            {
                boneDirection = value;
                boneDirection.Normalize();

                // boneDirectionY follows whatever rotation RotationMath.GetRotationBetween returns
                // here, so the bone's reference Y axis depends on that helper's choice.
                boneOrientation = RotationMath.GetRotationBetween(Vector3.UnitX, boneDirection);
                boneOrientation.Normalize();

                boneDirectionY = Vector3.Transform(Vector3.UnitY, boneOrientation);
                boneDirectionY.Normalize();


                // Starts from zero because the Y and Z branches write only three entries.
                toSwingTwistSpace = Matrix3x3.Zero;

                // Branches test signed components in a fixed order, not the largest one, so X wins
                // whenever its magnitude exceeds 0.05. For example, the normalized direction (0.1,
                // 0.995, 0) takes the identity branch, not the +Y branch.
                if (boneDirection.X > 0.05f)
                {
                    toSwingTwistSpace = Matrix3x3.Identity;
                }
                else if (boneDirection.X < -0.05f)
                {
                    // diag(-1, 1, -1) is a half turn about Y, which sends -X to +X.
                    toSwingTwistSpace = Matrix3x3.Identity;
                    toSwingTwistSpace.M11 = -1.0f;
                    toSwingTwistSpace.M33 = -1.0f;
                }
                else if (boneDirection.Y > 0.05)
                {
                    // With SharpDX's row-vector Transform, this maps (x, y, z) to (y, z, x), so
                    // UnitY becomes UnitX.
                    toSwingTwistSpace.M13 = 1.0f;
                    toSwingTwistSpace.M21 = 1.0f;
                    toSwingTwistSpace.M32 = 1.0f;
                }
                else if (boneDirection.Y < -0.05f)
                {
                    // For a downward bone, a Z component of 0.1 or more switches to the same +Z
                    // mapping as the next branch. Otherwise (x, y, z) maps to (-y, z, -x), which
                    // sends -Y to +X.
                    if (boneDirection.Z < 0.1f)
                    {
                        toSwingTwistSpace.M13 = -1.0f;
                        toSwingTwistSpace.M21 = -1.0f;
                        toSwingTwistSpace.M32 = 1.0f;
                    }
                    else
                    {
                        toSwingTwistSpace.M13 = -1.0f;
                        toSwingTwistSpace.M22 = 1.0f;
                        toSwingTwistSpace.M31 = 1.0f;
                    }
                }
                else if (boneDirection.Z > 0.1f)
                {
                    // Maps (x, y, z) to (z, y, -x), which sends UnitZ to UnitX.
                    toSwingTwistSpace.M13 = -1.0f;
                    toSwingTwistSpace.M22 = 1.0f;
                    toSwingTwistSpace.M31 = 1.0f;
                }
                else
                {
                    // Used when no earlier branch matched, including -Z and directions with no
                    // component past the thresholds. Maps (x, y, z) to (-z, y, x), which sends -Z
                    // to +X.
                    toSwingTwistSpace.M13 = 1.0f;
                    toSwingTwistSpace.M22 = 1.0f;
                    toSwingTwistSpace.M31 = -1.0f;
                }

                // Every branch yields a signed permutation with determinant 1, so the transpose is
                // the inverse rotation, which ToQuaternion uses.
                fromSwingTwistSpace = toSwingTwistSpace;
                fromSwingTwistSpace.Transpose();

                // Runs after toSwingTwistSpace is rebuilt, so the swing-twist default twist here
                // is computed with the matrix set above.
                ImplementSwing2LimitsAroundDefaultRotation(defaultRotation);
            }
        }

        /// <summary>
        /// Copies the current frames into param. Twist is always the OLD_IMPLEMENTATION default
        /// twist, never the swing-twist one.
        /// </summary>
        public void GetJointLimitParams(ref JointLimitParams param)
        {
            param.BoneDirection = boneDirection;
            param.BoneDirectionY = boneDirectionY;
            param.LimitDirection = limitDirection;
            param.LimitDirectionY = limitDirectionY;
            param.Twist = defaultTwist;
        }

        public struct JointLimitParams
        {
            public Vector3 BoneDirection;
            public Vector3 BoneDirectionY;
            public Vector3 LimitDirection;
            public Vector3 LimitDirectionY;
            public float Twist;
        }
        /// <summary>
        /// Offset that GetTwist subtracts, so twist is measured relative to DefaultRotation in the
        /// chosen form.
        /// </summary>
        protected float GetDefaultTwist(JointLimitsType limitsType)
        {
            return limitsType == JointLimitsType.OLD_IMPLEMENTATION ? defaultTwist : defaultTwist_SwingTwist;
        }
        /// <summary>
        /// Caches the twist of defaultRot itself, with offset 0, in both forms. Every setter that
        /// changes a frame or the default rotation calls this.
        /// </summary>
        private void ImplementSwing2LimitsAroundDefaultRotation(Quaternion defaultRot)
        {
            defaultTwist = MapAngleToMinusPIPlusPI(defaultRot, 0, JointLimitsType.OLD_IMPLEMENTATION);
            defaultTwist_SwingTwist = MapAngleToMinusPIPlusPI(defaultRot, 0, JointLimitsType.SWING_TWIST);
        }

        public Quaternion DefaultRotation
        {
            get
            {
                return defaultRotation;
            }
            set
            {
                defaultRotation = value;
                ImplementSwing2LimitsAroundDefaultRotation(defaultRotation);
            }
        }
        /// <summary>
        /// Stores symmetric OLD_IMPLEMENTATION sizes, one value per axis meaning plus or minus that
        /// size. The 180 defaults count as no limit in the Has*Limits checks, and limitValuesST is
        /// left untouched.
        /// </summary>
        public virtual void SetLimitValues(float swing1SizeInDegrees = 180.0f, float swing2SizeInDegrees = 180.0f, float twistSizeInDegrees = 180.0f)
        {
            limitValues.swing1Size = swing1SizeInDegrees;
            limitValues.swing2Size = swing2SizeInDegrees;
            limitValues.twistSize = twistSizeInDegrees;

            limitValues.swing1SizeInRadians = MathUtil.DegreesToRadians(swing1SizeInDegrees);
            limitValues.swing1SizeInRadiansSin = (float)Math.Sin(limitValues.swing1SizeInRadians);
            limitValues.swing2SizeInRadians = MathUtil.DegreesToRadians(swing2SizeInDegrees);
            limitValues.Swing2Sine = (float)Math.Sin(limitValues.swing2SizeInRadians);
            limitValues.TwistSizeInRadians = MathUtil.DegreesToRadians(twistSizeInDegrees);
        }
        /// <summary>
        /// Stores SWING_TWIST upper and lower bounds separately, as given, and converts each to
        /// radians.
        /// </summary>
        public virtual void SetLimitValuesSwingTwist(float swing1SizeInDegrees, float swing2SizeInDegrees, float twistSizeInDegrees, float swing1SizeMinInDegrees, float swing2SizeMinInDegrees, float twistSizeMinInDegrees, float limitWeight = 1.0f)
        {
            limitValuesST.LimitWeight = limitWeight;

            limitValuesST.Swing1SizeInDegrees = swing1SizeInDegrees;
            limitValuesST.swing2Size = swing2SizeInDegrees;
            limitValuesST.TwistSizeInDegrees = twistSizeInDegrees;
            limitValuesST.swing1SizeInRadians = MathUtil.DegreesToRadians(swing1SizeInDegrees);
            limitValuesST.swing2SizeInRadians = MathUtil.DegreesToRadians(swing2SizeInDegrees);
            limitValuesST.TwistSizeInRadians = MathUtil.DegreesToRadians(twistSizeInDegrees);

            limitValuesST.Swing1SizeMinInDegrees = swing1SizeMinInDegrees;
            limitValuesST.swing2SizeMin = swing2SizeMinInDegrees;
            limitValuesST.twistSizeMin = twistSizeMinInDegrees;
            limitValuesST.Swing1SizeMinInRadians2 = MathUtil.DegreesToRadians(swing1SizeMinInDegrees);
            limitValuesST.Swing2SizeMinInRadians2 = MathUtil.DegreesToRadians(swing2SizeMinInDegrees);
            limitValuesST.twistSizeMinInRadians = MathUtil.DegreesToRadians(twistSizeMinInDegrees);
        }

        #region Get Limit Sizes.
        /// <summary>
        /// These getters pick the form on each call. For OLD_IMPLEMENTATION the minimum is the
        /// negated size; for example, twistSize 40 gives -40.
        /// </summary>
        public float GetTwistSizeInDegrees(JointLimitsType limitsType) { return limitsType == JointLimitsType.OLD_IMPLEMENTATION ? limitValues.twistSize : limitValuesST.TwistSizeInDegrees; }
        public float GetSwing1SizeInDegrees(JointLimitsType limitsType) { return limitsType == JointLimitsType.OLD_IMPLEMENTATION ? limitValues.swing1Size : limitValuesST.Swing1SizeInDegrees; }
        public float GetSwing2SizeInDegrees(JointLimitsType limitsType) { return limitsType == JointLimitsType.OLD_IMPLEMENTATION ? limitValues.swing2Size : limitValuesST.swing2Size; }

        public float GetTwistSizeMinInDegrees(JointLimitsType limitsType) { return limitsType == JointLimitsType.OLD_IMPLEMENTATION ? -limitValues.twistSize : limitValuesST.twistSizeMin; }
        public float GetSwing1SizeMinInDegrees(JointLimitsType limitsType) { return limitsType == JointLimitsType.OLD_IMPLEMENTATION ? -limitValues.swing1Size : limitValuesST.Swing1SizeMinInDegrees; }
        public float GetSwing2SizeMinInDegrees(JointLimitsType limitsType) { return limitsType == JointLimitsType.OLD_IMPLEMENTATION ? -limitValues.swing2Size : limitValuesST.swing2SizeMin; }

        /// <summary>
        /// These radian properties always read the SWING_TWIST values, whatever form a caller
        /// otherwise uses.
        /// </summary>
        public float Swing1SizeInRadians
        {
            get
            {
                return limitValuesST.swing1SizeInRadians;
            }
        }

        public float Swing2SizeInRadians
        {
            get
            {
                return limitValuesST.swing2SizeInRadians;
            }
        }
        /// <summary>
        /// A swing-twist axis counts as limited when its max is below 180 or its min is above -180.
        /// OLD_IMPLEMENTATION checks only the size against 180.
        /// </summary>
        public bool HasSwing1Limits(JointLimitsType limitsType) { return limitsType == JointLimitsType.SWING_TWIST ? limitValuesST.Swing1SizeInDegrees < 180.0 || limitValuesST.Swing1SizeMinInDegrees > -180.0 : limitValues.swing1Size < 180.0; }
        public bool HasSwing2Limits(JointLimitsType limitsType) { return limitsType == JointLimitsType.SWING_TWIST ? limitValuesST.swing2Size < 180.0 || limitValuesST.swing2SizeMin > -180.0 : limitValues.swing2Size < 180.0; }
        public bool HasSwingLimits(JointLimitsType limitsType) { return HasSwing1Limits(limitsType) || HasSwing2Limits(limitsType); }
        public bool HasSwingOrTwistLimits(JointLimitsType limitsType) { return HasSwingLimits(limitsType) || HasTwistLimits(limitsType); }
        public bool HasTwistLimits(JointLimitsType limitsType) { return limitsType == JointLimitsType.SWING_TWIST ? limitValuesST.TwistSizeInDegrees < 180.0 || limitValuesST.twistSizeMin > -180.0 : limitValues.twistSize < 180.0; }

        /// <summary>
        /// The parameterless overloads report a limit if either form has one.
        /// </summary>
        public bool HasSwingLimits() { return HasSwingLimits(JointLimitsType.OLD_IMPLEMENTATION) || HasSwingLimits(JointLimitsType.SWING_TWIST); }
        public bool HasTwistLimits() { return HasTwistLimits(JointLimitsType.OLD_IMPLEMENTATION) || HasTwistLimits(JointLimitsType.SWING_TWIST); }

        #endregion

        public float Swing1SizeMinInRadians
        {
            get
            {
                return limitValuesST.Swing1SizeMinInRadians2;
            }
        }

        public float Swing2SizeMinInRadians
        {
            get
            {
                return limitValuesST.Swing2SizeMinInRadians2;
            }
        }
        public Matrix3x3 FromSwingTwistSpace { get { return fromSwingTwistSpace; } }
        public Matrix3x3 ToSwingTwistSpace { get { return toSwingTwistSpace; } }

        #endregion

        #region Miscellaneous


        public override string ToString()
        {
            // Shows Orientation as EulerAngles123 only; limit sizes and bone direction are not
            // included.
            return "Orientation: " + new evveTix.EulerAngles.EulerAngles123(this.Orientation).ToString();
        }

        /// <summary>
        /// Cost for an asymmetric range from minAngle to maxAngle. The midpoint decides which bound
        /// the angle is compared with.
        /// </summary>
        protected double GetCostOfRotation(double angle, double minAngle, double maxAngle)
        {
            // Rotation range restriction. Type-1.
            if (angle >= (maxAngle + minAngle) / 2)
            {
                // Inside the range the cost stays 0 until the angle is within a twentieth of the
                // range width of maxAngle, then rises linearly to 1 at maxAngle. Past it, the cost
                // is |angle/maxAngle|. Example with min -1 and max 1: 0.9 gives 0, 0.95 gives 0.5,
                // and 1.5 gives 1.5.
                double delta = angle - maxAngle;
                if (delta <= 0)
                {
                    return Math.Max(0.0, 1 + 20 * delta / (maxAngle - minAngle));
                }
                else
                    return Math.Abs(angle / maxAngle);
            }
            else
            {
                // Mirror of the upper case. With min -1 and max 1, angle -0.95 gives 1 - 20*0.05/2
                // = 0.5, and -1.5 gives |-1.5/-1| = 1.5.
                double delta = angle - minAngle;
                if (delta >= 0)
                {
                    return Math.Max(0.0, 1 - 20 * delta / (maxAngle - minAngle));
                }
                else
                    return Math.Abs(angle / minAngle);
            }
        }
        /// <summary>
        /// Symmetric variant where the ramp width is a fixed 0.1 in angle units, not a fraction of
        /// the range. With maxAngle 1, |angle| 0.8 gives 0, 0.95 gives 0.5, and 1.2 gives 1.2.
        /// </summary>
        protected double GetCostOfRotation(double angle, double maxAngle)
        {
            double abs = Math.Abs(angle);
            double delta = abs - maxAngle;
            if (delta > 0)
                return abs / maxAngle;
            else
                return Math.Max(0.0, 1 + 10 * delta);
        }

        /// <summary>
        /// Keeps the result strictly inside the bounds, by AngleEpsilonInRadians (about 0.001745)
        /// on each side; with range -1 to 1, an input of 2 becomes 0.998255. Min is applied first,
        /// so a range narrower than twice the epsilon always yields minAngle plus the epsilon.
        /// </summary>
        protected float ClampRadians(float angleInRadians, float minAngle, float maxAngle)
        {
            return Math.Max(Math.Min(angleInRadians, maxAngle - AngleEpsilonInRadians), minAngle + AngleEpsilonInRadians);
        }
        /// <summary>
        /// Symmetric form of the same clamp, over -max to max.
        /// </summary>
        protected float ClampRadians(float value, float max)
        {
            return Math.Max(Math.Min(value, max - AngleEpsilonInRadians), -max + AngleEpsilonInRadians);
        }
        #endregion

        /// <summary>
        /// Splits a local rotation into two swing components and a twist, all in radians.
        /// </summary>
        public SwingTwist GetSwingTwist(Quaternion localRotation, JointLimitsType limitsType)
        {
            if (limitsType == JointLimitsType.SWING_TWIST)
            {
                Quaternion rot = localRotation;
                // Only the vector part is moved into swing-twist space. W is kept, which expresses
                // the same rotation about the permuted axis.
                var axisTransformed = Vector3.Transform(new Vector3(localRotation.X, localRotation.Y, localRotation.Z), toSwingTwistSpace);
                rot.X = axisTransformed.X;
                rot.Y = axisTransformed.Y;
                rot.Z = axisTransformed.Z;
                // Twist is the rotation about X. When X and W are both near zero, the rotation is
                // a half-turn swing and the twist is taken as 0.
                double twistAngle = Math.Abs(rot.X) < EPSILON && Math.Abs(rot.W) < EPSILON ? 0.0 : 2.0 * Math.Atan2(rot.X, rot.W);
                double halfTwistAngle = twistAngle / 2.0;
                // swing is half the swing angle: the YZ part of the quaternion has length sin of
                // it, and the XW part has length cos of it.
                double swing = Math.Atan2(Math.Sqrt(rot.Z*rot.Z + rot.Y*rot.Y), Math.Sqrt(rot.X*rot.X + rot.W*rot.W));
                // The scale turns the de-twisted YZ components into a vector whose length is the
                // full swing angle. Near zero, swing/sin(swing) tends to 1, which gives a scale of
                // 2.
                double scale = 2.0 * (Math.Abs(swing) < EPSILON ? 1.0 : swing / Math.Sin(swing));
                double cos = Math.Cos(halfTwistAngle);
                double sin = Math.Sin(halfTwistAngle);
                // Rotating (Y, Z) by half the twist removes the twist from the swing part.
                // Example: a 90 degree turn about Y gives q = (0, 0.7071, 0, 0.7071), twist 0,
                // swing pi/4, scale 2.2214, swingy 0 and swingx 1.5708.
                double swingy = scale * (rot.Y * sin + rot.Z * cos);
                double swingx = scale * (rot.Y * cos - rot.Z * sin);

                // Argument order matters here: swingy is passed before swingx.
                return new SwingTwist((float)swingy, (float)swingx, (float)twistAngle);
            }
            else
            {
                // OLD_IMPLEMENTATION builds the swing from FromFb and replaces the twist with
                // GetTwist, so the twist is measured against the OLD default twist.
                var rot2 = FromFb(localRotation);
                return new SwingTwist(rot2) { Twist = GetTwist(localRotation, limitsType) };
            }
        }
        public Quaternion ToQuaternion(SwingTwist swingTwist)
        {
            // Inverse of the SWING_TWIST path: the quaternion built in swing-twist space has its
            // axis mapped back with fromSwingTwistSpace, and its angle is kept.
            var q1 = swingTwist.ToQuaternion();
            var q2 = Quaternion.RotationAxis(Vector3.Transform(q1.Axis, fromSwingTwistSpace), q1.Angle);
            q2.Normalize();
            return q2;
        }
        private Quaternion FromFb(Quaternion a)
        {
            // Uses the same rotated bone direction as GetSwing, and returns the
            // RotationMath.GetRotationBetween rotation from UnitX to it.
            var mod = Vector3.Transform(boneDirection, orientationInverse * a);

            return RotationMath.GetRotationBetween(Vector3.UnitX, mod);
        }

        /// <summary>
        /// Get a twist angle (i.e. rotation around bone's long axis) in radians.
        /// </summary>
        public float GetTwist(Quaternion localRotation, JointLimitsType limitsType)
        {
            // Subtracts the cached default twist, so the default rotation itself reads as twist 0.
            return MapAngleToMinusPIPlusPI(localRotation, GetDefaultTwist(limitsType), limitsType);
        }
        public float GetSwing(Quaternion localRotation)
        {
            // Swing is the angle between UnitX and the bone direction after the local rotation
            // composed with the inverse limit orientation.
            Vector3 rotatedBoneDirection = Vector3.Transform(boneDirection, orientationInverse * localRotation);
            return RotationMath.GetAngleBetween(Vector3.UnitX, rotatedBoneDirection);
        }

        /// <summary>
        /// Mathematical helper function.
        /// </summary>
        private float MapAngleToMinusPIPlusPI(Quaternion a, float c, JointLimitsType limitsType)
        {
            float angle;
            // SWING_TWIST takes the twist from GetSwingTwist, which depends on the
            // toSwingTwistSpace set by BoneDirection.
            if (limitsType == JointLimitsType.SWING_TWIST)
            {
                var angleTwist = GetSwingTwist(a, limitsType);
                angle = angleTwist.Twist;
            }
            else
            {
                // The swing that carries limitDirection onto the rotated bone also carries
                // limitDirectionY, which gives a reference axis with no twist. That axis and the
                // rotated boneDirectionY go to the helper, with the rotated bone direction as
                // third argument. Here a is applied directly, without orientationInverse.
                Vector3 rotatedBoneDirection = Vector3.Transform(boneDirection, a);
                rotatedBoneDirection.Normalize();
                Quaternion rotation = RotationMath.GetRotationBetween(limitDirection, rotatedBoneDirection);
                Vector3 rotatedLimitDirection = Vector3.Transform(limitDirectionY, rotation);
                rotatedLimitDirection.Normalize();
                Vector3 tmp = Vector3.Transform(boneDirectionY, a);
                tmp.Normalize();
                angle = (float)RotationMath.GetAngleBetweenComplementaryVectorsInRadians(rotatedLimitDirection, tmp, rotatedBoneDirection);
            }

            // Offsets by c; for example, angle 0.5 with c 0.2 gives 0.3.
            return angle - c;
        }
    
    }
}
