/*
 * Adjusts a pose sequence so its first and last frames move toward each other. It measures the
 * change in translation and in each joint rotation between the end frames, and the mismatch
 * between end and start velocities. These are spread over all frames by smooth ramps and cubic
 * bumps. Translation offsets are added directly, while rotation offsets are rotation vectors
 * applied before each joint's rotation. Optional foot points get only the velocity correction. At
 * least two poses are required.
 */
using SharpDX;

internal static class PoseSmoothing
{
	private static Vector3 AngularVelocity(Quaternion current, Quaternion previous, float fInv)
	{
		// Relative rotation from previous to current, taken on the shorter arc, turned into a
		// scaled rotation vector and divided by fInv.
		Vector3 vector = QuaternionMath.ToScaledRotationVector(QuaternionMath.ToShortestQuaternion(current * QuaternionMath.InvertedCopy(previous)));
		return vector / fInv;
	}

	public static void SmoothPoses(evveTix.CharacterAnimation.Pose3D[] poses, Vector3[] footPoints, int jointsPerLimb, float deltaTime)
	{
		int num = poses.Length;
		Vector3[] array = new Vector3[num];
		// jointsPerLimb sets how many rotations are written back. It must not exceed the joint
		// count of poses[0].Rotations, which sizes the offsets.
		Quaternion[,] array2 = new Quaternion[num, jointsPerLimb];
		Vector3[] array3 = new Vector3[num];
		for (int i = 0; i < num; i++)
		{
			array3[i] = poses[i].Translation;
		}
		// Passed as fInv throughout; a deltaTime of 1/30 gives 30.
		float num2 = 1f / deltaTime;
		// Argument order: velocity-bump spans 0.2 and 0.2, blend 0.5, ramp spans 0.4 and 0.4, ramp
		// sharpness 16 and 16.
		ComputeCorrections(array, array2, array3, poses, 0.2f, 0.2f, 0.5f, 0.4f, 0.4f, 16f, 16f, num2);
		for (int j = 0; j < num; j++)
		{
			poses[j].Translation = array[j];
			for (int k = 0; k < jointsPerLimb; k++)
			{
				poses[j].Rotations[k] = array2[j, k];
			}
		}
		if (footPoints != null)
		{
			// footPoints needs at least poses.Length entries, and only that many are moved.
			SmoothFootPoints(footPoints, poses, 0.5f, 0.5f, 0.5f, num2);
		}
	}

	private static void ComputeCorrections(Vector3[] positionDelta, Quaternion[,] rotationDelta, Vector3[] positions, evveTix.CharacterAnimation.Pose3D[] poses, float velocitySpanHead, float velocitySpanTail, float blend, float spanHead, float spanTail, float sharpnessHead, float sharpnessTail, float fInv)
	{
		int jointCount = poses[0].Rotations.Length;
		Vector3[] positionChange = new Vector3[1];
		Vector3[] positionMismatch = new Vector3[1];
		Vector3[] rotationChange = new Vector3[jointCount];
		Vector3[] rotationMismatch = new Vector3[jointCount];
		ComputeEndpointDeltas(positionChange, positionMismatch, positions, spanHead, spanTail, sharpnessHead, sharpnessTail, blend, fInv);
		ComputeEndpointDeltas(rotationChange, rotationMismatch, poses, spanHead, spanTail, sharpnessHead, sharpnessTail, blend, fInv);
		Vector3[,] positionOffsets = new Vector3[poses.Length, 1];
		Vector3[,] rotationOffsets = new Vector3[poses.Length, jointCount];
		ComputeOffsets(positionOffsets, positionChange, positionMismatch, velocitySpanHead, velocitySpanTail, spanHead, spanTail, sharpnessHead, sharpnessTail, blend, fInv);
		ComputeOffsets(rotationOffsets, rotationChange, rotationMismatch, velocitySpanHead, velocitySpanTail, spanHead, spanTail, sharpnessHead, sharpnessTail, blend, fInv);
		ApplyPositionOffsets(positionDelta, positions, positionOffsets);
		ApplyRotationOffsets(rotationDelta, poses, rotationOffsets);
	}

