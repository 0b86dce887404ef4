/*
 * Solves a root, mid and tip joint chain so the tip reaches GoalPosition in the plane given by
 * planeNormal, and blends the tip's rotation toward targetRotation. Setup checks the parent links
 * and InitializeJoints captures each joint's rest offset and frame. Solve finds the elbow from the
 * two segment lengths, then chains root rotation, mid position, mid rotation and tip position;
 * three empty hooks let a subclass act before initialization and around each solve.
 */
using System;
using System.Numerics;

internal partial class TwoBoneIkSolver : ChainBase
{
	public sealed partial class IkJoint : ChainBase.ChainNode
	{
		public void CaptureRestPose(Vector3 childPosition, Vector3 up)
		{
			Quaternion restFrame = VectorExtensions2.LookRotation(childPosition - GetBone().Position, up);
			boneOffset = childPosition - GetBone().Position;
			// restOffset relates the bone's rotation to the frame looking at its child, so
			// ComputeDeltaRotation can turn a new look frame back into a bone rotation.
			restOffset = VectorExtensions2.RelativeRotation(GetBone().GetRotation(), restFrame);
			inverseRestRotation = Quaternion.Inverse(GetBone().GetRotation());
			// Up is kept in bone-local space so GetUpVector returns it as the bone now rotates.
			localUp = VectorExtensions2.Rotate(inverseRestRotation, up);
		}

		public Quaternion ComputeDeltaRotation(Vector3 direction, Vector3 up)
		{
			return VectorExtensions2.LookRotation(direction, up) * restOffset;
		}

		public Vector3 GetUpVector()
		{
			return VectorExtensions2.Rotate(GetBone().GetRotation(), localUp);
		}

		public Vector3 RotateOffset(Quaternion rotation)
		{
			// Rotates the rest child offset by the change from the rest rotation, giving the
			// child's offset under the new rotation.
			return VectorExtensions2.Rotate(rotation * inverseRestRotation, boneOffset);
		}
	}

	public TwoBoneIkSolver()
	{
		blendWeight = 1f;
		targetRotation = Quaternion.Identity;
		planeNormal = Vector3.Zero;
	}

	public IkJoint GetJoint(int index)
	{
		switch (index)
		{
		case 0:
			return rootJoint;
		case 1:
			return midJoint;
		case 2:
			return tipJoint;
		default:
			throw new ArgumentException(ResourceStrings4.GetString(-271440549));
		}
	}

	public int GetJointCount()
	{
		return 3;
	}

	public void SetTarget(Vector3 target, float weight)
	{
		if (IsReady())
		{
			if (weight <= 0f)
			{
				return;
			}
			targetPoint = target;
			Vector3 normal = Vector3.Cross(targetPoint.Value - rootJoint.GetBone().Position, GoalPosition - rootJoint.GetBone().Position);
			// A near-zero cross product means the target point lies on the root-to-goal line; the
			// old normal is then kept.
			if (normal.LengthSquared() > 8E-05f)
			{
				// Weight 1 replaces the normal; smaller weights lerp toward it without
				// normalizing.
				if (weight >= 1f)
				{
					planeNormal = VectorExtensions2.NormalizeSafe(normal);
				}
				else
				{
					planeNormal = Vector3.Lerp(planeNormal, VectorExtensions2.NormalizeSafe(normal), weight);
				}
			}
		}
	}

	public void UpdatePoleVector()
	{
		Vector3 normal = Vector3.Cross(midJoint.GetBone().Position - rootJoint.GetBone().Position, tipJoint.GetBone().Position - midJoint.GetBone().Position);
		if (normal.LengthSquared() >= 8E-05f)
		{
			planeNormal = VectorExtensions2.NormalizeSafe(normal);
		}
	}

	public override bool Validate(ref string error)
	{
		if (rootJoint.GetBone() == null || midJoint.GetBone() == null || tipJoint.GetBone() == null)
		{
			error = ResourceStrings4.GetString(-271440590);
			return false;
		}
		// A bone used by two joints fails, reporting its id.
		Bone sharedBone = FindSharedBone();
		if (sharedBone != null)
		{
			error = sharedBone.GetId().ToString() + ResourceStrings4.GetString(-271443543);
			return false;
		}
		if (rootJoint.GetBone().Position == midJoint.GetBone().Position)
		{
			error = ResourceStrings4.GetString(-271440414);
			return false;
		}
		if (midJoint.GetBone().Position == tipJoint.GetBone().Position)
		{
			error = ResourceStrings4.GetString(-271440477);
			return false;
		}
		return true;
	}

	private Bone FindSharedBone()
	{
		Bone sharedBone;
		// Root shared with mid or tip reports root; otherwise mid shared with tip reports mid.
		if (rootJoint.GetBone() != midJoint.GetBone() && rootJoint.GetBone() != tipJoint.GetBone())
		{
			if (midJoint.GetBone() != tipJoint.GetBone())
			{
				return null;
			}
			sharedBone = midJoint.GetBone();
		}
		else
		{
			sharedBone = rootJoint.GetBone();
		}
		return sharedBone;
	}

