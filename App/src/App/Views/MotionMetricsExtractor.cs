/*
 * Computes per-frame motion series for one bone of one character in a capture session: Euler
 * angles, quaternions, rotation matrices and positions, plus first and second time derivatives.
 * CreateMotionBuffer checks the frame range, allocates a BoneChannel sized for the metric, hands
 * its component arrays to one Fill method and then passes the channel to
 * UnitConversion.NormalizeGrid. Each Fill method walks the inclusive range and reads poses through
 * GetPose; derivatives are finite differences scaled by the project frame rate. Center-of-mass,
 * ground-projection and eye bones get zero rotations, and their positions are built from the
 * center of mass or the head.
 */
using System;
using evveTix.Biomech.Editor;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;

namespace App.Views
{
	public sealed partial class MotionMetricsExtractor
	{
		/// <summary>
		/// Local reads the pose's rotation entry at the bone's depth, and Global asks the bone for
		/// its absolute rotation in that pose; rotation matrices use the local or absolute
		/// transform instead.
		/// </summary>
		public enum RotationType
		{
			Local,
			Global
		}

		/// <summary>
		/// Picks the origin for positions: the world for Global, the character's center of mass for
		/// CenterOfMass, and the parent bone's position for Parent, which is zero for a bone
		/// without a parent.
		/// </summary>
		public enum LinearMotionType
		{
			Global,
			CenterOfMass,
			Parent
		}

		/// <summary>
		/// Session read on every call for its frame rate, per-character frames and retargeters; it
		/// is set once in the constructor and cannot be null.
		/// </summary>
		private readonly MotionCaptureSession document;

		public MotionMetricsExtractor(MotionCaptureSession project)
		{
			if (project == null)
			{
				throw new ArgumentNullException(ResourceStrings4.GetString(-194558953));
			}
			document = project;
		}

