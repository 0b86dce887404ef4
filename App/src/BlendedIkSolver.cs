/*
 * Extends the two-bone solver with hooks that swap in a different pole (plane normal) for one
 * Solve and can pull the tip's final rotation toward a stored rotation. OnPreSolve records rest
 * rotations of the chain root, the root joint's parent and the tip. OnSolveStart replaces
 * planeNormal with the pole chosen by blendMode, and OnSolveEnd puts the old normal back, so each
 * solve starts from the unmodified normal.
 */
using System.Numerics;

internal sealed partial class BlendedIkSolver : TwoBoneIkSolver
{
	public partial struct WeightedSample
	{
		public WeightedSample(Vector3 direction, Vector3 vector)
		{
			sampleDirection = MathUtil.NormalizeSafe(direction);
			sampleVector = MathUtil.NormalizeSafe(vector);
			sampleWeight = 0f;
		}
	}

	public BlendedIkSolver()
	{
		this.ikBlend = 1f;
		// Sample 0 has a zero direction and is never weighted; its vector is the starting pole
		// that the later samples are blended onto in TargetLocalPosition mode.
		this.poleSamples = new WeightedSample[]
		{
			new WeightedSample(Vector3.Zero, new Vector3(1f, 0f, 0f)),
			new WeightedSample(new Vector3(-0.5f, 0f, -0.2f), new Vector3(-0.5f, 1f, -1f)),
			new WeightedSample(new Vector3(0.5f, -1f, -0.2f), new Vector3(0f, -0.5f, 1f)),
			new WeightedSample(new Vector3(0.5f, -0.5f, 1f), new Vector3(-1f, 1f, 1f))
		};
	}

	public void CaptureTipRotation()
	{
		if (!this.IsReady())
		{
			return;
		}
		this.savedTipRotation = this.tipJoint.GetBone().GetRotation();
		// The flag makes the next OnSolveStart use this rotation instead of the tip's rotation at
		// that moment; it is cleared there.
		this.tipRotationPending = true;
	}

	public void CaptureRootUp()
	{
		if (!this.IsReady())
		{
			return;
		}
		this.savedPole = this.rootJoint.GetUpVector();
		// Rest mode skips its own capture while this flag is set, so this up vector is used for
		// exactly one ComputePole call.
		this.targetPending = true;
	}

	protected override void OnPreSolve()
	{
		this.rootRestRotation = this.RootBone.GetRotation();
		if (this.rootJoint.GetBone().Parent != null)
		{
			// Stored as inverse(rootRest) * parentRest, so parent * inverse(parentRestDelta) *
			// inverse(rootRest) later reduces to the parent's rotation change since OnPreSolve.
			this.parentRestDelta = Quaternion.Inverse(this.rootRestRotation) * this.rootJoint.GetBone().Parent.GetRotation();
		}
		this.restTipRotation = this.tipJoint.GetBone().GetRotation();
		Vector3 normal = Vector3.Cross(this.midJoint.GetBone().Position - this.rootJoint.GetBone().Position, this.tipJoint.GetBone().Position - this.midJoint.GetBone().Position);
		if (normal.LengthSquared() > 8E-05f)
		{
			this.planeNormal = Vector3.Normalize(normal);
		}
		this.savedPole = this.planeNormal;
	}

	protected override void OnSolveStart()
	{
		if (this.Weight > 0f)
		{
			this.ikBlend = MathUtil.Clamp(this.ikBlend, 0f, 1f);
			this.rotationBlend = MathUtil.Clamp(this.rotationBlend, 0f, 1f);
			this.previousPole = this.planeNormal;
			this.planeNormal = MathUtil.NormalizeSafe(this.ComputePole());
		}
		if (this.rotationBlend * this.Weight > 0f)
		{
			this.savedBlendRotation =
				this.tipRotationPending
					? this.savedTipRotation
					: this.tipJoint.GetBone().GetRotation();
			this.tipRotationPending = false;
		}
	}

	protected override void OnSolveEnd()
	{
		if (this.Weight > 0f)
		{
			this.planeNormal = this.previousPole;
		}
		if (this.rotationBlend * this.Weight > 0f)
		{
			// Runs after the base Solve has slerped the tip toward targetRotation, so this
			// assignment replaces that result.
			this.tipJoint.SolvedRotation = Quaternion.Slerp(this.tipJoint.GetBone().GetRotation(), this.savedBlendRotation, this.rotationBlend * this.Weight);
		}
	}

