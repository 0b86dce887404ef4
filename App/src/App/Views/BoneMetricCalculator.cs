/*
 * Builds per-frame kinematic series (angles, quaternions, rotation matrices, positions and their
 * first and second differences) for one bone of one character's motion capture over an inclusive
 * frame range. ComputeBoneMetric picks a Compute method by metric type, sizes a BoneChannel for
 * the samples that method yields, lets it fill the channel's component arrays, then registers the
 * channel with SeriesCache. Every Compute method reads frames through GetPose; the linear ones go
 * through GetPosition, which applies the chosen reference point. Center of mass, its ground
 * projection and eye bones get zero rotation values and specially derived positions.
 */
namespace App.Views
{
	using System;

	using SharpDX;

	using evveTix.CharacterAnimation;
	using evveTix.EulerAngles;
	using evveTix.MotionCapture;
	using evveTix.Biomech.Editor;

	public sealed class BoneMetricCalculator
	{
		/// <summary>
		/// Reference point for positions: Global is world space, CenterOfMass subtracts the
		/// character's center of mass, Parent subtracts the parent bone's world position.
		/// </summary>
		public enum LinearMotionType
		{
			Global,
			CenterOfMass,
			Parent,
		}

		/// <summary>
		/// Local reads the rotation stored in the pose at the bone's index; Global uses the bone's
		/// accumulated absolute rotation.
		/// </summary>
		public enum RotationType
		{
			Local,
			Global,
		}

		/// <summary>
		/// Source of the characters' mocap frames, the project frame rate and motion profile
		/// readers; set once and only read afterwards.
		/// </summary>
		private readonly EditorSession session;

		public BoneMetricCalculator(EditorSession session)
		{ if(session == null)
			{
				throw new ArgumentNullException(StringTable.GetString(1111045603));
			} this.session = session;
		}

