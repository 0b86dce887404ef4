/*
 * Runs two GPU compute passes over a skeleton's bones. The constructor loads both effects.
 * Initialize must run before DispatchAll. It uploads the bones that have a rotation weight into
 * structured buffers and binds them to the hierarchy effect. It also enables the single-bone pass
 * when the root has a fixed rotation. DispatchAll then runs the hierarchy pass before the root
 * pass. BindBoneBuffers can swap the State and RotationMask resources of both effects for buffers
 * supplied by the caller.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Toolkit.Content;
using cytaRia;
using evveTix.CharacterAnimation;
using App.CameraControls;
using Buffer = SharpDX.Toolkit.Graphics.Buffer;

public sealed partial class GpuBoneTransformer : ComputeComponent
{
    public GpuBoneTransformer(ComponentHost host, ContentManager content) : base(host)
    {
        device = ResourceFactory.GetDevice(content);
        hierarchyEffect = GraphicsFactory.LoadEffect(content, "Materials/ParallelHierarchyCalculations");
        singleBoneEffect = GraphicsFactory.LoadEffect(content, "Materials/ParallelHierarchyCalculationsSingle");
    }

    /// <summary>
    /// Returns no texture.
    /// </summary>
    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    /// <summary>
    /// Computes the ceiling of count divided by groupSize*perPass, and that product must be
    /// nonzero. For example, count 70, groupSize 32 and perPass 2 give 70/64 = 1 with remainder 6,
    /// so 2. Both dispatches pass count 1, which yields 1 for any positive product.
    /// </summary>
    private int DivideRoundUp(int count, int groupSize, int perPass)
    {
        int groups = count / (groupSize * perPass);
        if (count % (groupSize * perPass) != 0)
        {
            groups++;
        }
        return groups;
    }

    private void SetupHierarchyPass()
    {
        // Without rotation weights, boneCount and any earlier buffers are left unchanged.
        if (GetHost().GetPoseConstraints().RotationWeights == null)
        {
            return;
        }
        // The states, masks and index lists are filled in the same loop, so entry k of each
        // describes the same bone. The key is that compact slot, and the value is the bone's own
        // GetIndex().
        Dictionary<int, int> boneIndices = new Dictionary<int, int>();
        int count = 0;
        List<BoneState> states = new List<BoneState>();
        List<float> masks = new List<float>();
        for (int i = 0; i < GetHost().GetSkeleton().Bones.Count; i++)
        {
            // RotationWeights is indexed by bone position, so it needs at least Bones.Count
            // entries.
            if (GetHost().GetPoseConstraints().RotationWeights[i].HasValue)
            {
                Bone3D bone3D = GetHost().GetSkeleton().Bones[i];
                boneIndices[count] = bone3D.GetIndex();
                count++;
                BoneState item = default(BoneState);
                bone3D.LocalState.CopyTo(ref item);
                states.Add(item);
                masks.Add(GetHost().GetPoseConstraints().RotationWeights[i].Value);
            }
        }
        boneCount = boneIndices.Count;
        // When no bone is weighted, the method returns before the old buffers are disposed or
        // rebound.
        if (boneCount == 0)
        {
            return;
        }
        // Releases buffers from an earlier Initialize before they are reallocated at the new size.
        DisposableHelper.SafeDispose(stateBuffer, rotationMaskBuffer, boneIndexBuffer);
        stateBuffer = GraphicsFactory.CreateStructuredBuffer<BoneState>(device, boneCount, true);
        stateBuffer.SetData(states.ToArray());
        rotationMaskBuffer = GraphicsFactory.CreateStructuredBuffer<float>(device, boneCount, true);
        rotationMaskBuffer.SetData(masks.ToArray());
        boneIndexBuffer = GraphicsFactory.CreateStructuredBuffer<uint>(device, boneCount, true);
        boneIndexBuffer.SetData(boneIndices.Values.ToArray());
        hierarchyEffect.Parameters["ThreadGroupSize"].SetValue(32);
        // "Bones" receives the full skeleton size, while the buffers hold only the boneCount
        // weighted bones.
        hierarchyEffect.Parameters["Bones"].SetValue(GetHost().GetSkeleton().Bones.Count);
        hierarchyEffect.Parameters["State"].SetResource(stateBuffer);
        hierarchyEffect.Parameters["RotationMask"].SetResource(rotationMaskBuffer);
        hierarchyEffect.Parameters["BoneIndices"].SetResource(boneIndexBuffer);
    }

    private void SetupRootPass()
    {
        // The root pass is enabled only when the root bone's own slot in RootRotations has a
        // value.
        if (GetHost().GetPoseConstraints().RootRotations != null && GetHost().GetPoseConstraints().RootRotations[GetHost().GetSkeleton().Root.GetIndex()].HasValue)
        {
            hasRootRotation = true;
            singleBoneEffect.Parameters["ThreadGroupSize"].SetValue(32);
            singleBoneEffect.Parameters["Bones"].SetValue(GetHost().GetSkeleton().Bones.Count);
            singleBoneEffect.Parameters["BoneIndex"].SetValue(GetHost().GetSkeleton().Root.GetIndex());
            singleBoneEffect.Parameters["BoneRotation"].SetValue(GetHost().GetPoseConstraints().RootRotations[GetHost().GetSkeleton().Root.GetIndex()].Value);
        }
    }

    public override void Initialize(int frame)
    {
        base.Initialize(frame);
        SetupHierarchyPass();
        SetupRootPass();
    }

    /// <summary>
    /// Overrides the State and RotationMask bindings made during setup. A later Initialize that
    /// finds weighted bones rebinds the hierarchy effect to its own buffers.
    /// </summary>
    public void BindBoneBuffers(Buffer<Quaternion> states, Buffer<float> rotationMask)
    {
        hierarchyEffect.Parameters["State"].SetResource(states);
        singleBoneEffect.Parameters["State"].SetResource(states);
        hierarchyEffect.Parameters["RotationMask"].SetResource(rotationMask);
        singleBoneEffect.Parameters["RotationMask"].SetResource(rotationMask);
    }

    protected override void DisposeResources()
    {
        // Frees both effects and all three structured buffers together.
        DisposableHelper.SafeDispose(hierarchyEffect, singleBoneEffect, stateBuffer, rotationMaskBuffer, boneIndexBuffer);
    }

    private void DispatchHierarchy()
    {
        if (boneCount != 0)
        {
            int groupSize = hierarchyEffect.Parameters["ThreadGroupSize"].GetValue<int>();
            int perPass = hierarchyEffect.Parameters["MaxBonesPerPass"].GetValue<int>();
            // The group count fills the X dimension, and the Y dimension is boneCount, giving one
            // row of groups per weighted bone.
            int groups = DivideRoundUp(1, groupSize, perPass);
            hierarchyEffect.CurrentTechnique.Passes[0].Apply();
            device.Dispatch(groups, boneCount, 1);
            hierarchyEffect.CurrentTechnique.Passes[0].UnApply();
        }
    }

    private void DispatchRoot()
    {
        if (hasRootRotation)
        {
            int groupSize = singleBoneEffect.Parameters["ThreadGroupSize"].GetValue<int>();
            int perPass = singleBoneEffect.Parameters["MaxBonesPerPass"].GetValue<int>();
            // Only one bone is processed, so Y and Z are both 1.
            int groups = DivideRoundUp(1, groupSize, perPass);
            singleBoneEffect.CurrentTechnique.Passes[0].Apply();
            device.Dispatch(groups, 1, 1);
            singleBoneEffect.CurrentTechnique.Passes[0].UnApply();
        }
    }

    /// <summary>
    /// The hierarchy pass runs before the root pass.
    /// </summary>
    public void DispatchAll()
    {
        DispatchHierarchy();
        DispatchRoot();
    }

    public override void Process(WeightSample[] samples, double[] weights)
    {
    }
}
