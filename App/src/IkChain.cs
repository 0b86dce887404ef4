using System;
using System.Linq;
using System.Numerics;

internal sealed class IkChain
{
	public IkChain.ChainJoint Parent
	{
		get
		{
			return this.parentJoint;
		}
		private set
		{
			this.parentJoint = value;
		}
	}

	public IkChain.ChainJoint GetMiddle()
	{
		return this.middleJoint;
	}

	private void SetMiddle(IkChain.ChainJoint value)
	{
		this.middleJoint = value;
	}

	public IkChain.ChainJoint GetEnd()
	{
		return this.endJoint;
	}

	private void SetEnd(IkChain.ChainJoint value)
	{
		this.endJoint = value;
	}

	public IkChain.ChainJoint GetTip()
	{
		return this.tipJoint;
	}

	private void SetTip(IkChain.ChainJoint value)
	{
		this.tipJoint = value;
	}

	public IkChain.ChainJoint[] GetJoints()
	{
		return this.joints;
	}

	private void SetJoints(IkChain.ChainJoint[] value)
	{
		this.joints = value;
	}

	/// <summary>
	/// Builds a chain from root, middle and end bones, with an optional tip. Joints are always
	/// ordered root, middle, end, then tip, and the solvers read them by that index.
	/// </summary>
	public void Initialize(Bone root, Bone middle, Bone end, Bone tip)
	{
		this.Parent = new IkChain.ChainJoint(root);
		this.SetMiddle(new IkChain.ChainJoint(middle));
		this.SetEnd(new IkChain.ChainJoint(end));
		if (tip != null)
		{
			this.SetTip(new IkChain.ChainJoint(tip));
		}
		this.SetJoints((this.GetTip() == null) ? new IkChain.ChainJoint[]
		{
			this.Parent,
			this.GetMiddle(),
			this.GetEnd()
		} : new IkChain.ChainJoint[]
		{
			this.Parent,
			this.GetMiddle(),
			this.GetEnd(),
			this.GetTip()
		});
	}

	/// <summary>
	/// The first position is the target for the middle joint, the second for the end joint and the
	/// third for the tip. The third is dropped when the chain has no tip. A null position means
	/// that joint adds nothing to the error.
	/// </summary>
	public void SetTargets(Vector3? position, Vector3? position2, Vector3? position3, bool applyShoulderBodyRatio)
	{
		IkChain.ChainJoint chainJoint = this.GetMiddle();
		Vector3? position4 = position;
		IkChain.ChainJoint chainJoint2 = chainJoint;
		Vector3? relativePosition = position4;
		chainJoint2.SetTargetPosition(relativePosition);
		IkChain.ChainJoint chainJoint3 = this.GetEnd();
		Vector3? position5 = position2;
		IkChain.ChainJoint chainJoint4 = chainJoint3;
		relativePosition = position5;
		chainJoint4.SetTargetPosition(relativePosition);
		if (this.GetTip() != null)
		{
			IkChain.ChainJoint chainJoint5 = this.GetTip();
			Vector3? position6 = position3;
			IkChain.ChainJoint chainJoint6 = chainJoint5;
			relativePosition = position6;
			chainJoint6.SetTargetPosition(relativePosition);
		}
		this.applyShoulderBodyRatio = applyShoulderBodyRatio;
	}

	public void Solve()
	{
		this.RunSolver();
	}

	private bool HasAnyTarget()
	{
		// True only when the three required joints exist and at least one joint has a target.
		return this.Parent != null && this.GetMiddle() != null && this.GetEnd() != null && this.GetJoints().Any((IkChain.ChainJoint joint) => joint.GetTargetPosition() != null);
	}

