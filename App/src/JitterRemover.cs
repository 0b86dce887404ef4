/*
 * Reduces frame-to-frame noise in captured character motion, and can check a frame range for
 * missing poses. SmoothJointsInRange is the main path. PrepareFrames widens the source's frame
 * range by up to three frames on each side, copies each frame's selected pose into KeyPose1, runs
 * spline passes per body part, and fills each frame's absolute bone matrices and per-joint arrays;
 * RemoveJitter then runs SmoothFrame on every frame in parallel. SmoothFrame writes only into the
 * current frame's JointPositions, JointWeights and JointRotations, reading at most 30 neighbouring
 * frames on each side. Per-bone settings come from arrays indexed by each bone's GetDepth() value,
 * and 0 means the bone is left alone.
 */
using System;
using evveTix.CharacterAnimation;
using velveMex;
using System.Linq;
using evveTix.MotionCapture;
using System.Threading.Tasks;
using zalleLixMath;
using App.Views;

public sealed class JitterRemover {

	/// <summary>
	/// Returns the pose to smooth for one frame. With UseDnnPose set, that is the filtered DNN pose
	/// entry, or null if the frame has none; otherwise it is KeyPose2. Callers treat null as a
	/// missing pose.
	/// </summary>
	public static Pose3D GetFramePose(IMotionSource source, int frame) {
		PoseStore poseStore = source.GetFrames()[frame];
		if (source.GetJitterOptions().UseDnnPose) {
			if (poseStore.GetPoseEntries().ContainsKey(PoseStore.DnnPoseKind.Filtered)) {
				return poseStore.GetPoseEntries()[PoseStore.DnnPoseKind.Filtered].GetPose3D();
			} else {
				return null;
			}
		} else {
			return poseStore.KeyPose2;
		}
	}

	/// <summary>
	/// Makes the same choice as GetFramePose, but the caller supplies the flag and the frame's
	/// PoseStore directly.
	/// </summary>
	public static Pose3D SelectPose(bool useDnnPose, PoseStore poseStore) {
		if (useDnnPose) {
			if (poseStore.GetPoseEntries().ContainsKey(PoseStore.DnnPoseKind.Filtered)) {
				return poseStore.GetPoseEntries()[PoseStore.DnnPoseKind.Filtered].GetPose3D();
			} else {
				return null;
			}
		} else {
			return poseStore.KeyPose2;
		}
	}

	/// <summary>
	/// Clamps begin to 0 and end to MaxFrameIndex, then scans characters in order and frames begin
	/// to end inclusive within each. Returns false with the first frame that lacks a pose, or true
	/// with -1 when none is missing or the clamped range is empty. All of character 0's frames are
	/// checked before character 1's, so the reported frame need not be the earliest across
	/// characters.
	/// </summary>
	public static bool FindFirstMissingPose(MotionCaptureSession scene, int begin, int end, out int trackedFrame) {
		MotionProject project = scene.Project;

		if (begin < 0) begin = 0;
		if (end > project.MaxFrameIndex) end = project.MaxFrameIndex;

		for (int c = 0; c < project.GetCharacters().Length; c++) {
			for (int f = begin; f <= end; f++) {
				if (GetFramePose(scene.CharacterMocaps[c], f) == null) {
					trackedFrame = f;
					return false;
				}
			}
		}

		trackedFrame = -1;
		return true;
	}

	/// <summary>
	/// Runs the missing-pose scan over the project's region of interest.
	/// </summary>
	public static bool CheckRegionOfInterest(MotionCaptureSession scene, out int trackedFrame) {
		MotionProject project = scene.Project;
		int begin = project.RegionOfInterest.BeginFrame;
		int end = project.RegionOfInterest.EndFrame;

		return FindFirstMissingPose(scene, begin, end, out trackedFrame);
	}

