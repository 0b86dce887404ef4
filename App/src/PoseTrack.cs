/*
 * Gives a timeline track value equality. The constructor keeps one cloned key pose per clip,
 * ordered by clip end frame and taken from the pose store at that end frame. With a root bone, two
 * tracks are equal when the base parts match, the bone is the same instance, and every descendant
 * has equal rotations in each pose. Without a root bone, the whole poses are compared in order.
 */
using evveTix.CharacterAnimation;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class PoseTrack : PoseTrackBase, IEquatable<PoseTrack>
{
	private readonly Bone3D rootBone;
	private readonly Pose3D[] poses;
	public PoseTrack(TimelineTrack track, Bone3D bone, IReadOnlyList<PoseStore> poseStores)
	  : base(track)
	{
		if (track != null)
		{
			// poseStores is indexed by EndFrame, so it needs an entry for each clip's end frame; a
			// null track leaves poses null.
			this.poses = track.OrderBy<TimelineClip, int>(clip => clip.EndFrame).Select<TimelineClip, Pose3D>(clip => poseStores[clip.EndFrame].KeyPose1.Clone()).ToArray<Pose3D>();
		}
		this.rootBone = bone;
	}
	public override int GetHashCode()
	{
		int num = base.GetHashCode();
		if (this.rootBone != null)
		{
			num ^= this.rootBone.GetHashCode();
		}
		// Poses are hashed only when there is no root bone. With a bone, Equals compares only
		// descendant rotations, so equal tracks may hold poses with different hashes.
		if (this.poses != null && this.rootBone == null)
		{
			Pose3D[] array = this.poses;
			for (int i = 0; i < array.Length; i++)
			{
				Pose3D pose3D = array[i];
				num ^= pose3D.GetHashCode();
			}
		}
		return num;
	}
	public override bool Equals(object obj)
	{
		return this.Equals(obj as PoseTrack);
	}
	public static bool operator ==(PoseTrack left, PoseTrack right)
	{
		if ((object)left != null)
		{
			return left.Equals(right);
		}
		return (object)right == null;
	}
	public static bool operator !=(PoseTrack left, PoseTrack right)
	{
		return !(left == right);
	}
	public bool Equals(PoseTrack other)
	{
		if ((object)other == null)
		{
			return false;
		}
		if (!base.Equals(other))
		{
			return false;
		}
		if (other.rootBone != rootBone)
		{
			return false;
		}
		if (this.poses == null || other.poses == null)
		{
			return this.poses == null && other.poses == null;
		}
		if (this.rootBone == null)
		{
			return other.poses.SequenceEqual(this.poses);
		}
		return other.poses.Length == this.poses.Length && this.rootBone.Descendants.All(bone => this.HasSameRotations(bone, other));
	}
	private bool HasSameRotations(Bone3D bone, PoseTrack other)
	{
		for (int i = 0; i < this.poses.Length; i++)
		{
			if (other.poses[i].Rotations[bone.GetDepth()] != this.poses[i].Rotations[bone.GetDepth()])
			{
				return false;
			}
		}
		return true;
	}
}