	private static void ApplyPositionOffsets(Vector3[] positionDelta, Vector3[] positions, Vector3[,] averageDelta)
	{
		for (int i = 0; i < positionDelta.GetLength(0); i++)
		{
			positionDelta[i] = positions[i] + averageDelta[i, 0];
		}
	}

	private static void ApplyRotationOffsets(Quaternion[,] rotationDelta, evveTix.CharacterAnimation.Pose3D[] poses, Vector3[,] averageDelta)
	{
		int length = rotationDelta.GetLength(0);
		int length2 = rotationDelta.GetLength(1);
		for (int i = 0; i < length; i++)
		{
			for (int j = 0; j < length2; j++)
			{
				// Each offset rotation vector becomes a quaternion applied before the joint's
				// original rotation.
				Quaternion quaternion = QuaternionMath.ToHalfRotationQuaternion(averageDelta[i, j]);
				rotationDelta[i, j] = quaternion * poses[i].Rotations[j];
			}
		}
	}

	private static Vector3 VelocityBump(Vector3 target, float duration, float time, float epsilon)
	{
		float num = MathUtil2.Clamp(time / (duration + epsilon), 0f, 1f);
		Vector3 vector = target * duration;
		Vector3 left = -2f * vector;
		// Equals v·t(1−t)², which is zero at t = 0 and t = 1 and starts with slope v per unit t,
		// or target per unit time. At t = 0.5 it gives 0.125v. Epsilon keeps a zero duration from
		// dividing by zero.
		return vector * num * num * num + left * num * num + vector * num;
	}

	private static float SigmoidSlope(float x)
	{
		// This is the slope of SmoothStepFactor at x = 0, since the derivative of ln(1 +
		// e^(a−2ax))/a there is −2e^a/(1+e^a). For a = 16 it is close to −2.
		return -2f * MathUtil2.Exponential(x) / (1f + MathUtil2.Exponential(x));
	}

	private static Vector3 ScaleBySigmoid(Vector3 target, float span, float sharpness)
	{
		return target * (SigmoidSlope(sharpness) / span);
	}

	private static float SmoothStepFactor(float x, float amount)
	{
		// Softplus ramp falling from about 1 at x = 0 to about 0 at x = 1 and beyond; with amount
		// 16, x = 0.5 gives ln2/16 ≈ 0.043.
		return MathUtil2.NaturalLog(1f + MathUtil2.Exponential(amount - 2f * amount * x)) / amount;
	}

	private static Vector3 ScaleBySmoothStep(Vector3 target, float span, float sharpness, float time)
	{
		return target * SmoothStepFactor(time / span, sharpness);
	}

	private static void ComputeEndpointDeltas(Vector3[] change, Vector3[] mismatch, Vector3[] positions, float spanHead, float spanTail, float sharpnessHead, float sharpnessTail, float blend, float fInv)
	{
		change[0] = positions[positions.Length - 1] - positions[0];
		// Each side adds a ramp's starting slope, scaled by its span and fInv, to a
		// finite-difference velocity, so the mismatch includes the velocity the ramps introduce.
		Vector3 left = (positions[positions.Length - 1] - positions[positions.Length - 2]) / fInv + ScaleBySigmoid(blend * change[0], spanHead, sharpnessHead) * fInv;
		Vector3 right = (positions[1] - positions[0]) / fInv + ScaleBySigmoid((1f - blend) * change[0], spanTail, sharpnessTail) * fInv;
		mismatch[0] = left - right;
	}

