public sealed class BonePoseSampler : DeformerBase
{
	public override void Accumulate(PoseStore[] poseAry, double[] angAry)
	{
		for (int i = 0; i < poseAry.Length; ++i)
		{
			double preAngle = post_PoseDiff(poseAry[i].KeyPose1);
			angAry[i] += preAngle;
		}
	}

	private double post_PoseDiff(evveTix.CharacterAnimation.Pose3D pose)
	{
		double sum = 0;
		double an = Strength;
		for (int i = 1; i < pose.Rotations.Length; ++i)
		{
			double diff = GetApp().GetSkeleton().Bones[i].RestRotation.Angle(pose.Rotations[i], GetApp().GetSettings().AngleMetric) * 4.0 * an;
			sum += diff;
		}
		return sum;

	}
	public override SharpDX.Toolkit.Graphics.Texture2DBase GetFloorShadowTex()
	{
		return null;
	}

}
