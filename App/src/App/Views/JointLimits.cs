/*
 * Holds a joint's rotation limits in two parallel models chosen by JointLimitsType: symmetric
 * ellipse half-angles in EllipseData for OLD_IMPLEMENTATION, and separate min/max ranges per axis
 * in LimitData for SWING_TWIST. SetAxisRotation, SetDir and SetOrientation build the joint frame
 * (twist axes, direction, and a signed-permutation mapping), and each of them recomputes the
 * reference twist of the current orientation. GetTwistAngle subtracts that reference from later
 * readings, so twist is reported relative to the rest orientation. GetSwingAndTwist splits a
 * rotation into swing and twist, and the protected cost and clamp helpers score or bound single
 * angles for subclasses implementing the abstract members.
 */
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX;
using System;
using System.Linq;
using System.Text;

namespace App.Views
{
    public abstract class JointLimits
    {
        public abstract double ComputeAxisCost(SharpDX.Quaternion q, JointLimitsType type);
        public abstract SharpDX.Quaternion ConstrainRotation(SharpDX.Quaternion q, JointLimitsType type);
        public abstract SharpDX.Vector3 GetEllipsePoint(float percent);

		/// <summary>
		/// Raw twist of the rest orientation, one value per model, measured with a zero base by
		/// UpdateReferenceTwist.
		/// </summary>
		private float referenceTwistOld;
		private float referenceTwistSwingTwist;

		protected EllipseData EllipseParameters;
		protected LimitData LimitParameters;

		/// <summary>
		/// Both matrices are set only in SetDir and stay all-zero until it runs, so the swing-twist
		/// path of GetSwingAndTwist needs SetDir first.
		/// </summary>
		protected SharpDX.Matrix3x3 inverseMapping;
		protected SharpDX.Matrix3x3 mapping;

		protected SharpDX.Vector3 axis = SharpDX.Vector3.UnitX;
		protected SharpDX.Vector3 secondaryAxis = SharpDX.Vector3.UnitY;

		protected SharpDX.Quaternion axisRotation = SharpDX.Quaternion.Identity;
		protected SharpDX.Quaternion inverseAxisRotation = SharpDX.Quaternion.Identity;
		protected SharpDX.Quaternion directionRotation = SharpDX.Quaternion.Identity;

		protected SharpDX.Vector3 direction = SharpDX.Vector3.UnitX;
		protected SharpDX.Vector3 directionSecondary = SharpDX.Vector3.UnitY;

		protected SharpDX.Quaternion orientation = SharpDX.Quaternion.Identity;

		public struct BoneRecord
		{
			public SharpDX.Vector3 Axis;
			public SharpDX.Vector3 OtherAxis;
			public SharpDX.Vector3 TwistAxis;
			public SharpDX.Vector3 OtherTwistAxis;
			public float ReferenceConeAngle;
		}

		/// <summary>
		/// Degrees are kept beside cached radians and sines; set them through SetLimits so the
		/// cached values stay in step.
		/// </summary>
		protected struct EllipseData
		{
			public float Angle1;
			public float Angle1Rad;
			public float Angle1Sin;
			public float Angle2;
			public float Angle2Rad;
			public float Angle2Sin;
			public float Angle3;
			public float Angle3Rad;
		}

		public struct LimitData
		{
			public float Weight;

			public float Max1;
			public float Max1Rad;

			public float Max2;
			public float Max2Rad;

			public float Max3;
			public float Max3Rad;

			public float Min1;
			public float Min1Rad;

			public float Min2;
			public float Min2Rad;

			public float Min3;
			public float Min3Rad;
		}

		public enum JointLimitsType
		{
			OLD_IMPLEMENTATION = 0,
			SWING_TWIST = 1,
		}

		/// <summary>
		/// 180 on every axis reads as unlimited, because the IsLimited checks use strict
		/// comparisons against ±180.
		/// </summary>
		public JointLimits()
		{
			SetLimits(180, 180, 180);
			TwistLimits(180, 180, 180, -180, -180, -180, 1);
		}

		/// <summary>
		/// ClampAngle keeps results this margin inside each limit; being radians, it expects radian
		/// inputs.
		/// </summary>
		public static readonly float AngleMin = SharpDX.MathUtil.DegreesToRadians(0.1f);

		public SharpDX.Vector3 GetAxis() => axis;
		public SharpDX.Quaternion GetAxisRotation() => axisRotation;