		/// <summary>
		/// Both frame bounds are inclusive, so frames 10..20 give 11 samples. Velocity metrics need
		/// endFrame - startFrame &gt; 1 and get one sample fewer, and acceleration metrics need
		/// more than 2 and get two fewer. A negative character index or endFrame &lt;= startFrame
		/// returns null before anything is read.
		/// </summary>
		public BoneChannel CreateMotionBuffer(BoneMetric mt, Bone3D boneMetricAngle, int characterIndexInProject, int startFrame, int endFrame, RotationType rotationType, LinearMotionType linearMotionType, EulerOrder eulerCalculator)
		{
			if (characterIndexInProject < 0 || endFrame <= startFrame)
			{
				return null;
			}
			BoneChannel dataStorage = null;
			// This is passed as false to every Fill method, so GetPose returns the stored keyframe
			// pose and never reaches KeyPose3 or the retargeter from here.
			bool usePostPoseSetup = false;
			switch (mt.GetMetricType())
			{
			case BoneMetric.BoneMetricType.EulerAngle:
			{
				dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame);
				FillEulerAngles(boneMetricAngle, startFrame, endFrame, rotationType, eulerCalculator, characterIndexInProject, usePostPoseSetup, dataStorage[0], dataStorage[1], dataStorage[2]);
				break;
			}
			case BoneMetric.BoneMetricType.AngularVelocity:
				if (endFrame - startFrame > 1)
				{
					dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame - 1);
					FillAngularVelocity(boneMetricAngle, startFrame, endFrame, rotationType, characterIndexInProject, usePostPoseSetup, dataStorage[0], dataStorage[1], dataStorage[2]);
				}
				break;
			case BoneMetric.BoneMetricType.AngularAcceleration:
				if (endFrame - startFrame > 2)
				{
					dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame - 2);
					FillAngularAcceleration(boneMetricAngle, startFrame, endFrame, rotationType, characterIndexInProject, usePostPoseSetup, dataStorage[0], dataStorage[1], dataStorage[2]);
				}
				break;
			case BoneMetric.BoneMetricType.Coordinate:
				dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame);
				FillCoordinates(boneMetricAngle, startFrame, endFrame, linearMotionType, characterIndexInProject, usePostPoseSetup, dataStorage[0], dataStorage[1], dataStorage[2]);
				break;
			case BoneMetric.BoneMetricType.Velocity:
				if (endFrame - startFrame > 1)
				{
					dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame - 1);
					FillVelocity(boneMetricAngle, startFrame, endFrame, linearMotionType, characterIndexInProject, usePostPoseSetup, dataStorage[0], dataStorage[1], dataStorage[2]);
				}
				break;
			case BoneMetric.BoneMetricType.Acceleration:
				if (endFrame - startFrame > 2)
				{
					dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame - 2);
					FillAcceleration(boneMetricAngle, startFrame, endFrame, linearMotionType, characterIndexInProject, usePostPoseSetup, dataStorage[0], dataStorage[1], dataStorage[2]);
				}
				break;
			case BoneMetric.BoneMetricType.Quaternion:
				dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame);
				FillQuaternion(boneMetricAngle, startFrame, endFrame, rotationType, characterIndexInProject, usePostPoseSetup, dataStorage);
				break;
			case BoneMetric.BoneMetricType.RotationMatrix:
				dataStorage = new BoneChannel(boneMetricAngle.Name, mt, startFrame, endFrame);
				FillRotationMatrix(boneMetricAngle, startFrame, endFrame, rotationType, characterIndexInProject, usePostPoseSetup, dataStorage);
				break;
			// A metric type without a case throws, so a new BoneMetricType value needs its own
			// branch here.
			default:
				throw new ArgumentException(ResourceStrings4.GetString(-194558942) + mt.ToString() + ResourceStrings4.GetString(-194558928));
			}
			UnitConversion.NormalizeGrid(dataStorage);
			return dataStorage;
		}

		private bool IsCenterOfMass(Bone3D bone)
		{
			return bone.Name == BiomechEditor.CenterOfMassBoneName;
		}

		private bool IsCenterOfMassProjection(Bone3D bone)
		{
			return bone.Name == BiomechEditor.CenterOfMassProjectionToGroundBoneName;
		}

		private bool IsEye(Bone3D bone)
		{
			if (bone.Name != BiomechEditor.LEyeBoneName)
			{
				return bone.Name == BiomechEditor.REyeBoneName;
			}
			return true;
		}

		/// <summary>
		/// The center-of-mass, projection and eye bones get zero angles. Other bones convert each
		/// frame's quaternion with the given EulerOrder. ChooseEquivalent then gets the previous
		/// frame's angles as reference (default Angles on the first frame), and the stored result
		/// becomes the next reference.
		/// </summary>
		private void FillEulerAngles(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, EulerOrder eulerCalculator, int characterIndexInProject, bool usePostPoseSetup, float[] eulerRXValues, float[] eulerRYValues, float[] eulerRZValues)
		{
			int index;
			Angles angles = default(Angles);
			for (index = 0; index < lastFrame - firstFrame + 1; index++)
			{
				if (IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{
					eulerRXValues[index] = (eulerRYValues[index] = (eulerRZValues[index] = 0f));
					continue;
				}
				Pose3D poseFor = GetPose(characterIndexInProject, usePostPoseSetup, firstFrame + index, ExportPoseType.Default);
				SharpDX.Quaternion quaternion = ((rotationType == RotationType.Global) ? bone.GetAbsoluteRotation(poseFor) : poseFor.Rotations[bone.GetDepth()]);
				eulerCalculator.FromQuaternion(ref quaternion, out Angles eulers);
				eulerCalculator.ChooseEquivalent(ref eulers, ref angles);
				eulerRXValues[index] = eulers.RX;
				eulerRYValues[index] = eulers.RY;
				eulerRZValues[index] = eulers.RZ;
				angles = eulers;
			}
		}

		/// <summary>
		/// This is a backward difference. The rotation from the previous frame to this one becomes
		/// an axis times half-angle vector, which is doubled and multiplied by the frame rate to
		/// give radians per second in slot index-1. For example, at 100 fps a 0.02 rad turn about Z
		/// gives (0, 0, 0.01) and then stores (0, 0, 2).
		/// </summary>
		private void FillAngularVelocity(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int characterIndexInProject, bool usePostPoseSetup, float[] angVelXValues, float[] angVelYValues, float[] angVelZValues)
		{
			int index;
			// Holds the previous frame's rotation; its default is never used, because frame 0 only
			// primes it.
			SharpDX.Quaternion quaternion = default(SharpDX.Quaternion);
			for (index = 0; index < lastFrame - firstFrame + 1; index++)
			{
				if (IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{
					// These bones still write zeros so every sample slot is filled; frame 0 has no
					// slot of its own.
					if (index >= 1)
					{
						angVelXValues[index - 1] = (angVelYValues[index - 1] = (angVelZValues[index - 1] = 0f));
					}
					continue;
				}
				Pose3D poseFor = GetPose(characterIndexInProject, usePostPoseSetup, firstFrame + index, ExportPoseType.Default);
				SharpDX.Quaternion quaternion2 = ((rotationType == RotationType.Global) ? bone.GetAbsoluteRotation(poseFor) : poseFor.Rotations[bone.GetDepth()]);
				if (index >= 1)
				{
					SharpDX.Vector3 degrees = (ToRotationVector(quaternion2 * SharpDX.Quaternion.Conjugate(quaternion)) * 2f * (float)document.Project.FrameRate);
					angVelXValues[index - 1] = degrees.X;
					angVelYValues[index - 1] = degrees.Y;
					angVelZValues[index - 1] = degrees.Z;
				}
				quaternion = quaternion2;
			}
		}

		/// <summary>
		/// Uses the same relative-rotation velocity as FillAngularVelocity, differenced once more.
		/// Slot index-2 holds the velocity over frames index-1..index minus the velocity over
		/// index-2..index-1, times the frame rate.
		/// </summary>
		private void FillAngularAcceleration(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int characterIndexInProject, bool usePostPoseSetup, float[] angAccXValues, float[] angAccYValues, float[] angAccZValues)
		{
			int index;
			SharpDX.Vector3 vector = SharpDX.Vector3.Zero;
			SharpDX.Quaternion quaternion = default(SharpDX.Quaternion);
			float num = (float)document.Project.FrameRate;
			for (index = 0; index < lastFrame - firstFrame + 1; index++)
			{
				if (IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{
					if (index >= 2)
					{
						angAccXValues[index - 2] = (angAccYValues[index - 2] = (angAccZValues[index - 2] = 0f));
					}
					continue;
				}
				Pose3D poseFor = GetPose(characterIndexInProject, usePostPoseSetup, firstFrame + index, ExportPoseType.Default);
				SharpDX.Quaternion quaternion2 = ((rotationType == RotationType.Global) ? bone.GetAbsoluteRotation(poseFor) : poseFor.Rotations[bone.GetDepth()]);
				if (index >= 1)
				{
					SharpDX.Vector3 vector2 = (ToRotationVector(quaternion2 * SharpDX.Quaternion.Conjugate(quaternion)) * 2f * num);
					if (index >= 2)
					{
						angAccXValues[index - 2] = (vector2.X - vector.X) * num;
						angAccYValues[index - 2] = (vector2.Y - vector.Y) * num;
						angAccZValues[index - 2] = (vector2.Z - vector.Z) * num;
					}
					// Keeps the previous step's velocity; it is set on frame 1 and first used on
					// frame 2.
					vector = vector2;
				}
				quaternion = quaternion2;
			}
		}

		/// <summary>
		/// Returns the rotation axis scaled by half the rotation angle. After normalizing, W is the
		/// cosine of the half-angle and the vector part's length is its sine. Flipping to W &gt;= 0
		/// picks the shorter of the two equivalent rotations. For an identity rotation the vector
		/// part is zero, and the divisor falls back to 1 so the result is zero rather than NaN.
		/// </summary>
		private SharpDX.Vector3 ToRotationVector(SharpDX.Quaternion quat)
		{
			quat.Normalize();
			if (quat.W < 0f) quat = -quat;
			SharpDX.Vector3 vector = new SharpDX.Vector3(quat.X, quat.Y, quat.Z);
			float num = SharpDX.Vector3.Distance(vector, SharpDX.Vector3.Zero);
			double num2 = Math.Acos(quat.W);
			float num3 = num;
			float num4 = ((num3 != 0f) ? num3 : 1f);
			return vector * (float)(num2 / (double)num4);
		}

		/// <summary>
		/// Writes X, Y, Z and W into components 0 to 3; the center-of-mass, projection and eye
		/// bones get all four set to zero, not the identity quaternion.
		/// </summary>
		private void FillQuaternion(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int characterIndexInProject, bool usePostPoseSetup, BoneChannel dataStorage)
		{
			for (int i = 0; i < lastFrame - firstFrame + 1; i++)
			{
				if (IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{
					dataStorage[0][i] = (dataStorage[1][i] = (dataStorage[2][i] = (dataStorage[3][i] = 0f)));
					continue;
				}
				Pose3D poseFor = GetPose(characterIndexInProject, usePostPoseSetup, firstFrame + i, ExportPoseType.Default);
				SharpDX.Quaternion quaternion = ((rotationType == RotationType.Global) ? bone.GetAbsoluteRotation(poseFor) : poseFor.Rotations[bone.GetDepth()]);
				dataStorage[0][i] = quaternion.X;
				dataStorage[1][i] = quaternion.Y;
				dataStorage[2][i] = quaternion.Z;
				dataStorage[3][i] = quaternion.W;
			}
		}

		/// <summary>
		/// Stores only the upper-left 3×3 of the transform, row by row, into components 0 to 8, and
		/// drops the translation. The special bones zero as many components as the channel's source
		/// reports.
		/// </summary>
		private void FillRotationMatrix(Bone3D bone, int firstFrame, int lastFrame, RotationType rotationType, int characterIndexInProject, bool usePostPoseSetup, BoneChannel dataStorage)
		{
			for (int i = 0; i < lastFrame - firstFrame + 1; i++)
			{
				if (IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{
					for (int j = 0; j < dataStorage.GetSource().GetComponentCount(); j++)
					{
						dataStorage[j][i] = 0f;
					}
					continue;
				}
				Pose3D poseFor = GetPose(characterIndexInProject, usePostPoseSetup, firstFrame + i, ExportPoseType.Default);
				SharpDX.Matrix matrix = ((rotationType == RotationType.Global) ? bone.GetAbsoluteTransform(poseFor) : bone.GetLocalTransform(poseFor));
				dataStorage[0][i] = matrix.M11;
				dataStorage[1][i] = matrix.M12;
				dataStorage[2][i] = matrix.M13;
				dataStorage[3][i] = matrix.M21;
				dataStorage[4][i] = matrix.M22;
				dataStorage[5][i] = matrix.M23;
				dataStorage[6][i] = matrix.M31;
				dataStorage[7][i] = matrix.M32;
				dataStorage[8][i] = matrix.M33;
			}
		}

		/// <summary>
		/// Gives the bone's position at one frame in the chosen reference. The center-of-mass bone
		/// is the center of mass itself, the projection bone is that point with Y set to zero, eyes
		/// are placed from the head, and other bones use their absolute transforms.
		/// </summary>
		private SharpDX.Vector3 GetBonePosition(Bone3D bone, int frameIndexInProject, LinearMotionType linearMotionType, int characterIndexInProject, bool usePostPoseSetup, ExportPoseType exportPoseType)
		{
			Pose3D poseFor = GetPose(characterIndexInProject, usePostPoseSetup, frameIndexInProject, exportPoseType);
			SharpDX.Vector3 result;
			if (IsCenterOfMass(bone))
			{
				// The center of mass measured from itself or from a parent is zero; only Global
				// gives its world position.
				result = ((linearMotionType == LinearMotionType.CenterOfMass || linearMotionType == LinearMotionType.Parent) ? new SharpDX.Vector3(0f, 0f, 0f) : GetCenterOfMass(characterIndexInProject, poseFor));
			}
			else if (IsCenterOfMassProjection(bone))
			{
				result = GetCenterOfMass(characterIndexInProject, poseFor);
				if (linearMotionType == LinearMotionType.CenterOfMass)
				{
					result.X = 0f;
					result.Z = 0f;
					// Measured from the center of mass, the ground point lies straight below it: a
					// center at (0.1, 0.95, 0.3) gives (0, -0.95, 0).
					result.Y = 0f - result.Y;
				}
				else if (linearMotionType == LinearMotionType.Parent)
				{
					result.X = 0f;
					result.Z = 0f;
					result.Y = 0f;
				}
				else
				{
					result.Y = 0f;
				}
			}
			else if (IsEye(bone))
			{
				SharpDX.Matrix absoluteTransform = bone.Character.Head.GetAbsoluteTransform(poseFor);
				SharpDX.Matrix matrix = SharpDX.Matrix.RotationQuaternion(SharpDX.Quaternion.Identity);
				// The eye sits at its default offset scaled by the head's scale. With SharpDX's
				// row-vector order, multiplying by the head's absolute transform applies that
				// offset in head space.
				matrix.TranslationVector = bone.DefaultOffset * bone.Character.Head.Scale;
				SharpDX.Matrix matrix2 = matrix * absoluteTransform;
				if (linearMotionType == LinearMotionType.Parent)
				{
					result = matrix2.TranslationVector;
					SharpDX.Vector3 translationVector = absoluteTransform.TranslationVector;
					result.X -= translationVector.X;
					result.Y -= translationVector.Y;
					result.Z -= translationVector.Z;
				}
				else
				{
					result = matrix2.TranslationVector;
					if (linearMotionType == LinearMotionType.CenterOfMass)
					{
						SharpDX.Vector3 vector = GetCenterOfMass(characterIndexInProject, poseFor);
						result.X -= vector.X;
						result.Y -= vector.Y;
						result.Z -= vector.Z;
					}
				}
			}
			else if (linearMotionType == LinearMotionType.Parent)
			{
				SharpDX.Matrix absoluteTransform2 = bone.GetAbsoluteTransform(poseFor);
				// A root bone has no parent to measure from, so its Parent-relative position is
				// zero.
				if (bone.Parent == null)
				{
					result.X = 0f;
					result.Z = 0f;
					result.Y = 0f;
				}
				else
				{
					SharpDX.Matrix absoluteTransform3 = bone.Parent.GetAbsoluteTransform(poseFor);
					result = absoluteTransform2.TranslationVector;
					SharpDX.Vector3 translationVector2 = absoluteTransform3.TranslationVector;
					result.X -= translationVector2.X;
					result.Y -= translationVector2.Y;
					result.Z -= translationVector2.Z;
				}
			}
			else
			{
				result = bone.GetAbsoluteTransform(poseFor).TranslationVector;
				if (linearMotionType == LinearMotionType.CenterOfMass)
				{
					SharpDX.Vector3 vector2 = GetCenterOfMass(characterIndexInProject, poseFor);
					result.X -= vector2.X;
					result.Y -= vector2.Y;
					result.Z -= vector2.Z;
				}
			}
			return result;
		}

		private void FillCoordinates(Bone3D bone, int firstFrame, int lastFrame, LinearMotionType linearMotionType, int characterIndexInProject, bool usePostPoseSetup, float[] coordinateXValues, float[] coordinateYValues, float[] coordinateZValues)
		{
			for (int i = 0; i < lastFrame - firstFrame + 1; i++)
			{
				SharpDX.Vector3 vector = GetBonePosition(bone, firstFrame + i, linearMotionType, characterIndexInProject, usePostPoseSetup, ExportPoseType.Default);
				coordinateXValues[i] = vector.X;
				coordinateYValues[i] = vector.Y;
				coordinateZValues[i] = vector.Z;
			}
		}

		/// <summary>
		/// Converts the pose to absolute form through the character of the given mocap, then asks
		/// that character for the center of mass of the result.
		/// </summary>
		private SharpDX.Vector3 GetCenterOfMass(int characterIndexInProject, Pose3D pose)
		{
			return document.CharacterMocaps[characterIndexInProject].GetCharacter().GetCenterOfMass(document.CharacterMocaps[characterIndexInProject].GetCharacter().ToAbsolutePose(pose));
		}

		/// <summary>
		/// Backward difference of positions times the frame rate: slot i-1 holds the velocity from
		/// frame i-1 to frame i. For example, at 50 fps X going from 1.00 to 1.02 stores 1.0 per
		/// second.
		/// </summary>
		private void FillVelocity(Bone3D bone, int firstFrame, int lastFrame, LinearMotionType linearMotionType, int characterIndexInProject, bool usePostPoseSetup, float[] linVelXValues, float[] linVelYValues, float[] linVelZValues)
		{
			SharpDX.Vector3 zero = SharpDX.Vector3.Zero;
			for (int i = 0; i < lastFrame - firstFrame + 1; i++)
			{
				SharpDX.Vector3 vector = GetBonePosition(bone, firstFrame + i, linearMotionType, characterIndexInProject, usePostPoseSetup, ExportPoseType.Default);
				if (i >= 1)
				{
					float num = (float)document.Project.FrameRate;
					linVelXValues[i - 1] = (vector.X - zero.X) * num;
					linVelYValues[i - 1] = (vector.Y - zero.Y) * num;
					linVelZValues[i - 1] = (vector.Z - zero.Z) * num;
				}
				zero = vector;
			}
		}

		/// <summary>
		/// Second difference (p[i] + p[i-2] - 2·p[i-1]) times the frame rate squared, so slot i-2
		/// holds the acceleration centered on frame i-1. For example, at 100 fps X positions 0,
		/// 0.01 and 0.04 give (0.04 + 0 - 0.02) × 10000 = 200.
		/// </summary>
		private void FillAcceleration(Bone3D bone, int firstFrame, int lastFrame, LinearMotionType linearMotionType, int characterIndexInProject, bool usePostPoseSetup, float[] linAccXValues, float[] linAccYValues, float[] linAccZValues)
		{
			SharpDX.Vector3 zero = SharpDX.Vector3.Zero;
			SharpDX.Vector3 zero2 = SharpDX.Vector3.Zero;
			for (int i = 0; i < lastFrame - firstFrame + 1; i++)
			{
				SharpDX.Vector3 vector = GetBonePosition(bone, firstFrame + i, linearMotionType, characterIndexInProject, usePostPoseSetup, ExportPoseType.Default);
				if (i >= 2)
				{
					float num = (float)(document.Project.FrameRate * document.Project.FrameRate);
					linAccXValues[i - 2] = (vector.X + zero2.X - 2f * zero.X) * num;
					linAccYValues[i - 2] = (vector.Y + zero2.Y - 2f * zero.Y) * num;
					linAccZValues[i - 2] = (vector.Z + zero2.Z - 2f * zero.Z) * num;
				}
				// Order matters: the oldest position takes the previous one before the previous
				// one is replaced by the current.
				zero2 = zero;
				zero = vector;
			}
		}

		/// <summary>
		/// Returns null when the character or frame index is out of range. The base pose is
		/// KeyPose2 for User export when present, else KeyPose1; every caller here passes Default.
		/// With post-pose setup, a stored KeyPose3 wins. Otherwise the session's tracker for that
		/// character retargets the base pose, and with no tracker the result is null.
		/// </summary>
		private Pose3D GetPose(int characterIndex3DInProject, bool usePostPoseSetup, int frameIndex, ExportPoseType exportPoseType)
		{
			if (characterIndex3DInProject < 0 || characterIndex3DInProject >= document.CharacterMocaps.Length)
			{
				return null;
			}
			var readOnlyAnimation = document.CharacterMocaps[characterIndex3DInProject].GetFrames();
			if (frameIndex < 0 || frameIndex >= readOnlyAnimation.Count)
			{
				return null;
			}
			PoseStore keyframeBase = readOnlyAnimation[frameIndex];
			Pose3D val = ((exportPoseType == ExportPoseType.User && keyframeBase.KeyPose2 != null) ? keyframeBase.KeyPose2 : keyframeBase.KeyPose1);
			if (!usePostPoseSetup)
			{
				return val;
			}
			Pose3D val2 = keyframeBase.KeyPose3;
			if (val2 != null)
			{
				return val2;
			}
			MotionRetargeter val3 = document.GetActorTracker(characterIndex3DInProject);
			if (val3 != null)
			{
				return val3.RetargetPose(val);
			}
			return null;
		}
	}
}
