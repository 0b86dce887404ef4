/*
 * Joint-limit cost function for the toe bones that turns an angle in degrees into a rotation about
 * the X axis.
 */
using System;
using evveTix.CharacterAnimation;
using SharpDX;

internal sealed class ToeAngleAdjuster : JointLimitCostFunction
{
	protected override float GetBoneWeight(Bone3D a)
	{
		// Either toe gets weight -1; any other bone throws ArgumentException.
		if (a == character.RToe || a == character.LToe)
		{
			return -1f;
		}
		throw new ArgumentException();
	}

	protected override Quaternion BuildRotation(float a)
	{
		float angle = MathUtil.DegreesToRadians(a);
		return Quaternion.RotationAxis(Vector3.UnitX, angle);
	}

	public ToeAngleAdjuster(Bone3D bone, Pose3D pose, App.Views.JointLimits.JointLimitsType limitsType)
		: base(bone, pose, limitsType)
	{
	}
}