		/// <summary>
		/// Caches the inverse and the frame's X and Y axes; the old twist model reads axis and
		/// secondaryAxis, so the reference twist is refreshed here.
		/// </summary>
		public void SetAxisRotation(SharpDX.Quaternion rot)
		{
			axisRotation = rot;
			axisRotation.Normalize();

			inverseAxisRotation = SharpDX.Quaternion.Invert(axisRotation);
			inverseAxisRotation.Normalize();

			axis = SharpDX.Vector3.Transform(SharpDX.Vector3.UnitX, axisRotation);
			axis.Normalize();

			secondaryAxis = SharpDX.Vector3.Transform(SharpDX.Vector3.UnitY, axisRotation);
			secondaryAxis.Normalize();

			UpdateReferenceTwist(orientation);
		}

		public SharpDX.Quaternion GetDirRot() => directionRotation;

		/// <summary>
		/// The joint frame's Y axis carried onto the direction; the side axis of a hinge.
		/// </summary>
		public SharpDX.Vector3 GetSideAxis() => directionSecondary;
		public SharpDX.Vector3 GetDir() => direction;

		public void SetDir(SharpDX.Vector3 newDirection)
		{
			direction = newDirection;
			direction.Normalize();

			// directionRotation carries UnitX onto the direction, and directionSecondary is UnitY
			// carried the same way.
			directionRotation = VectorAngles.RotationBetweenVectors(SharpDX.Vector3.UnitX, direction);
			directionRotation.Normalize();

			directionSecondary = SharpDX.Vector3.Transform(SharpDX.Vector3.UnitY, directionRotation);
			directionSecondary.Normalize();

			// The mapping is a signed permutation that brings the direction onto the local X axis.
			// Branches are tested in order, so a mostly-X direction wins even when Y or Z is also
			// large. The thresholds differ (0.05 for X and Y, 0.1 for Z).
			mapping = SharpDX.Matrix3x3.Zero;
			if (direction.X > 0.05f)
			{
				mapping = SharpDX.Matrix3x3.Identity;
			}
			else if (direction.X < -0.05f)
			{
				mapping = SharpDX.Matrix3x3.Identity;

				mapping.M11 = -1;
				mapping.M33 = -1;
			}
			else if (direction.Y > 0.05)
			{
				// Worked case: with SharpDX's row-vector transform, (0,1,0) gives X = Y·M21 = 1,
				// so the direction lands on +X.
				mapping.M13 = 1;
				mapping.M21 = 1;
				mapping.M32 = 1;
			}
			else if (direction.Y < -0.05f)
			{
				// A negative-Y direction with Z of at least 0.1 reuses the permutation of the +Z
				// branch below.
				if (direction.Z < 0.1f)
				{
					mapping.M13 = -1;
					mapping.M21 = -1;
					mapping.M32 = 1;
				}
				else
				{
					mapping.M13 = -1;
					mapping.M22 = 1;
					mapping.M31 = 1;
				}
			}
			else if (direction.Z > 0.1f)
			{
				mapping.M13 = -1;
				mapping.M22 = 1;
				mapping.M31 = 1;
			}
			else
			{
				// Near-zero X and Y leave a direction along -Z.
				mapping.M13 = 1;
				mapping.M22 = 1;
				mapping.M31 = -1;
			}

			// A signed permutation is orthogonal, so its transpose is its inverse and maps the
			// local frame back.
			inverseMapping = mapping;
			inverseMapping.Transpose();

			// The swing-twist reference twist reads the mapping, so it is taken after the mapping.
			UpdateReferenceTwist(orientation);
		}

		/// <summary>
		/// ReferenceConeAngle receives the old-model reference twist only, never the swing-twist
		/// one.
		/// </summary>
		public void GetCurrentDump(ref BoneRecord dump)
		{
			dump.Axis = direction;
			dump.OtherAxis = directionSecondary;

			dump.TwistAxis = axis;
			dump.OtherTwistAxis = secondaryAxis;

			dump.ReferenceConeAngle = referenceTwistOld;
		}

		protected float GetDefaultLimitAngle(JointLimitsType type) => type == JointLimitsType.SWING_TWIST ? referenceTwistSwingTwist : referenceTwistOld;

		/// <summary>
		/// A zero base gives the raw twist, which later readings subtract.
		/// </summary>
		private void UpdateReferenceTwist(SharpDX.Quaternion rotation)
		{
			referenceTwistOld = GetTwistAngle(rotation, 0f, JointLimitsType.OLD_IMPLEMENTATION);
			referenceTwistSwingTwist = GetTwistAngle(rotation, 0f, JointLimitsType.SWING_TWIST);
		}

