using System;
using App.Views;
using evveTix.CharacterAnimation;

public sealed class PoseCostTerm : DeformerBase
{
	public PoseCostTerm(SessionSnapshot snapshot) : base(snapshot)
	{
	}

	public override SharpDX.Toolkit.Graphics.Texture2DBase GetOutputTexture()
	{
		return null;
	}

	public override void PrepareBatch(int value)
	{
		base.PrepareBatch(value);
	}

	/// <summary>
	/// Adds each pose's joint error onto the penalty at the same index. The penalties array must be
	/// at least as long as poses.
	/// </summary>
	public override void Evaluate(
		PoseStore[] poses,
		double[] penalties)
	{
		for(int i = 0; i < poses.Length; i++)
		{
			if (poses[i].KeyPose1 != null)
				penalties[i] += ComputeJointError(poses[i].KeyPose1);
		}
	}

	private double ComputeJointError(Pose3D pose)
	{
		return  PoseCostTerm.ComputeJointError(
			GetSession().GetSelectedCharacter(), 
			pose, 
			GetSession().GetSelectedCharacterFrame().JointWeights,
			GetSession().GetSelectedCharacterFrame().JointRotations, 
			GetSession().GetTrackingOptions().JointLimitsMode);
	}

	/// <summary>
	/// Total pose cost is the root-rotation error plus the weighted joint-limit deviation.
	/// </summary>
	public static double ComputeJointError(
		Character3D character,
		Pose3D pose,
		float?[] targetAngles,
		SharpDX.Quaternion?[] targetRotations,
		JointLimits.JointLimitsType limitsType)
	{
		double limitError = ComputeLimitError(character, pose, targetAngles, limitsType);

		double rootError = ComputeRootError(character, pose, targetRotations);

		return rootError + limitError;
	}

	/// <summary>
	/// Bones with no target angle are skipped. A null array contributes zero. targetAngles must
	/// cover every bone index.
	/// </summary>
	private static double ComputeLimitError(Character3D character, Pose3D pose, float?[] targetAngles, JointLimits.JointLimitsType limitsType)
	{
		double error = 0;
		
		if (targetAngles != null)
		{
			for (int i = 0; i < character.Bones.Count; ++i)
			{
				if (targetAngles[i] != null)
				{
					var bone = character.Bones[i];
					var rotation = pose.Rotations[bone.GetDepth()];
					var difference = Math.Abs(bone.Joint.GetTwistAngle(rotation, limitsType) - targetAngles[i].Value);
					// Limit deviations are weighted at one tenth of the root weight below.
					error += 0.0028799998712539686 * difference;
				}
			}
		}

		return error;
	}

	private static double ComputeRootError(Character3D character, Pose3D pose, SharpDX.Quaternion?[] targetRotations)
	{
		// Root error applies only when a target rotation exists at the root's depth.
		if(targetRotations != null && targetRotations[character.Root.GetDepth()] != null)
		{
			var rotation = 
				pose.Rotations[character.Root.GetDepth()];
			
			var target = 
				targetRotations[character.Root.GetDepth()].Value;
			
			return 0.028799998712539687*
				QuaternionMath.ShortestAngleTo(rotation, target);
		}
		return 0;
	}
}
