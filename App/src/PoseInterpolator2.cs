/*
 * Samples a pose sequence at a given time by blending the two neighbouring poses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using SharpDX;

internal sealed class PoseInterpolator2 : IPoseInterpolator
{
	public Pose3D Interpolate(IReadOnlyList<Pose3D> a, double c, TimeSpan e)
	{
		// c acts as poses per second, so 1.5 s at 30 gives position 45.0. Below 0 or at or past
		// the last index, the end pose is returned as is.
		double num = e.TotalSeconds * c;
		if (num < 0.0)
		{
			return a[0];
		}
		if (num >= a.Count - 1)
		{
			return a[a.Count - 1];
		}
		int num2 = (int)Math.Floor(num);
		Pose3D pose3D = a[num2];
		Pose3D pose3D2 = a[num2 + 1];
		// At position 2.25, poses 2 and 3 blend at 0.25: Lerp for translation and Slerp for each
		// rotation pair. Zip stops at the shorter rotation list.
		float blend = (float)(num - num2);
		Vector3 translation = Vector3.Lerp(pose3D.Translation, pose3D2.Translation, blend);
		Quaternion[] rotations = pose3D.Rotations.Zip(pose3D2.Rotations, (Quaternion first, Quaternion second) => Quaternion.Slerp(first, second, blend)).ToArray();
		return new Pose3D(translation, rotations);
	}
}