		public SharpDX.Quaternion GetOrientation() => orientation;

		public void SetOrientation(SharpDX.Quaternion newOrientation)
		{
			orientation = newOrientation;
			UpdateReferenceTwist(orientation);
		}

		public LimitData GetTwistLimits() => LimitParameters;

		/// <summary>
		/// Angle3 gets no cached sine; only the first two angles carry one.
		/// </summary>
		public virtual void SetLimits(float angle1, float angle2, float angle3)
		{
			EllipseParameters.Angle1 = angle1;
			EllipseParameters.Angle2 = angle2;
			EllipseParameters.Angle3 = angle3;

			EllipseParameters.Angle1Rad = SharpDX.MathUtil.DegreesToRadians(angle1);
			EllipseParameters.Angle1Sin = (float)Math.Sin(EllipseParameters.Angle1Rad);

			EllipseParameters.Angle2Rad = SharpDX.MathUtil.DegreesToRadians(angle2);
			EllipseParameters.Angle2Sin = (float)Math.Sin(EllipseParameters.Angle2Rad);

			EllipseParameters.Angle3Rad = SharpDX.MathUtil.DegreesToRadians(angle3);
		}

		/// <summary>
		/// Weight is stored here and read back only through GetTwistLimits.
		/// </summary>
		public virtual void TwistLimits(float max1, float max2, float max3, float min1, float min2, float min3, float weight)
		{
			LimitParameters.Weight = weight;

			LimitParameters.Max1 = max1;
			LimitParameters.Max2 = max2;
			LimitParameters.Max3 = max3;

			LimitParameters.Max1Rad = MathUtil.DegreesToRadians(max1);
			LimitParameters.Max2Rad = MathUtil.DegreesToRadians(max2);
			LimitParameters.Max3Rad = MathUtil.DegreesToRadians(max3);

			LimitParameters.Min1 = min1;
			LimitParameters.Min2 = min2;
			LimitParameters.Min3 = min3;

			LimitParameters.Min1Rad = MathUtil.DegreesToRadians(min1);
			LimitParameters.Min2Rad = MathUtil.DegreesToRadians(min2);
			LimitParameters.Min3Rad = MathUtil.DegreesToRadians(min3);
		}

		/// <summary>
		/// The old model is symmetric, so each lower limit is the negated ellipse angle.
		/// </summary>
		public float GetUpperLimit3(JointLimitsType type) => type == JointLimitsType.OLD_IMPLEMENTATION ? EllipseParameters.Angle3 : LimitParameters.Max3;

		public float GetUpperLimit1(JointLimitsType type) => type == JointLimitsType.OLD_IMPLEMENTATION ? EllipseParameters.Angle1 : LimitParameters.Max1;

		public float GetUpperLimit2(JointLimitsType type) => type == JointLimitsType.OLD_IMPLEMENTATION ? EllipseParameters.Angle2 : LimitParameters.Max2;

		public float GetLowerLimit3(JointLimitsType type) => type == JointLimitsType.OLD_IMPLEMENTATION ? -EllipseParameters.Angle3 : LimitParameters.Min3;

		public float GetLowerLimit1(JointLimitsType type) => type == JointLimitsType.OLD_IMPLEMENTATION ? -EllipseParameters.Angle1 : LimitParameters.Min1;

		public float GetLowerLimit2(JointLimitsType type) => type == JointLimitsType.OLD_IMPLEMENTATION ? -EllipseParameters.Angle2 : LimitParameters.Min2;

		public float GetUpperLimit1Rad() => LimitParameters.Max1Rad;
		public float GetUpperLimit2Rad() => LimitParameters.Max2Rad;

		/// <summary>
		/// In the swing-twist model, a tighter bound on either side counts as limited.
		/// </summary>
		public bool IsLimited1(JointLimitsType type)
		{
			if (type == JointLimitsType.SWING_TWIST)
			{
				return LimitParameters.Max1 < 180 || LimitParameters.Min1 > -180;
			}

			return EllipseParameters.Angle1 < 180;
		}

		public bool IsLimited2(JointLimitsType type)
		{
			if (type == JointLimitsType.SWING_TWIST)
			{
				return LimitParameters.Max2 < 180 || LimitParameters.Min2 > -180;
			}

			return EllipseParameters.Angle2 < 180;
		}

		public bool IsSwingLimited(JointLimitsType type) => IsLimited1(type) || IsLimited2(type);

		public bool IsLimited(JointLimitsType type) => IsSwingLimited(type) || IsLimited3(type);

