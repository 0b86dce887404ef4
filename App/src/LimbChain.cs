/*
 * Wraps an IkChainSolver around a three-bone limb, anchored at the parent of the first bone.
 * Thighs and shoulders get a mirror axis and a default shift direction. Reparent first pushes the
 * limb bones to the pose target, then solves toward a JointPose. It copies the solver's joint
 * rotations back onto the bones, runs aim constraints in Optimize mode, and writes the resulting
 * rotations to the target.
 */
using System.Numerics;

sealed partial class LimbChain : IParentedNode
{
	private readonly IkChainSolver leg;
	private readonly ChainMode chainMode;
	/// <summary>
	/// Three slots; only indices 0 and 1 are filled, and only in Optimize mode, so the rest stay
	/// null.
	/// </summary>
	private readonly AimConstraint[] SplitLegOrArm;

	public LimbChain(IPoseTarget target,
		Bone cond, Bone joint, Bone heel, bool fit,
		ChainMode mode)
	{
		SplitLegOrArm = new AimConstraint[3];
		var solver = new IkChainSolver()
		{
			Mode = fit ? IkChainSolver.IkSolveMode.Fit : IkChainSolver.IkSolveMode.Default
		};

		leg = solver;
		chainMode = mode;
		Bone parent = cond.Parent;
		leg.SetJoints(cond, joint, heel, parent);

		// Legs get an X shift axis. Shoulders get a Y axis, negated on the left side, and switch
		// to Hinge mode unless fitting was requested.
		if (cond.GetId() == BoneId.ThighRight)
		{
			leg.Axis = IkChainSolver.MirrorAxis.RightLeg;
			Normalize(leg, Vector3.UnitX);
		}
		else if (cond.GetId() == BoneId.ThighLeft)
		{
			leg.Axis = IkChainSolver.MirrorAxis.LeftLeg;
			Normalize(leg, Vector3.UnitX);
		}
		else if (cond.GetId() == BoneId.ShoulderRight)
		{
			leg.Axis = IkChainSolver.MirrorAxis.RightArm;
			Normalize(leg, Vector3.UnitY);
			if (!fit)
				leg.Mode = IkChainSolver.IkSolveMode.Hinge;
		}
		else if (cond.GetId() == BoneId.ShoulderLeft)
		{
			leg.Axis = IkChainSolver.MirrorAxis.LeftArm;
			Normalize(leg, -Vector3.UnitY);
			if (!fit)
				leg.Mode = IkChainSolver.IkSolveMode.Hinge;
		}

		// Attach runs after axis and shift are set.
		leg.Attach(parent);

		if (mode == ChainMode.Optimize)
		{
			SplitLegOrArm[0] = new AimConstraint()
			{
				AimBone = cond,
				ParentBone = cond.Parent,
				Chain = new[]{ joint }
			};

			SplitLegOrArm[0].Initialize();
			SplitLegOrArm[1] = new AimConstraint()
			{
				AimBone = joint,
				ParentBone = cond,
				Chain = new[]{ heel }
			};

			SplitLegOrArm[1].Initialize();
		}
	}

	/// <summary>
	/// Returns joint 0, the first limb bone itself, not its parent.
	/// </summary>
	public Bone Parent => leg.GetJoint(0).GetNode();

	public Bone GetRootNode()
	{
		return leg.GetJoint(1).GetNode();
	}

	public Bone GetChildNode()
	{
		return leg.GetJoint(2).GetNode();
	}

	void Normalize(IkChainSolver solver, Vector3 xAxis)
	{
		// Keeps an existing shift; otherwise rotates the given axis by joint 0's current rotation.
		if (solver.Shift == Vector3.Zero)
			solver.Shift = VectorExtensions2.Rotate(solver.GetJoint(0).GetNode().GetRotation(), xAxis);
	}

	public void AttachChild(IPoseTarget target)
	{
		for (int half = 0; half < leg.GetJointCount(); half++)
		{
			var transform = leg.GetJoint(half).GetNode().GetTransform();
			// Joints whose node has no transform are skipped.
			transform?.ApplyFilter(target, null);
		}
	}

	public void Reparent(JointPose pose, IPoseTarget target)
	{
		DetachChild(target);
		leg.SetPosition(pose.Position);
		if (pose.Orientation.HasValue)
			leg.TargetRotation = pose.Orientation.Value;
		else
			leg.RotationWeight = 0f;

		if (pose.Velocity.HasValue)
			leg.SetPoleTarget(pose.Velocity.Value, 1f);

		leg.Update();
		ResetPositions();

		// When no orientation is given, the last joint's rotation is neither recomputed nor
		// written to the target.
		for (int j = 0; j < (pose.Orientation.HasValue ? leg.GetJointCount() : leg.GetJointCount() - 1); j++)
		{
			// Null-conditional call skips slots left empty outside Optimize mode.
			SplitLegOrArm[j]?.Solve();
			Bone bone = leg.GetJoint(j).GetNode();
			// Matrices are recomputed in rigid form only for ChainMode.Rigid.
			bone.CalcMatrices(chainMode == ChainMode.Rigid);
			target.SetRotation(bone.GetBoneIndex(), bone.GetRotation());
		}
	}

	public void DetachChild(IPoseTarget target)
	{
		target.ApplyPose(leg.GetAttachedNode());
		for (int half = 0; half < leg.GetJointCount(); half++)
		{
			target.ApplyPose(leg.GetJoint(half).GetNode());
		}
	}

	public void ResetPositions()
	{
		for (int j = 0; j < leg.GetJointCount(); j++)
		{
			TwoBoneSolver.Joint half = leg.GetJoint(j);
			// Copies the solved rotation and anchor position from each solver joint onto its bone.
			half.GetNode().SetRotation(half.GetRotation());
			half.GetNode().Position = half.Anchor;
		}
	}
}