		/// <summary>
		/// Returns null for a negative character index or when endFrame is not after startFrame.
		/// Derivative metrics also leave the channel null when the range is too short: velocities
		/// need endFrame - startFrame of at least 2 and accelerations at least 3. Each finite
		/// difference drops one trailing frame, so startFrame 10 and endFrame 13 give 4 samples, 3
		/// velocities or 2 accelerations.
		/// </summary>
		public BoneChannel ComputeBoneMetric(BoneMetric metric, Bone3D bone, int characterIndex, int startFrame, int endFrame, RotationType rotationType, LinearMotionType linearMotionType, AngleConverter angleConverter)
		{ if(characterIndex < 0 ||  endFrame <= startFrame)
				return (null);
			BoneChannel channel = null;
			bool useImported = false;
			switch (metric.GetMetricType())
			{
				case BoneMetric.BoneMetricType.EulerAngle:
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame);
					ComputeEulerAngles(bone, startFrame, endFrame, rotationType, angleConverter, characterIndex, useImported, channel[0], channel[1], channel[2]);
					break;
				case BoneMetric.BoneMetricType.AngularVelocity:
					if(endFrame - startFrame <= 1) break;
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame - 1);
					ComputeAngularVelocities(bone, startFrame, endFrame, rotationType, characterIndex, useImported, channel[0], channel[1], channel[2]);
					break;
				case BoneMetric.BoneMetricType.AngularAcceleration:
					if(endFrame - startFrame <= 2) break;
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame - 2);
					ComputeAngularAccelerations(bone, startFrame, endFrame, rotationType, characterIndex, useImported, channel[0], channel[1], channel[2]);
					break;
				case BoneMetric.BoneMetricType.Coordinate:
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame);
					ComputeCoordinates(bone, startFrame, endFrame, linearMotionType, characterIndex, useImported, channel[0], channel[1], channel[2]);
					break;
				case BoneMetric.BoneMetricType.Velocity:
					if(endFrame - startFrame <= 1) break;
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame - 1);
					ComputeVelocities(bone, startFrame, endFrame, linearMotionType, characterIndex, useImported, channel[0], channel[1], channel[2]);
					break;
				case BoneMetric.BoneMetricType.Acceleration:
					if(endFrame - startFrame <= 2) break;
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame - 2);
					ComputeAccelerations(bone, startFrame, endFrame, linearMotionType, characterIndex, useImported, channel[0], channel[1], channel[2]);
					break;
				case BoneMetric.BoneMetricType.Quaternion:
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame);
					ComputeQuaternions(bone, startFrame, endFrame, rotationType, characterIndex, useImported, channel);
					break;
				case BoneMetric.BoneMetricType.RotationMatrix:
					channel = new BoneChannel(bone.Name, metric, startFrame, endFrame);
					ComputeRotationMatrices(bone, startFrame, endFrame, rotationType, characterIndex, useImported, channel);
					break;
				default:
					// Any metric type without a case here throws, with the metric's text in the
					// message.
					throw new ArgumentException(StringTable.GetString(1111045614) + metric.ToString() + StringTable.GetString(1111045628));
			}
			SeriesCache.Register(channel);
			return (channel);
		}

		private bool IsCenterOfMass(Bone3D bone)
		{ return (bone.Name == BiomechEditor.CenterOfMassBoneName); }

		private bool IsCenterOfMassProjection(Bone3D bone)
		{ return (bone.Name == BiomechEditor.CenterOfMassProjectionToGroundBoneName); }

		private bool IsEye(Bone3D bone)
		{ if(bone.Name == BiomechEditor.LEyeBoneName)
				return (true);
			return (bone.Name == BiomechEditor.REyeBoneName); }

		/// <summary>
		/// Angles for the first frame are unwrapped against a zeroed Angles; after that each frame
		/// is passed its predecessor's result, so Unwrap can adjust the current angles relative to
		/// the previous frame.
		/// </summary>
		private void ComputeEulerAngles(Bone3D bone, int startFrame, int endFrame, RotationType rotationType, AngleConverter angleConverter, int characterIndex, bool useImported, float[] xs, float[] ys, float[] zs)
		{ Angles angles = default(Angles), previous = default(Angles);
			for(int i = 0; i < endFrame - startFrame + 1; ++i)
			{
				if(IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{
					xs[i] = (ys[i] = zs[i] = 0f);
					continue;
				} Pose3D pose = GetPose(characterIndex, useImported, startFrame + i);
				// Global asks the bone for its absolute rotation; Local takes the raw per-bone
				// rotation from the pose.
				SharpDX.Quaternion rotation  = ((rotationType == RotationType.Global) ? (bone.GetAbsoluteRotation(pose)) : (pose.Rotations[bone.Index]));
				angleConverter.QuaternionToAngles(ref rotation, out angles);
				angleConverter.Unwrap(ref angles, ref previous);
				xs[i] = angles.RX;
				ys[i] = angles.RY;
				zs[i] = angles.RZ;
				previous = angles;
			}
		}

		/// <summary>
		/// Writes the angular velocity between frames i-1 and i into slot i-1, so frame 0 only
		/// seeds previous and never produces an output.
		/// </summary>
		private void ComputeAngularVelocities(Bone3D bone, int startFrame, int endFrame, RotationType rotationType, int characterIndex, bool useImported, float[] xs, float[] ys, float[] zs)
		{ Quaternion previous = default(Quaternion);
			for(int i = 0; i < endFrame - startFrame + 1; ++i)
			{
				if(IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{ if(i < 1) continue;
					xs[i - 1] = (ys[i - 1] = zs[i - 1] = 0.0f);
					continue;
				} Pose3D pose = GetPose(characterIndex, useImported, startFrame + i);
				Quaternion rotation = ((rotationType == RotationType.Global) ? (bone.GetAbsoluteRotation(pose)) : (pose.Rotations[bone.Index]));
				if(i >= 1)
				{
					// rotation times the conjugate of previous is the rotation that carries the
					// last frame onto this one. ToRotationVector returns axis times half angle, so
					// doubling and multiplying by the frame rate gives radians per second.
					// Example: a 0.1 rad step at 30 fps gives a half angle of 0.05, times 2 times
					// 30, which is 3 rad/s about the step's axis.
					Vector3 velocity = ToRotationVector(rotation * Quaternion.Conjugate(previous)) * 2f * ((float)(session.Project.FrameRate));
					xs[i - 1] = velocity.X;
					ys[i - 1] = velocity.Y;
					zs[i - 1] = velocity.Z;
				}
				previous = rotation;
			}
		}

		/// <summary>
		/// Same velocity step as ComputeAngularVelocities, then differences consecutive velocities
		/// times frame rate. The first result needs two velocities and so three frames, and it is
		/// stored at i-2.
		/// </summary>
		private void ComputeAngularAccelerations(Bone3D bone, int startFrame, int endFrame, RotationType rotationType, int characterIndex, bool useImported, float[] xs, float[] ys, float[] zs)
		{
			Vector3 previousVelocity = Vector3.Zero;
			float frameRate = ((float)(session.Project.FrameRate));
			Quaternion previous = default(Quaternion);
			for(int i = 0; i < endFrame - startFrame + 1; ++i)
			{ if(IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{ if(i < 2) continue;
					xs[i - 2] = (ys[i - 2] = zs[i - 2] = 0.0f);
					continue;
				} Pose3D pose = GetPose(characterIndex, useImported, startFrame + i);
				Quaternion rotation = ((rotationType == RotationType.Global) ? (bone.GetAbsoluteRotation(pose)) : (pose.Rotations[bone.Index]));
				if(i >= 1)
				{
					Vector3 velocity = ToRotationVector(rotation * Quaternion.Conjugate(previous)) * 2f * frameRate;
					if(i >= 2)
					{
						xs[i - 2] = (velocity.X - previousVelocity.X) * frameRate;
						ys[i - 2] = (velocity.Y - previousVelocity.Y) * frameRate;
						zs[i - 2] = (velocity.Z - previousVelocity.Z) * frameRate;
					} previousVelocity = velocity;
				} previous = rotation;
			}
		}

		/// <summary>
		/// Turns a rotation into its axis scaled by the half angle. Normalizing makes W a valid
		/// cosine for Acos. Negating when W is negative picks the equivalent quaternion with the
		/// shorter rotation. The vector part has length sin(half angle), so dividing by it leaves a
		/// unit axis. Example: (0, 0, sin 0.05, cos 0.05) yields (0, 0, 0.05). The identity has a
		/// zero vector part, so the divisor falls back to 1 and the result is zero.
		/// </summary>
		private Vector3 ToRotationVector(Quaternion rotation)
		{ rotation.Normalize();
			if(rotation.W < 0f) rotation = -rotation;
			Vector3 axis = new Vector3(rotation.X, rotation.Y, rotation.Z);
			float length = Vector3.Distance(axis, Vector3.Zero);
			return axis * (float)(Math.Acos(rotation.W) / ((length == 0.0) ? 1.0 : length));
		}

		/// <summary>
		/// Copies the four quaternion components per frame through the indexer, in X, Y, Z, W
		/// order.
		/// </summary>
		private void ComputeQuaternions(Bone3D bone, int startFrame, int endFrame, RotationType rotationType, int characterIndex, bool useImported, BoneChannel channel)
		{ for(int i = 0; i < endFrame - startFrame + 1; ++i)
				if(IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{
					channel[0][i] = (channel[1][i] = channel[2][i] = channel[3][i] = 0.0f);
				} else
				{ Pose3D pose = GetPose(characterIndex, useImported, startFrame + i);
					SharpDX.Quaternion rotation  = ((rotationType == RotationType.Global) ? (bone.GetAbsoluteRotation(pose)) : (pose.Rotations[bone.Index]));
					for(int component = 0; component < 4; ++component) channel[component][i] = rotation[component];
				}
		}

		private void ComputeRotationMatrices(Bone3D bone, int startFrame, int endFrame, RotationType rotationType, int characterIndex, bool useImported, BoneChannel channel)
		{
			for(int i = 0; i < endFrame - startFrame + 1; ++i)
			{
				// Synthetic bones zero as many components as the metric declares, not a fixed
				// nine.
				if(IsCenterOfMass(bone) || IsCenterOfMassProjection(bone) || IsEye(bone))
				{ for(int component = 0; component < channel.GetMetric().GetComponentCount(); ++component) channel[component][i] = 0.0f; continue; } Pose3D pose = GetPose(characterIndex, useImported, startFrame + i);
				// Only the upper-left 3x3 block is copied, row by row, so translation is dropped.
				Matrix transform = ((rotationType == RotationType.Global) ? (bone.GetAbsoluteTransform(pose)) : (bone.GetLocalTransform(pose)));
				channel[0][i] = transform.M11;
				channel[1][i] = transform.M12;
				channel[2][i] = transform.M13;
				channel[3][i] = transform.M21;
				channel[4][i] = transform.M22;
				channel[5][i] = transform.M23;
				channel[6][i] = transform.M31;
				channel[7][i] = transform.M32;
				channel[8][i] = transform.M33;
			}
		}

		/// <summary>
		/// Resolves one frame's bone position relative to the requested reference point.
		/// </summary>
		private Vector3 GetPosition(Bone3D bone, int frame, LinearMotionType linearMotionType, int characterIndex, bool useImported)
		{ Pose3D pose = GetPose(characterIndex, useImported, frame);
			Vector3 position;
			if(IsCenterOfMass(bone))
			{
				// The center of mass measured against itself, or against a parent it does not
				// have, is the origin.
				if(linearMotionType == LinearMotionType.CenterOfMass || linearMotionType == LinearMotionType.Parent)
					position = new Vector3(0.0f, 0.0f, 0.0f);
				else
					position  = GetCenterOfMass(characterIndex, pose);
			} else if(IsCenterOfMassProjection(bone))
			{ position = GetCenterOfMass(characterIndex, pose);
				// The projection is the center of mass flattened to Y = 0. Relative to the center
				// of mass it lies straight below by the center's height, hence (0, -Y, 0). Against
				// a parent it is the origin.
				if(linearMotionType == LinearMotionType.CenterOfMass)
				{ position.X = 0.0f; position.Z = 0.0f; position.Y = -position.Y; }
				else if(linearMotionType == LinearMotionType.Parent)
				{ position.X = 0.0f; position.Z = 0.0f; position.Y = 0.0f; }
				else
					position.Y = 0.0f;
			} else if(IsEye(bone))
			{ Matrix headTransform = bone.Character.Head.GetAbsoluteTransform(pose);
				// Rotating by the identity quaternion yields an identity matrix, so the offset
				// carries only a translation.
				Matrix offset = Matrix.RotationQuaternion(Quaternion.Identity);
				offset.TranslationVector = bone.DefaultOffset * bone.Character.Head.Scale;
				// With SharpDX row vectors the offset is applied in head space first and then
				// carried into world space by the head transform.
				Matrix eyeTransform = offset * headTransform;
				if(linearMotionType == LinearMotionType.Parent)
				{
					position = eyeTransform.TranslationVector;
					Vector3 headPosition = headTransform.TranslationVector;
					position.X = position.X - headPosition.X;
					position.Y = position.Y - headPosition.Y;
					position.Z = position.Z - headPosition.Z;
				} else
				{
					position = eyeTransform.TranslationVector;
					if(linearMotionType == LinearMotionType.CenterOfMass)
					{ Vector3 centerOfMass = GetCenterOfMass(characterIndex, pose);
						position.X = position.X - centerOfMass.X;
						position.Y = position.Y - centerOfMass.Y;
						position.Z = position.Z - centerOfMass.Z;
					}
				}
			} else if(linearMotionType == LinearMotionType.Parent)
			{
				Matrix transform = bone.GetAbsoluteTransform(pose);
				// A root bone has no parent to subtract, so its parent-relative position is the
				// origin.
				if(bone.Parent == null)
				{
					position.X = 0.0f;
					position.Z = 0.0f;
					position.Y = 0.0f;
				} else
				{
					Matrix parentTransform = bone.Parent.GetAbsoluteTransform(pose);
					position = transform.TranslationVector;
					Vector3 parentPosition = parentTransform.TranslationVector;
					position.X = position.X - parentPosition.X;
					position.Y = position.Y - parentPosition.Y;
					position.Z = position.Z - parentPosition.Z;
				}
			} else
			{
				position  = bone.GetAbsoluteTransform(pose).TranslationVector;
				if(linearMotionType == LinearMotionType.CenterOfMass)
				{
					Vector3 centerOfMass = GetCenterOfMass(characterIndex, pose);
					position.X = position.X - centerOfMass.X;
					position.Y = position.Y - centerOfMass.Y;
					position.Z = position.Z - centerOfMass.Z;
				}
			}
			return (position);
		}

		private void ComputeCoordinates(Bone3D bone, int startFrame, int endFrame, LinearMotionType linearMotionType, int characterIndex, bool useImported, float[] xs, float[] ys, float[] zs)
		{ for(int i = 0; i < endFrame - startFrame + 1; ++i)
			{ Vector3 position = GetPosition(bone, startFrame + i, linearMotionType, characterIndex, useImported);
				xs[i] = position.X;
				ys[i] = position.Y;
				zs[i] = position.Z;
			}
		}

		/// <summary>
		/// The pose is converted to absolute form before the character computes its center of mass
		/// from it.
		/// </summary>
		private Vector3 GetCenterOfMass(int characterIndex, Pose3D pose)
		{ Character3D character = session.CharacterMocaps[characterIndex].Character;
			return (character.GetCenterOfMass(character.ToAbsolutePose(pose))); }

		/// <summary>
		/// Forward difference times frame rate, stored at i-1. Example: X going from 1.00 to 1.02
		/// at 50 fps gives 1.0 units per second.
		/// </summary>
		private void ComputeVelocities(Bone3D bone, int startFrame, int endFrame, LinearMotionType linearMotionType, int characterIndex, bool useImported, float[] xs, float[] ys, float[] zs)
		{ Vector3 previous = Vector3.Zero;
			for(int i = 0; i < endFrame - startFrame + 1; ++i)
			{ Vector3 position = GetPosition(bone, startFrame + i, linearMotionType, characterIndex, useImported);
				if(i >= 1)
				{
					float frameRate = ((float)(session.Project.FrameRate));
					xs[i - 1] = (position.X - previous.X) * frameRate;
					ys[i - 1] = (position.Y - previous.Y) * frameRate;
					zs[i - 1] = (position.Z - previous.Z) * frameRate;
				} previous = position;
			}
		}

		/// <summary>
		/// Second difference x[i] - 2x[i-1] + x[i-2], times the frame rate squared, stored at the
		/// index of the oldest of the three frames. Example: X of 0, 0.01, 0.04 at 10 fps gives
		/// (0.04 + 0 - 0.02) * 100 = 2.
		/// </summary>
		private void ComputeAccelerations(Bone3D bone, int startFrame, int endFrame, LinearMotionType linearMotionType, int characterIndex, bool useImported, float[] xs, float[] ys, float[] zs)
		{ Vector3 previous = Vector3.Zero, beforePrevious = Vector3.Zero;
			float frameRateSquared = ((float)(session.Project.FrameRate * session.Project.FrameRate));
			for(int i = 0; i < endFrame - startFrame + 1; ++i)
			{ Vector3 position = GetPosition(bone, startFrame + i, linearMotionType, characterIndex, useImported);
				if(i >= 2)
				{ xs[i - 2] = (position.X + beforePrevious.X - 2f * previous.X) * frameRateSquared;
					ys[i - 2] = (position.Y + beforePrevious.Y - 2f * previous.Y) * frameRateSquared;
					zs[i - 2] = (position.Z + beforePrevious.Z - 2f * previous.Z) * frameRateSquared; }
				// beforePrevious must take previous's old value before previous is overwritten, or
				// both would hold the current position.
				beforePrevious = previous;
				previous = position;
			}
		}

		/// <summary>
		/// Returns null for a character index outside CharacterMocaps or a frame outside that
		/// mocap's frame array; frame is an absolute index into that array.
		/// </summary>
		private Pose3D GetPose(int characterIndex, bool useImported, int frame)
		{ if(characterIndex < 0 || characterIndex >= session.CharacterMocaps.Length)
				return (null);
			CharacterMocap mocap = session.CharacterMocaps[characterIndex];
			MocapFrame[] frames = mocap.GetFrames();
			if(frame < 0 || frame >= frames.Length)
				return (null);
			MocapFrame mocapFrame = frames[frame];
			Pose3D pose = mocapFrame.Pose3D;
			// Without the imported flag the captured pose is used as is.
			if(!useImported)
				return (pose);
			// A stored imported pose wins; otherwise the captured pose is converted through the
			// character's motion profile reader, and the result is null when no reader exists.
			Pose3D importedPose = mocapFrame.ImportedPose3D;
			if(importedPose != null)
				return (importedPose);
			MotionProfileReader reader = session.GetMotionProfileReader(characterIndex);
			if(reader == null)
				return (null);
			return (reader.ConvertPose(pose));
		}
	}
}