	/// <summary>
	/// The work handed to the status window blocks until the scene dispatcher has smoothed every
	/// character, so bone data is changed on that dispatcher's thread.
	/// </summary>
	public static void SmoothProjectOnUi(MotionCaptureSession scene, bool smoothRoot) {
		StatusWindow.ShowAndInvoke(new Action(delegate () {
			scene.Dispatcher.InvokeAsync(new Action(delegate () {
				for (int c = 0; c < scene.CharacterCount; c++) {
					SmoothCharacter(scene, c, smoothRoot);
				}
			})).Wait();
		}), ResourceStrings4.GetString(-194629347), false, true);
	}

	/// <summary>
	/// The widened frame range reported by SmoothJointsInRange is not used here; the scene is
	/// redrawn once the character is smoothed.
	/// </summary>
	static void SmoothCharacter(MotionCaptureSession scene, int characterIndex, bool smoothRoot) {
		int beginFrame, endFrame;
		SmoothJointsInRange(
			scene.CharacterMocaps[characterIndex],
			scene.Scene.JointLimitsType,
			smoothRoot,
			out beginFrame,
			out endFrame);

		scene.Scene.DrawAndPresent();
	}

	/// <summary>
	/// PrepareFrames must run first: it widens the range reported through the out parameters, and
	/// it allocates the per-frame arrays and bone matrices that RemoveJitter reads and writes.
	/// </summary>
	public static void SmoothJointsInRange(IMotionSource source, JointLimits.JointLimitsType jointLimitsType, bool smoothRoot, out int modifiedBeginFrame, out int modifiedEndFrame) {
		PrepareFrames(source, out modifiedBeginFrame, out modifiedEndFrame, smoothRoot);

		float[] stdDeviationPositionInMeter = GetStdDeviPositionInMeter(source.GetCharacter(), source.GetJitterOptions());
		float[] maxSlopePositionInMeter = GetMaxSlopePositionInMeter(source.GetCharacter(), source.GetJitterOptions());

		RemoveJitter(
			source,
			stdDeviationPositionInMeter,
			maxSlopePositionInMeter,
			modifiedBeginFrame,
			modifiedEndFrame,
			jointLimitsType
			);
	}

	/// <summary>
	/// Builds a position tolerance in metres for each bone, indexed by GetDepth(); bones left at 0
	/// get no position smoothing. Any body-part option above 0 enables that part's entries, e.g.
	/// Torso 1 gives the root 0.02 and each thigh 0.03.
	/// </summary>
	static float[] GetStdDeviPositionInMeter(Character3D character3D, JitterRemovalOptions jitterRemovalOptions) {
		float[] ret = new float[character3D.Bones.Count];

		if (jitterRemovalOptions.Torso > 0) {
			ret[character3D.Root.GetDepth()] = 0.02f;
			ret[character3D.LowerSpine.GetDepth()] = 0.02f;
			ret[character3D.MiddleSpine.GetDepth()] = 0.02f;
			ret[character3D.Chest.GetDepth()] = 0.02f;
			ret[character3D.Neck.GetDepth()] = 0.02f;
			ret[character3D.LClavicle.GetDepth()] = 0.02f;
			ret[character3D.RClavicle.GetDepth()] = 0.02f;
			ret[character3D.LShoulder.GetDepth()] = 0.03f;
			ret[character3D.RShoulder.GetDepth()] = 0.03f;
			ret[character3D.LThigh.GetDepth()] = 0.03f;
			ret[character3D.RThigh.GetDepth()] = 0.03f;
		}

		if (jitterRemovalOptions.Head > 0) {
			// Only the head's first child gets a position tolerance, not the head bone itself.
			ret[character3D.Head.Children[0].GetDepth()] = 0.04f;
		}

		if (jitterRemovalOptions.LeftArm > 0) {
			ret[character3D.LForearm.GetDepth()] = 0.02f;
			ret[character3D.LHand.GetDepth()] = 0.04f;
		}

		if (jitterRemovalOptions.RightArm > 0) {
			ret[character3D.RForearm.GetDepth()] = 0.02f;
			ret[character3D.RHand.GetDepth()] = 0.04f;
		}

		if (jitterRemovalOptions.LeftLeg > 0) {
			ret[character3D.LShin.GetDepth()] = 0.02f;
			ret[character3D.LFoot.GetDepth()] = 0.04f;
			ret[character3D.LToe.GetDepth()] = 0.04f;
		}

		if (jitterRemovalOptions.RightLeg > 0) {
			ret[character3D.RShin.GetDepth()] = 0.02f;
			ret[character3D.RFoot.GetDepth()] = 0.04f;
			ret[character3D.RToe.GetDepth()] = 0.04f;
		}

		return ret;
	}

