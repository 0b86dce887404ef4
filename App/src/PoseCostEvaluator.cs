/*
 * Adds a foot-ground penetration cost to each pose's score. For every animation with a KeyPose1,
 * Positions builds world matrices along the selected character's chains from the root to each
 * toe's first child. CalculateImuSensorGroundError then sums weighted depths below the ankle and
 * toe gaps and scales the sum by the stage Weight.
 */
using System;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class PoseCostEvaluator : DeformerBase
{
	public PoseCostEvaluator(SessionSnapshot snapshot) : base(snapshot)
	{
	}

	public override Texture2DBase GetOutputTexture()
	{
		return null;
	}

	/// <summary>
	/// Adds into res rather than overwriting it, so res must already hold at least
	/// animations.Length entries, which may carry other costs; poses without a KeyPose1 add
	/// nothing.
	/// </summary>
	public override void Evaluate(PoseStore[] animations, double[] res)
	{
		for (int i = 0; i < animations.Length; i++)
		{
			if (animations[i].KeyPose1 != null)
			{
				res[i] += CalculateImuSensorGroundError(animations[i].KeyPose1, Positions(animations[i].KeyPose1));
			}
		}
	}

	/// <summary>
	/// Poses are indexed by bone depth. Index 0 is the root, built from its rotation, the
	/// character's root offset and the pose translation; only entries on the two toe chains are
	/// filled.
	/// </summary>
	private Matrix[] Positions(Pose3D figure)
	{
		Matrix[] array = new Matrix[GetSession().GetSelectedCharacter().Bones.Count];
		array[0] = Matrix.RotationQuaternion(figure.Rotations[0]);
		array[0].TranslationVector = GetSession().GetSelectedCharacter().Root.Offset;
		array[0].TranslationVector += figure.Translation;
		ComputePosInImuSensorBoneSpace(figure, GetSession().GetSelectedCharacter().LToe.Children[0], array);
		ComputePosInImuSensorBoneSpace(figure, GetSession().GetSelectedCharacter().RToe.Children[0], array);
		return array;
	}

	/// <summary>
	/// Recurses to the parent first, so the parent's world matrix exists before the child's local
	/// rotation and offset are multiplied by it; a bone with no parent is left to Positions.
	/// </summary>
	private void ComputePosInImuSensorBoneSpace(Pose3D figure, Bone3D imuSensorBone, Matrix[] poses)
	{
		if (imuSensorBone.Parent != null)
		{
			ComputePosInImuSensorBoneSpace(figure, imuSensorBone.Parent, poses);
			poses[imuSensorBone.GetDepth()] = Matrix.RotationQuaternion(figure.Rotations[imuSensorBone.GetDepth()]);
			poses[imuSensorBone.GetDepth()].TranslationVector = imuSensorBone.Offset;
			// In SharpDX's row-vector order, local times parent yields the child's world
			// transform.
			Matrix.Multiply(ref poses[imuSensorBone.GetDepth()], ref poses[imuSensorBone.Parent.GetDepth()], out poses[imuSensorBone.GetDepth()]);
		}
	}

	private double CalculateImuSensorGroundError(Pose3D posePose, Matrix[] poses)
	{
		float ankleGap = GetSession().GetSelectedCharacter().AnkleHeight;
		float toeGap = GetSession().GetSelectedCharacter().ToeHeight;
		double num = 0.0;
		// Feet weigh 10 and toes 5, so a right foot 0.02 below the ankle gap adds 0.2 before the
		// Weight scaling.
		double num2 = num + 10.0 * CalculateImuSensorToePenetration(GetSession().GetSelectedCharacter().RFoot, poses, ankleGap) + 10.0 * CalculateImuSensorToePenetration(GetSession().GetSelectedCharacter().LFoot, poses, ankleGap) + 5.0 * CalculateImuSensorToePenetration(GetSession().GetSelectedCharacter().RToe, poses, toeGap) + 5.0 * CalculateImuSensorToePenetration(GetSession().GetSelectedCharacter().LToe, poses, toeGap);
		// The sum is scaled by 20 times the stage's Weight.
		return num2 * (20.0 * Weight);
	}

	private double CalculateImuSensorToePenetration(Bone3D imuSensorBone, Matrix[] poses, float gap)
	{
		// Penetration is how far the bone's world Y lies below the gap, clamped at zero: gap 0.1
		// and Y 0.04 give 0.06, while Y 0.15 gives 0.
		float num = poses[imuSensorBone.GetDepth()].TranslationVector.Y;
		return Math.Max(gap - num, 0f);
	}
}