	private void RunSolver()
	{
		// The flag picks the solver. With the flag off, the five-value solver adds lower-limb roll
		// and gets 150 iterations. With it on, the four-value solver gets 50.
		IkChain.ChainSolver solver = (!this.applyShoulderBodyRatio) ? new IkChain.FastChainSolver(this.GetJoints()) : new IkChain.ChainSolver(this.GetJoints());
		SimplexOptimizer optimizer = new SimplexOptimizer(solver, (!this.applyShoulderBodyRatio) ? 150 : 50);
		// The start vector is all zeros, meaning no change from the captured rest pose.
		DoubleVector2 value = new DoubleVector2(solver.ValueCount(), 0.0);
		optimizer.SetZeroPerturbation(0.5);
		optimizer.Optimize(value);
		// Writes the solved positions and rotations into the joints. It reads the optimizer's
		// final values, so it has to run after Optimize.
		solver.ApplySolution();
	}

	private IkChain.ChainJoint parentJoint;

	private IkChain.ChainJoint middleJoint;

	private IkChain.ChainJoint endJoint;

	private IkChain.ChainJoint tipJoint;

	private IkChain.ChainJoint[] joints;

	private bool applyShoulderBodyRatio;

	/// <summary>
	/// Cost function for the simplex optimizer. Each pair of values nudges one joint's captured
	/// local angles, and the result is the weighted distance from the joints to their targets.
	/// </summary>
	private class ChainSolver : VectorStateBase
	{
		public ChainSolver(IkChain.ChainJoint[] skeletonElements)
		{
			this.skeletonElements = skeletonElements;
			this.CaptureRestPose();
		}

		public override int ValueCount()
		{
			// Values 0-1 are the root's two angle offsets and values 2-3 are the middle joint's.
			return 4;
		}

		public override double Evaluate(double[] varyingParameters)
		{
			Quaternion parentRotation;
			Quaternion quaternion;
			this.ComputeRotations(varyingParameters, out parentRotation, out quaternion);
			return this.ComputeError(ref parentRotation, ref quaternion);
		}

		/// <summary>
		/// Stores each child offset in the parent's local frame, with the parent's world rotation
		/// removed. A new rotation then only has to be applied to rebuild world positions. This
		/// must run before any Evaluate, since every later position is built from these offsets.
		/// </summary>
		private void CaptureRestPose()
		{
			Quaternion quaternion = this.GetRootJoint().GetTransform().GetPoseAbsoluteRotation();
			Quaternion quaternion2 = Quaternion.Inverse(this.GetRootJoint().GetTransform().GetRotation());
			Vector3 vector = this.GetMiddleJoint().GetTransform().Position - this.GetRootJoint().GetTransform().Position;
			this.predshoulderRelativeElbow = VectorExtensions2.Rotate(quaternion2, vector);
			Quaternion quaternion3 = this.GetMiddleJoint().GetTransform().GetPoseAbsoluteRotation();
			Quaternion quaternion4 = Quaternion.Inverse(this.GetMiddleJoint().GetTransform().GetRotation());
			Vector3 vector2 = this.GetEndJoint().GetTransform().Position - this.GetMiddleJoint().GetTransform().Position;
			this.elbowRelativeWrist = VectorExtensions2.Rotate(quaternion4, vector2);
			if (this.GetTipJoint() != null)
			{
				// The tip offset is taken from the middle joint, not the end joint, so the tip
				// position is later added to the elbow position.
				this.handRelativeWrist = new Vector3?(VectorExtensions2.Rotate(quaternion4, this.GetTipJoint().GetTransform().Position - this.GetMiddleJoint().GetTransform().Position));
			}
			this.parentLocalPose = this.GetRootJoint().GetTransform().GetTransform().CaptureState(quaternion);
			this.endLocalPose = this.GetMiddleJoint().GetTransform().GetTransform().CaptureState(quaternion3);
		}

		protected IkChain.ChainJoint GetRootJoint()
		{
			return this.skeletonElements[0];
		}

		protected IkChain.ChainJoint GetMiddleJoint()
		{
			return this.skeletonElements[1];
		}

		protected IkChain.ChainJoint GetEndJoint()
		{
			return this.skeletonElements[2];
		}

		private IkChain.ChainJoint GetTipJoint()
		{
			if (this.skeletonElements.Length <= 3)
			{
				return null;
			}
			return this.skeletonElements[3];
		}