	/// <summary>
	/// Builds rotation tolerances per bone. SmoothRotationsNearby reads each entry as degrees, so
	/// Root's 3 becomes about 0.052 radians. Limb entries stay 0, so limbs get no rotation
	/// smoothing.
	/// </summary>
	static float[] GetMaxSlopePositionInMeter(Character3D character3D, JitterRemovalOptions jitterRemovalOptions) {
		float[] ret = new float[character3D.Bones.Count];

		if (jitterRemovalOptions.Torso > 0) {
			ret[character3D.Root.GetDepth()] = 3f;
			ret[character3D.LowerSpine.GetDepth()] = 4f;
			ret[character3D.MiddleSpine.GetDepth()] = 4f;
			ret[character3D.Chest.GetDepth()] = 4f;
			ret[character3D.LClavicle.GetDepth()] = 4f;
			ret[character3D.RClavicle.GetDepth()] = 4f;
		}

		if (jitterRemovalOptions.Head > 0) {
			// Here Neck belongs to the head setting, while for position tolerance it is covered by
			// the torso setting.
			ret[character3D.Neck.GetDepth()] = 5f;
			ret[character3D.Head.GetDepth()] = 5f;
		}

		return ret;
	}

	/// <summary>
	/// Extends BeginFrame backwards and EndFrame forwards by up to three frames each, stopping at
	/// the first missing pose or at the edge of the frame list. Example: BeginFrame 10 with poses
	/// at 9 and 8 but none at 7 gives 8; EndFrame 50 with 52 frames gives 51. If the boundary frame
	/// itself lacks a pose, the range stays at BeginFrame or at the clamped EndFrame.
	/// </summary>
	public static void FindExtendedRange(IMotionSource source, out int modifiedBeginFrame, out int modifiedEndFrame) {
		modifiedBeginFrame = source.BeginFrame;
		for (int c = source.BeginFrame; c >= source.BeginFrame - 3 && c >= 0; c--) {
			if (GetFramePose(source, c) == null) {
				break;
			}

			modifiedBeginFrame = c;
		}

		// Clamped so that an EndFrame past the last stored frame still yields a valid index.
		modifiedEndFrame = Math.Min(source.EndFrame, source.GetFrames().Count - 1);
		for (int c = source.EndFrame; c <= source.EndFrame + 3 && c < source.GetFrames().Count; c++) {
			if (GetFramePose(source, c) == null) {
				break;
			}

			modifiedEndFrame = c;
		}
	}