	private static void ComputeEndpointDeltas(Vector3[] change, Vector3[] mismatch, evveTix.CharacterAnimation.Pose3D[] poses, float spanHead, float spanTail, float sharpnessHead, float sharpnessTail, float blend, float fInv)
	{
		for (int i = 0; i < poses[0].Rotations.Length; i++)
		{
			// Same net change and mismatch as the translation overload, computed per joint from
			// shortest-arc rotation vectors.
			change[i] = QuaternionMath.ToScaledRotationVector(QuaternionMath.ToShortestQuaternion(poses[poses.Length - 1].Rotations[i] * QuaternionMath.InvertedCopy(poses[0].Rotations[i])));
			Vector3 left = AngularVelocity(poses[poses.Length - 1].Rotations[i], poses[poses.Length - 2].Rotations[i], fInv) + ScaleBySigmoid(blend * change[i], spanHead, sharpnessHead) * fInv;
			Vector3 right = AngularVelocity(poses[1].Rotations[i], poses[0].Rotations[i], fInv) + ScaleBySigmoid((1f - blend) * change[i], spanTail, sharpnessTail) * fInv;
			mismatch[i] = left - right;
		}
	}

	private static void ComputeOffsets(Vector3[,] offsets, Vector3[] change, Vector3[] mismatch, float velocitySpanHead, float velocitySpanTail, float spanHead, float spanTail, float sharpnessHead, float sharpnessTail, float blend, float fInv)
	{
		for (int i = 0; i < offsets.GetLength(0); i++)
		{
			for (int j = 0; j < offsets.GetLength(1); j++)
			{
				// Sum of four terms: a ramp carrying blend·change that fades from the first frame,
				// a ramp carrying −(1−blend)·change that fades toward the last, and a velocity
				// bump from each end. With blend 0.5 and change (2,0,0), the first frame gains
				// about (1,0,0) and the last loses about (1,0,0), so both reach the midpoint.
				offsets[i, j] = ScaleBySmoothStep(blend * change[j], spanHead, sharpnessHead, i * fInv) + ScaleBySmoothStep((1f - blend) * -change[j], spanTail, sharpnessTail, (offsets.GetLength(0) - 1 - i) * fInv) + VelocityBump(blend * mismatch[j], velocitySpanHead, i * fInv, 1e-08f) + VelocityBump((1f - blend) * mismatch[j], velocitySpanTail, (offsets.GetLength(0) - 1 - i) * fInv, 1e-08f);
			}
		}
	}

	private static Vector3 RotateVector(Quaternion q, Vector3 p)
	{
		Vector3 vector = new Vector3(q.X, q.Y, q.Z);
		Vector3 vector2 = 2f * Vector3.Cross(vector, p);
		// Rotates p by unit quaternion q with the two-cross-product form, without building a
		// matrix.
		return p + q.W * vector2 + Vector3.Cross(vector, vector2);
	}

	private static void SmoothFootPoints(Vector3[] footPoints, evveTix.CharacterAnimation.Pose3D[] poses, float spanHead, float spanTail, float blend, float fInv)
	{
		SmoothFootPoints(Quaternion.Identity, Quaternion.Identity, footPoints, poses, spanHead, spanTail, blend, fInv);
	}

	private static void SmoothFootPoints(Quaternion qStart, Quaternion qEnd, Vector3[] footPoints, evveTix.CharacterAnimation.Pose3D[] poses, float spanHead, float spanTail, float blend, float fInv)
	{
		// With identity frames passed in, vector is the end velocity and right is the start
		// velocity; only their difference is spread, through velocity bumps.
		Vector3 vector = RotateVector(QuaternionMath.InvertedCopy(qEnd), (footPoints[footPoints.Length - 1] - footPoints[footPoints.Length - 2]) / fInv);
		Vector3 right = RotateVector(QuaternionMath.InvertedCopy(qStart), (footPoints[1] - footPoints[0]) / fInv);
		Vector3 vector3 = vector - right;
		for (int i = 0; i < poses.Length; i++)
		{
			Vector3 right2 = VelocityBump(blend * RotateVector(qStart, vector3), spanHead, i * fInv, 1e-08f) + VelocityBump((1f - blend) * RotateVector(qEnd, vector3), spanTail, (poses.Length - 1 - i) * fInv, 1e-08f);
			footPoints[i] += right2;
		}
	}
}
