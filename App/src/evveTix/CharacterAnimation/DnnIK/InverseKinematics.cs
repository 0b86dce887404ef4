/*
 * Refines an already solved character pose from detected joint positions. The head, hands and feet
 * each get a rotation recomputed from landmark points of a BodyNvar34 detection, and it is written
 * back into Pose3D.Rotations at the bone's GetDepth index. Each refinement reads the current
 * rotation of the parent or neighbouring bones from the pose, so arms and legs must be solved
 * before hands and feet are applied. Solvers get callbacks that clamp rotations through a bone's
 * swing-twist joint limits. Apply hands the whole frame to an invoker loaded from a resource
 * stream, and further helpers cover per-camera knee angles, missing points and a per-character
 * cache of limb chains.
 */
using App.Views;
using brideRo;
using zalleLixMath;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using Quaternion = SharpDX.Quaternion;
using Vector3 = SharpDX.Vector3;
using Vector3d = global::zalleLixMath.Vector3d;

namespace evveTix.CharacterAnimation.DnnIK
{
	public sealed class InverseKinematics
	{
		/// <summary>
		/// Height offset relative to head height from C7 to nose
		/// </summary>
		public static readonly float NOSE_TO_HEAD_LINE_DIST_TO_HEAD_HEIGHT = (float)(2.3333332538604736 * Math.Sqrt(Math.Pow(0.699999988079071, 2) + Math.Pow(0.30000001192092896, 2)));



		#region properties

		public const float NOSE_OFFSET_Y_RELATIVE_TO_HEAD_HEIGHT = 0.3f;
		/// <summary>
		/// Apart from its name, this value is also the 0.7 radian (about 40°) cutoff for the
		/// correction angle in both Algin2D helpers.
		/// </summary>
		public const float NOSE_OFFSET_Z_RELATIVE_TO_HEAD_HEIGHT = 0.7f;
		private readonly CharacterPoseBuilder _poseBuilder = CharacterPoseBuilder.CreateDetailed();
		private volatile bool UseHeadDepth = true;
		/// <summary>
		/// Chooses the pivot point in GetRotationOfFoot, and it starts as MidWithSlope.
		/// </summary>
		private bonesOrientationBasePoints BonesRotatateAroundOption = bonesOrientationBasePoints.MidWithSlope;
		private PoseFitter _inverse;
		/// <summary>
		/// Keyed by character index, and filled and replaced by memorizeCharacter.
		/// </summary>
		private Dictionary<int, IkChainSet> chainCache = new Dictionary<int, IkChainSet> { };
		#endregion

		private IPoseMatcher _poseMatcher;
		public InverseKinematics()
		{
			// The matcher used by getLowestheightFromfloorSlike.
			_poseMatcher = new PoseRetargeter2();
		}
		#region BodyPoints

		public Pose3D Apply(int characterIndex,
							Character3D character3D,
							PoseData3 inPose,
							PoseData3[] perCameraDnnPoses,
							FrameFlags2 options,
							Pose3D initialGuessPose = null,
							Action<Pose3D> postProcessor = null)
		{
			// The order of this array is the argument order the invoked routine receives, with
			// this instance first.
			var args = new object[] { this, characterIndex, character3D, inPose, perCameraDnnPoses, options, initialGuessPose, postProcessor };
			// The routine is chosen by the resource key string, and its result is cast to Pose3D,
			// so it must return one or null.
			var pose = (Pose3D)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "_mHk]Yd(Ki", args);
			return pose;
		}
		public void ApplyHeadDepth(Pose3D iPiPose3D, Pose3D dnnIkPose3D, int characterIndex, Character3D character3D, PoseData3 mergedPose, PoseData3[] perCameraDnnPoses)
		{
			ApplyHead(iPiPose3D, dnnIkPose3D, characterIndex, character3D, mergedPose, perCameraDnnPoses);
		}

		public void ApplyHeadRGB(Pose3D iPiPose3D, int characterIndex, Character3D character3D, PoseData3 mergedPose)
		{
			ApplyHead(iPiPose3D, null, characterIndex, character3D, mergedPose, null);
		}