	static void PrepareFrames(IMotionSource source, out int beginFrame, out int endFrame, bool smoothRoot) {
		int c, f;
		FindExtendedRange(source, out beginFrame, out endFrame);
		Character3D character3D = source.GetCharacter();
		// Every frame in the widened range must have a pose, since Clone is called on the result;
		// FindExtendedRange only checks the frames it adds.
		for (f = beginFrame; f <= endFrame; f++) {
			if (!smoothRoot) {
				// Without root smoothing, KeyPose3 is cleared on each frame in the range.
				source.GetFrames()[f].KeyPose3 = null;
			}
			source.GetFrames()[f].KeyPose1 = GetFramePose(source, f).Clone();
		}

		// An option value n gives n - 1 spline passes, so 1 enables only the tolerances above and
		// 3 runs two passes. Each pass uses one new interpolator, shared by all bones of that body
		// part.
		for (int i = 0; i < source.GetJitterOptions().Torso - 1; i++) {
			SplineInterpolator torsoSpline = new SplineInterpolator();
			source.Splice(character3D.Root.GetDepth(), torsoSpline, beginFrame, endFrame);
			source.Splice(character3D.LowerSpine.GetDepth(), torsoSpline, beginFrame, endFrame);
			source.Splice(character3D.MiddleSpine.GetDepth(), torsoSpline, beginFrame, endFrame);
			source.Splice(character3D.Chest.GetDepth(), torsoSpline, beginFrame, endFrame);
			source.Splice(character3D.LClavicle.GetDepth(), torsoSpline, beginFrame, endFrame);
			source.Splice(character3D.RClavicle.GetDepth(), torsoSpline, beginFrame, endFrame);
		}

		for (int i = 0; i < source.GetJitterOptions().Head - 1; i++) {
			SplineInterpolator headSpline = new SplineInterpolator();
			source.Splice(character3D.Neck.GetDepth(), headSpline, beginFrame, endFrame);
			source.Splice(character3D.Head.GetDepth(), headSpline, beginFrame, endFrame);
		}

		for (int i = 0; i < source.GetJitterOptions().LeftArm - 1; i++) {
			SplineInterpolator leftArmSpline = new SplineInterpolator();
			source.Splice(character3D.LShoulder.GetDepth(), leftArmSpline, beginFrame, endFrame);
			source.Splice(character3D.LForearm.GetDepth(), leftArmSpline, beginFrame, endFrame);
			source.Splice(character3D.LHand.GetDepth(), leftArmSpline, beginFrame, endFrame);
		}

		for (int i = 0; i < source.GetJitterOptions().RightArm - 1; i++) {
			SplineInterpolator rightArmSpline = new SplineInterpolator();
			source.Splice(character3D.RShoulder.GetDepth(), rightArmSpline, beginFrame, endFrame);
			source.Splice(character3D.RForearm.GetDepth(), rightArmSpline, beginFrame, endFrame);
			source.Splice(character3D.RHand.GetDepth(), rightArmSpline, beginFrame, endFrame);
		}

		for (int i = 0; i < source.GetJitterOptions().LeftLeg - 1; i++) {
			SplineInterpolator leftLegSpline = new SplineInterpolator();
			source.Splice(character3D.LThigh.GetDepth(), leftLegSpline, beginFrame, endFrame);
			source.Splice(character3D.LShin.GetDepth(), leftLegSpline, beginFrame, endFrame);
			source.Splice(character3D.LFoot.GetDepth(), leftLegSpline, beginFrame, endFrame);
			source.Splice(character3D.LToe.GetDepth(), leftLegSpline, beginFrame, endFrame);
		}

		for (int i = 0; i < source.GetJitterOptions().RightLeg - 1; i++) {
			SplineInterpolator rightLegSpline = new SplineInterpolator();
			source.Splice(character3D.RThigh.GetDepth(), rightLegSpline, beginFrame, endFrame);
			source.Splice(character3D.RShin.GetDepth(), rightLegSpline, beginFrame, endFrame);
			source.Splice(character3D.RFoot.GetDepth(), rightLegSpline, beginFrame, endFrame);
			source.Splice(character3D.RToe.GetDepth(), rightLegSpline, beginFrame, endFrame);
		}

		// Resets the per-frame outputs. JointPositions default to the absolute bone translations
		// of KeyPose1, while JointWeights and JointRotations start with null entries and are
		// filled only where a smoothing window qualifies.
		for (c = beginFrame; c <= endFrame; c++) {
			source.GetFrames()[c].JointPositions = new SharpDX.Vector3[character3D.Bones.Count];
			source.GetFrames()[c].JointWeights = new float?[character3D.Bones.Count];
			source.GetFrames()[c].BoneMatrices = character3D.ToAbsolutePose(source.GetFrames()[c].KeyPose1);
			source.GetFrames()[c].JointRotations = new SharpDX.Quaternion?[character3D.Bones.Count];
			for (int i = 0; i < character3D.Bones.Count; i++) {
				source.GetFrames()[c].JointPositions[i] = source.GetFrames()[c].BoneMatrices[i].TranslationVector;
			}
		}
	}

