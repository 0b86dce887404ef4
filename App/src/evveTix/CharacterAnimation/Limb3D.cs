/*
 * Solves a two-bone limb analytically: Set takes a world target for the end bone and a twist
 * angle, measures the target in the frame of the parent bone's joint, and writes parent and child
 * rotations into a pose using the law of cosines. The constructor derives fixed axes from the bind
 * pose. ResetOffsets caches bone lengths and the bind-pose reach, so it must run again whenever
 * bone offsets change. GetTwistInRadians reads a twist angle back from a pose, and Clamp applies
 * each bone's limit.
 */
using System;
using Microsoft.Xna.Framework;
namespace evveTix.CharacterAnimation
{
	public sealed class Limb3D
	{
		private Character3D character;
		public Bone3D ParentBone;
		public Bone3D ChildBone;
		public Bone3D EndBone;
		/// <summary>
		/// Only its translation, the parent bone's offset, is set. Combined with the absolute
		/// transform of the parent bone's parent, it forms the joint frame that both Set and
		/// GetTwistInRadians work in.
		/// </summary>
		private Matrix parentOffset;
		/// <summary>
		/// These three vectors are normalized in the constructor because CreateFromAxisAngle uses
		/// the two axes directly as rotation axes.
		/// </summary>
		private Vector3 boneDirection;
		private Vector3 childAxis;
		private Vector3 bendAxis;
		private float childLength;
		private float childLengthSquared;
		private float endLength;
		private float endLengthSquared;
		/// <summary>
		/// This is one tenth of the child length, e.g. 0.3 for a child offset of length 3. Set
		/// pushes closer targets out to this distance.
		/// </summary>
		private float minReach;
		/// <summary>
		/// This is the bind-pose straight-line distance from the parent bone to the end bone, not
		/// the sum of the two bone lengths.
		/// </summary>
		private float maxFullLength;
		private float maxFullLengthSquared;
		public Limb3D(Bone3D parentBone, Bone3D childBone, Bone3D endBone)
		{
			this.character = parentBone.Character;
			this.ParentBone = parentBone;
			this.ChildBone = childBone;
			this.EndBone = endBone;
			this.parentOffset = Matrix.Identity;
			// ResetOffsets reads all three bones and writes only the translation of parentOffset,
			// so both must be assigned first.
			this.ResetOffsets();
			this.boneDirection = Vector3.Transform(this.ParentBone.Limit.BoneDirection, this.character.BindPose.Rotations[this.ParentBone.Index]);
			this.boneDirection.Normalize();
			this.childAxis = Vector3.Transform(this.ChildBone.Limit.BoneDirection, this.character.BindPose.Rotations[this.ChildBone.Index]);
			this.childAxis = Vector3.Cross(this.childAxis, this.ChildBone.Limit.LimitDirection);
			this.childAxis.Normalize();
			Vector3 limitDirection = Vector3.Transform(this.ChildBone.Limit.LimitDirection, this.character.BindPose.Rotations[this.ParentBone.Index]);
			limitDirection.Normalize();
			this.bendAxis = -Vector3.Cross(this.boneDirection, limitDirection);
			this.bendAxis.Normalize();
		}
		public float MaxFullLength
		{
			get
			{
				return this.maxFullLength;
			}
		}
		public Vector3 ChildAxis
		{
			get
			{
				return this.childAxis;
			}
		}
		public void ResetOffsets()
		{
			this.parentOffset.Translation = this.ParentBone.Offset;
			this.childLength = this.ChildBone.Offset.Length();
			this.minReach = 0.1f * this.childLength;
			this.childLengthSquared = this.ChildBone.Offset.LengthSquared();
			this.endLength = this.EndBone.Offset.Length();
			this.endLengthSquared = this.EndBone.Offset.LengthSquared();
			Matrix[] absBindPose = this.character.ToAbsolutePose(this.character.BindPose);
			Vector3 vector = absBindPose[this.ParentBone.Index].Translation;
			Vector3 endPosition = absBindPose[this.EndBone.Index].Translation;
			Vector3 fullVector = endPosition - vector;
			this.maxFullLength = fullVector.Length();
			this.maxFullLengthSquared = fullVector.LengthSquared();
		}
		public Vector3 EndPoint
		{
			get
			{
				return this.GetEndpoint(this.character.ToAbsolutePose(this.character.CurrentPose));
			}
		}
		public float TwistInDegrees
		{
			get
			{
				return MathHelper.ToDegrees(this.TwistInRadians);
			}
		}
		public float TwistInRadians
		{
			get
			{
				return this.GetTwistInRadians();
			}
		}
		public void Clamp(Pose3D pose)
		{
			this.ClampBone(pose, this.ParentBone);
			this.ClampBone(pose, this.ChildBone);
		}
		private void ClampBone(Pose3D pose, Bone3D bone)
		{
			pose.Rotations[bone.Index] = bone.Limit.Clamp(pose.Rotations[bone.Index]);
		}
		public Vector3 GetEndpoint(Matrix[] absPose)
		{
			return absPose[this.EndBone.Index].Translation;
		}
		public float GetTwistInRadians()
		{
			Pose3D currentPose = this.character.CurrentPose;
			return this.GetTwistInRadians(currentPose);
		}
		public float GetTwistInRadians(Pose3D pose)
		{
			Matrix[] absPose = this.character.ToAbsolutePose(pose);
			return this.GetTwistInRadians(pose, absPose);
		}
		public float GetTwistInRadians(Pose3D pose, Matrix[] absPose)
		{
			// The endpoint is brought into the joint frame, the same space that boneDirection and
			// bendAxis are expressed in.
			Matrix limbBase = this.parentOffset * absPose[this.ParentBone.Parent.Index];
			Vector3 localEnd = Vector3.Transform(this.GetEndpoint(absPose), Matrix.Invert(limbBase));
			Vector3 endDirection = localEnd;
			endDirection.Normalize();
			Quaternion swing = QuaternionMath.dfo(this.boneDirection, localEnd);
			float reach = localEnd.Length();
			Vector3 vector = Vector3.Transform(this.ParentBone.Limit.BoneDirection, pose.Rotations[this.ParentBone.Index]);
			Vector3 planeNormal = Vector3.Cross(endDirection, vector);
			float twist = 0f;
			// When the endpoint lies along the parent bone, the plane has no normal and the twist
			// stays zero.
			if (planeNormal.LengthSquared() > double.Epsilon)
			{
				planeNormal.Normalize();
				Vector3 swungBendAxis = Vector3.Transform(this.bendAxis, swing);
				twist = QuaternionMath.dfn(swungBendAxis, planeNormal, endDirection);
			}
			// Within a tenth of the child length of full extension, the parent bone's stored twist
			// is returned instead. For example, with child 3 and end 4, a reach of 6.8 gives 7.1
			// >= 7.
			if (reach + 0.1f * this.childLength >= this.endLength + this.childLength)
			{
				return this.ParentBone.SwingTwist.Twist;
			}
			return twist;
		}
		private void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
		{
			// This is the half-angle form. Every caller passes a unit-length axis.
			float sin = (float)Math.Sin((double)(angle / 2f));
			result.X = axis.X * sin;
			result.Y = axis.Y * sin;
			result.Z = axis.Z * sin;
			result.W = (float)Math.Cos((double)(angle / 2f));
			result.Normalize();
		}
		public void Set(Vector3 targetEndPoint, float twistInRadians, Pose3D poseInOut, Matrix[] absPoseIn)
		{
			// Set uses the same joint frame as GetTwistInRadians.
			Matrix inverseBase = Matrix.Invert(this.parentOffset * absPoseIn[this.ParentBone.Parent.Index]);
			Vector3 localTarget = Vector3.Transform(targetEndPoint, inverseBase);
			float distance = localTarget.Length();
			Vector3 targetDirection;
			if (distance < this.minReach)
			{
				targetDirection = this.boneDirection;
				distance = this.minReach;
			}
			else
			{
				targetDirection = localTarget / distance;
			}
			float distanceSquared = distance * distance;
			Quaternion swing = QuaternionMath.dfp(this.boneDirection, targetDirection);
			Quaternion twist;
			this.CreateFromAxisAngle(ref targetDirection, twistInRadians, out twist);
			// At or beyond bind-pose reach, the child bone keeps its bind rotation and the parent
			// bone is only swung and twisted toward the target.
			if (distance >= this.maxFullLength)
			{
				poseInOut.Rotations[this.ChildBone.Index] = this.character.BindPose.Rotations[this.ChildBone.Index];
				poseInOut.Rotations[this.ParentBone.Index] = twist * swing * this.character.BindPose.Rotations[this.ParentBone.Index];
				return;
			}
			// The law of cosines gives the angle between the two bones, clamped against rounding
			// and unreachable distances. For example, with child 3, end 4 and distance 5, childCos
			// is 0, so childAngle is π minus π/2, which is π/2.
			float childCos = (this.endLengthSquared + this.childLengthSquared - distanceSquared) / (2f * this.endLength * this.childLength);
			if (childCos > 1f)
			{
				childCos = 1f;
			}
			if (childCos < -1f)
			{
				childCos = -1f;
			}
			float childAngle = 3.14159274f - (float)Math.Acos((double)childCos);
			Quaternion childBend;
			this.CreateFromAxisAngle(ref this.childAxis, childAngle, out childBend);
			// This is the parent joint's angle between the target line and the child bone. With
			// the same numbers, (25+9−16)/30 = 0.6, which is about 0.927 rad.
			float parentCos = (distanceSquared + this.childLengthSquared - this.endLengthSquared) / (2f * distance * this.childLength);
			if (parentCos > 1f)
			{
				parentCos = 1f;
			}
			if (parentCos < -1f)
			{
				parentCos = -1f;
			}
			float parentAngle = (float)Math.Acos((double)parentCos);
			Quaternion parentBend;
			this.CreateFromAxisAngle(ref this.bendAxis, parentAngle, out parentBend);
			poseInOut.Rotations[this.ChildBone.Index] = childBend * this.character.BindPose.Rotations[this.ChildBone.Index];
			poseInOut.Rotations[this.ParentBone.Index] = twist * swing * parentBend * this.character.BindPose.Rotations[this.ParentBone.Index];
			poseInOut.Rotations[this.ChildBone.Index].Normalize();
			poseInOut.Rotations[this.ParentBone.Index].Normalize();
		}
	}
}
