using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX;

/// <summary>
/// Fits a limb of the mapped skeleton to the tracked joint positions, which are indexed by joint
/// depth. Without chest rotation it fits six angle offsets in degrees, three for the hinge joint and
/// three for the root joint; with it, three offsets turn the end joint so that its first child
/// reaches its target. The error is the squared distance to the targets plus the joint-limit cost.
/// </summary>
internal sealed class PoseProblem : ObjectiveFunction
{
	private readonly SkeletonJoint _root;

	private readonly SkeletonJoint _hinge;

	private readonly SkeletonJoint _end;

	private readonly SkeletonJoint _tip;

	private readonly Vector3[] _targets;

	private readonly Quaternion _endRotation;

	private readonly Pose3D _initialPose;

	private readonly Pose3D _workPose;

	private readonly bool _useChestRotation;

	private readonly App.Views.JointLimits.JointLimitsType _limitsType;

	public PoseProblem(BoneLimitSolver boneSolver, IBoneProcessor boneProcessor, Vector3[] jointPositions, Quaternion endRotation, Pose3D pose, bool useChestRotation, App.Views.JointLimits.JointLimitsType limitsType)
		: base(useChestRotation ? 3 : 6)
	{
		_root = boneProcessor.GetBoneTransform(boneSolver.GetRootBone());
		_hinge = boneProcessor.GetBoneTransform(boneSolver.GetHingeBone());
		_end = boneProcessor.GetBoneTransform(boneSolver.GetEndBone());
		if (useChestRotation)
		{
			_tip = boneProcessor.GetBoneTransform(boneSolver.GetEndBone().Children[0]);
		}
		_targets = jointPositions;
		_endRotation = endRotation;
		_initialPose = pose.Clone();
		_workPose = pose.Clone();
		_useChestRotation = useChestRotation;
		_limitsType = limitsType;
	}

	public override int GetParameterCount()
	{
		return _useChestRotation ? 3 : 6;
	}

	public override bool IsValid()
	{
		return true;
	}

	public override double ComputeError(double[] values)
	{
		ApplyAngles(values, _workPose);
		if (_useChestRotation)
		{
			return ComputeJointError(_end, _tip);
		}
		// The hinge position weighs twice the end position, as in the limb fit.
		return 2.0 * ComputeJointError(_root, _hinge) + ComputeJointError(_hinge, _end);
	}

	/// <summary>
	/// Writes the best angles found into the pose.
	/// </summary>
	public void ApplyPose(Pose3D pose)
	{
		ApplyAngles(GetParameters(), pose);
	}

	private void ApplyAngles(double[] angles, Pose3D pose)
	{
		if (_useChestRotation)
		{
			// The offset turns the end joint's world rotation from before the fit, expressed
			// relative to its parent.
			Quaternion world = ToRotation(angles, 0) * _endRotation;
			pose.Rotations[_end.GetDepth()] = Quaternion.Invert(_end.Parent.GetWorldRotation(pose)) * world;
			return;
		}
		pose.Rotations[_hinge.GetDepth()] = ToRotation(angles, 0) * _initialPose.Rotations[_hinge.GetDepth()];
		pose.Rotations[_root.GetDepth()] = ToRotation(angles, 3) * _initialPose.Rotations[_root.GetDepth()];
	}

	private static Quaternion ToRotation(double[] angles, int start)
	{
		EulerAngles123 rotation = default(EulerAngles123);
		rotation.RXDegrees = (float)angles[start];
		rotation.RYDegrees = (float)angles[start + 1];
		rotation.RZDegrees = (float)angles[start + 2];
		return rotation.ToQuaternion();
	}

	private double ComputeJointError(SkeletonJoint parent, SkeletonJoint child)
	{
		double error = (child.GetWorldMatrix(_workPose).TranslationVector - _targets[child.GetDepth()]).LengthSquared();
		double violation = 10.0 * parent.Joint.ComputeAxisCost(_workPose.Rotations[parent.GetDepth()], _limitsType);
		return error + violation * violation;
	}
}