	/// <summary>
	/// Processes frames in blocks of about 1000, each block in parallel; Parallel.For's upper bound
	/// is exclusive, hence toFrame + 1. Running frames in parallel works because each SmoothFrame
	/// call writes only its own frame's arrays and only reads its neighbours.
	/// </summary>
	static void RemoveJitter(IMotionSource source, float[] stdDeviationPositionInMeter, float[] maxSlopePositionInMeter, int beginFrame, int endFrame, JointLimits.JointLimitsType jointLimitsType) {
		ParallelOptions parallelOptions = new ParallelOptions();
		parallelOptions.MaxDegreeOfParallelism = System.Environment.ProcessorCount;
		for (int d = beginFrame; d <= endFrame; d += 1000) {
			int toFrame = Math.Min(d + 1000, endFrame); // endFrame is included.
			Parallel.For(d, toFrame + 1, parallelOptions, (f) => {
				SmoothFrame(source, f, stdDeviationPositionInMeter, maxSlopePositionInMeter, beginFrame, endFrame, jointLimitsType);
			});
		}
	}

	static void SmoothFrame(IMotionSource source, int f, float[] stdDeviationPositionInMeter, float[] maxSlopePositionInMeter, int beginFrame, int endFrame, JointLimits.JointLimitsType jointLimitsType) {
		// Caps how many neighbouring frames are counted on each side of a frame.
		int jitterFrames = 30;

		// Shoulders and thighs get twist averaging, and the listed torso and head bones get
		// rotation smoothing; rotation smoothing skips any bone whose tolerance is 0.
		TrimSpikeRotation(source, f, source.GetCharacter().RShoulder, beginFrame, endFrame, jointLimitsType);
		TrimSpikeRotation(source, f, source.GetCharacter().LShoulder, beginFrame, endFrame, jointLimitsType);
		TrimSpikeRotation(source, f, source.GetCharacter().RThigh, beginFrame, endFrame, jointLimitsType);
		TrimSpikeRotation(source, f, source.GetCharacter().LThigh, beginFrame, endFrame, jointLimitsType);

		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().Root, beginFrame, endFrame);
		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().LowerSpine, beginFrame, endFrame);
		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().MiddleSpine, beginFrame, endFrame);
		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().Chest, beginFrame, endFrame);
		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().Neck, beginFrame, endFrame);
		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().Head, beginFrame, endFrame);
		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().LClavicle, beginFrame, endFrame);
		SmoothRotationsNearby(source, f, maxSlopePositionInMeter, source.GetCharacter().RClavicle, beginFrame, endFrame);

		for (int i = 0; i < source.GetCharacter().Bones.Count; i++) {
			// A bone is smoothed only when it has a tolerance and at least 3 consecutive
			// neighbours on each side stay within sqrt(2) times that tolerance of this frame's
			// position. Example: 0.02 m gives a squared limit of 0.0008, about 0.028 m.
			if (stdDeviationPositionInMeter[i] > 0) {
				float std = stdDeviationPositionInMeter[i] * stdDeviationPositionInMeter[i];
				SharpDX.Vector3 p = source.GetFrames()[f].BoneMatrices[i].TranslationVector;
				int z = 0;
				for (int c = f - 1; c >= beginFrame; c--) {
					SharpDX.Vector3 cp = source.GetFrames()[c].BoneMatrices[i].TranslationVector;
					SharpDX.Vector3 diffv = p - cp;
					if (diffv.LengthSquared() >= 2 * std) {
						break;
					}
					z++;
					if (z >= jitterFrames) {
						break;
					}
				}
				int z2 = 0;
				for (int d = f + 1; d <= endFrame; d++) {
					SharpDX.Vector3 np = source.GetFrames()[d].BoneMatrices[i].TranslationVector;
					if ((p - np).LengthSquared() >= 2 * std) {
						break;
					}
					z2++;
					if (z2 >= jitterFrames) {
						break;
					}
				}
				if (z >= 3 && z2 >= 3) {
					SharpDX.Vector3 sum = SharpDX.Vector3.Zero;
					float sum_weight = 0;
					// Takes a Gaussian-weighted mean of the bone position over the window, with
					// weight exp(-(Δ/(0.5/frameRate))²) where Δ is the frame offset; the result
					// replaces this frame's JointPositions entry.
					for (int g = f - z; g <= f + z2; g++) {
						SharpDX.Vector3 xyz = source.GetFrames()[g].BoneMatrices[i].TranslationVector;
						float diff = g - f;
						float weight = (float)(0.5 / source.GetFrameRate());
						diff = diff / weight;
						float wt = (float)Math.Exp(-diff * diff);
						sum += xyz * wt;
						sum_weight += wt;
					}
					source.GetFrames()[f].JointPositions[i] = sum / sum_weight;
				}
			}
		}
	}

	/// <summary>
	/// Returns the angle in degrees between two segments in absolute bone positions: bone to its
	/// first child, and that child to its own first child. The bone therefore needs a child and a
	/// grandchild.
	/// </summary>
	static float GetTwistAngle(IMotionSource source, int frame, Bone3D bone) {
		Bone3D d1 = bone;
		Bone3D d2 = bone.Children[0];
		SharpDX.Vector3 parentPos = source.GetFrames()[frame].BoneMatrices[d1.GetDepth()].TranslationVector;
		SharpDX.Vector3 loweredPos = source.GetFrames()[frame].BoneMatrices[d2.GetDepth()].TranslationVector;
		SharpDX.Vector3 lowerPos = source.GetFrames()[frame].BoneMatrices[d2.Children[0].GetDepth()].TranslationVector;
		SharpDX.Vector3 d3 = loweredPos - parentPos;
		SharpDX.Vector3 d4 = lowerPos - loweredPos;
		return VectorAngles.AngleBetweenDegrees(d3, d4);
	}

	/// <summary>
	/// Returns the twist component of the bone's local rotation in the selected pose, from the
	/// joint's swing-twist split for the given limits type.
	/// </summary>
	static float GetTwistAngleDiff(IMotionSource source, int frame, Bone3D bone, JointLimits.JointLimitsType jointLimitsType) {
		SharpDX.Quaternion rotation = GetFramePose(source, frame).Rotations[bone.GetDepth()];
		return bone.Joint.GetSwingAndTwist(rotation, jointLimitsType).Twist;
	}

	/// <summary>
	/// Acts only when, at this frame and at at least 3 consecutive frames on each side, the two
	/// segments bend less than 30 degrees, counting at most 30 frames per side. It then stores the
	/// Gaussian-weighted mean twist of the bone and of its first child in JointWeights at their
	/// indices.
	/// </summary>
	static void TrimSpikeRotation(IMotionSource source, int frame, Bone3D bone, int beginFrame, int endFrame, JointLimits.JointLimitsType jointLimitsType) {
		if (!(GetTwistAngle(source, frame, bone) < 30)) {
			return;
		}

		int beforeFrames = 0;
		for (int f = frame - 1; f >= beginFrame; f--) {
			if (!(GetTwistAngle(source, f, bone) < 30)) {
				break;
			}
			beforeFrames++;
			if (beforeFrames >= 30) {
				break;
			}
		}

		int afterFrames = 0;
		for (int f = frame + 1; f <= endFrame; f++) {
			if (!(GetTwistAngle(source, f, bone) < 30)) {
				break;
			}
			afterFrames++;
			if (afterFrames >= 30) {
				break;
			}
		}

		if (beforeFrames < 3 || afterFrames < 3) {
			return;
		}

		float sum_diff = 0;
		float sum_children_diff = 0;
		float sum_weight = 0;
		for (int f = frame - beforeFrames; f <= frame + afterFrames; f++) {
			float diff = GetTwistAngleDiff(source, f, bone, jointLimitsType);
			float diff_child = GetTwistAngleDiff(source, f, bone.Children[0], jointLimitsType);

			float x = f - frame;
			float weight = (float)(0.5 / source.GetFrameRate());
			x = x / weight;
			float wt = (float)Math.Exp(-x * x);
			sum_diff += diff * wt;
			sum_children_diff += diff_child * wt;
			sum_weight += wt;
		}

		source.GetFrames()[frame].JointWeights[bone.GetDepth()] = sum_diff / sum_weight;
		source.GetFrames()[frame].JointWeights[bone.Children[0].GetDepth()] = sum_children_diff / sum_weight;
	}

	/// <summary>
	/// Counts up to 30 neighbours on each side whose KeyPose1 rotation lies within the tolerance
	/// angle of this frame's. With at least 3 on each side, the weighted mean rotation is stored in
	/// JointRotations.
	/// </summary>
	static void SmoothRotationsNearby(IMotionSource source, int frame, float[] maxSlopePositionInMeter, Bone3D bone, int beginFrame, int endFrame) {
		int f, z;
		float degreeErrorMargin = SharpDX.MathUtil.DegreesToRadians(maxSlopePositionInMeter[bone.GetDepth()]);
		if (degreeErrorMargin > 0) {
			z = 0;
			SharpDX.Quaternion fq = source.GetFrames()[frame].KeyPose1.Rotations[bone.GetDepth()];
			for (f = frame - 1; f >= beginFrame; f--) {
				SharpDX.Quaternion q = source.GetFrames()[f].KeyPose1.Rotations[bone.GetDepth()];
				if (!(QuaternionMath.ShortestAngleTo(fq, q) < degreeErrorMargin)) {
					break;
				}
				z++;
				if (z >= 30) {
					break;
				}
			}

			int z2 = 0;
			for (f = frame + 1; f <= endFrame; f++) {
				SharpDX.Quaternion q = source.GetFrames()[f].KeyPose1.Rotations[bone.GetDepth()];
				if (!(QuaternionMath.ShortestAngleTo(fq, q) < degreeErrorMargin)) {
					break;
				}
				z2++;
				if (z2 >= 30) {
					break;
				}
			}

			if (z >= 3 && z2 >= 3) {
				// Averaging rotation matrices rather than quaternion components stops q and -q
				// from cancelling. The mean matrix is generally not a pure rotation, so the
				// quaternion taken from it is normalised.
				SharpDX.Matrix sum = new SharpDX.Matrix();
				float weight = 0;
				for (int g = frame - z; g <= frame + z2; g++) {
					SharpDX.Matrix m = SharpDX.Matrix.RotationQuaternion(source.GetFrames()[g].KeyPose1.Rotations[bone.GetDepth()]);
					float diff = g - frame;
					float weight2 = (float)(0.5 / source.GetFrameRate());
					diff = diff / weight2;
					float wt = (float)Math.Exp(-diff * diff);
					sum += m * wt;
					weight += wt;
				}

				SharpDX.Quaternion smoothed = SharpDX.Quaternion.RotationMatrix(sum / weight);
				smoothed.Normalize();
				source.GetFrames()[frame].JointRotations[bone.GetDepth()] = smoothed;
			}
		}
	}
}
