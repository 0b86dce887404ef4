using System;
using SharpDX;


namespace evveTix.CharacterAnimation
{
	/// <summary>
	/// Angles in radians about a bone that lies along its local X axis.
	/// </summary>
	public struct SwingTwist
	{
		public float Swing;		// Max of the two
		public float Swing1;	// In the Z direction
		public float Swing2;	// In the Y direction
		public float Twist;		// Rotation along X axis of bone

		const float EPSILON = 0.00008f;

		public SwingTwist(float swing1, float swing2, float twist)
		{
			this.Swing = System.Math.Max(swing1, swing2);
			this.Swing1 = swing1;
			this.Swing2 = swing2;
			this.Twist = twist;
		}

		public SwingTwist(Quaternion q)
		{
			// Bone is long in the X axis
			// Move that axis with the quat and see where it ends
			Vector3 dest = Vector3.Transform(Vector3.UnitX, q);

			// What tilt would be needed to get it there?
			this.Swing2 = (float)System.Math.Atan2(dest.Y, dest.X);
			// Atan2 with dest.X as the second argument gives each tilt in the range -pi to pi, so
			// a bone turned more than 90 degrees still gets the right quadrant.
			this.Swing1 = (float)System.Math.Atan2(dest.Z, dest.X);

			this.Swing = VectorAngles.AngleBetween(Vector3.UnitX, dest);

			// Now compute the twist on the perpendicular plane
			Quaternion qPerp = VectorAngles.RotationBetweenVectors(Vector3.UnitX, dest);
			Quaternion qTwist = q * Quaternion.Invert(qPerp);
			qTwist.Normalize();

			// W goes from 1 to -1 as the angle grows, so Acos gives a twist angle from 0 to 2*pi;
			// the sign is set below.
			this.Twist = 2.0f * (float)System.Math.Acos(qTwist.W);

			if(this.Twist > 0)
			{
				// Sanity check - make sure it's not the inverse vector
				Vector3 twistVector = new Vector3(qTwist.X, qTwist.Y, qTwist.Z);
				float len = twistVector.Length();

				if(len > VectorAngles.Epsilon)
				{
					twistVector.Normalize();

					// Two unit vectors more than a distance of 1 apart point in roughly opposite
					// directions, so the twist axis lies along -dest and the angle is negated to
					// match.
					if((twistVector - dest).Length() > 1)
					{
						twistVector = -twistVector;
						this.Twist = -this.Twist;
					}
				}
			}
		}

		public Quaternion ToQuaternion()
		{
			// Find the axis and angle for the swing
			Vector3 swingAxis = new Vector3(0, this.Swing2, this.Swing1);

			float swingLength = swingAxis.Length();
			float swingAngle = swingLength / 2;

			float sin;
			// Sin(x)/x tends to 1 as x goes to 0; using 1 below EPSILON avoids dividing by nearly
			// zero.
			if(swingAngle < EPSILON)
				sin = 1;
			else
				sin = (float)System.Math.Sin(swingAngle) / swingAngle;

			Quaternion swingQuat = new Quaternion(0.5f * sin * swingAxis, (Single)System.Math.Cos(swingAngle));
			swingQuat.Normalize();

			// Transform the axis in the twist direction so we can perform this rotation on the result
			Vector3 dest = Vector3.Transform(Vector3.UnitX, swingQuat);
			dest.Normalize();

			Quaternion qTwist = Quaternion.RotationAxis(dest, this.Twist);
			qTwist.Normalize();

			Quaternion final = qTwist * swingQuat;
			final.Normalize();

			return final;
		}

		public void NormalizeTwist()
		{
			// Brings the twist back into the range -pi to pi with one wrap: for example, 1.5*pi
			// becomes -0.5*pi. Values beyond 3*pi stay out of range.
			if(System.Math.Abs(this.Twist) > System.Math.PI)
			{
				this.Twist -= ((float)System.Math.Sign(this.Twist) * 2 * (float)System.Math.PI);
			}
		}

		public override string ToString()
		{
			return string.Format("Swing={0:F2},{1:F2},{2:F2},Twist={3:F2}",
				MathUtil.RadiansToDegrees(this.Swing), MathUtil.RadiansToDegrees(this.Swing1),
				MathUtil.RadiansToDegrees(this.Swing2), MathUtil.RadiansToDegrees(this.Twist));
		}
	}
}