		public void ApplySolution()
		{
			Quaternion quaternion;
			Quaternion quaternion2;
			this.ComputeRotations(this.GetValues(), out quaternion, out quaternion2);
			this.GetRootJoint().SetSolvedPosition(new Vector3?(this.GetRootJoint().GetTransform().Position));
			// The root's solved rotation is in world space: the parent's world rotation times the
			// solved local rotation.
			this.GetRootJoint().SetSolvedRotation(new Quaternion?(this.GetRootJoint().GetTransform().Parent.GetRotation() * quaternion));
			Vector3 vector;
			Vector3 vector2;
			Vector3? vector3;
			this.ComputePositions(ref quaternion, ref quaternion2, out vector, out vector2, out vector3);
			this.GetMiddleJoint().SetSolvedPosition(new Vector3?(vector));
			// The middle rotation is built on the root's solved rotation, so it is null when that
			// one is missing.
			this.GetMiddleJoint().SetSolvedRotation((!this.GetRootJoint().GetSolvedRotation().HasValue) ? null : new Quaternion?(this.GetRootJoint().GetSolvedRotation().Value * quaternion2));
			this.GetEndJoint().SetSolvedPosition(new Vector3?(vector2));
			// The tip position is set only when the chain has a tip; otherwise the tip keeps its
			// previous solved value.
			if (vector3 != null)
			{
				this.GetTipJoint().SetSolvedPosition(vector3);
			}
		}

		protected virtual void ComputeRotations(double[] variables, out Quaternion parentRotation, out Quaternion quaternion)
		{
			parentRotation = this.ApplyRotation(this.parentLocalPose, variables[0], variables[1], this.GetRootJoint().GetTransform().GetTransform());
			quaternion = this.ApplyRotation(this.endLocalPose, variables[2], variables[3], this.GetMiddleJoint().GetTransform().GetTransform());
		}

		protected virtual Quaternion ApplyRotation(RotationTransform.Point3 rotation, double horizontalVariableRotationDegrees, double verticalVariableRotationDegrees, RotationTransform mathUtility)
		{
			// Each optimizer unit is scaled by damping, so 1.0 turns the joint by 5 degrees in
			// radians. For example, a value of 2 adds about 0.1745 rad. The pose is passed by
			// value, so the captured rest pose stays unchanged.
			rotation.X += this.damping * (float)horizontalVariableRotationDegrees;
			rotation.Y += this.damping * (float)verticalVariableRotationDegrees;
			return mathUtility.RestoreState(rotation);
		}

		private void ComputePositions(ref Quaternion parentRotationDelta, ref Quaternion quaternion, out Vector3 elbowPosition, out Vector3 wristPosition, out Vector3? handPosition)
		{
			Quaternion quaternion2 = this.GetRootJoint().GetTransform().Parent.GetRotation() * parentRotationDelta;
			elbowPosition = this.GetRootJoint().GetTransform().Position + VectorExtensions2.Rotate(quaternion2, this.predshoulderRelativeElbow);
			Quaternion quaternion3 = quaternion2 * quaternion;
			wristPosition = elbowPosition + VectorExtensions2.Rotate(quaternion3, this.elbowRelativeWrist);
			handPosition = ((this.handRelativeWrist == null) ? null : new Vector3?(elbowPosition + VectorExtensions2.Rotate(quaternion3, this.handRelativeWrist.Value)));
		}

		private double ComputeError(ref Quaternion parentRotationDelta, ref Quaternion quaternion)
		{
			Vector3 vector;
			Vector3 vector2;
			Vector3? vector3;
			this.ComputePositions(ref parentRotationDelta, ref quaternion, out vector, out vector2, out vector3);
			// End and tip errors are weighted 4 to 1 against the middle joint, and the sum is
			// divided by 9. With all three targets off by 1, the result is sqrt(9/9) = 1. Joints
			// with no target add zero.
			return Math.Sqrt((IkChain.ChainSolver.SquaredDistanceToTarget(this.GetMiddleJoint(), ref vector) + 4.0 * IkChain.ChainSolver.SquaredDistanceToTarget(this.GetEndJoint(), ref vector2) + 4.0 * IkChain.ChainSolver.SquaredDistanceToTarget(this.GetTipJoint(), vector3)) / 9.0);
		}

