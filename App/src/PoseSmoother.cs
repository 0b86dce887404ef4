/*
 * Writes a predicted pose into a future frame of every character in a motion-capture session, and
 * chooses the optimizer objects for a scene from its camera count and depth-video flag.
 * ApplyPrediction picks a flat quaternion extrapolation or an IK-driven limb extrapolation. Both
 * paths first build a base pose with BuildBasePose, then extrapolate from earlier frames, then
 * store the result with StorePoseKeepingHands. Storing copies the target frame's existing hand
 * rotations back in and overwrites KeyPose1 and KeyPose2. The bone index arrays built once in the
 * constructor are shared by every copy and blend step, so they must match the session's character
 * layout.
 */
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;

using Bone3D = evveTix.CharacterAnimation.Bone3D;
using Pose3D = evveTix.CharacterAnimation.Pose3D;

/// <summary>
/// Holds per-character bone index sets. Every index comes from GetDepth and is used directly as a
/// position in a pose's Rotations array.
/// </summary>
internal sealed class PoseSmoother
{
	private readonly int[] blendedBoneIds;
	private readonly int[] leftHandBoneIds;
	private readonly int[] rightHandBoneIds;
	private readonly int[] leftArmBoneIds;
	private readonly int[] rightArmBoneIds;
	private readonly int[] leftLegBoneIds;
	private readonly int[] rightLegBoneIds;
	private readonly int[] headBoneIds;
	private readonly int[] spineBoneIds;
	/// <summary>
	/// Per-bone slerp weights for the nine extrapolated bones, all 0.5. Its keys also define the
	/// bone set that CopyAllRotations transfers.
	/// </summary>
	private readonly Dictionary<int, float> blendWeights;
	private readonly int[] bodyBoneIds;
	/// <summary>
	/// Divisor on the frame offset and on the extrapolated delta. At 1, the previous frame is
	/// simply frame minus step.
	/// </summary>
	private readonly int frameStep = 1;
	/// <summary>
	/// Fraction of the frame-to-frame translation change added to the root translation in the flat
	/// path.
	/// </summary>
	private readonly float translationBlend = 0.5f;
	/// <summary>
	/// Blend passed to Extrapolate in the IK path. With divisor 2, it adds 0.33 of the
	/// current-minus-older displacement.
	/// </summary>
	private readonly float ikBlend = 0.66f;
	private SecondOrderFilter firstFilter = new SecondOrderFilter();
	private SecondOrderFilter secondFilter = new SecondOrderFilter();
	private SecondOrderFilter thirdFilter = new SecondOrderFilter();
	private SecondOrderFilter fourthFilter = new SecondOrderFilter();
	public PoseSmoother(MotionCaptureSession session)
	{
		Character3D character = session.GetCharacter3D(0);
		// The collection initializer uses Dictionary.Add, so two of these bones returning the same
		// GetDepth value would throw here during construction.
		blendWeights = new Dictionary<int, float> { { character.Root.GetDepth(), 0.5f }, { character.RShoulder.GetDepth(), 0.5f }, { character.LShoulder.GetDepth(), 0.5f }, { character.RForearm.GetDepth(), 0.5f }, { character.LForearm.GetDepth(), 0.5f }, { character.RThigh.GetDepth(), 0.5f }, { character.LThigh.GetDepth(), 0.5f }, { character.RShin.GetDepth(), 0.5f }, { character.LShin.GetDepth(), 0.5f } };
		blendedBoneIds = blendWeights.Keys.ToArray();
		// Hand sets hold every descendant of each hand bone. They are the rotations that
		// StorePoseKeepingHands and ApplyFrameWindow take from the stored target pose.
		leftHandBoneIds = BoneHierarchyExtensions.Descendants(character.LHand).Select((Bone3D b) => b.GetDepth()).ToArray();
		rightHandBoneIds = BoneHierarchyExtensions.Descendants(character.RHand).Select((Bone3D b) => b.GetDepth()).ToArray();
		leftArmBoneIds = new int[] { character.LClavicle.GetDepth(), character.LShoulder.GetDepth(), character.LForearm.GetDepth() };
		rightArmBoneIds = new int[] { character.RClavicle.GetDepth(), character.RShoulder.GetDepth(), character.RForearm.GetDepth() };
		// Leg sets hold only the direct children of each thigh, not the thigh itself.
		leftLegBoneIds = BoneHierarchyExtensions.DirectChildren(character.LThigh).Select((Bone3D b) => b.GetDepth()).ToArray();
		rightLegBoneIds = BoneHierarchyExtensions.DirectChildren(character.RThigh).Select((Bone3D b) => b.GetDepth()).ToArray();
		headBoneIds = new int[] { character.Neck.GetDepth(), character.Head.GetDepth() };
		spineBoneIds = new int[] { character.Root.GetDepth(), character.LowerSpine.GetDepth(), character.MiddleSpine.GetDepth(), character.Chest.GetDepth() };
		// Concatenation keeps duplicates, so a bone shared between two groups is copied twice,
		// which gives the same result.
		bodyBoneIds = spineBoneIds.Concat(headBoneIds).Concat(leftArmBoneIds).Concat(rightArmBoneIds).Concat(leftLegBoneIds).Concat(rightLegBoneIds)
			.ToArray();
	}
	/// <summary>
	/// Returns 5 for exactly one camera without depth video, and 1 for every other scene.
	/// </summary>
	public static int ClassifyScene(MotionCaptureSession session)
	{
		if (session.Scene.Cameras.Count == 1 && !session.Scene.IsDepthVideo)
		{
			return 5;
		}
		session.IsFrameRateLow();
		return 1;
	}
	/// <summary>
	/// Zero or one camera without depth video yields only PoseConstraintSetup. Otherwise it yields
	/// CharacterPoseTracker, plus NeckHeadConstraint when both head flags are set. Being an
	/// iterator, nothing here runs until the sequence is enumerated.
	/// </summary>
	public static IEnumerable<PoseOptimizerBase> EnumeratePoseSources(MotionCaptureSession session)
	{
		if (session.Scene.Cameras.Count <= 1 && !session.Scene.IsDepthVideo)
		{
			yield return new PoseConstraintSetup();
			yield break;
		}
		yield return new CharacterPoseTracker();
		if (session.Scene.HeadTrackingEnabled && session.Scene.TrackHead)
		{
			yield return new NeckHeadConstraint();
		}
	}
	public static IEnumerable<PoseOptimizerBase> EnumerateDepthSources(MotionCaptureSession session)
	{
		// This condition is the exact negation of the one in EnumeratePoseSources, so exactly one
		// depth source is always produced.
		if (session.Scene.Cameras.Count > 1 || session.Scene.IsDepthVideo)
		{
			yield return new ProfileDefaults();
		}
		else
		{
			yield return new BalancePoseSolver();
		}
	}
	public void ApplyPrediction(int step, bool usePrediction, MotionCaptureSession session, int frame)
	{
		// A negative frame means use the session's current frame as the source frame.
		int startFrame = frame < 0 ? session.CurrentFrame : frame;
		if (session.Scene.PredictionType == PredictionType.LIMBS_IK)
		{
			ApplyIkPrediction(startFrame, step, usePrediction, session);
		}
		else
		{
			// Only LIMBS_IK and QUATERNION_DIFFS are handled. Any other prediction type throws rather
			// than leaving the target frame untouched.
			if (session.Scene.PredictionType != PredictionType.QUATERNION_DIFFS)
			{
				throw new ArgumentException();
			}
			ApplyFlatPrediction(startFrame, step, usePrediction, session);
		}
	}
	/// <summary>
	/// Writes frame + step from frame, frame - step and the target frame's own KeyPose2. For
	/// example, frame 10 and step 2 read frames 8, 10 and 12 and write frame 12. Each enabled body
	/// part's bones are moved halfway toward base + delta. Disabled parts keep the target frame's
	/// values taken by BuildBasePose.
	/// </summary>
	public void ApplyFlatPrediction(int frame, int step, bool usePrediction, MotionCaptureSession session)
	{
		Pose3D basePose;
		Pose3D blended;
		Character3D character;
		Pose3D delta;
		TrackingFlags flags;
		int i;
		int targetFrame = frame + step;
		Pose3D result;
		Pose3D previousPose;
		int previousFrame = frame - frameStep * step;
		flags = session.Scene.TrackingOptions.Calibration;
		// Hand key frames on the target frame are refreshed before any pose is read, so the hand
		// rotations that StorePoseKeepingHands later restores come from the refreshed frame.
		if (flags.RightArm)
		{
			KeyFrameHandler rHandKeyFrameHandler = session.RHandKeyFrameHandler;
			if (rHandKeyFrameHandler != null)
			{
				rHandKeyFrameHandler.RefreshFrameOnAllCharacters(targetFrame);
			}
		}
		if (flags.LeftArm)
		{
			KeyFrameHandler lHandKeyFrameHandler = session.LHandKeyFrameHandler;
			if (lHandKeyFrameHandler != null)
			{
				lHandKeyFrameHandler.RefreshFrameOnAllCharacters(targetFrame);
			}
		}
		for (i = 0; i < session.CharacterCount; i++)
		{
			basePose = BuildBasePose(session.CharacterMocaps[i].GetFrames()[frame], session.CharacterMocaps[i].GetFrames()[targetFrame], flags, session.GetCharacter3D(i));
			character = session.GetCharacter3D(i);
			result = basePose.Clone();
			if (usePrediction)
			{
				previousPose = session.CharacterMocaps[i].GetFrames()[previousFrame].KeyPose1.Clone();
				// A previous frame still equal to the character's T-pose gives no motion history,
				// so the base pose is stored without extrapolation.
				if (!Pose3D.IsSamePose(previousPose, character.TPose))
				{
					delta = Pose3D.Diff(previousPose, basePose);
					blended = basePose.Clone();
					if (flags.Torso)
					{
						BlendRotation(basePose, delta, blended, character.Root.GetDepth());
						// Translation gets half the frame-to-frame change. For example, base x 2.0
						// and delta x 0.4 give 2.2. Without the Torso flag, blended keeps
						// basePose's translation.
						blended.Translation = basePose.Translation + translationBlend * delta.Translation / frameStep;
					}
					if (flags.LeftLeg)
					{
						BlendRotation(basePose, delta, blended, character.LThigh.GetDepth());
						BlendRotation(basePose, delta, blended, character.LShin.GetDepth());
					}
					if (flags.RightLeg)
					{
						BlendRotation(basePose, delta, blended, character.RThigh.GetDepth());
						BlendRotation(basePose, delta, blended, character.RShin.GetDepth());
					}
					if (flags.LeftArm)
					{
						BlendRotation(basePose, delta, blended, character.LShoulder.GetDepth());
						BlendRotation(basePose, delta, blended, character.LForearm.GetDepth());
					}
					if (flags.RightArm)
					{
						BlendRotation(basePose, delta, blended, character.RShoulder.GetDepth());
						BlendRotation(basePose, delta, blended, character.RForearm.GetDepth());
					}
					// Only the translation and the nine blendWeights bones are carried into
					// result. All other bones stay as in basePose.
					CopyAllRotations(blended, result);
				}
			}
			StorePoseKeepingHands(session, i, targetFrame, result, flags);
		}
	}
	/// <summary>
	/// Takes the target frame's existing hand rotations and writes them into pose before storing
	/// it, so prediction never alters hands on tracked arms. When the target frame has no KeyPose1,
	/// pose is stored unchanged.
	/// </summary>
	private void StorePoseKeepingHands(MotionCaptureSession session, int characterIndex, int frame, Pose3D pose, TrackingFlags flags)
	{
		Pose3D stored = session.CharacterMocaps[characterIndex].GetFrames()[frame].KeyPose1;
		if (stored != null)
		{
			stored = stored.Clone();
			if (flags.LeftArm)
			{
				CopyLeftHandRotations(stored, pose);
			}
			if (flags.RightArm)
			{
				CopyRightHandRotations(stored, pose);
			}
		}
		StorePose(session, characterIndex, frame, pose);
	}
	public void StorePose(MotionCaptureSession session, int characterIndex, int frame, Pose3D pose)
	{
		// Separate clones go into KeyPose1 and KeyPose2, so later edits to one do not affect the
		// other or the caller's pose. KeyPose3 is cleared.
		session.CharacterMocaps[characterIndex].GetFrames()[frame].KeyPose2 = pose.Clone();
		session.CharacterMocaps[characterIndex].GetFrames()[frame].KeyPose1 = pose.Clone();
		session.CharacterMocaps[characterIndex].GetFrames()[frame].KeyPose3 = null;
	}
	/// <summary>
	/// Adds the delta rotation to the source, scaled by 1/frameStep, then slerps from the source
	/// toward that sum by the bone's weight. With 0.5, the result lies halfway. The bone must be a
	/// key of blendWeights, or the lookup throws.
	/// </summary>
	private void BlendRotation(Pose3D source, Pose3D delta, Pose3D target, int boneId)
	{
		Quaternion summed = Quaternion.Zero;
		Pose3D.Add(ref source.Rotations[boneId], ref delta.Rotations[boneId], 1f / frameStep, ref summed);
		Quaternion.Slerp(ref source.Rotations[boneId], ref summed, blendWeights[boneId], out target.Rotations[boneId]);
	}
	/// <summary>
	/// Starts from the current frame's KeyPose1. Every body part whose flag is off is overwritten
	/// with the next frame's KeyPose2, or with the current pose when that is null. Only enabled
	/// parts are therefore extrapolated from the current frame. The torso also takes translation.
	/// </summary>
	private Pose3D BuildBasePose(PoseStore current, PoseStore next, TrackingFlags flags, Character3D character)
	{
		Pose3D pose = current.KeyPose1.Clone();
		Pose3D nextPose = next.KeyPose2;
		if (nextPose == null)
		{
			nextPose = pose.Clone();
		}
		else
		{
			nextPose = nextPose.Clone();
		}
		if (!flags.Torso)
		{
			pose.Translation = nextPose.Translation;
			CopyRotations(nextPose, pose, spineBoneIds);
		}
		if (!flags.Head)
		{
			CopyRotations(nextPose, pose, headBoneIds);
		}
		if (!flags.LeftArm)
		{
			CopyRotations(nextPose, pose, leftArmBoneIds);
		}
		if (!flags.RightArm)
		{
			CopyRotations(nextPose, pose, rightArmBoneIds);
		}
		if (!flags.LeftLeg)
		{
			CopyRotations(nextPose, pose, leftLegBoneIds);
		}
		if (!flags.RightLeg)
		{
			CopyRotations(nextPose, pose, rightLegBoneIds);
		}
		return pose;
	}
	/// <summary>
	/// Reads frame - step and frame - 2*step. For example, frame 10 and step 2 read frames 8 and 6
	/// and write frame 12. The root rotation is slerped like the flat path. Root translation and
	/// each enabled limb's end bone are extrapolated from the older frame, and each limb is solved
	/// with IK toward its target.
	/// </summary>
	public void ApplyIkPrediction(int frame, int step, bool usePrediction, MotionCaptureSession session)
	{
		int i;
		TrackingFlags flags;
		Pose3D predicted;
		Character3D character;
		Pose3D basePose;
		int rootId;
		int targetFrame = frame + step;
		Matrix[] currentAbsolute;
		Matrix[] olderAbsolute;
		Matrix[] predictedAbsolute;
		Pose3D result;
		Pose3D olderPose;
		int previousFrame = frame - step;
		int olderFrame = frame - 2 * step;
		flags = session.Scene.TrackingOptions.Calibration;
		if (flags.RightArm)
		{
			KeyFrameHandler rHandKeyFrameHandler = session.RHandKeyFrameHandler;
			if (rHandKeyFrameHandler != null)
			{
				rHandKeyFrameHandler.RefreshFrameOnAllCharacters(targetFrame);
			}
		}
		if (flags.LeftArm)
		{
			KeyFrameHandler lHandKeyFrameHandler = session.LHandKeyFrameHandler;
			if (lHandKeyFrameHandler != null)
			{
				lHandKeyFrameHandler.RefreshFrameOnAllCharacters(targetFrame);
			}
		}
		for (i = 0; i < session.CharacterCount; i++)
		{
			basePose = BuildBasePose(session.CharacterMocaps[i].GetFrames()[frame], session.CharacterMocaps[i].GetFrames()[targetFrame], flags, session.GetCharacter3D(i));
			_ = session.GetCharacter3D(i);
			result = basePose.Clone();
			if (usePrediction)
			{
				// The delta is only used for the root rotation below.
				Pose3D delta = Pose3D.Diff(session.CharacterMocaps[i].GetFrames()[previousFrame].KeyPose1.Clone(), basePose);
				predicted = basePose.Clone();
				character = session.CharacterMocaps[i].GetCharacter();
				olderPose = session.CharacterMocaps[i].GetFrames()[olderFrame].KeyPose1.Clone();
				Quaternion blended;
				Quaternion summed = Quaternion.Zero;
				blended = Quaternion.Zero;
				if (flags.Torso)
				{
					rootId = character.Root.GetDepth();
					Pose3D.Add(ref basePose.Rotations[rootId], ref delta.Rotations[rootId], 1f / frameStep, ref summed);
					Quaternion.Slerp(ref basePose.Rotations[rootId], ref summed, blendWeights[rootId], out blended);
					predicted.Rotations[rootId] = blended;
					// For example, base x 1.0 and older x 0.4 give 1.0 + 0.6 * 0.66 / 2 = 1.198.
					predicted.Translation = Extrapolate(basePose.Translation, olderPose.Translation, ikBlend, 2);
				}
				// Absolute matrices are computed after the root update, so the predicted set
				// reflects the new root before limbs are solved against it.
				currentAbsolute = character.ToAbsolutePose(basePose);
				olderAbsolute = character.ToAbsolutePose(olderPose);
				predictedAbsolute = character.ToAbsolutePose(predicted);
				if (flags.LeftArm)
				{
					SolveLimb(character.LeftArm, predicted, predictedAbsolute, currentAbsolute, olderAbsolute, ikBlend, session);
				}
				if (flags.RightArm)
				{
					SolveLimb(character.RightArm, predicted, predictedAbsolute, currentAbsolute, olderAbsolute, ikBlend, session);
				}
				if (flags.LeftLeg)
				{
					SolveLimb(character.LeftLeg, predicted, predictedAbsolute, currentAbsolute, olderAbsolute, ikBlend, session);
				}
				if (flags.RightLeg)
				{
					SolveLimb(character.RightLeg, predicted, predictedAbsolute, currentAbsolute, olderAbsolute, ikBlend, session);
				}
				CopyAllRotations(predicted, result);
			}
			StorePoseKeepingHands(session, i, targetFrame, result, flags);
		}
	}
	private void SolveLimb(BoneLimitSolver limb, Pose3D pose, Matrix[] poseAbsolute, Matrix[] currentAbsolute, Matrix[] olderAbsolute, float blend, MotionCaptureSession session)
	{
		// Weight comes from the limb's pose and current absolute matrices. The end bone's world
		// position is pushed forward from the older frame by blend/2, giving the IK target. Joint
		// limits are applied after solving, so they constrain the solved rotations.
		float weight = limb.ComputeAsymmetryFactor(pose, currentAbsolute, session.Scene.JointLimitsType);
		Vector3 target = Extrapolate(currentAbsolute[limb.GetEndBone().GetDepth()].TranslationVector, olderAbsolute[limb.GetEndBone().GetDepth()].TranslationVector, blend, 2);
		limb.SolvePose(target, weight, pose, poseAbsolute);
		limb.ApplyJointLimits(pose, session.Scene.JointLimitsType);
	}
	private Vector3 ExtrapolateQuadratic(Vector3 position, Vector3 previous, Vector3 older, float previousWeight, float olderWeight)
	{
		// The three coefficients always sum to 1, so equal inputs return that same point. With
		// both weights 1, it reduces to 2*position - previous.
		return position * (1f + (previousWeight + olderWeight) * 0.5f) - previous * olderWeight + older * (olderWeight - previousWeight) * 0.5f;
	}
	private Vector3 Extrapolate(Vector3 current, Vector3 previous, float blend, int divisor)
	{
		// For example, current 1.0, previous 0.4, blend 0.66 and divisor 2 give 1.198. A divisor
		// of 0 yields infinity or NaN instead of throwing.
		return current + (current - previous) * blend / divisor;
	}
	/// <summary>
	/// Unlike the other paths, this ignores the tracking flags. It always refreshes both hands and
	/// restores both hands from the target frame. Every body rotation is slerped halfway between
	/// the current pose and current plus the last delta.
	/// </summary>
	public void ApplyFrameWindow(int step, bool usePrediction, MotionCaptureSession session)
	{
		int i;
		Pose3D currentPose;
		Pose3D storedPose;
		int currentFrame = session.CurrentFrame;
		int targetFrame = currentFrame + step;
		Pose3D result;
		int previousFrame = currentFrame - step;
		KeyFrameHandler rHandKeyFrameHandler = session.RHandKeyFrameHandler;
		if (rHandKeyFrameHandler != null)
		{
			rHandKeyFrameHandler.RefreshFrameOnAllCharacters(targetFrame);
		}
		KeyFrameHandler lHandKeyFrameHandler = session.LHandKeyFrameHandler;
		if (lHandKeyFrameHandler != null)
		{
			lHandKeyFrameHandler.RefreshFrameOnAllCharacters(targetFrame);
		}
		for (i = 0; i < session.CharacterCount; i++)
		{
			currentPose = session.CharacterMocaps[i].GetFrames()[currentFrame].KeyPose1.Clone();
			result = currentPose.Clone();
			if (usePrediction)
			{
				Pose3D delta = Pose3D.Diff(session.CharacterMocaps[i].GetFrames()[previousFrame].KeyPose1.Clone(), currentPose);
				Pose3D extrapolated = Pose3D.Add(currentPose, delta);
				Pose3D blended = Pose3D.Slerp(currentPose, extrapolated, 0.5f);
				CopyAllRotations(blended, result);
			}
			storedPose = session.CharacterMocaps[i].GetFrames()[targetFrame].KeyPose1;
			if (storedPose != null)
			{
				storedPose = storedPose.Clone();
				CopyHandRotations(storedPose, result);
			}
			StorePose(session, i, targetFrame, result);
		}
	}
	public void CopyAllRotations(Pose3D source, Pose3D target)
	{
		// Translation is copied along with the rotations, so the target's root position is
		// replaced too.
		target.Translation = source.Translation;
		CopyRotations(source, target, blendedBoneIds);
	}
	public void CopyBodyRotations(Pose3D source, Pose3D target)
	{
		target.Translation = source.Translation;
		CopyRotations(source, target, bodyBoneIds);
	}
	private void CopyHandRotations(Pose3D source, Pose3D target)
	{
		CopyLeftHandRotations(source, target);
		CopyRightHandRotations(source, target);
	}
	private void CopyLeftHandRotations(Pose3D source, Pose3D target)
	{
		CopyRotations(source, target, leftHandBoneIds);
	}
	private void CopyRightHandRotations(Pose3D source, Pose3D target)
	{
		CopyRotations(source, target, rightHandBoneIds);
	}
	private static void CopyRotations(Pose3D source, Pose3D target, int[] boneIds)
	{
		foreach (int boneId in boneIds)
		{
			// Rotations are quaternion structs, so each assignment copies the value and later
			// edits to source do not reach target.
			target.Rotations[boneId] = source.Rotations[boneId];
		}
	}
	/// <summary>
	/// Runs a constant-acceleration predict/correct cycle on a 3D point. Configure must be called
	/// before use, since the constructor only marks the filter as reset. Reset only sets the flag
	/// back and clears no state.
	/// </summary>
	private sealed class SecondOrderFilter
	{
		private float timeStep;
		private float positionGain;
		private float velocityGain;
		private float accelerationGain;
		private Vector3 position;
		private Vector3 velocity;
		private Vector3 acceleration;
		private Vector3 residual;
		private bool isReset;
		public SecondOrderFilter()
		{
			SetReset(true);
		}
		public bool IsReset()
		{
			return isReset;
		}
		private void SetReset(bool value)
		{
			isReset = value;
		}
		public void Reset()
		{
			SetReset(true);
		}
		public void Configure(float positionGain, float velocityGain, float accelerationGain, float timeStep, Vector3 position, Vector3 velocity, Vector3 acceleration)
		{
			this.positionGain = positionGain;
			this.velocityGain = velocityGain;
			this.accelerationGain = accelerationGain;
			this.timeStep = timeStep;
			this.position = position;
			this.velocity = velocity;
			this.acceleration = acceleration;
			SetReset(false);
		}
		public Vector3 Predict()
		{
			// Advances only position by p + v*dt + a*dt²/2. Velocity and acceleration stay as they
			// are until Update. For example, p 0, v 1, a 2 and dt 1 give 2.
			position = position + velocity * timeStep + acceleration * timeStep * timeStep / 2f;
			return position;
		}
		public void Update(Vector3 measured)
		{
			// The residual is measured against the last predicted position, so Predict must
			// precede Update. A timeStep of 0 makes the velocity and acceleration terms infinite
			// or NaN.
			residual = measured - position;
			position += positionGain * residual;
			velocity += velocityGain * residual / timeStep;
			// Acceleration is corrected by 2*gain*residual/dt². For example, residual 0.5, gain
			// 0.1 and dt 1 add 0.1.
			acceleration += 2f * accelerationGain * residual / timeStep / timeStep;
		}
	}
}
