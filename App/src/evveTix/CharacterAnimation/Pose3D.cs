/*
 * Holds a skeleton pose as a root translation plus one rotation per bone slot, with the blending
 * arithmetic that animation code applies to it. Diff takes to·inverse(from) per bone and Add
 * left-multiplies the delta back on, so Add(a, Diff(a, b)) returns b up to normalization.
 * IsSamePose compares with a tolerance while Equals compares exactly. Diff, Add and Slerp size
 * their results from their first pose argument.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using SharpDX;

using evveTix.EulerAngles;

namespace evveTix.CharacterAnimation
{
	public sealed class Pose3D : IEquatable<Pose3D>
	{
		public Vector3 Translation;
		/// <summary>
		/// The array length is the bone count; the second constructor stores the caller's array
		/// itself, so later writes through either reference are seen by both.
		/// </summary>
		public readonly Quaternion[] Rotations;

		public Pose3D(int bonesCount)
		{
			Rotations = new Quaternion[bonesCount];
		}

		public Pose3D(Vector3 translation, Quaternion[]rotations)
		{
			this.Translation = translation;
			this.Rotations = rotations;
		}

		public override string ToString()
		{
			// Only the first rotation is shown, as Euler text; an empty pose prints the
			// translation alone.
			if(Rotations.Length > 0)
			{
				return "T:" + Translation.ToString() + "-R:" + new EulerAngles123(Rotations[0]).ToString();
			}
			else
			{
				return "T:" + Translation.ToString();
			}
		}

		public Pose3D Clone()
		{
			Pose3D newInst = new Pose3D(Rotations.Length);
			newInst.Translation = this.Translation;
			System.Array.Copy(this.Rotations, newInst.Rotations, Rotations.Length);
			return newInst;
		}

		public void CopyFrom(Pose3D pose)
		{
			this.Translation = pose.Translation;
			// Copies pose.Rotations.Length entries, so this pose must have at least that many
			// slots or Array.Copy throws.
			System.Array.Copy(pose.Rotations, this.Rotations, pose.Rotations.Length);
		}

		public void Clear()
		{
			this.Translation = Vector3.Zero;
			System.Array.Clear(this.Rotations, 0, Rotations.Length);
		}

		public void SetRotationsToIdentity()
		{
			for(int i = 0; i < Rotations.Length; ++i)
			{
				Rotations[i] = Quaternion.Identity;
			}
		}

		public static bool IsSamePose(Pose3D pose1, Pose3D pose2)
		{
			// The tolerance is a Euclidean distance: translations 1e-6 apart or closer count as
			// equal, and IsSameRotation applies the same bound to the four quaternion components.
			if((pose1.Translation - pose2.Translation).Length() > 1e-6F)
			{
				return false;
			}
			return IsSamePoseExcludingTranslation(pose1, pose2);
		}

		public static bool IsSamePoseExcludingTranslation(Pose3D pose1, Pose3D pose2)
		{
			if(pose1.Rotations.Length != pose2.Rotations.Length)
			{
				return false;
			}

			for(int i = 0; i < pose1.Rotations.Length; ++i)
			{
				if(!IsSameRotation(pose1.Rotations[i], pose2.Rotations[i]))
				{
					return false;
				}
			}
			return true;
		}

		public static bool IsSameRotation(Quaternion rotation1, Quaternion rotation2)
		{
			return (rotation1 - rotation2).Length() <= 1e-6F;
		}

		public static Pose3D Diff(Pose3D from, Pose3D to)
		{
			return new Pose3D(
				to.Translation - from.Translation,
				Diff(from.Rotations, to.Rotations));
		}
		
		public static Quaternion[]Diff(Quaternion[] from, Quaternion[] to)
		{
			Quaternion[] myNewPose = new Quaternion[from.Length];
			for(int i = 0; i < myNewPose.Length; ++i)
			{
				// Example: from = 30° about Y and to = 90° about Y gives 60° about Y, which Add
				// multiplies back onto from to recover to.
				myNewPose[i] = to[i] * Quaternion.Invert(from[i]);
				myNewPose[i].Normalize();
			}
			return myNewPose;
		}

		public static Pose3D Add(Pose3D pose1, Pose3D delta)
		{
			return new Pose3D(
				pose1.Translation + delta.Translation,
				Add(pose1.Rotations, delta.Rotations));
		}

		public static Quaternion[]Add(Quaternion[] pose1, Quaternion[] delta)
		{
			Quaternion[] myNewPose = new Quaternion[pose1.Length];
			for(int i = 0; i < myNewPose.Length; ++i)
			{
				myNewPose[i] = delta[i] * pose1[i];
				myNewPose[i].Normalize();
			}
			return myNewPose;
		}

		public static Pose3D Add(Pose3D pose1, Pose3D delta, float amount)
		{
			Pose3D result = pose1.Clone();
			result.Translation = pose1.Translation + delta.Translation * amount;
			for(int i = 0; i < pose1.Rotations.Length; ++i)
			{
				Add(ref pose1.Rotations[i], ref delta.Rotations[i], amount, ref result.Rotations[i]);
			}
			return result;
		}

		public static void Add(ref Quaternion sourceRotation, ref Quaternion delta, float factor, ref Quaternion outQ)
		{
			// A factor other than 1 rebuilds the delta with its angle scaled about the same axis,
			// e.g. a 90° delta with factor 0.5 becomes 45°; a factor of 1 skips the axis-angle
			// round trip.
			if(factor != 1)
			{
				Quaternion scaleDelta = Quaternion.RotationAxis(delta.Axis, delta.Angle * factor);
				outQ = scaleDelta * sourceRotation;
			}
			else
			{
				outQ = delta * sourceRotation;
			}
			outQ.Normalize();
		}

		public static Pose3D Slerp(Pose3D pose1, Pose3D pose2, float amount)
		{
			// pose2 must have at least as many rotations as pose1; the translation blends linearly
			// and the rotations spherically.
			Pose3D result = new Pose3D(pose1.Rotations.Length);
			result.Translation = Vector3.Lerp(pose1.Translation, pose2.Translation, amount);
			for(int i = 0; i < result.Rotations.Length; ++i)
			{
				result.Rotations[i] = Quaternion.Slerp(pose1.Rotations[i], pose2.Rotations[i], amount);
				result.Rotations[i].Normalize();
			}
			return result;
		}

		public void Transform(Matrix transform, Quaternion q)
		{
			// The matrix moves the translation as a point; only q, not the matrix, rotates the
			// pose, and only the first rotation slot.
			Translation = Vector3.TransformCoordinate(Translation, transform);
			if(Rotations.Length > 0)
			{
				Rotations[0] = q * Rotations[0];
			}
		}

		public bool Equals(Pose3D other)
		{
			if((object)other == null)
			{
				return false;
			}

			// Exact comparison with no tolerance, which matches GetHashCode XOR-ing the exact
			// component hashes.
			if(other.Translation == this.Translation)
			{
				return other.Rotations.SequenceEqual(this.Rotations);
			}

			return false;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Pose3D);
		}

		public override int GetHashCode()
		{
			int hashCode = this.Translation.GetHashCode();
			foreach(Quaternion item in Rotations)
			{
				hashCode ^= item.GetHashCode();
			}
			return hashCode;
		}

		public static bool operator ==(Pose3D left, Pose3D right)
		{
			if((object)left == null)
			{
				return (object)right == null;
			}

			return left.Equals(right);
		}

		public static bool operator !=(Pose3D left, Pose3D right)
		{
			return !(left == right);
		}
	}
}
