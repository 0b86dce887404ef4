using evveTix.CharacterAnimation;
using evveTix.Optics;
using zalleLixSkeletonModels;
using System;
using System.Collections.Generic;
using static App.Views.JointLimits;

/// <summary>
/// Common base for skeleton fitters: owns the pose applier and the limits applied to hands, feet,
/// toes, spine and clavicles.
/// </summary>
public abstract class PoseSolverBase : PoseOptimizerBase
{
	protected CharacterPoseApplier Solver;//skeleton fitter

	protected List<BoneAxisFrame> Constraints;
	protected JointLimitsType JointLimits;

	protected bool extraJointsEnabled = true;

	public override int GetFeatureCount()
	{
		return Solver.GetConstraintCount();
	}

	public int CountSolverParams()
	{
		return Solver.GetConstraintCount();
	}

	public override int GetOutputCount()
	{
		return 128;
	}

	public override int GetMaxIterations()
	{
		return 100;
	}
	protected override void ApplyOptions(CharacterViewport s)
	{
		Constraints = new List<BoneAxisFrame>();
		JointLimits = s.JointLimitsType;
	}

	protected void CopyTPoseRotation(evveTix.CharacterAnimation.Pose3D p, Bone3D b)
	{
		p.Rotations[b.GetDepth()] = b.Character.TPose.Rotations[b.GetDepth()];
	}

	/// <summary>
	/// Consumes two values per constraint from a, starting at k, and advances k past them; it does
	/// nothing when Constraints is null.
	/// </summary>
	protected void ReadConstraintRotations(ref int k, double[] a, PoseStore z)
	{
		if (Constraints != null)
		{
			for (int i = 0; i < Constraints.Count; i++)
			{
				float x = (float)a[k];
				k++;
				float y = (float)a[k];
				k++;

				var q2 = Constraints[i].ComputeRotation(x, y);
				// Rotations are indexed by bone depth, so every bone written here needs its own
				// depth slot in the pose.
				z.KeyPose1.Rotations[Constraints[i].Bone().GetDepth()] = q2;
			}
		}
	}

	/// <summary>
	/// Adds new bone to control list for this step
	/// </summary>
	/// <param name="bone3D">bone</param>
	protected void AddConstraint(Bone3D bone3D, float range)
	{
		BoneAxisFrame lfr = new BoneAxisFrame(bone3D, range);
		Constraints.Add(lfr);
		lfr.ApplyPose(setup.GetSelectedPose());
	}

	public override void FillSample(double[] a, PoseStore r)
	{
		// Each sample starts from the setup pose, so motion from earlier samples never
		// accumulates.
		r.KeyPose1.CopyFrom(setup.GetSelectedPose());
		Solver.ApplyMotion(a, r.KeyPose1);
		r.Appearance = null;
	}

	protected override double EvaluateCost(double[] a)
	{
		return 0;
	}

	protected int ScaleToSpeed(int a)
	{
		TrackingFlags ut = options.Calibration;
		int supported = Convert.ToInt32(ut.Torso) + Convert.ToInt32(ut.LeftArm) + Convert.ToInt32(ut.RightArm) + Convert.ToInt32(ut.LeftLeg) + Convert.ToInt32(ut.RightLeg);
		// Scales the distance above 40 by the fraction of enabled flags out of five, e.g. a = 100
		// with 3 flags gives 40 + 60*3/5 = 76; with no flags it is always 40.
		return 40 + ((a - 40) * supported) / 5;
	}

	protected void SmoothSpine(PoseStore ae)
	{
		var c = Solver.GetCharacter();
		switch (options.SpineOptions)
		{
			case 0:
				var q1 = c.TPose.Rotations[c.MiddleSpine.GetDepth()];
				var q2 = ae.KeyPose1.Rotations[c.Chest.GetDepth()];
				// Takes 30 percent of the way from the T-pose middle spine toward the chest
				// rotation.
				var q3 = SharpDX.Quaternion.Slerp(q1, q2, 0.3f);
				q3.Normalize();
				ae.KeyPose1.Rotations[c.MiddleSpine.GetDepth()] = q3;
				break;
			default:
				var q = ae.KeyPose1.Rotations[c.Chest.GetDepth()];
				// Any other option copies the chest rotation onto both lower spine joints.
				ae.KeyPose1.Rotations[c.MiddleSpine.GetDepth()] = q;
				ae.KeyPose1.Rotations[c.LowerSpine.GetDepth()] = q;
				break;
		}
	}

	protected void AlignClavicles(PoseStore r)
	{
		var c = Solver.GetCharacter();
		AlignClavicle(c.LClavicle, r.KeyPose1);
		AlignClavicle(c.RClavicle, r.KeyPose1);
	}

	protected void AlignClavicle(Bone3D bone, Pose3D pose)
	{
		var c = Solver.GetCharacter();
		var q1 = pose.Rotations[bone.GetDepth()];
		var ang = c.GetPreferedClavicleAngleInRadians(bone, pose);
		var q2 = SharpDX.Quaternion.RotationAxis(SharpDX.Vector3.UnitZ, ang);
		q2.Normalize();
		pose.Rotations[bone.GetDepth()] = q2;
		// Compensates the child so its world orientation stays q1*q3 after the clavicle is
		// replaced, which requires at least one child bone.
		var nextBone = bone.Children[0];
		var q3 = pose.Rotations[nextBone.GetDepth()];
		var q4 = SharpDX.Quaternion.Invert(q2) * q1 * q3;
		q4.Normalize();
		pose.Rotations[nextBone.GetDepth()] = q4;
	}