		public bool IsLimited3(JointLimitsType type)
		{
			if (type == JointLimitsType.SWING_TWIST)
			{
				return LimitParameters.Max3 < 180 || LimitParameters.Min3 > -180;
			}

			return EllipseParameters.Angle3 < 180;
		}

		/// <summary>
		/// These overloads report a limit if either model has one.
		/// </summary>
		public bool IsSwingLimited() => IsSwingLimited(JointLimitsType.OLD_IMPLEMENTATION) || IsSwingLimited(JointLimitsType.SWING_TWIST);

		public bool IsLimited3() => IsLimited3(JointLimitsType.OLD_IMPLEMENTATION) || IsLimited3(JointLimitsType.SWING_TWIST);

		public float GetLowerLimit1Rad() => LimitParameters.Min1Rad;
		public float GetLowerLimit2Rad() => LimitParameters.Min2Rad;

		/// <summary>
		/// GetCNCG returns the inverse mapping and GetCNCGG the forward mapping.
		/// </summary>
		public SharpDX.Matrix3x3 GetCNCG() => inverseMapping;
		public SharpDX.Matrix3x3 GetCNCGG() => mapping;

		public override string ToString()
		{
			// Prefix text followed by the Euler angles of the axis rotation.
			return ResourceStrings4.GetString(-194540851) + new EulerAngles123(GetAxisRotation()).ToString();
		}

		/// <summary>
		/// The midpoint of the range picks which limit is near. Past it, the cost is |angle/limit|.
		/// Inside, it climbs linearly from 0 to 1 over the last twentieth of the range. Example:
		/// lower -30, upper 60 gives midpoint 15. An angle of 57 costs 1 - 20·3/90 ≈ 0.33, an angle
		/// of 55.5 or less costs 0, and an angle of 70 costs 70/60 ≈ 1.17.
		/// </summary>
		protected double ComputeAxisCost(double angle, double lowerLimit, double upperLimit)
		{
			if (angle >= (upperLimit + lowerLimit) / 2)
			{
				double overUpper = angle - upperLimit;
				if (overUpper > 0)
				{
					return Math.Abs(angle / upperLimit);
				}

				return Math.Max(0, 1 + 20 * overUpper / (upperLimit - lowerLimit));
			}

			double overLower = angle - lowerLimit;
			if (overLower < 0)
			{
				return Math.Abs(angle / lowerLimit);
			}

			return Math.Max(0, 1 - 20 * overLower / (upperLimit - lowerLimit));
		}

		/// <summary>
		/// The symmetric form: inside, the cost rises by 10 per unit of angle and is 0 until within
		/// 0.1 of the limit. Example: limit 1, angle 0.95 gives 1 - 0.5 = 0.5; angle 1.2 gives 1.2.
		/// </summary>
		protected double ComputeAxisCost(double angle, double limit)
		{
			var absAngle = Math.Abs(angle);

			var excess = absAngle - limit;

			if (excess > 0)
			{
				return absAngle / limit;
			}
			else
			{
				return Math.Max(0, 1 + 10 * (excess));
			}
		}

		/// <summary>
		/// Clamps a into [l+AngleMin, h-AngleMin]. The Max is applied last, so if h-l is under
		/// 2·AngleMin the lower bound wins.
		/// </summary>
		protected float ClampAngle(float a, float l, float h)
		{
			float lower = Math.Min(a, h - AngleMin);
			float higher = Math.Max(lower, l + AngleMin);

			return higher;
		}

		/// <summary>
		/// Symmetric form: bounds are -l+AngleMin and l-AngleMin.
		/// </summary>
		protected float ClampAngle(float a, float l)
		{
			float lower = Math.Min(a, l - AngleMin);
			float higher = Math.Max(lower, -l + AngleMin);

			return higher;
		}