		private static double SquaredDistanceToTarget(IkChain.ChainJoint start, Vector3? test)
		{
			if (test == null)
			{
				return 0.0;
			}
			return IkChain.ChainSolver.SquaredDistanceToTarget(start, test.Value);
		}

		private static double SquaredDistanceToTarget(IkChain.ChainJoint start, Vector3 test)
		{
			return IkChain.ChainSolver.SquaredDistanceToTarget(start, ref test);
		}

		private static double SquaredDistanceToTarget(IkChain.ChainJoint start, ref Vector3 test)
		{
			return ((start.GetTargetPosition() == null) ? 0.0 : (start.GetTargetPosition().Value - test).LengthSquared());
		}

		private IkChain.ChainJoint[] skeletonElements;

		private Vector3 predshoulderRelativeElbow;

		protected RotationTransform.Point3 parentLocalPose;

		private Vector3 elbowRelativeWrist;

		protected RotationTransform.Point3 endLocalPose;

		private Vector3? handRelativeWrist;

		protected readonly float damping = VectorExtensions2.ToRadians(5f);
	}

	/// <summary>
	/// Adds a fifth value that rolls the middle joint about Z.
	/// </summary>
	private sealed class FastChainSolver : IkChain.ChainSolver
	{
		public FastChainSolver(IkChain.ChainJoint[] skeletonElements) : base(skeletonElements)
		{
		}

		public override int ValueCount()
		{
			return 5;
		}

		protected override void ComputeRotations(double[] varyingParameters, out Quaternion absoluteShoulderRotation, out Quaternion parentRelativeElbowRotation)
		{
			absoluteShoulderRotation = this.ApplyRotation(base.parentLocalPose, varyingParameters[0], varyingParameters[1], this.GetRootJoint().GetTransform().GetTransform());
			parentRelativeElbowRotation = this.ApplyLimbRotation(this.endLocalPose, varyingParameters[2], varyingParameters[3], varyingParameters[4], this.GetMiddleJoint().GetTransform().GetTransform());
		}

		protected Quaternion ApplyLimbRotation(RotationTransform.Point3 rotation, double horizontalVariableRotationDegrees, double verticalVariableRotationDegrees, double roll, RotationTransform mathUtility)
		{
			rotation.X += this.damping * (float)horizontalVariableRotationDegrees;
			rotation.Y += this.damping * (float)verticalVariableRotationDegrees;
			// Roll is scaled by 10 degrees per unit, twice the angle step.
			rotation.Z += this.rotationWeight * (float)roll;
			return mathUtility.RestoreState(rotation);
		}

		protected readonly float rotationWeight = VectorExtensions2.ToRadians(10f);
	}

	/// <summary>
	/// Holds one bone, its optional target and the solver's output. A null target means the joint
	/// is not constrained.
	/// </summary>
	public sealed class ChainJoint
	{
		public ChainJoint(Bone skeletonElement)
		{
			this.SetTransform(skeletonElement);
		}

		public Bone GetTransform()
		{
			return this.transform;
		}

		private void SetTransform(Bone value)
		{
			this.transform = value;
		}

		public Vector3? GetTargetPosition()
		{
			return this.targetPosition;
		}

		public void SetTargetPosition(Vector3? value)
		{
			this.targetPosition = value;
		}

		public Vector3? GetSolvedPosition()
		{
			return this.solvedPosition;
		}

		public void SetSolvedPosition(Vector3? value)
		{
			this.solvedPosition = value;
		}

		public Quaternion? GetSolvedRotation()
		{
			return this.solvedRotation;
		}

		public void SetSolvedRotation(Quaternion? value)
		{
			this.solvedRotation = value;
		}

		private Bone transform;

		private Vector3? targetPosition;

		private Vector3? solvedPosition;

		private Quaternion? solvedRotation;
	}
}
