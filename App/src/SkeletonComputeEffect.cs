public sealed partial class SkeletonComputeEffect : DeformerBase
{
    /// <summary>
    /// Takes the graphics device from the content manager and loads two effects by resource name,
    /// bonesEffect and rootEffect, which BindBuffers and the dispatch methods later drive.
    /// </summary>
    public SkeletonComputeEffect(SessionSnapshot snapshot, SharpDX.Toolkit.Content.ContentManager content)
        : base(snapshot)
    {
        dispatcher = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        bonesEffect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194611404));
        rootEffect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194611318));
    }

    public override SharpDX.Toolkit.Graphics.Texture2DBase GetOutputTexture()
    {
        // Always null; this effect hands back no texture of its own.
        return null;
    }

    /// <summary>
    /// Ceiling division of totalJointCount by jointsChunkSize times mocapCount: 70, 32 and 1 give 2
    /// with remainder 6, so 3. A zero product throws DivideByZeroException.
    /// </summary>
    private int ComputeGroupCount(int totalJointCount, int jointsChunkSize, int mocapCount)
    {
        int groupsPerFrame = totalJointCount / (jointsChunkSize * mocapCount);
        if (totalJointCount % (jointsChunkSize * mocapCount) != 0)
        {
            groupsPerFrame++;
        }
        return groupsPerFrame;
    }

    /// <summary>
    /// Fills rootEffect parameters from the selected character and its current frame, then sets
    /// rootReady so that DispatchRoot runs. Both early returns, taken when there are no rotations
    /// or no rotation at the root's depth index, leave rootReady as it was.
    /// </summary>
    private void UpdateRootParameters()
    {
        if (GetSnapshot().GetSelectedCharacterFrame().BoneRotations == null)
        {
            return;
        }
        if (!GetSnapshot().GetSelectedCharacterFrame().BoneRotations[GetSnapshot().GetSelectedCharacter().Root.GetDepth()].HasValue)
        {
            return;
        }
        rootReady = true;
        rootEffect.Parameters[ResourceStrings4.GetString(-194533789)].SetValue<int>(32);
        rootEffect.Parameters[ResourceStrings4.GetString(-194632398)].SetValue<int>(GetSnapshot().GetSelectedCharacter().Bones.Count);
        rootEffect.Parameters[ResourceStrings4.GetString(-194611248)].SetValue<int>(GetSnapshot().GetSelectedCharacter().Root.GetDepth());
        rootEffect.Parameters[ResourceStrings4.GetString(-194628586)].SetValue<SharpDX.Quaternion>(GetSnapshot().GetSelectedCharacterFrame().BoneRotations[GetSnapshot().GetSelectedCharacter().Root.GetDepth()].Value);
    }

    /// <summary>
    /// Calls the base first, then setComputeFkChunkMocapCountConstant, then rereads the root
    /// parameters from the snapshot.
    /// </summary>
    public override void SetMocapsPerChunk(int newMocapsPerChunk)
    {
        base.SetMocapsPerChunk(newMocapsPerChunk);
        setComputeFkChunkMocapCountConstant();
        UpdateRootParameters();
    }

    /// <summary>
    /// Binds the same two buffers to both effects under the same parameter names, so the bones and
    /// root passes see the same buffers.
    /// </summary>
    public void BindBuffers(SharpDX.Toolkit.Graphics.Buffer<SharpDX.Quaternion> outputBoneDeformMatrices, SharpDX.Toolkit.Graphics.Buffer<float> attachToClipPlaneDistances)
    {
        bonesEffect.Parameters[ResourceStrings4.GetString(-194632381)].SetResource<SharpDX.Toolkit.Graphics.Buffer<SharpDX.Quaternion>>(outputBoneDeformMatrices);
        rootEffect.Parameters[ResourceStrings4.GetString(-194632381)].SetResource<SharpDX.Toolkit.Graphics.Buffer<SharpDX.Quaternion>>(outputBoneDeformMatrices);
        bonesEffect.Parameters[ResourceStrings4.GetString(-194632011)].SetResource<SharpDX.Toolkit.Graphics.Buffer<float>>(attachToClipPlaneDistances);
        rootEffect.Parameters[ResourceStrings4.GetString(-194632011)].SetResource<SharpDX.Toolkit.Graphics.Buffer<float>>(attachToClipPlaneDistances);
    }

    protected override void DisposeResources()
    {
        // Disposes both effects and the three scratch buffers in one call; the graphics device is
        // not included.
        cytaRia.DisposableHelper.SafeDispose(new object[]
        {
            bonesEffect,
            rootEffect,
            scratchBufferA,
            scratchBufferB,
            scratchBufferC
        });
    }

    /// <summary>
    /// Skips when bonesGroupCount is zero; otherwise it applies the first pass, dispatches groupsX
    /// by bonesGroupCount by 1 groups and then unapplies the pass.
    /// </summary>
    private void DispatchBones()
    {
        if (bonesGroupCount == 0)
        {
            return;
        }
        int localSizeX = bonesEffect.Parameters[ResourceStrings4.GetString(-194611232)].GetValue<int>();
        int localSizeY = bonesEffect.Parameters[ResourceStrings4.GetString(-194611701)].GetValue<int>();
        // A total of 1 yields 1 for any positive local sizes: with 8 and 4, 1/32 is 0 and the
        // remainder raises it to 1.
        int groupsX = ComputeGroupCount(1, localSizeX, localSizeY);
        bonesEffect.CurrentTechnique.Passes[0].Apply();
        dispatcher.Dispatch(groupsX, bonesGroupCount, 1);
        bonesEffect.CurrentTechnique.Passes[0].UnApply(false);
    }

    /// <summary>
    /// Follows the same pattern as DispatchBones with one group in Y, and is skipped until
    /// UpdateRootParameters has set rootReady.
    /// </summary>
    private void DispatchRoot()
    {
        if (!rootReady)
        {
            return;
        }
        int localSizeX = rootEffect.Parameters[ResourceStrings4.GetString(-194611232)].GetValue<int>();
        int localSizeY = rootEffect.Parameters[ResourceStrings4.GetString(-194611701)].GetValue<int>();
        int groupsX = ComputeGroupCount(1, localSizeX, localSizeY);
        rootEffect.CurrentTechnique.Passes[0].Apply();
        dispatcher.Dispatch(groupsX, 1, 1);
        rootEffect.CurrentTechnique.Passes[0].UnApply(false);
    }

    /// <summary>
    /// Runs the bones pass before the root pass; each pass returns early when it has nothing to do.
    /// </summary>
    public void DispatchAll()
    {
        DispatchBones();
        DispatchRoot();
    }

    public override void Process(PoseStore[] poses, double[] times)
    {
    }
}