		public SwingTwist GetSwingAndTwist(SharpDX.Quaternion q, JointLimitsType type)
		{
			if (type == JointLimitsType.SWING_TWIST)
			{
				// The vector part is permuted so the joint direction sits on X; the twist is then
				// the rotation about X, 2·atan2(x, w).
				SharpDX.Quaternion limited = q;

				SharpDX.Vector3 rotatedAxis = SharpDX.Vector3.Transform(new SharpDX.Vector3(q.X, q.Y, q.Z), mapping);

				limited.X = rotatedAxis.X;
				limited.Y = rotatedAxis.Y;
				limited.Z = rotatedAxis.Z;

				double measuredAngle;

				// When x and w are both near zero the rotation is a half-turn swing, so twist is
				// set to 0 rather than read from atan2.
				if (Math.Abs(limited.X) < 8e-05f && Math.Abs(limited.W) < 8e-05f)
				{
					measuredAngle = (0);
				}
				else
				{
					measuredAngle = 2 * Math.Atan2(limited.X, limited.W);
				}

				double halfTwist = measuredAngle / 2;

				// With a unit quaternion this is the half swing angle θ. The scale 2θ/sin θ (2
				// near zero) turns the Y/Z parts, which are rotated back by the half twist, into a
				// rotation vector whose length is the full swing. Example: a 90° swing has θ = 45°
				// and |(y,z)| = sin 45°, so the length is π/2.
				double swingAngle = Math.Atan2(Math.Sqrt(limited.Z * limited.Z + limited.Y * limited.Y), Math.Sqrt(limited.X * limited.X + limited.W * limited.W));
				double scale = 2 * (Math.Abs(swingAngle) < 0.000079999997979030009 ? 1 : swingAngle / Math.Sin(swingAngle));
				double num = Math.Cos(halfTwist);
				double num2 = Math.Sin(halfTwist);

				double x = scale * (limited.Y * num - limited.Z * num2);
				return new SwingTwist((float)(scale * (limited.Y * num2 + limited.Z * num)), (float)x, (float)measuredAngle);
			}

			// Old model: the swing is the shortest rotation taking UnitX to the direction carried
			// by inverseAxisRotation·q.
			var rotated = GetSwingRotation(q);
			return new SwingTwist(rotated)
			{
				Twist = GetTwistAngle(q, type)
			};
		}

		/// <summary>
		/// Rebuilds the quaternion from the swing-twist values and maps its axis back through
		/// inverseMapping, keeping the angle unchanged.
		/// </summary>
		public SharpDX.Quaternion GetExportedLimitedSwingTwistOrientation(SwingTwist swingTwist)
		{
			SharpDX.Quaternion lut = swingTwist.ToQuaternion();
			SharpDX.Quaternion result = SharpDX.Quaternion.RotationAxis(SharpDX.Vector3.Transform(lut.Axis, inverseMapping), lut.Angle);
			result.Normalize();
			return result;
		}

		private SharpDX.Quaternion GetSwingRotation(SharpDX.Quaternion q)
		{
			SharpDX.Vector3 rotatedDirection = SharpDX.Vector3.Transform(direction, inverseAxisRotation * q);

			return VectorAngles.RotationBetweenVectors(SharpDX.Vector3.UnitX, rotatedDirection);
		}

		public float GetTwistAngle(SharpDX.Quaternion q, JointLimitsType type)
		{
			return GetTwistAngle(q, GetDefaultLimitAngle(type), type);
		}

		/// <summary>
		/// Unsigned angle between UnitX and the same carried direction that GetSwingRotation aims
		/// at.
		/// </summary>
		public float GetExportedLimitedSwingTwistOrientationTwist(SharpDX.Quaternion q)
		{
			SharpDX.Vector3 rotatedDirection = SharpDX.Vector3.Transform(direction, inverseAxisRotation * q);

			return VectorAngles.AngleBetween(SharpDX.Vector3.UnitX, rotatedDirection);
		}

		/// <summary>
		/// Old model: ofDiff is the shortest rotation from the twist axis to where q sends the
		/// direction. Carrying secondaryAxis by ofDiff gives a side vector with no twist, and the
		/// signed angle about of between that vector and directionSecondary carried by q is the
		/// twist.
		/// </summary>
		private float GetTwistAngle(SharpDX.Quaternion q, float baseLimit, JointLimitsType type)
		{
			float measuredAngle;

			if (type == JointLimitsType.SWING_TWIST)
			{
				measuredAngle = GetSwingAndTwist(q, type).Twist;
			}
			else
			{
				SharpDX.Vector3 of = SharpDX.Vector3.Transform(direction, q);
				of.Normalize();

				SharpDX.Quaternion ofDiff = VectorAngles.RotationBetweenVectors(axis, of);
				SharpDX.Vector3 ofYp = SharpDX.Vector3.Transform(secondaryAxis, ofDiff);
				ofYp.Normalize();

				SharpDX.Vector3 currentTwistAx = SharpDX.Vector3.Transform(directionSecondary, q);
				currentTwistAx.Normalize();

				measuredAngle = VectorAngles.SignedAngleAroundAxis(ofYp, currentTwistAx, of);
			}

			return measuredAngle - baseLimit;
		}
	}
}
