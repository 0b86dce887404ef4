public sealed partial class GpuSkinning : ComponentBase {
    /// <summary>
    /// Gets the graphics device from the content manager and loads two compute effects: one update
    /// pass over the blended bones and one seed pass for the root.
    /// </summary>
    public GpuSkinning(ComponentHost host, SharpDX.Toolkit.Content.ContentManager content) : base(host) {
        device = ShaderFactory.GetDevice(content);
        updateEffect = Cleanup.LoadEffect(content, @"shaders\fk\postUpdateFromPrev_update_k.fx");
        seedEffect = Cleanup.LoadEffect(content, @"shaders\fk\postUpdateFromPrev_update_k_seed.fx");
    }

    public override SharpDX.Toolkit.Graphics.Texture2DBase GetDefaultTexture() {
        return null;
    }

    /// <summary>
    /// Ceiling division. For example, count 100 with 8×8 groups gives 1 with remainder 36, so 2
    /// groups. Callers here pass count 1, which gives 1 for any positive group size.
    /// </summary>
    private int DivideRoundUp(int count, int sizeX, int sizeY) {
        int groups = count / (sizeX * sizeY);
        if ((count % (sizeX * sizeY)) != 0) {
            groups++;
        }
        return groups;
    }

    /// <summary>
    /// Packs the bones that have a blend weight into dense slots, so slot i refers to the same bone
    /// in the sample, weight and index buffers. If only bones 2 and 5 have weights, the map is
    /// {0→2, 1→5} and activeBoneCount is 2. BlendWeights is indexed by position in the character's
    /// bone list.
    /// </summary>
    private void SetupBoneBuffers() {
        if (GetOwner().GetPoseState().BlendWeights == null) {
            return;
        }

        int boneIndex;

        System.Collections.Generic.Dictionary<int, int> indexMap = new System.Collections.Generic.Dictionary<int, int>();
        int activeIndex;
        System.Collections.Generic.List<ActorWardrobe.BoneData.BoneSample> samples = new System.Collections.Generic.List<ActorWardrobe.BoneData.BoneSample>();
        System.Collections.Generic.List<float> weights = new System.Collections.Generic.List<float>();
        boneIndex = 0;
        activeIndex = 0;
        for (; boneIndex < GetOwner().GetCharacter().Bones.Count; boneIndex++) {
            if (GetOwner().GetPoseState().BlendWeights[boneIndex].HasValue) {
                evveTix.CharacterAnimation.Bone3D bone = GetOwner().GetCharacter().Bones[boneIndex];
                indexMap[activeIndex] = bone.GetIndex();
                activeIndex++;
                ActorWardrobe.BoneData.BoneSample sample;
                sample = default(ActorWardrobe.BoneData.BoneSample);
                bone.Transform.CopyTo(ref sample);
                samples.Add(sample);
                weights.Add(GetOwner().GetPoseState().BlendWeights[boneIndex].Value);
            }
        }

        activeBoneCount = indexMap.Count;

        // With no weighted bones, the previous buffers are kept, and DispatchUpdate skips its work
        // because the count is zero.
        if (activeBoneCount == 0) {
            return;
        }

        // Buffers are rebuilt on each Prepare, so their length always matches the current active
        // bone count.
        cytaRia.DisposableHelper.SafeDispose(boneSampleBuffer, blendWeightBuffer, boneIndexBuffer);

        boneSampleBuffer = Cleanup.CreateStructuredBuffer<ActorWardrobe.BoneData.BoneSample>(device, activeBoneCount, true);
        boneSampleBuffer.SetData(samples.ToArray(), 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.NoOverwrite);

        blendWeightBuffer = Cleanup.CreateStructuredBuffer<float>(device, activeBoneCount, true);
        blendWeightBuffer.SetData(weights.ToArray(), 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.NoOverwrite);

        boneIndexBuffer = Cleanup.CreateStructuredBuffer<uint>(device, activeBoneCount, true);
        ((SharpDX.Toolkit.Graphics.Buffer)boneIndexBuffer).SetData(System.Linq.Enumerable.ToArray(indexMap.Values), 0, 0, 0, SharpDX.Toolkit.Graphics.SetDataOptions.NoOverwrite);

        updateEffect.Parameters["threadGroupId"].SetValue(32);
        // boneNum is the full bone count, while the buffers hold only the active bones.
        updateEffect.Parameters["boneNum"].SetValue(GetOwner().GetCharacter().Bones.Count);
        updateEffect.Parameters["boneIndMap_0"].SetResource(boneSampleBuffer);
        updateEffect.Parameters["boneData"].SetResource(blendWeightBuffer);
        updateEffect.Parameters["boneIndMap"].SetResource(boneIndexBuffer);
    }

    /// <summary>
    /// Sets up the seed pass only when the pose has a rotation for the root bone, and passes that
    /// rotation and the root index to the shader.
    /// </summary>
    private void SetupRootSeed() {
        hasRootSeed = false;

        if (GetOwner().GetPoseState().Rotations == null) {
            return;
        }

        if (!GetOwner().GetPoseState().Rotations[GetOwner().GetCharacter().Root.GetIndex()].HasValue) {
            return;
        }

        // This flag is cleared on each call, so DispatchSeed runs only after a Prepare that found
        // a root rotation.
        hasRootSeed = true;

        seedEffect.Parameters["threadGroupId"].SetValue(32);
        seedEffect.Parameters["boneNum"].SetValue(GetOwner().GetCharacter().Bones.Count);
        seedEffect.Parameters["rootInd"].SetValue(GetOwner().GetCharacter().Root.GetIndex());
        seedEffect.Parameters["poseQuat"].SetValue(GetOwner().GetPoseState().Rotations[GetOwner().GetCharacter().Root.GetIndex()].Value);
    }

    /// <summary>
    /// Order matters: base setup first, then bone buffers, then the root seed. All of it must run
    /// before DispatchAll for the current pose.
    /// </summary>
    public override void Prepare(int count) {
        base.Prepare(count);
        SetupBoneBuffers();
        SetupRootSeed();
    }

    /// <summary>
    /// Both effects read and write the same rotation and blend-weight buffers, so they must be
    /// bound before any dispatch.
    /// </summary>
    public void BindInputBuffers(SharpDX.Toolkit.Graphics.Buffer<SharpDX.Quaternion> poseRotations, SharpDX.Toolkit.Graphics.Buffer<float> blendWeights) {
        updateEffect.Parameters["poseQuatUav"].SetResource(poseRotations);
        updateEffect.Parameters["poseBlendQuat"].SetResource(blendWeights);
        seedEffect.Parameters["poseQuatUav"].SetResource(poseRotations);
        seedEffect.Parameters["poseBlendQuat"].SetResource(blendWeights);
    }

    /// <summary>
    /// The effects are disposed along with the buffers, so the component cannot dispatch again
    /// afterwards.
    /// </summary>
    protected override void DisposeBuffers() {
        cytaRia.DisposableHelper.SafeDispose(updateEffect, seedEffect, boneSampleBuffer, blendWeightBuffer, boneIndexBuffer);
    }

    /// <summary>
    /// Dispatches one thread group in X (DivideRoundUp with count 1) and one row in Y per active
    /// bone.
    /// </summary>
    private void DispatchUpdate() {
        if (activeBoneCount == 0) {
            return;
        }

        int groupSizeX = updateEffect.Parameters["updThreadGroupSizeX"].GetValue<int>();
        int groupSizeY = updateEffect.Parameters["updThreadGroupSizeY"].GetValue<int>();
        int groupCount = DivideRoundUp(1, groupSizeX, groupSizeY);

        updateEffect.CurrentTechnique.Passes[0].Apply();

        device.Dispatch(groupCount, activeBoneCount, 1);

        updateEffect.CurrentTechnique.Passes[0].UnApply();
    }

    /// <summary>
    /// A single thread group handles the root seed.
    /// </summary>
    private void DispatchSeed() {
        if (hasRootSeed == false) {
            return;
        }

        int groupSizeX = seedEffect.Parameters["updThreadGroupSizeX"].GetValue<int>();
        int groupSizeY = seedEffect.Parameters["updThreadGroupSizeY"].GetValue<int>();
        int groupCount = DivideRoundUp(1, groupSizeX, groupSizeY);

        seedEffect.CurrentTechnique.Passes[0].Apply();

        device.Dispatch(groupCount, 1, 1);

        seedEffect.CurrentTechnique.Passes[0].UnApply();
    }

    /// <summary>
    /// The update pass always comes first. The seed pass follows only when the last Prepare found a
    /// root rotation.
    /// </summary>
    public void DispatchAll() {
        DispatchUpdate();
        DispatchSeed();
    }

    /// <summary>
    /// Pose data reaches the GPU through Prepare, BindInputBuffers and DispatchAll; this override
    /// leaves frames and times untouched.
    /// </summary>
    public override void ApplyPose(CaptureFrame[] frames, double[] times) {
    }
}