	public override void SetInitialPose(evveTix.CharacterAnimation.Pose3D pose)
	{
		base.SetInitialPose(pose);
		var c = setup.GetSelectedCharacter();

		// Without depth the feet and toes are reset to the T-pose here; with depth they are
		// limited later by ApplyToeLimits.
		if (!options.UseDepth)
		{
			if (options.Calibration.LeftLeg)
			{
				ResetBoneRotation(c.LFoot, pose);
				ResetBoneRotation(c.LToe, pose);
			}
			if (options.Calibration.RightLeg)
			{
				ResetBoneRotation(c.RFoot, pose);
				ResetBoneRotation(c.RToe, pose);
			}
		}

		// The head and neck are reset only while extra joints are enabled and hand tracking is
		// off.
		if ((extraJointsEnabled && !options.TrackHands) && options.Calibration.Head)
		{
			ResetBoneRotation(c.Head, pose);
			ResetBoneRotation(c.Neck, pose);
		}
	}

	protected void ResetBoneRotation(Bone3D b, evveTix.CharacterAnimation.Pose3D p)
	{
		p.Rotations[b.GetDepth()] = b.Character.TPose.Rotations[b.GetDepth()];
	}

	protected void ApplyToeLimits(evveTix.CharacterAnimation.Pose3D p)
	{
		ApplyLeftToeLimitIfEnabled(Solver.GetCharacter(), options, JointLimits, p);
		ApplyRightToeLimitIfEnabled(Solver.GetCharacter(), options, JointLimits, p);
	}

	public static void ApplyLeftToeLimitIfEnabled(Character3D c, TrackingOptions r, JointLimitsType l, evveTix.CharacterAnimation.Pose3D p)
	{
		if (r.UseDepth && r.Calibration.LeftLeg)
			LimitLeftToe(c, l, p);
	}

	public static void ApplyRightToeLimitIfEnabled(Character3D c, TrackingOptions r, JointLimitsType l, evveTix.CharacterAnimation.Pose3D p)
	{
		if (r.UseDepth && r.Calibration.RightLeg)
			LimitRightToe(c, l, p);
	}

	public static void LimitLeftToe(Character3D c, JointLimitsType l, evveTix.CharacterAnimation.Pose3D p)
	{
		JointLimitCostFunction.Optimize(new ToeAngleAdjuster(c.LToe, p, l));
	}

	public static void LimitRightToe(Character3D c, JointLimitsType l, evveTix.CharacterAnimation.Pose3D p)
	{
		JointLimitCostFunction.Optimize(new ToeAngleAdjuster(c.RToe, p, l));
	}

	protected void ApplyHandLimits(evveTix.CharacterAnimation.Pose3D p)
	{
		if (extraJointsEnabled)
		{
			// The hand reset happens before the limits below, so the limits start from the T-pose
			// rotation.
			if (options.Calibration.LeftArm)
				ResetBoneRotation(Solver.GetCharacter().LHand, p);
			if (options.Calibration.RightArm)
				ResetBoneRotation(Solver.GetCharacter().RHand, p);
		}

		LimitLeftHand(Solver.GetCharacter(), options, JointLimits, p);
		LimitRightHand(Solver.GetCharacter(), options, JointLimits, p);
	}

	public static void LimitLeftHand(Character3D c, TrackingOptions r, JointLimitsType l, evveTix.CharacterAnimation.Pose3D p)
	{
		if (r.Calibration.LeftArm)
			JointLimitCostFunction.Optimize(new ArmPoseConstraint(c.LHand, p, l));
	}

	public static void LimitRightHand(Character3D c, TrackingOptions r, JointLimitsType l, evveTix.CharacterAnimation.Pose3D p)
	{
		if (r.Calibration.RightArm)
			JointLimitCostFunction.Optimize(new ArmPoseConstraint(c.RHand, p, l));
	}

	protected void ApplyFootLimits(evveTix.CharacterAnimation.Pose3D p)
	{
		var c = Solver.GetCharacter();
		if (options.Calibration.LeftLeg)
			RemoveFootTwist(c.LFoot, p);
		if (options.Calibration.RightLeg)
			RemoveFootTwist(c.RFoot, p);
	}

	void RemoveFootTwist(Bone3D fb, evveTix.CharacterAnimation.Pose3D p)
	{
		// Keeps only the swing that points the first child along its rotated direction, dropping
		// the twist about that axis.
		var q = SharpDX.Vector3.Transform(fb.Children[0].Offset, p.Rotations[fb.GetDepth()]);
		var q1 = VectorAngles.RotationBetweenVectors(fb.Children[0].Offset, q);
		p.Rotations[fb.GetDepth()] = q1;
	}

	protected virtual void RemoveClavicleTwists(evveTix.CharacterAnimation.Pose3D p)
	{
		RemoveClavicleTwist(setup.GetSelectedCharacter().RClavicle, p);
		RemoveClavicleTwist(setup.GetSelectedCharacter().LClavicle, p);
	}

	void RemoveClavicleTwist(Bone3D b, evveTix.CharacterAnimation.Pose3D p)
	{
		var q = SharpDX.Vector3.Transform(b.Children[0].Offset, p.Rotations[b.GetDepth()]);
		var q1 = VectorAngles.RotationBetweenVectors(b.Children[0].Offset, q);
		p.Rotations[b.GetDepth()] = q1;
	}
}
