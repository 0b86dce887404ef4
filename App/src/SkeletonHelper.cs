/*
 * Compares, scales and converts between a Character3D bone list and a Skeleton, matching bones by
 * their list position. HasSameStructure and ComputeScale both work from summed bone offset
 * lengths. BuildSkeleton creates one joint per bone, then links children using each child's depth
 * value as its index into the joint list.
 */
using System;
using System.Collections.Generic;
using evveTix.CharacterAnimation;
using SharpDX;

internal static class SkeletonHelper {
	public static bool HasSameStructure(Character3D character, Skeleton model) {
		if (character.Bones.Count != model.Bones.Count) {
			return false;
		}

		int i, j;
		Bone3D b;
		SkeletonJoint mb;
		float chOffsetLength = 0;
		float modelOffsetLength = 0;
		for (i = 0; i < character.Bones.Count; i++) {
			chOffsetLength += character.Bones[i].Offset.Length();
			modelOffsetLength += model.Bones[i].LocalTranslation.Length();
		}
		// If the character's offsets total 2 and the model's total 4, the ratio is 2, so each
		// character offset is doubled before comparison.
		float OffsetRatio = modelOffsetLength / chOffsetLength;
		for (j = 0; j < character.Bones.Count; j++) {
			b = character.Bones[j];
			mb = model.Bones[j];

			if (b.GetDepth() != mb.GetDepth()) {
				return false;
			}

			if (NotNearlyEqual(b.Offset * OffsetRatio, mb.LocalTranslation)) {
				return false;
			}

			// A root bone has a null parent and skips the parent-depth check.
			if (b.Parent != null && b.Parent.GetDepth() != mb.Parent.GetDepth()) {
				return false;
			}

			if (b.Children.Count != mb.Children.Count) {
				return false;
			}
		}

		return true;
	}

	private static bool NotNearlyEqual(Vector3 a, Vector3 b) {
		// The tolerance applies to each axis on its own, not to the distance, so X, Y and Z must
		// each fall within 0.00001.
		double eps = 0.00001;
		if (Math.Abs(a.X - b.X) > eps) {
			return true;
		}
		if (Math.Abs(a.Y - b.Y) > eps) {
			return true;
		}
		if (Math.Abs(a.Z - b.Z) > eps) {
			return true;
		}
		return false;
	}

	public static float ComputeScale(Character3D character, Skeleton kb)
	{
		if (character.Bones.Count != kb.Bones.Count)
		{
			// Mismatched bone counts give a neutral scale of 1.
			return 1.0f;
		}
		float modelOffsetLength = 0;
		float offsetLength = 0;
		// Starts at index 1, so the first bone's offset is left out, unlike HasSameStructure,
		// which sums every bone.
		for (int i = 1; i < character.Bones.Count; i++)
		{
			offsetLength += character.Bones[i].Offset.Length();
			modelOffsetLength += kb.Bones[i].LocalTranslation.Length();
		}
		return modelOffsetLength / offsetLength;
	}

	public static Skeleton BuildSkeleton(Character3D character, IReadOnlyDictionary<string, string> ptpBoneTable)
	{
		Skeleton m = new Skeleton();
		int j, k, l;
		Bone3D bone;
		for (k = 0; k < character.Bones.Count; k++)
		{
			bone = character.Bones[k];
			// Stays null unless the table maps the bone's name; CreateJoint then falls back to the
			// bone name.
			string origUnityBoneKind = null;
			if (ptpBoneTable != null)
			{
				if (!string.IsNullOrEmpty(bone.Name))
				{
					ptpBoneTable.TryGetValue(bone.Name, out origUnityBoneKind);
				}
			}
			SkeletonJoint b = CreateJoint(bone, m, origUnityBoneKind);
			m.AddBone(b);
		}
		// Children are linked in a second pass, once every joint exists, using each child's depth
		// value as its joint index.
		for (j = 0; j < character.Bones.Count; j++)
		{
			bone = character.Bones[j];
			for (l = 0; l < bone.Children.Count; l++)
			{
				Bone3D cBone = bone.Children[l];
				SkeletonJoint childBone = m.Bones[cBone.GetDepth()];
				m.Bones[j].AddChild(childBone);
			}
		}
		m.BoundsHeight = character.Height;
		m.CoordinateSystemScale = 1.0f;
		m.RootBone = m.Bones[character.Root.GetDepth()];
		// The root and the end effector are set to the same joint.
		m.EndEffector = m.Bones[character.Root.GetDepth()];
		m.RefPose = character.TPose.Clone();
		m.CurrentPose = m.RefPose.Clone();
		return m;
	}

	private static SkeletonJoint CreateJoint(Bone3D bone, Skeleton model, string origUnityBoneKind)
	{
		SkeletonJoint b = new SkeletonJoint(model, origUnityBoneKind ?? bone.Name);
		b.OriginalName = bone.Name;
		b.IsVisible = bone.IsVisible;
		b.LocalTranslation = bone.Offset;
		return b;
	}
}
