/// <summary>
/// Deformer that adds to each angle entry a weighted sum of how far the first key pose's bone
/// rotations lie from the selected character's bind pose; it produces no output texture.
/// </summary>
public sealed class BonePoseSampler : DeformerBase
{
	public BonePoseSampler(SessionSnapshot snapshot) : base(snapshot)
	{
	}

	/// <summary>
	/// poseAry and angAry are matched by index, so angAry must be at least as long as poseAry;
	/// values are added to what is already there, not replaced.
	/// </summary>
	public override void Evaluate(PoseStore[] poseAry, double[] angAry)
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
		double an = Weight;
		// The loop starts at 1, so the rotation at index 0 never contributes to the sum.
		for (int i = 1; i < pose.Rotations.Length; ++i)
		{
			// Each bone adds its angle from the bind-pose rotation times 4 times Weight; with
			// Weight 0.5 and an angle of 0.1 that adds 0.2. The selected character needs at least
			// as many bones as the pose has rotations.
			double diff = GetSession().GetSelectedCharacter().Bones[i].RotationInBindPose.AngleTo(pose.Rotations[i]) * 4.0 * an;
			sum += diff;
		}
		return sum;

	}
	public override SharpDX.Toolkit.Graphics.Texture2DBase GetOutputTexture()
	{
		// Callers get null here, so this deformer supplies no texture.
		return null;
	}

}
