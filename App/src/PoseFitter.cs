using System;
using System.Linq;
using System.Numerics;

using evveTix.CharacterAnimation;
using evveTix.EulerAngles;

/// <summary>
/// Changes the spine angles while the right collar and left shoulder stay where they were.
/// </summary>
public sealed class PoseFitter
{
	private readonly ISkeleton skeleton;
	private readonly Bone3D[] rightChain;
	private readonly Bone3D[] leftChain;

	public PoseFitter(ISkeleton skeleton)
	{
		this.skeleton = skeleton;
		rightChain = new Bone3D[] { skeleton.GetLowerSpine(), skeleton.GetChest(), skeleton.GetSpine(), skeleton.GetRightCollar() };
		leftChain = new Bone3D[] { skeleton.GetLowerSpine(), skeleton.GetChest(), skeleton.GetSpine(), skeleton.GetLeftShoulder() };
	}

	public void Solve(Pose3D pose)
	{
		if (ReferenceEquals(pose, null))
			return;
		// Targets are taken from the incoming pose before any angle is changed.
		FitObjective objective = new FitObjective(this, pose);
		Vector3 angles = NelderMeadOptimizer.Minimize(new Func<Vector3, float>(objective.Evaluate), FitObjective.GetSearchAngles(), new Func<Vector3[], bool>(FitObjective.IsWithinTolerance), 3, Vector3.Add, Vector3.Multiply, NelderMeadOptimizer.NelderMeadOptions.Default);
		objective.ApplyAngles(pose, angles);
	}

	private sealed class FitObjective
	{
		private readonly PoseFitter owner;
		private readonly Pose3D initialPose;
		private readonly Vector3 rightTarget;
		private readonly Vector3 leftTarget;

		public FitObjective(PoseFitter owner, Pose3D pose)
		{
			this.owner = owner;
			initialPose = pose.Clone();
			rightTarget = ComputeChainEnd(pose, owner.rightChain);
			leftTarget = ComputeChainEnd(pose, owner.leftChain);
		}

		private static readonly Vector3[] searchAngles = new Vector3[]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(0.5235988f, 0f, 0f),
			new Vector3(-0.2617994f, -0.2617994f, -0.2617994f),
			new Vector3(0.5235988f, 0.2617994f, 0.2617994f)
		};

		public static Vector3[] GetSearchAngles()
		{
			return searchAngles;
		}

		public void ApplyAngles(Pose3D pose, Vector3 angles)
		{
			// The first bone gets the opposite X, which balances the bend against the chest and
			// spine.
			SetAngles(pose, owner.skeleton.GetLowerSpine(), -angles.X, angles.Y, angles.Z);
			SetAngles(pose, owner.skeleton.GetChest(), angles.X, angles.Y, angles.Z);
			// Y is left unchanged on the spine bone.
			SetAngles(pose, owner.skeleton.GetSpine(), angles.X, null, angles.Z);
		}

		public float Evaluate(Vector3 angles)
		{
			Pose3D pose = initialPose.Clone();
			ApplyAngles(pose, angles);
			Vector3 rightEnd = ComputeChainEnd(pose, owner.rightChain);
			Vector3 leftEnd = ComputeChainEnd(pose, owner.leftChain);
			// Squared position error plus small penalties on Y and Z; the minus X term rewards a
			// larger X angle, so among poses that fit equally well the larger X wins.
			return (rightEnd - rightTarget).LengthSquared() + (leftEnd - leftTarget).LengthSquared() + angles.Z * angles.Z / 100f + angles.Y * angles.Y / 100f - angles.X / 20f;
		}

		public static bool IsWithinTolerance(Vector3[] simplex)
		{
			float spreadX = simplex.Max(v => v.X) - simplex.Min(v => v.X);
			float spreadY = simplex.Max(v => v.Y) - simplex.Min(v => v.Y);
			float spreadZ = simplex.Max(v => v.Z) - simplex.Min(v => v.Z);
			// Converges once every coordinate of the simplex spans less than 0.02 radians.
			return Math.Max(spreadX, Math.Max(spreadY, spreadZ)) < 0.02f;
		}

		private static void SetAngles(Pose3D pose, Bone3D bone, float? rx, float? ry, float? rz)
		{
			EulerAngles123 angles = EulerAngles123.CreateFrom(pose.Rotations[bone.GetDepth()]);
			if (rx.HasValue)
				angles.RX = rx.Value;
			if (ry.HasValue)
				angles.RY = ry.Value;
			if (rz.HasValue)
				angles.RZ = rz.Value;
			SharpDX.Quaternion rotation = angles.ToQuaternion();
			SetRotation(pose, bone, VectorConversions.ToNumericsQuaternion(rotation));
		}

		// Sets the bone rotation while keeping the world orientation of its children
		private static void SetRotation(Pose3D pose, Bone3D bone, Quaternion rotation)
		{
			// Children get the inverse of the change, so their world rotations stay the same.
			Quaternion delta = Quaternion.Inverse(rotation) * VectorConversions.ToNumericsQuaternion(pose.Rotations[bone.GetDepth()]);
			pose.Rotations[bone.GetDepth()] = VectorConversions.ToSharpDXQuaternion(rotation);
			foreach (Bone3D child in bone.Children)
				pose.Rotations[child.GetDepth()] = VectorConversions.ToSharpDXQuaternion(delta) * pose.Rotations[child.GetDepth()];
		}

		private Vector3 ComputeChainEnd(Pose3D pose, Bone3D[] chain)
		{
			SharpDX.Quaternion rotation = pose.Rotations[owner.skeleton.GetPelvis().GetDepth()];
			SharpDX.Vector3 position = pose.Translation;
			foreach (Bone3D bone in chain)
			{
				// The pelvis rotation already seeds the chain, so it is skipped to avoid applying
				// it twice.
				if (!ReferenceEquals(bone, owner.skeleton.GetPelvis()))
				{
					SharpDX.Quaternion localRotation = pose.Rotations[bone.GetDepth()];
					SharpDX.Vector3 offset = SharpDX.Vector3.Transform(bone.Offset, rotation);
					position += offset;
					rotation *= localRotation;
				}
			}
			return VectorConversions.ToNumericsVector3(position);
		}
	}
}