		/// <summary>
		/// Reads the neck transform and chest rotation from the IK pose when one is given, or else
		/// from iPiPose3D. The result is always written into iPiPose3D, so the RGB path reads and
		/// writes the same pose.
		/// </summary>
		private void ApplyHead(Pose3D iPiPose3D, Pose3D dnnIkPose3D, int characterIndex, Character3D character3D, PoseData3 mergedPose, PoseData3[] perCameraDnnPoses)
		{
			var pose = dnnIkPose3D ?? iPiPose3D;
			var headPoints = GetHeadBodyPoints(mergedPose, perCameraDnnPoses);
			var neckAbsolute = character3D.Neck.GetAbsoluteTransform(pose);
			// The neck's absolute translation is used as the base point of the two-bone head
			// chain.
			var chestPos = VectorConversions.ToNumericsVector3(neckAbsolute.TranslationVector);
			var chestRot = VectorConversions.ToNumericsQuaternion(character3D.Chest.GetAbsoluteRotation(pose));

			// The first bone length is the head offset and the second is the Y offset of the
			// head's first child.
			TwoBoneIkSolver2.ComputeRotationsCore(chestPos, chestRot, headPoints,
				VectorConversions.ToNumericsVector3(character3D.Head.Offset),
				character3D.Head.Children[0].Offset.Y,
				(boneType, neckAbsoluteRotation) => {
					// Maps the solver's joint kind to the neck or head bone so that each candidate
					// rotation is clamped by that bone's limits.
					return VectorConversions.ToNumericsQuaternion(GetAbsoluteRotationRespectsJointLimits(character3D, boneType, VectorConversions.ToSharpDXQuaternion(neckAbsoluteRotation)));
				},
				out var neckRot,
				out var headRot);

			// Only the neck and head entries change, and all other rotations in iPiPose3D stay as
			// they were.
			iPiPose3D.Rotations[character3D.Neck.GetDepth()] = VectorConversions.ToSharpDXQuaternion(neckRot);
			iPiPose3D.Rotations[character3D.Head.GetDepth()] = VectorConversions.ToSharpDXQuaternion(headRot);
		}

		private TwoBoneIkSolver2.IkTargetGroup GetHeadBodyPoints(PoseData3 dnnPose, PoseData3[] perCameraDnnPoses)
		{
			// Primary comes from the merged detection. Samples is null when no per-camera array is
			// given or it is empty, otherwise it holds one sample per camera in array order.
			var headPoints = new TwoBoneIkSolver2.IkTargetGroup
			{
				Primary = GetHeadBodyPoints(dnnPose),
				Samples = perCameraDnnPoses == null || perCameraDnnPoses.Length == 0 ? null : perCameraDnnPoses.Select(p => GetHeadBodyPoints(p)).ToArray(),
			};
			return headPoints;
		}