	private Vector3 ComputePole()
	{
		float blend = this.ikBlend;
		if (blend <= 0f)
		{
			return this.planeNormal;
		}
		switch (this.blendMode)
		{
		default:
			return this.planeNormal;
		case IkBlendMode.Rest:
			// Without a pending CaptureRootUp, the root's current up is captured here, so Rest
			// mode follows the root each solve unless a capture was made beforehand.
			if (!this.targetPending)
			{
				this.CaptureRootUp();
			}
			this.targetPending = false;
			return Vector3.Lerp(this.planeNormal, this.savedPole, blend);
		case IkBlendMode.ParentRotation:
		{
			if (this.rootJoint.GetBone().Parent == null)
			{
				return this.planeNormal;
			}
			Quaternion parentDelta = this.rootJoint.GetBone().Parent.GetRotation() * Quaternion.Inverse(this.parentRestDelta);
			return MathUtil.Rotate(Quaternion.Slerp(Quaternion.Identity, parentDelta * Quaternion.Inverse(this.rootRestRotation), blend), this.planeNormal);
		}
		case IkBlendMode.TipRotation:
		{
			// Rotation taking the tip's rest rotation to targetRotation; blend scales it by
			// slerping from identity.
			Quaternion tipDelta = this.targetRotation * Quaternion.Inverse(this.restTipRotation);
			return MathUtil.Rotate(Quaternion.Slerp(Quaternion.Identity, tipDelta, blend), this.planeNormal);
		}
		case IkBlendMode.TargetLocalPosition:
		{
			if (this.rootJoint.GetBone().Parent == null)
			{
				return this.planeNormal;
			}
			if (this.mirrorMode == MirrorMode.None || this.mirrorMode == MirrorMode.Z)
			{
				this.ReportError(StringTable.Get(-271443236));
				return this.planeNormal;
			}
			Vector3 direction = MathUtil.NormalizeSafe(this.GoalPosition - this.rootJoint.GetBone().Position);
			// Expresses the root-to-goal direction in the root's rest frame as carried by the
			// parent's rotation since OnPreSolve; the rotation at the end maps the pole back.
			direction = MathUtil.Rotate(Quaternion.Inverse(this.rootJoint.GetBone().Parent.GetRotation() * Quaternion.Inverse(this.parentRestDelta)), direction);
			if (this.mirrorMode == MirrorMode.Y)
			{
				direction.X = -direction.X;
			}
			for (int i = 1; i < this.poleSamples.Length; i++)
			{
				// Each weight is the dot product of sample direction and goal direction, clamped
				// to 0..1 and then eased, so a sample facing away gets 0.
				this.poleSamples[i].sampleWeight = MathUtil.Clamp(Vector3.Dot(this.poleSamples[i].sampleDirection, direction), 0f, 1f);
				this.poleSamples[i].sampleWeight = SmootherStep(this.poleSamples[i].sampleWeight, 0f, 1f);
			}
			Vector3 pole = this.poleSamples[0].sampleVector;
			for (int j = 1; j < this.poleSamples.Length; j++)
			{
				pole = MathUtil.Blend(pole, this.poleSamples[j].sampleVector, this.poleSamples[j].sampleWeight);
			}
			if (this.mirrorMode == MirrorMode.Y)
			{
				pole.X = -pole.X;
				// Together these map (x, y, z) to (x, -y, -z).
				pole = -pole;
			}
			Vector3 result = MathUtil.Rotate(this.rootJoint.GetBone().Parent.GetRotation() * Quaternion.Inverse(this.parentRestDelta), pole);
			if (blend >= 1f)
			{
				return result;
			}
			return Vector3.Lerp(this.planeNormal, result, blend);
		}
		case IkBlendMode.TargetWorldPosition:
		{
			if (!this.targetPoint.HasValue)
			{
				this.ReportError(StringTable.Get(-271443318));
				return this.planeNormal;
			}
			// Normal of the plane through the root, the point given to SetTarget and the goal;
			// OnSolveStart normalizes it.
			Vector3 normal = Vector3.Cross(this.targetPoint.Value - this.rootJoint.GetBone().Position, this.GoalPosition - this.rootJoint.GetBone().Position);
			if (normal.LengthSquared() <= 8E-05f)
			{
				return this.planeNormal;
			}
			if (blend >= 1f)
			{
				return normal;
			}
			return Vector3.Lerp(this.planeNormal, normal, blend);
		}
		}
	}

	private static float SmootherStep(float t, float start, float range)
	{
		float squared = t * t;
		float cubed = squared * t;
		// Computes start + range * (6t^5 - 15t^4 + 10t^3); for example t = 0.5 gives 0.5, while t
		// = 0 and 1 give 0 and 1.
		return start + range * (6f * cubed * squared + -15f * squared * squared + 10f * cubed);
	}
}