	public bool Setup(Bone root, Bone mid, Bone tip, Bone chainRoot)
	{
		rootJoint = new IkJoint(root);
		midJoint = new IkJoint(mid);
		tipJoint = new IkJoint(tip);
		// The bones must form a direct parent chain tip to mid to root, or an exception is thrown.
		if (tipJoint.GetBone().Parent != midJoint.GetBone())
		{
			throw new ArgumentException(ResourceStrings4.GetString(-271440800));
		}
		if (midJoint.GetBone().Parent != rootJoint.GetBone())
		{
			throw new ArgumentException(ResourceStrings4.GetString(-271440811));
		}
		SetRoot(chainRoot);
		return IsReady();
	}

	protected override void InitializeJoints()
	{
		OnPreSolve();
		GoalPosition = tipJoint.GetBone().Position;
		targetRotation = tipJoint.GetBone().GetRotation();
		// The rest frames use the limb's plane normal as up, the same up that Solve builds the
		// root's frame with, so UpdatePoleVector runs before them.
		UpdatePoleVector();
		rootJoint.CaptureRestPose(midJoint.GetBone().Position, planeNormal);
		midJoint.CaptureRestPose(tipJoint.GetBone().Position, planeNormal);
	}

	public override void Solve()
	{
		Weight = VectorExtensions2.Clamp(Weight, 0f, 1f);
		blendWeight = VectorExtensions2.Clamp(blendWeight, 0f, 1f);
		OnSolveStart();
		if (Weight > 0f)
		{
			IkJoint upper = rootJoint;
			Vector3 upperSegment = midJoint.GetBone().Position - rootJoint.GetBone().Position;
			upper.SquaredLength = upperSegment.LengthSquared();
			IkJoint lower = midJoint;
			Vector3 lowerSegment = tipJoint.GetBone().Position - midJoint.GetBone().Position;
			lower.SquaredLength = lowerSegment.LengthSquared();
			if (planeNormal.LengthSquared() <= 8E-05f)
			{
				ReportError(ResourceStrings4.GetString(-271440892));
			}
			effectorTarget = Vector3.Lerp(tipJoint.GetBone().Position, GoalPosition, Weight);
			// With partial weight the target, up vector and aim direction each move only part way
			// from the current pose.
			Vector3 up = Vector3.Lerp(rootJoint.GetUpVector(), planeNormal, Weight);
			Vector3 direction = Vector3.Lerp(midJoint.GetBone().Position - rootJoint.GetBone().Position, ComputeElbowPosition(effectorTarget, up), Weight);
			// This can be near zero, for example when the goal sits on the root and
			// ComputeElbowPosition returns zero; the current upper segment is used instead.
			if (direction.LengthSquared() <= 8E-05f)
			{
				direction = midJoint.GetBone().Position - rootJoint.GetBone().Position;
			}
			rootJoint.SolvedPosition = rootJoint.GetBone().Position;
			rootJoint.SolvedRotation = rootJoint.ComputeDeltaRotation(direction, up);
			midJoint.SolvedPosition = rootJoint.SolvedPosition + rootJoint.RotateOffset(rootJoint.SolvedRotation);
			midJoint.SolvedRotation = midJoint.ComputeDeltaRotation(effectorTarget - midJoint.SolvedPosition, midJoint.GetUpVector());
			tipJoint.SolvedPosition = midJoint.SolvedPosition + midJoint.RotateOffset(midJoint.SolvedRotation);
		}
		if (blendWeight > 0f)
		{
			// Runs even when Weight is 0, so the tip rotation blend is independent of the position
			// weight.
			tipJoint.SolvedRotation = Quaternion.Slerp(tipJoint.GetBone().GetRotation(), targetRotation, blendWeight);
		}
		OnSolveEnd();
	}

	protected virtual void OnPreSolve()
	{
	}

	protected virtual void OnSolveStart()
	{
	}

	protected virtual void OnSolveEnd()
	{
	}

	protected Vector3 ComputeElbowPosition(Vector3 target, Vector3 up)
	{
		Vector3 toTarget = target - rootJoint.GetBone().Position;
		if (toTarget.LengthSquared() <= 8E-05f)
		{
			return Vector3.Zero;
		}
		float lengthSquared = toTarget.LengthSquared();
		float length = (float)Math.Sqrt(lengthSquared);
		// Law of cosines: along is the elbow's distance along the root-to-target line; for
		// segments 1 and 1 and target distance 1.414, along = (2 + 1 - 1) / 2 / 1.414 = 0.707 and
		// across = sqrt(1 - 0.5) = 0.707.
		float along = (lengthSquared + rootJoint.SquaredLength - midJoint.SquaredLength) / 2f / length;
		// When the target is out of reach, along exceeds the upper length and the clamp makes
		// across 0, putting the elbow on the line.
		float across = (float)Math.Sqrt(VectorExtensions2.Clamp(rootJoint.SquaredLength - along * along, 0f, float.MaxValue));
		Vector3 side = Vector3.Cross(toTarget / length, up);
		// Returns an offset from the root, not a world position; Solve uses it as the upper
		// segment's aim direction.
		Vector3 result = VectorExtensions2.Rotate(VectorExtensions2.LookRotation(toTarget, side), new Vector3(0f, across, along));
		return result;
	}
}