		private TwoBoneIkSolver2.IkSample GetHeadBodyPoints(PoseData3 dnnPose)
		{
			// The eyes form the front pair, the ears the back pair and the nose the centre, each
			// wrapped with ToNullable.
			var headPoints = new TwoBoneIkSolver2.IkSample
			{
				FrontLeft = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftEye]),
				FrontRight = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightEye]),
				BackLeft = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftEar]),
				BackRight = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightEar]),
				Center = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.Nose]),
			};
			return headPoints;
		}

		private TwistSettings.ArmJoints GetHandPoints(PoseData3 dnnPose, bool isLeft)
		{
			// Target is the elbow, Origin the wrist, and EndA and EndB are the index and pinky
			// knuckles of the chosen side.
			var handPoints = new TwistSettings.ArmJoints
			{
				Target = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[isLeft ? PoseModel.BodyNvar34.JointIndicies.LeftElbow : PoseModel.BodyNvar34.JointIndicies.RightElbow]),
				Origin = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[isLeft ? PoseModel.BodyNvar34.JointIndicies.LeftWrist : PoseModel.BodyNvar34.JointIndicies.RightWrist]),
				EndA = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[isLeft ? PoseModel.BodyNvar34.JointIndicies.LeftIndexKnuckle : PoseModel.BodyNvar34.JointIndicies.RightIndexKnuckle]),
				EndB = GeometryExtensions.ToNullable(dnnPose.JointPositionsM[isLeft ? PoseModel.BodyNvar34.JointIndicies.LeftPinkyKnuckle : PoseModel.BodyNvar34.JointIndicies.RightPinkyKnuckle]),
			};
			return handPoints;
		}

		private SharpDX.Quaternion GetAbsoluteRotationRespectsJointLimits(Character3D character3D, TwoBoneIkSolver2.IkJoint boneType, SharpDX.Quaternion neckAbsoluteRotation)
		{
			// Only Base (the neck) and Head are handled, and any other joint kind throws
			// ArgumentException.
			switch (boneType)
			{
				case TwoBoneIkSolver2.IkJoint.Base:
					return GetAbsoluteRotationRespectsJointLimits(character3D.Neck, neckAbsoluteRotation);
				case TwoBoneIkSolver2.IkJoint.Head:
					return GetAbsoluteRotationRespectsJointLimits(character3D.Head, neckAbsoluteRotation);
				default:
					throw new ArgumentException();
			}
		}

		private SharpDX.Quaternion GetAbsoluteRotationRespectsJointLimits(Bone3D bone3D, SharpDX.Quaternion neckAbsoluteRotation)
		{
			// The input is treated as the bone's absolute rotation and limited in swing-twist
			// form.
			var lcByGlobal = bone3D.Joint.ConstrainRotation(neckAbsoluteRotation, JointLimits.JointLimitsType.SWING_TWIST);
			return lcByGlobal;
		}

		public void ApplyHands(Pose3D pose3D, Character3D character3D, PoseData3 dnnPose)
		{
			// The left hand is solved before the right, and each reads its forearm rotation from
			// pose3D, so the arms must already be in the pose.
			ApplyHandOrientation(pose3D, dnnPose, character3D.LHand, isLeft: true);
			ApplyHandOrientation(pose3D, dnnPose, character3D.RHand, isLeft: false);
		}

		public void ApplyHandOrientation(Pose3D pose3D, PoseData3 dnnPose, Bone3D handBone, bool isLeft)
		{
			var globalRotation = handBone.Parent.GetAbsoluteRotation(pose3D); // solved forearm rotation
			var handPoints = GetHandPoints(dnnPose, isLeft);
			// Aligns the hand to the elbow, wrist and knuckle points starting from the forearm
			// rotation, and the callback keeps each candidate inside the hand's joint limits.
			var lcByGlobal = TwistSettings.ComputeAlignment(
													VectorConversions.ToNumericsQuaternion(globalRotation),
													isLeft,
													handPoints,
													(rotation) =>
													{
														var b = GetAbsoluteRotationRespectsJointLimits(handBone, VectorConversions.ToSharpDXQuaternion(rotation));
														return VectorConversions.ToNumericsQuaternion(b);
													});

			pose3D.Rotations[handBone.GetDepth()] = VectorConversions.ToSharpDXQuaternion(lcByGlobal);
		}

		public void ApplyLeftFoot(Pose3D pose3D, int characterIndex, Character3D character3D, PoseData3 dnnPose)
		{
			// The absolute pose is built once, before the foot is rewritten, so the shin and foot
			// positions below come from the rotations already in pose3D.
			var absolutePose = character3D.ToAbsolutePose(pose3D);

			var kneeBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftKnee];
			var ankleBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftAnkle];
			var bigToeBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftBigToe];
			var smallToeBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftSmallToe];
			var heelBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftHeel];

			// Only the rotation part of the shin's absolute matrix is kept, and scale and
			// translation are discarded.
			absolutePose[character3D.LShin.GetDepth()].Decompose(out var _, out var kneeRotation, out var _);// absolute shin rotation  
			var globalRotation = pose3D.Rotations[character3D.LFoot.GetDepth()];// previous solved foot
			ApplyFoot(character3D.Height, pose3D, character3D.LFoot,
				character3D.LToe.Offset + character3D.LToe.Children[0].Offset,
				globalRotation, // solved foot rotation
				kneeRotation, // solved shin rotation
				absolutePose[character3D.LFoot.GetDepth()].TranslationVector,
				absolutePose[character3D.LToe.Children[0].GetDepth()].TranslationVector,
				Vector3.Cross(character3D.LToe.Offset, character3D.LFoot.Offset),
				ankleBone, bigToeBone, smallToeBone, kneeBone, heelBone,
				true);
		}

		public void ApplyRightFoot(Pose3D pose3D, int characterIndex, Character3D character3D, PoseData3 dnnPose)
		{
			var absolutePose = character3D.ToAbsolutePose(pose3D);

			var kneeBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightKnee];
			var ankleBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightAnkle];
			var bigToeBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightBigToe];
			var smallToeBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightSmallToe];
			var heelBone = dnnPose.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightHeel];

			absolutePose[character3D.RShin.GetDepth()].Decompose(out var _, out var kneeRotation, out var _);// absolute shin rotation  
			var globalRotation = pose3D.Rotations[character3D.RFoot.GetDepth()];// previous solved foot
			ApplyFoot(character3D.Height, pose3D, character3D.RFoot,
				character3D.RToe.Offset + character3D.RToe.Children[0].Offset,
				globalRotation, // solved foot rotation
				kneeRotation, // solved shin rotation
				absolutePose[character3D.RFoot.GetDepth()].TranslationVector,
				absolutePose[character3D.RToe.Children[0].GetDepth()].TranslationVector,
				Vector3.Cross(character3D.RFoot.Offset, character3D.RToe.Offset),
				ankleBone, bigToeBone, smallToeBone, kneeBone, heelBone,
				false);
		}

		private void ApplyFoot(float Height, Pose3D pose3D, Bone3D footBone,
			Vector3 appliedRotationAxis, SharpDX.Quaternion globalRotation, SharpDX.Quaternion kneeRotation,
			Vector3 footAbsPosition, Vector3 toeAbsPosition, Vector3 footToeRotationAxis,
			System.Numerics.Vector3 ankle3D, System.Numerics.Vector3 bigToe3D, System.Numerics.Vector3 smallToe3D, System.Numerics.Vector3 knee3D, System.Numerics.Vector3 heel3D,
			bool isLeft)
		{
			// Every failure path in GetRotationOfFoot (NaN landmarks, a reversed foot direction,
			// no constraint result) returns an all-zero quaternion. That is caught by the next
			// check, and the pose is left unchanged.
			var appliedRotation = GetRotationOfFoot(Height, footBone,
										globalRotation, kneeRotation,
										footAbsPosition, toeAbsPosition, footToeRotationAxis,
										ankle3D, bigToe3D, smallToe3D,
										isLeft,
										out _, out _);

			if (appliedRotation == Quaternion.Zero)
				return;


			// Multiplying by Identity leaves the rotation unchanged.
			var globalAppliedRotation = appliedRotation * Quaternion.Identity;
			// Splits the rotation into swing and twist about the foot joint.
			var lcByGlobal = footBone.Joint.GetSwingAndTwist(globalAppliedRotation, JointLimits.JointLimitsType.SWING_TWIST);

			// Dropping the twist keeps only the swing part. The rotation is then rebuilt with the
			// exported limits and clamped once more before it is stored.
			lcByGlobal.Twist = 0;
			pose3D.Rotations[footBone.GetDepth()] = GetAbsoluteRotationRespectsJointLimits(footBone, footBone.Joint.GetExportedLimitedSwingTwistOrientation(lcByGlobal));
		}

		private SharpDX.Quaternion GetRotationOfFoot(
			float Height,
			Bone3D footBone,
			SharpDX.Quaternion footRotation,
			SharpDX.Quaternion kneeRotation,
			Vector3 footAndArchPoint,
			Vector3 toePoint,
			Vector3 toe3D,
			System.Numerics.Vector3 ankle3D, System.Numerics.Vector3 bigToe3D, System.Numerics.Vector3 smallToe3D,
			bool isLeft,
			out Vector3 toeDirection,
			out Vector3 rotatedToe
			)
		{
			toeDirection = Vector3.Zero;
			rotatedToe = Vector3.Zero;
			// NaN in any of the three detected foot points returns the all-zero quaternion, which
			// ApplyFoot treats as "leave the foot alone".
			if (GeometryExtensions.HasNaN(ankle3D) || GeometryExtensions.HasNaN(bigToe3D) || GeometryExtensions.HasNaN(smallToe3D))
				return global::SharpDX.Quaternion.Zero;

			var footAndArchDir = toePoint - footAndArchPoint;
			// A negative dot product means the skeleton's foot-to-toe direction points away from
			// the detected ankle-to-big-toe direction, and the foot is not changed.
			if (Vector3.Dot(footAndArchDir, VectorConversions.ToSharpDXVector3(bigToe3D - ankle3D)) < 0)
			{
				return default;
			}
			var ftof = footAndArchDir.Length();
			var toPoint = default(SharpDX.Vector3);
			// Picks the pivot for the constraint. Left uses the skeleton foot point, Right the
			// detected ankle, and Mid their midpoint.
			switch (BonesRotatateAroundOption)
			{
				case bonesOrientationBasePoints.Left:
					toPoint = footAndArchPoint;
					break;
				case bonesOrientationBasePoints.Right:
					toPoint = VectorConversions.ToSharpDXVector3(ankle3D);
					break;
				case bonesOrientationBasePoints.Mid:
					toPoint = 0.5f * (footAndArchPoint + VectorConversions.ToSharpDXVector3(ankle3D));
					break;
				case bonesOrientationBasePoints.MidWithSlope:
					// dfsd1 is the squared horizontal distance and dfsd2 the vertical distance
					// between the skeleton foot and the detected ankle.
					var dfsd1 = Math.Pow(footAndArchPoint.X - ankle3D.X, 2) + Math.Pow(footAndArchPoint.Z - ankle3D.Z, 2);
					var dfsd2 = Math.Abs(footAndArchPoint.Y - ankle3D.Y);
					var vf = ftof * ftof * 0.25f;
					var vv = ftof * 0.5f;
					// The pivot blends toward the ankle as either distance grows relative to half
					// the foot length, capped at 1. Example: ftof 0.2 gives vf 0.01 and vv 0.1. A
					// horizontal gap of 0.05 gives 0.25 and a vertical gap of 0.03 gives 0.3, so
					// vv1 = 0.3 and toPoint = 0.7·foot + 0.3·ankle.
					var vv1 = (float)Math.Min(1, Math.Max(dfsd1 / vf, dfsd2 / vv));
					toPoint = (1 - vv1) * footAndArchPoint + vv1 * VectorConversions.ToSharpDXVector3(ankle3D);
					break;
			}
			footAndArchDir.Normalize();
			// The constraint returns a nullable rotation, and when it has no value the zero
			// quaternion is returned.
			var DrawnRotation = SlideConstraint.ComputeRotation(Height, VectorConversions.ToNumericsQuaternion(footRotation),
				VectorConversions.ToNumericsQuaternion(kneeRotation),
				VectorConversions.ToNumericsVector3(toPoint),
				VectorConversions.ToNumericsVector3(footAndArchPoint),
				VectorConversions.ToNumericsVector3(toePoint),
				ankle3D, bigToe3D, smallToe3D, isLeft);
			if (DrawnRotation.HasValue == false)
				return new SharpDX.Quaternion();

			rotatedToe = Vector3.Transform(toe3D, VectorConversions.ToSharpDXQuaternion(DrawnRotation.Value));
			// The inverse shin rotation moves the detected toe line (small toe minus big toe) into
			// the shin's frame.
			var isLeftInverted = Quaternion.Invert(kneeRotation);
			// toe pointing axis in local space
			toeDirection = Vector3.Transform(VectorConversions.ToSharpDXVector3(smallToe3D - bigToe3D), isLeftInverted); toeDirection.Normalize();
			// the global rotation on foot bone that meets our requirments
			return VectorConversions.ToSharpDXQuaternion(DrawnRotation.Value);
		}
		private SharpDX.Quaternion Algin2DFlipExQuaternioninsteadwithSharpDX_Quaternion(System.Numerics.Vector3 v, System.Numerics.Vector3 pMid, System.Numerics.Vector3 pL, System.Numerics.Vector3 v2)
		{

			// NaN in any input gives Identity, meaning no correction.
			if (GeometryExtensions.HasNaN(v) || GeometryExtensions.HasNaN(pMid) || GeometryExtensions.HasNaN(pL) || GeometryExtensions.HasNaN(v2))
				return Quaternion.Identity;

			// (a × b) × a with a = pMid − pL and b = v − pMid gives a normal that is perpendicular
			// to a and lies in the plane of a and b.
			var nrPn1 = System.Numerics.Vector3.Cross(System.Numerics.Vector3.Cross(pMid - pL, v - pMid), pMid - pL);
			nrPn1 = GeometryExtensions.Normalized(nrPn1);
			var plane = new global::zalleLixMath.Plane(GeometryExtensions.ToVector3d(nrPn1), GeometryExtensions.ToVector3d(pMid));
			// v2 is projected onto the plane through pMid, and the direction from pMid is then
			// measured against a.
			var v3 = plane.Project(GeometryExtensions.ToVector3d(v2)) - GeometryExtensions.ToVector3d(pMid);
			v3 = v3.Normalize();
			var svvDA = GeometryExtensions.Normalized(pMid - pL);

			var vangle = VectorAngles.SignedAngleAroundAxis(VectorConversions.ToSharpDXVector3(svvDA), VectorConversions.ToSharpDXVector3(v3.ToNumericsVector3()), VectorConversions.ToSharpDXVector3(nrPn1));
			// The angle is treated as radians. It becomes a turn about the Z axis only when its
			// magnitude is below 0.7, and larger angles give Identity.
			var rotation = Math.Abs(vangle) < NOSE_OFFSET_Z_RELATIVE_TO_HEAD_HEIGHT ? SharpDX.Quaternion.RotationAxis(SharpDX.Vector3.UnitZ, vangle) : SharpDX.Quaternion.Identity;
			rotation.Normalize();
			return rotation;
		}
		private SharpDX.Quaternion Algin2DFlipAndRotationOfHead(SharpDX.Quaternion qand, SharpDX.Vector3 v2, SharpDX.Vector3 pL)
		{
			// The rotated Z axis is the normal of a plane through the origin, and both points are
			// projected onto it before the signed angle about that axis is measured.
			var vbA = SharpDX.Vector3.Transform(Vector3.UnitZ, qand);
			var plane = new global::zalleLixMath.Plane(VectorConversions.ToZalleLixMathVector3d(vbA), Vector3d.Zero); // the plane on wich the skeleton face direction lies
			var vvs1 = plane.Project(VectorConversions.ToZalleLixMathVector3d(v2));
			var vvs2 = plane.Project(VectorConversions.ToZalleLixMathVector3d(pL));
			var vangle = VectorAngles.SignedAngleAroundAxis(VectorConversions.ToSharpDXVector3(vvs1.ToNumericsVector3()), VectorConversions.ToSharpDXVector3(vvs2.ToNumericsVector3()), vbA);
			// The signed angle is compared with 0.7 directly, so every negative angle is kept, and
			// the rotation is about the projection normal rather than Z.
			var all = vangle < NOSE_OFFSET_Z_RELATIVE_TO_HEAD_HEIGHT ? SharpDX.Quaternion.RotationAxis(vbA, vangle) : SharpDX.Quaternion.Identity;
			all.Normalize();
			return all;
		}



		#endregion



		#region KAPositionCommands

		/// <summary>
		/// Computes a per-side value for each camera, then reduces each side to a median average of
		/// the cameras that produced one.
		/// </summary>
		private void calculateKneeAnklePostion(PoseData3[] dnns, out float? outledftPos, out float? outRleftPos)
		{

			var LeftKneeHeights = new System.Nullable<float>[dnns.Length];
			var RightKneeHeights = new System.Nullable<float>[dnns.Length];
			for (var i = 0; i < dnns.Length; i++)
			{
				calculateKneeAnklePostion(dnns[i], out var leftKneePos, out var rightKneePos);
				LeftKneeHeights[i] = leftKneePos;
				RightKneeHeights[i] = rightKneePos;

			}
			outledftPos = calculateKneeAnklePostion(LeftKneeHeights);
			outRleftPos = calculateKneeAnklePostion(RightKneeHeights);

		}

		private float? calculateKneeAnklePostion(float?[] LeftKneeHeights)
		{
			// Null entries are dropped, and an empty array or one with all entries null gives
			// null.
			if (LeftKneeHeights.Any(_ => _ != null))
			{
				return (float)SignalFilters.MedianAverage(
													LeftKneeHeights
														.Where(_ => _ != null)
														.Select(_ => (double)_.Value)
														.ToArray());
			}
			return null;
		}

		/// <summary>
		/// Both sides use the same recipe, with only the landmark indices and the isLeft mirror
		/// flag changing.
		/// </summary>
		private void calculateKneeAnklePostion(PoseData3 dnn, out float? outleftPos, out float? outRleftPos)
		{

			var KneeBone = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftKnee];
			var AnkleBone = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftAnkle];
			var Toe1Bone = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftBigToe];
			var small1Bone = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.LeftSmallToe];
			outleftPos = getKneeHeightFromAbsoluteFloor(KneeBone, AnkleBone, Toe1Bone, small1Bone, true);

			var KneeBone1 = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightKnee];
			var AnkleBoneR = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightAnkle];
			var Toe1BoneR = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightBigToe];
			var smallR1Bone = dnn.JointPositionsM[PoseModel.BodyNvar34.JointIndicies.RightSmallToe];
			outRleftPos = getKneeHeightFromAbsoluteFloor(KneeBone1, AnkleBoneR, Toe1BoneR, smallR1Bone, false);
		}

		/// <summary>
		/// Returns a signed angle, not a height. It measures how far the big-toe-to-small-toe line
		/// turns away from the side axis of the plane spanned by the shin and the foot, and it
		/// returns null if any point is NaN.
		/// </summary>
		private float? getKneeHeightFromAbsoluteFloor(System.Numerics.Vector3 KneeBone, System.Numerics.Vector3 AnkleBone, System.Numerics.Vector3 Toe1Bone, System.Numerics.Vector3 small1Bone, bool isLeft)
		{
			if (GeometryExtensions.HasNaN(KneeBone) || GeometryExtensions.HasNaN(AnkleBone) || GeometryExtensions.HasNaN(Toe1Bone) || GeometryExtensions.HasNaN(small1Bone))
				return default;
			var kfp = AnkleBone - KneeBone;
			kfp = GeometryExtensions.Normalized(kfp);
			var df = Toe1Bone - AnkleBone;
			df = GeometryExtensions.Normalized(df);
			var dfs = small1Bone - Toe1Bone;
			dfs = GeometryExtensions.Normalized(dfs);
			// The side sign is applied twice, so xx1 comes out the same for both sides and only xx
			// is mirrored. For the left side, -1·((-c) × kfp) = c × kfp.
			var xx = (isLeft ? -1f : 1f) * System.Numerics.Vector3.Cross(kfp, df);
			var xx1 = (isLeft ? -1f : 1f) * System.Numerics.Vector3.Cross(xx, kfp);
			var pl1 = new global::zalleLixMath.Plane(GeometryExtensions.ToVector3d(xx1), GeometryExtensions.ToVector3d(AnkleBone));
			// The small-toe direction is projected onto the plane through the ankle with normal
			// xx1, and the angle is measured from it to xx about xx1.
			return VectorAngles.SignedAngleAroundAxis(VectorConversions.ToSharpDXVector3(pl1.Project(GeometryExtensions.ToVector3d(dfs)).ToNumericsVector3()), VectorConversions.ToSharpDXVector3(xx), VectorConversions.ToSharpDXVector3(xx1));
		}
		#endregion

		#region AddedGeometointToHandFoot

		/// <summary>
		/// Checks 15 solver inputs: the six reference points, the middle spine point, and the base
		/// and tip of each arm and leg.
		/// </summary>
		private static bool hasMissingPoints(in CharacterPoseBuilder.SolverInput a)
		{
			// if any value is missing then return true
			if (GeometryExtensions.HasNaN(a.RefPoint1) ||
				GeometryExtensions.HasNaN(a.RefPoint4) ||
				GeometryExtensions.HasNaN(a.RefPoint5) ||
				GeometryExtensions.HasNaN(a.LeftArmBase) ||
				GeometryExtensions.HasNaN(a.LeftArmTip) ||
				GeometryExtensions.HasNaN(a.LeftLegBase) ||
				GeometryExtensions.HasNaN(a.LeftLegTip) ||
				GeometryExtensions.HasNaN(a.RefPoint0) ||
				GeometryExtensions.HasNaN(a.RightArmBase) ||
				GeometryExtensions.HasNaN(a.RightArmTip) ||
				GeometryExtensions.HasNaN(a.RightLegBase) ||
				GeometryExtensions.HasNaN(a.RightLegTip) ||
				GeometryExtensions.HasNaN(a.MiddleSpinePoint) ||
				GeometryExtensions.HasNaN(a.RefPoint2) ||
				GeometryExtensions.HasNaN(a.RefPoint3))
				return true;
			return false;
		}

		#endregion

		#region predide_the_bodySlike_ifnot
		private CharacterPoseBuilder.SolverInput getLowestheightFromfloorSlike(PoseData3 input, PoseData3[] dnnPoses, double height)
		{
			// Only BodyNvar34 detections are accepted, and any other model throws
			// NotSupportedException.
			if (!(input.Model.Id == PoseModelIds.BodyNvar34))
				throw new NotSupportedException();

			return _poseMatcher.MatchPose(input, dnnPoses, (float)height);
		}
		#endregion
		#region body_memorization	

		private void memorizeCharacter(int index, Character3D body3d, Pose3D body_3d, FrameFlags2 kOptions)
		{
			// One chain set is kept per character index. It is rebuilt when the character at that
			// index differs under != from the cached one, and the options are then applied to the
			// pose every call.
			if (!chainCache.ContainsKey(index))
				chainCache.Add(index, new IkChainSet(body3d));
			else if (chainCache[index].GetCharacter() != body3d)//not the same as before
			{
				chainCache.Remove(index);
				chainCache.Add(index, new IkChainSet(body3d));
			}
			chainCache[index].ApplyChainOptions(body_3d, kOptions);
		}
		#endregion

		/// <summary>
		/// The pivot choices used by GetRotationOfFoot's switch.
		/// </summary>
		private enum bonesOrientationBasePoints
		{
			Left = 0,
			Right = 1,
			Mid = 2,
			MidWithSlope = 3,
		}

		/// <summary>
		/// Holds the four limb chains built once for a character so they can be reused across
		/// frames.
		/// </summary>
		private sealed class IkChainSet
		{
			private readonly Character3D _character;
			private readonly SwingTwistSolver _leftArmChain;
			private readonly SwingTwistSolver _rightArmChain;
			private readonly SwingTwistSolver _leftLegChain;
			private readonly SwingTwistSolver _rightLegChain;

			public IkChainSet(Character3D character)
			{
				_character = character;
				// The arm chains run forward from the clavicle through the shoulder to the
				// forearm.
				_leftArmChain = SwingTwistSolver.CreateForward(character.LClavicle, character.LShoulder, character.LForearm);
				_rightArmChain = SwingTwistSolver.CreateForward(character.RClavicle, character.RShoulder, character.RForearm);
				// The leg chains are built backward from the root through the thigh to the shin.
				_leftLegChain = SwingTwistSolver.CreateBackward(character.Root, character.LThigh, character.LShin);
				_rightLegChain = SwingTwistSolver.CreateBackward(character.Root, character.RThigh, character.RShin);
			}

			public Character3D GetCharacter()
			{
				return _character;
			}

			public SwingTwistSolver GetLeftArmChain()
			{
				return _leftArmChain;
			}

			public SwingTwistSolver GetRightArmChain()
			{
				return _rightArmChain;
			}

			public SwingTwistSolver GetLeftLegChain()
			{
				return _leftLegChain;
			}

			public SwingTwistSolver GetRightLegChain()
			{
				return _rightLegChain;
			}

			/// <summary>
			/// Each chain reads a different flag. The left arm uses IsEnabled, the right arm
			/// IsSelected, the left leg IsVisible and the right leg IsTracked, applied in that
			/// order.
			/// </summary>
			public void ApplyChainOptions(Pose3D pose3D, FrameFlags2 options)
			{
				GetLeftArmChain().ApplySwingTwist(pose3D, options.IsEnabled);
				GetRightArmChain().ApplySwingTwist(pose3D, options.IsSelected);
				GetLeftLegChain().ApplySwingTwist(pose3D, options.IsVisible);
				GetRightLegChain().ApplySwingTwist(pose3D, options.IsTracked);
			}
		}
	}
}
