/*
 * Drives two GPU compute passes over a skeleton, one across the bones that carry a pose weight and
 * one for the skeleton root. Each Tick rebuilds structured buffers of bind transforms, weights and
 * bone indices for the weighted bones and sets the root pass's parameters. BindSourceBuffers
 * attaches a rotation buffer and a scale buffer to both effects, and Dispatch runs the bone pass,
 * then the root pass, each only when Tick found work for it.
 */
using System.Collections.Generic;
using System.Linq;
using App.CharacterEditor;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using cytaRia;
using evveTix.CharacterAnimation;

public sealed partial class BoneComputeSkinner : PoseComponentBase
{
	public BoneComputeSkinner(RigContext context, ContentManager content)
		: base(context)
	{
		this.computeContext = ComputeContextFactory.Create(content);
		this.boneEffect = ContentFactory.LoadEffect(content, StringTable.Get(-271361177));
		this.rootEffect = ContentFactory.LoadEffect(content, StringTable.Get(-271361235));
	}

	public override Texture2DBase GetOutputTexture()
	{
		return null;
	}

	/// <summary>
	/// Ceiling division of count by the group area; for example count 70 with 8 x 8 groups gives 1
	/// remainder 6, so 2 groups.
	/// </summary>
	private int GetGroupCount(int count, int groupSizeX, int groupSizeY)
	{
		int groups = count / (groupSizeX * groupSizeY);
		if (count % (groupSizeX * groupSizeY) != 0)
		{
			groups++;
		}
		return groups;
	}

	private void UpdateBoneBuffers()
	{
		// Returns before activeBoneCount is touched, so without weights the previous count and
		// buffers stay in use.
		if (GetRig().GetPose().BoneWeights == null)
		{
			return;
		}
		int boneIndex = 0;
		Dictionary<int, int> indices = new Dictionary<int, int>();
		int slot = 0;
		List<BoneStruct> transforms = new List<BoneStruct>();
		List<float> weights = new List<float>();
		for (boneIndex = 0; boneIndex < GetRig().GetSkeleton().Bones.Count; boneIndex++)
		{
			if (GetRig().GetPose().BoneWeights[boneIndex].HasValue)
			{
				Bone3D bone = GetRig().GetSkeleton().Bones[boneIndex];
				// Transforms and weights are appended in skeleton order, so entry n of each list
				// belongs to the nth weighted bone.
				indices[slot] = bone.GetIndex();
				slot++;
				BoneStruct transform = default(BoneStruct);
				bone.BindTransform.CopyTo(ref transform);
				transforms.Add(transform);
				weights.Add(GetRig().GetPose().BoneWeights[boneIndex].Value);
			}
		}
		activeBoneCount = indices.Count;
		// With no weighted bones the old buffers are kept, but DispatchBones skips its pass
		// because the count is zero.
		if (activeBoneCount == 0)
		{
			return;
		}
		// The buffers are sized to the weighted bone count, so they are released and recreated on
		// every tick that has weighted bones.
		DisposableHelper.SafeDispose(new object[] { boneMatrixBuffer, boneWeightBuffer, boneIndexBuffer });
		boneMatrixBuffer = ContentFactory.CreateStructuredBuffer<BoneStruct>(computeContext, activeBoneCount, true);
		boneMatrixBuffer.SetData(transforms.ToArray(), 0, 0, 0, SetDataOptions.Discard);
		boneWeightBuffer = ContentFactory.CreateStructuredBuffer<float>(computeContext, activeBoneCount, true);
		boneWeightBuffer.SetData(weights.ToArray(), 0, 0, 0, SetDataOptions.Discard);
		boneIndexBuffer = ContentFactory.CreateStructuredBuffer<uint>(computeContext, activeBoneCount, true);
		((Buffer)boneIndexBuffer).SetData(indices.Values.ToArray(), 0, 0, 0, SetDataOptions.Discard);
		boneEffect.Parameters[StringTable.Get(-271410194)].SetValue(32);
		boneEffect.Parameters[StringTable.Get(-271376966)].SetValue(GetRig().GetSkeleton().Bones.Count);
		boneEffect.Parameters[StringTable.Get(-271377520)].SetResource(boneMatrixBuffer);
		boneEffect.Parameters[StringTable.Get(-271373072)].SetResource(boneWeightBuffer);
		boneEffect.Parameters[StringTable.Get(-271361048)].SetResource(boneIndexBuffer);
	}

	private void UpdateRootParameters()
	{
		// The root pass is enabled only when the pose has a rotation stored at the root bone's
		// index.
		if (GetRig().GetPose().RootRotations == null || !GetRig().GetPose().RootRotations[GetRig().GetSkeleton().Root.GetIndex()].HasValue)
		{
			return;
		}
		rootReady = true;
		rootEffect.Parameters[StringTable.Get(-271410194)].SetValue(32);
		rootEffect.Parameters[StringTable.Get(-271376966)].SetValue(GetRig().GetSkeleton().Bones.Count);
		rootEffect.Parameters[StringTable.Get(-271361029)].SetValue(GetRig().GetSkeleton().Root.GetIndex());
		rootEffect.Parameters[StringTable.Get(-271373146)].SetValue(GetRig().GetPose().RootRotations[GetRig().GetSkeleton().Root.GetIndex()].Value);
	}

	public override void Tick(int frame)
	{
		base.Tick(frame);
		UpdateBoneBuffers();
		UpdateRootParameters();
	}

	public void BindSourceBuffers(Buffer<SharpDX.Quaternion> rotations, Buffer<float> scales)
	{
		boneEffect.Parameters[StringTable.Get(-271377003)].SetResource(rotations);
		// Both passes read the same rotation and scale resources.
		rootEffect.Parameters[StringTable.Get(-271377003)].SetResource(rotations);
		boneEffect.Parameters[StringTable.Get(-271378169)].SetResource(scales);
		rootEffect.Parameters[StringTable.Get(-271378169)].SetResource(scales);
	}

	protected override void DisposeResources()
	{
		DisposableHelper.SafeDispose(new object[] { boneEffect, rootEffect, boneMatrixBuffer, boneWeightBuffer, boneIndexBuffer });
	}

	private void DispatchBones()
	{
		if (activeBoneCount != 0)
		{
			int groupSizeX = boneEffect.Parameters[StringTable.Get(-271361077)].GetValue<int>();
			int groupSizeY = boneEffect.Parameters[StringTable.Get(-271361108)].GetValue<int>();
			// With a count of 1 this yields one group for any positive group size; the second
			// dispatch dimension carries one row per weighted bone.
			int groups = GetGroupCount(1, groupSizeX, groupSizeY);
			boneEffect.CurrentTechnique.Passes[0].Apply();
			computeContext.Dispatch(groups, activeBoneCount, 1);
			boneEffect.CurrentTechnique.Passes[0].UnApply(false);
		}
	}

	private void DispatchRoot()
	{
		if (rootReady)
		{
			int groupSizeX = rootEffect.Parameters[StringTable.Get(-271361077)].GetValue<int>();
			int groupSizeY = rootEffect.Parameters[StringTable.Get(-271361108)].GetValue<int>();
			int groups = GetGroupCount(1, groupSizeX, groupSizeY);
			rootEffect.CurrentTechnique.Passes[0].Apply();
			computeContext.Dispatch(groups, 1, 1);
			rootEffect.CurrentTechnique.Passes[0].UnApply(false);
		}
	}

	public void Dispatch()
	{
		DispatchBones();
		DispatchRoot();
	}

	public override void DispatchWithTransforms(BoneTransform[] transforms, double[] times)
	{
	}
}
